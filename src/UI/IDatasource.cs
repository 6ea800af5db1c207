/*
 * Pairs untyped enumeration with an item count for UI data sources.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELDENEX.UI
{
    public interface IDatasource : IEnumerable
    {
        int Count { get; }
    }
}
