using UnityEngine;

using System;

/// <summary>
/// Player input read from InputManager axes. The axis delegates may be set by tools that edit the
/// InputManager; at run time only getAxis is needed and defaults to Input.GetAxis.
/// </summary>
[Serializable]
public abstract class AxisPlayerInput {
    public Func<string, float> getAxis = Input.GetAxis;
    public Action<string, string, string> setKey;
    public Action<string, string, string> setAxis;
    public Func<string, bool> isKeyDefined;
    public Func<string, bool> isAxisDefined;

    bool axisSet = false;

    /// <summary>
    /// Defines the missing axes once, then reads them.
    /// </summary>
    public void GetPlayerInput(out float throttle, out float brake, out float steering, out float pitch, out float handbrake) {
        if (!axisSet) {
            axisSet = true;
            SetAxis();
        }
        ReadAxis(out throttle, out brake, out steering, out pitch, out handbrake);
    }

    protected abstract void ReadAxis(out float throttle, out float brake, out float steering, out float pitch, out float handbrake);

    protected virtual void SetAxis() {
    }
}
