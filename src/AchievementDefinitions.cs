/*
 * Asset that groups Achievement entries into named categories, each category holding an array.
 */
using System;
using UnityEngine;

namespace MELDENEX
{

public class AchievementDefinitions : ScriptableObject
{
    [Serializable]
    public class AchievementList
    {
        public string m_categoryName;
        public Achievement[] m_array;
    }

    public AchievementList[] m_achievementTypes;
}

}
