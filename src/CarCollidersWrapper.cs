/*
 * Wraps CarColliders via BehaviourWrapper with no members of its own.
 */
using UnityEngine;

namespace MELDENEX
{
  public class CarCollidersWrapper : BehaviourWrapper<CarColliders>
  {
  }
}
