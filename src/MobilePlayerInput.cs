using UnityEngine;

/// <summary>
/// Input configuration for mobile devices. 
/// </summary>
[System.Serializable]
public class MobilePlayerInput {
    /// <summary>
    /// The throttle button.
    /// </summary>
    public GUITexture throttleButton;

    /// <summary>
    /// The brake button.
    /// </summary>
    public GUITexture brakeButton;

    /// <summary>
    /// The handbrake button.
    /// </summary>
    public GUITexture handbrakeButton;

    /// <summary>
    /// The button alpha when pressed.
    /// </summary>
    public float alphaButtonDown = 0.2f;

    /// <summary>
    /// The button alpha when released.
    /// </summary>
    public float alphaButtonReleased = 0.3f;

    /// <summary>
    /// The steering sensibility.
    /// </summary>
    public float steeringSensibility = 1;

    /// <summary>
    /// The pitch sensibility.
    /// </summary>
    public float pitchSensibility = 1;    

    /// <summary>
    /// Gets the player input using the Touch interface for the buttons and the accelerometer for the steering and pitch.
    /// </summary>
    /// <param name="throttle">The throttle.</param>
    /// <param name="brake">The brake.</param>
    /// <param name="steering">The steering.</param>
    /// <param name="pitch">The pitch.</param>
    /// <param name="handbrake">The handbrake.</param>
    public void GetPlayerInput(out float throttle, out float brake, out float steering, out float pitch, out float handbrake) {
        // Tilt is scaled and then clamped, so a sensibility above 1 reaches full deflection with
        // less tilt; for example 2 with z = 0.6 gives 1.
        pitch = Mathf.Clamp(pitchSensibility * Input.acceleration.z, -1, 1);        
        // The Y reading is negated so that steering direction follows the way the phone is tilted.
        steering = Mathf.Clamp(-steeringSensibility * Input.acceleration.y, -1, 1);
        
        // Buttons default to released and only a touch that hits a button raises its value to 1.
        throttle = 0;
        brake = 0;
        handbrake = 0;
        
        int numTouches = Input.touchCount;
        // Every active touch is checked, so several fingers can hold throttle, brake and handbrake
        // at once.
        for (int i = 0; i < numTouches; i++) {
            Touch touch = Input.GetTouch(i);
            // A touch in its Ended phase is lifting off and must not count as a press.
            if (touch.phase != TouchPhase.Ended) {
                if (throttleButton != null && throttleButton.HitTest(touch.position)) {
                    throttle = 1;
                    // Color is a struct, so it is copied, changed and assigned back for the new
                    // alpha to take effect.
                    Color col = throttleButton.color;
                    col.a = alphaButtonDown;
                    throttleButton.color = col;
                }
                if (touch.phase != TouchPhase.Ended && brakeButton != null && brakeButton.HitTest(touch.position)) {
                    brake = 1;
                    Color col = brakeButton.color;
                    col.a = alphaButtonDown;
                    brakeButton.color = col;
                }
                if (touch.phase != TouchPhase.Ended && handbrakeButton != null && handbrakeButton.HitTest(touch.position)) {
                    handbrake = 1;
                    Color col = handbrakeButton.color;
                    col.a = alphaButtonDown;
                    handbrakeButton.color = col;
                }
            }
        }
            
        // Any button not pressed this frame returns to the released alpha, which undoes the
        // pressed look from earlier frames.
        if (throttleButton != null && throttle < float.Epsilon) { 
            Color col = throttleButton.color;
            col.a = alphaButtonReleased;
            throttleButton.color = col; 
        }
        if (brakeButton != null && brake < float.Epsilon) {
            Color col = brakeButton.color;
            col.a = alphaButtonReleased;
            brakeButton.color = col; 
        }
        if (handbrakeButton != null && handbrake < float.Epsilon) {
            Color col = handbrakeButton.color;
            col.a = alphaButtonReleased;
            handbrakeButton.color = col; 
        }
    }
}
