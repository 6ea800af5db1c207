/*
 * Respawn trigger component whose behaviour comes from BaseRespawnCollider and which requires a
 * Collider.
 */
using UnityEngine;
using UniRx;
using MELDENEX;

[RequireComponent(typeof(Collider))]
public class RespawnCollider : BaseRespawnCollider
{	
	
}
