using UnityEngine;

/// <summary>
/// Input configuration for four-wheels driven vehicles.
/// </summary>
[System.Serializable]
public class WheeledVehiclePlayerInput : AxisPlayerInput {
    /// <summary>
    /// The throttle axis name in the InputManager.
    /// </summary>
    public string throttleAxis = "Throttle";

    /// <summary>
    /// The brake axis name in the InputManager.
    /// </summary>
    public string brakeAxis = "Brake";

    /// <summary>
    /// The steering axis name in the InputManager.
    /// </summary>
    public string steeringAxis = "Steering";

    /// <summary>
    /// The handbrake axis name in the InputManager.
    /// </summary>
    public string handbrakeAxis = "Handbrake";

    /// <summary>
    /// Gets the player input.
    /// </summary>
    /// <param name="throttle">The throttle.</param>
    /// <param name="brake">The brake.</param>
    /// <param name="steering">The steering.</param>
    /// <param name="pitch">The pitch.</param>
    /// <param name="handbrake">The handbrake.</param>
    protected override void ReadAxis(out float throttle, out float brake, out float steering, out float pitch, out float handbrake) {
        // Throttle, brake and handbrake are one-sided, so negative axis values are clamped to 0.
        throttle = Mathf.Clamp(getAxis(throttleAxis), 0, 1);
        brake = Mathf.Clamp(getAxis(brakeAxis), 0, 1);
        steering = Mathf.Clamp(getAxis(steeringAxis), -1, 1);
        handbrake = Mathf.Clamp(getAxis(handbrakeAxis), 0, 1);
        // Wheeled vehicles have no pitch, so it is always zero here.
        pitch = 0;
    }

    /// <summary>
    /// Defines the default keys and axes that are not defined yet.
    /// </summary>
    protected override void SetAxis() {
        
        // Without the read and write delegates nothing is bound, and the axes are then left
        // exactly as the InputManager has them.
        if (getAxis != null && setKey != null && setAxis != null) {
            if (isKeyDefined != null && isAxisDefined != null) {
                // Only missing axes are given defaults, and an existing key binding is reused
                // rather than replaced.
                if (!isAxisDefined(throttleAxis)) {
                    if (!isKeyDefined("ThrottleKey")) {
                        setKey("ThrottleKey", "UpArrow", "W");
                    }
                    // A null negative key makes this a one-sided axis driven by a single key.
                    setAxis(throttleAxis, null, "ThrottleKey");
                }
                if (!isAxisDefined(brakeAxis)) {
                    if (!isKeyDefined("BrakeKey")) {
                        setKey("BrakeKey", "DownArrow", "S");
                    }
                    setAxis(brakeAxis, null, "BrakeKey");
                }
                if (!isAxisDefined(steeringAxis)) {
                    if (!isKeyDefined("LeftKey")) {
                        setKey("LeftKey", "LeftArrow", "A");
                    }
                    if (!isKeyDefined("RightKey")) {
                        setKey("RightKey", "RightArrow", "D");
                    }
                    // Left is the negative key and right the positive one, so steering reads -1
                    // when turning left.
                    setAxis(steeringAxis, "LeftKey", "RightKey");
                }
                if (!isAxisDefined(handbrakeAxis)) {
                    if (!isKeyDefined("HandbrakeKey")) {
                        // Handbrake uses LeftAlt/Space; the flying layout gives those keys to
                        // throttle.
                        setKey("HandbrakeKey", "LeftAlt", "Space");
                    }
                    setAxis(handbrakeAxis, null, "HandbrakeKey");
                }
            }
        }
    }
}
