using UnityEngine;

/// <summary>
/// Implemented by the component on a vehicle's rigidbody object that holds its AI controller.
/// </summary>
public interface VehicleInterface {
    GameObject GetGameObject();
    ProRacingAI GetProRacingAI();
}
