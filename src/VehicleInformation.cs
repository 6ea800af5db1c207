using UnityEngine;

/// <summary>
/// Information about Vehicle.
/// </summary>
public class VehicleInformation {
    /// <summary>
    /// Gets the current speed.
    /// </summary>
    /// <value>The current speed.</value>
    public float currentSpeed {
        // Speed is the length of the velocity vector, so it is never negative and carries no
        // direction.
        get { return velocity.magnitude; }
    }

    /// <summary>
    /// The vehicle position.
    /// </summary>
    public Vector3 vehiclePosition;

    /// <summary>
    /// The vehicle's rotation.
    /// </summary>
    public Quaternion vehicleRotation;

    /// <summary>
    /// The steering angle. How much the vehicle should steer, in degrees.
    /// </summary>
    public float steeringAngle;

    /// <summary>
    /// The pitch angle. How much the vehicle should pitch, in degrees.
    /// </summary>
    public float pitchAngle;

    /// <summary>
    /// The current node's direction.
    /// </summary>
    public Vector3 targetDirection;

    /// <summary>
    /// The forward direction of the vehicle.
    /// </summary>
    public Vector3 forwardDirection;

    /// <summary>
    /// The right direction.
    /// </summary>
    public Vector3 rightDirection;

    /// <summary>
    /// The upward direction.
    /// </summary>
    public Vector3 upwardDirection;

    /// <summary>
    /// The current node angle. The angle between the forward direction of the vehicle and the direction to the node, in degrees.
    /// </summary>
    public float currentNodeAngle;

    /// <summary>
    /// The current node forward direction.
    /// </summary>
    public Vector3 currentNodeForward;

    /// <summary>
    /// The current node up vector.
    /// </summary>
    public Vector3 currentNodeUpVector;

    /// <summary>
    /// The current node's direction.
    /// </summary>
    public Vector3 currentNodeDirection;

    /// <summary>
    /// The current node distance.
    /// </summary>
    public float currentNodeDistance;

    /// <summary>
    /// The DT.
    /// The distance between current node position and current position.
    /// </summary>
    public float dt;

    /// <summary>
    /// The distance from the left wall. (NaN on Freeride)
    /// </summary>
    public float leftWallDistance;

    /// <summary>
    /// The distance from the right wall. (NaN on Freeride)
    /// </summary>
    public float rightWallDistance;

    /// <summary>
    /// The distance from the left border. (NaN on Freeride)
    /// </summary>
    public float leftBorderDistance;

    /// <summary>
    /// The distance from the right border. (NaN on Freeride)
    /// </summary>
    public float rightBorderDistance;

    /// <summary>
    /// The destination maximum speed. The speed the vehicle should be to get to the destination. This speed is needed to prevent overshooting.
    /// </summary>
    public float destinationMaxSpeed;

    /// <summary>
    /// The banking. How much the vehicle should tilt to its sides when doing turns.
    /// </summary>
    public float banking;
    
    /// <summary>
    /// The node rotation.
    /// </summary>
    public Quaternion currentNodeRotation;

    /// <summary>
    /// The node position.
    /// </summary>
    public Vector3 currentNodePosition;

    /// <summary>
    /// The destination position.
    /// </summary>
    public Vector3 destinationPosition;

    /// <summary>
    /// The left border position.
    /// </summary>
    public Vector3 leftBorderPosition;

    /// <summary>
    /// The right border position.
    /// </summary>
    public Vector3 rightBorderPosition;

    /// <summary>
    /// The left wall position.
    /// </summary>
    public Vector3 leftWallPosition;

    /// <summary>
    /// The right wall position.
    /// </summary>
    public Vector3 rightWallPosition;

    /// <summary>
    /// The left border direction.
    /// </summary>
    public Vector3 leftBorderDirection;

    /// <summary>
    /// The right border direction.
    /// </summary>
    public Vector3 rightBorderDirection;

    /// <summary>
    /// The left wall direction.
    /// </summary>
    public Vector3 leftWallDirection;

    /// <summary>
    /// The right wall direction.
    /// </summary>
    public Vector3 rightWallDirection;

    /// <summary>
    /// The velocity.
    /// </summary>
    public Vector3 velocity;
}
