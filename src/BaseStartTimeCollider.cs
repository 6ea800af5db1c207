using UnityEngine;

/// <summary>
/// A trigger on the start line; a vehicle's race starts when it first enters it.
/// </summary>
public class BaseStartTimeCollider : MonoBehaviour {
    public static BaseStartTimeCollider Create(Vector3 position, Quaternion rotation, Vector3 center, Vector3 size) {
        return BaseCheckpoint.CreateTrigger("StartTimeCollider", position, rotation, center, size).AddComponent("StartTimeCollider") as BaseStartTimeCollider;
    }

    protected virtual void OnTriggerEnter(Collider other) {
        var vehicle = ProRacingAI.GetVehicleInterface(other.attachedRigidbody);
        if (vehicle != null) {
            BaseCheckpointManager.instance.RegisterStartOfRace(vehicle, Time.fixedTime);
        }
    }
}
