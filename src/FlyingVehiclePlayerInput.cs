using UnityEngine;

/// <summary>
/// Input configuration for flying devices, like planes, helicopters, spaceships, hoverboards, etc.
/// </summary>
[System.Serializable]
public class FlyingVehiclePlayerInput : WheeledVehiclePlayerInput {  
    /// <summary>
    /// The pitch axis name in the InputManager.
    /// </summary>
    public string pitchAxis = "Pitch";

    /// <summary>
    /// Gets the player input.
    /// </summary>
    /// <param name="throttle">The throttle.</param>
    /// <param name="brake">The brake.</param>
    /// <param name="steering">The steering.</param>
    /// <param name="pitch">The pitch.</param>
    /// <param name="handbrake">The handbrake.</param>
    protected override void ReadAxis(out float throttle, out float brake, out float steering, out float pitch, out float handbrake) {
        // The base call fills throttle, brake, steering and handbrake and sets pitch to zero; the
        // pitch axis read afterwards replaces that zero.
        base.ReadAxis(out throttle, out brake, out steering, out pitch, out handbrake); 
        // Pitch is symmetric, so it keeps the full -1 to 1 range, unlike throttle and brake which
        // the base clamps to 0..1.
        pitch = Mathf.Clamp(getAxis(pitchAxis), -1, 1);
    }

    /// <summary>
    /// Defines the default keys and axes that are not defined yet.
    /// </summary>
    protected override void SetAxis() {
        
        // Without the read and write delegates nothing is bound, and the axes are then left
        // exactly as the InputManager has them.
        if (getAxis != null && setKey != null && setAxis != null) {
            if (isKeyDefined != null && isAxisDefined != null) {
                // Only missing axes get defaults, so axes the user already configured are never
                // overwritten.
                if (!isAxisDefined(throttleAxis)) {
                    if (!isKeyDefined("ThrottleKey")) {
                        // Flying controls move throttle off the arrows and W/S, because those keys
                        // drive pitch here.
                        setKey("ThrottleKey", "LeftAlt", "Space");
                    }
                    setAxis(throttleAxis, null, "ThrottleKey");
                }
                if (!isAxisDefined(brakeAxis)) {
                    if (!isKeyDefined("BrakeKey")) {
                        // Brake moves to Control/Shift for the same reason, keeping DownArrow and
                        // S free for pitching down.
                        setKey("BrakeKey", "LeftControl", "LeftShift");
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
                if (!isAxisDefined(pitchAxis)) {
                    if (!isKeyDefined("UpKey")) {
                        setKey("UpKey", "UpArrow", "W");
                    }
                    if (!isKeyDefined("DownKey")) {
                        setKey("DownKey", "DownArrow", "S");
                    }
                    // UpKey is passed as the negative key, so pressing Up or W yields negative
                    // pitch.
                    setAxis(pitchAxis, "UpKey", "DownKey");
                }
                if (!isAxisDefined(handbrakeAxis)) {
                    if (!isKeyDefined("HandbrakeKey")) {
                        // Handbrake takes the right-hand modifiers, since LeftAlt is already taken
                        // by throttle in this layout.
                        setKey("HandbrakeKey", "RightAlt", "RightControl");
                    }
                    setAxis(handbrakeAxis, null, "HandbrakeKey");
                }
            }
        }
    }
}
