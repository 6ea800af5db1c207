/*
 * A Unity PropertyAttribute that applies only to fields, has no settings, and can mark a field for
 * a custom inspector drawer.
 */
using UnityEngine;

using System;

using Object = UnityEngine.Object;

namespace MELDENEX {
    [AttributeUsage(AttributeTargets.Field)]
    public class CarCollidersAttribute : PropertyAttribute {
        public CarCollidersAttribute() {
            // NOP
        }
    }
}
