/*
 * Declares item traits: text placement flags, material kinds, and small interfaces for ids, level
 * locks, names with icons, and purchasable pricing.
 */
using System;
using UnityEngine;

namespace MELDENEX
{
    /// <summary>
    /// Values are powers of two so placements combine bitwise, e.g. Hood | Rear gives 3.
    /// </summary>
    [Flags]
    public enum SkinTextPlacement
    {
        Hood = 1, Rear = 2, Sides = 4
    }

    public enum MaterialType
    {
        Fixed, Paint, Rim, Tire, DivisionStrip
    }

    public interface IModel
    {
        string id { get; }
    }

    public interface ILevelLocked
    {
        int levelRequired { get; }
    }

    public interface INumericId
    {
        /// <summary>
        /// This id is an int with a setter, unlike the read-only string id in IModel.
        /// </summary>
        int id { get; set; }
    }

    public interface INameAndIcon
    {
        string name { get; }
        Texture2D icon { get; }
    }

    public interface IPurchasable
    {
        string displayName { get; }
        string id { get; }
        string category { get; }
        Price[] prices { get; }
        bool lifetime { get; }
        Price[] upgrades { get; }
    }
}
