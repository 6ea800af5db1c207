/*
 * Checkpoint component that takes all its behaviour from BaseCheckpoint and requires a Collider.
 */
using UnityEngine;
using MELDENEX;

[RequireComponent(typeof(Collider))]
public class Checkpoint : BaseCheckpoint
{

}
