/*
 * Two concrete component types: BehaviourWrapper closed over Cubemap and AudioClip.
 */
using UnityEngine;

namespace MELDENEX
{
    public class LevelCubemap : MELDENEX.BehaviourWrapper<Cubemap> {}
    public class LevelMusic : MELDENEX.BehaviourWrapper<AudioClip> {}
}
