using UnityEngine;

/// <summary>
/// Geometry used by the AI controller and the racing line optimization.
/// </summary>
public static class MathHelper {
    /// <summary>
    /// Signed angle in degrees from one direction to another around an axis; positive is clockwise
    /// seen from the axis' tip (to the right around up).
    /// </summary>
    public static float GetAngle(Vector3 from, Vector3 to, Vector3 axis) {
        Vector3 f = Vector3.ProjectOnPlane(from, axis);
        Vector3 t = Vector3.ProjectOnPlane(to, axis);
        float angle = Vector3.Angle(f, t);
        return Vector3.Dot(axis, Vector3.Cross(f, t)) < 0.0f ? -angle : angle;
    }

    /// <summary>
    /// Radius of the circle that leaves the position heading along rot's forward and passes through
    /// dest, turning around rot's up axis; infinite when dest lies straight ahead or behind.
    /// </summary>
    public static float GetCircleRadius(Vector3 position, Quaternion rotation, Vector3 destination) {
        Vector3 d = Quaternion.Inverse(rotation) * (destination - position);
        float lateral = Mathf.Abs(d.x);
        if (lateral < 1e-6f) {
            return float.PositiveInfinity;
        }
        return (d.x * d.x + d.z * d.z) / (2.0f * lateral);
    }

    /// <summary>
    /// Smallest radius a vehicle can turn on at a speed with the grip available, banking in degrees.
    /// </summary>
    public static float GetCircleRadius(float speed, float grip, float gravity, float banking) {
        float lateral = gravity * (grip + Mathf.Tan(banking * Mathf.Deg2Rad));
        if (lateral <= 0.0f) {
            return float.PositiveInfinity;
        }
        return speed * speed / lateral;
    }

    /// <summary>
    /// Highest speed that takes the turn towards dest with the grip available, and that can still
    /// be braked down to destMaxSpeed over the distance to dest.
    /// </summary>
    public static float GetMaxSpeed(Vector3 position, Quaternion rotation, Vector3 destination, float destMaxSpeed, float grip, float deceleration, float gravity, float banking) {
        float radius = GetCircleRadius(position, rotation, destination);
        float cornering = Mathf.Sqrt(radius * gravity * Mathf.Max(0.0f, grip + Mathf.Tan(banking * Mathf.Deg2Rad)));
        float braking = Mathf.Sqrt(destMaxSpeed * destMaxSpeed + 2.0f * Mathf.Max(0.0f, deceleration) * gravity * Vector3.Distance(position, destination));
        return Mathf.Min(cornering, braking);
    }
}
