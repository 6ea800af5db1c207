using UnityEngine;

/// <summary>
/// A trigger that respawns every vehicle entering it.
/// </summary>
public class BaseRespawnCollider : MonoBehaviour {
    protected virtual void OnTriggerEnter(Collider other) {
        var ai = ProRacingAI.GetProRacingAI(other.attachedRigidbody);
        if (ai != null) {
            ai.Respawn();
        }
    }
}
