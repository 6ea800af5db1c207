/*
 * Concrete checkpoint manager whose behaviour comes entirely from BaseCheckpointManager.
 */
using UnityEngine;
using MELDENEX;

public class CheckpointManager : BaseCheckpointManager
{
	
}
