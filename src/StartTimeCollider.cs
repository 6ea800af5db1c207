/*
 * Start-time trigger component whose behaviour comes from BaseStartTimeCollider and which requires
 * a Collider.
 */
using UnityEngine;
using MELDENEX;

[RequireComponent(typeof(Collider))]
public class StartTimeCollider : BaseStartTimeCollider
{
}
