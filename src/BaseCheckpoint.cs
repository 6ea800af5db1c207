using UnityEngine;

/// <summary>
/// A trigger on the track; each vehicle entering it is registered at the checkpoint manager.
/// </summary>
public class BaseCheckpoint : MonoBehaviour {
    public const string DEFAULT_GAME_OBJECT_NAME = "Checkpoint";

    public static BaseCheckpoint Create(Vector3 position, Quaternion rotation, Vector3 center, Vector3 size) {
        return Create(DEFAULT_GAME_OBJECT_NAME, position, rotation, center, size);
    }

    public static BaseCheckpoint Create(string name, Vector3 position, Quaternion rotation, Vector3 center, Vector3 size) {
        return CreateTrigger(name, position, rotation, center, size).AddComponent("Checkpoint") as BaseCheckpoint;
    }

    /// <summary>
    /// A new object at the pose with a trigger box of the given center and size.
    /// </summary>
    public static GameObject CreateTrigger(string name, Vector3 position, Quaternion rotation, Vector3 center, Vector3 size) {
        var go = new GameObject(name);
        go.transform.position = position;
        go.transform.rotation = rotation;
        var box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        box.isTrigger = true;
        return go;
    }

    protected virtual void OnTriggerEnter(Collider other) {
        var vehicle = ProRacingAI.GetVehicleInterface(other.attachedRigidbody);
        if (vehicle != null) {
            BaseCheckpointManager.instance.RegisterCheckpoint(vehicle, collider);
        }
    }
}
