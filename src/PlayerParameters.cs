using UnityEngine;

/// <summary>
/// Holds the input configurations for the different input devices.
/// </summary>
[System.Serializable]
public class PlayerParameters {
    
    /// <summary>
    /// The input configuration for flying devices.
    /// </summary>
    public FlyingVehiclePlayerInput flyingVehicle;

    /// <summary>
    /// The input configuration for wheeled vehicles.
    /// </summary>
    public WheeledVehiclePlayerInput wheeledVehicle;

    /// <summary>
    /// The input configuration for mobile devices.
    /// </summary>
    public MobilePlayerInput mobileDevices;
}
