using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


/// <summary>
/// ProRacingAI script.
/// Controls an AI based vehicle.
/// </summary>
[Serializable]
public class ProRacingAI
{
    /// <summary>
    /// Simple class for passing input information on each physics cycle.
    /// </summary>
    public class InputParameters
    {
        public float throttle;              //!< throttle intensity.
        public float brake;                 //!< brake intensity.
        public float steering;              //!< steering rotation.
        public float pitch;                 //!< pitch rotation for flying vehicles.
        public float handbrake;             //!< brake for rear tires or steering.

        /// <summary>
        /// Constructor using no parameters.
        /// </summary>
        public InputParameters() {}
        /// <summary>
        /// Constructor using throttle, brake and steering input. Pitch and handbrake disabled.
        /// </summary>
        /// <param name="throttle">Throttle main input, values can range from 0.0 to 1.0.</param>
        /// <param name="brake">Brake main input, values can range from 0.0 to 1.0.</param>
        /// <param name="steering">Steering intensity and direction, values can range from -1.0 to 1.0.</param>
        public InputParameters(float throttle, float brake, float steering) : this(throttle, brake, steering, 0.0f) {}
        /// <summary>
        /// Constructor using throttle, brake and steering input. Handbrake disaabled.
        /// </summary>
        /// <param name="throttle">Throttle main input, values can above or below 0.0.</param>
        /// <param name="brake">Brake main input, values can above or below 0.0.</param>
        /// <param name="steering">Steering intensity and direction, values can range from -1.0 to 1.0.</param>
        /// <param name="pitch">Pitch intensity and direction, values can range from -1.0 to 1.0. Only used for flying vehicles.</param>
        public InputParameters(float throttle, float brake, float steering, float pitch) : this(throttle, brake, steering, pitch, 0.0f) {}
        /// <summary>
        /// Parametrized constructor.
        /// </summary>
        /// <param name="throttle">Throttle main input, values can range from 0.0 to 1.0.</param>
        /// <param name="brake">Brake main input, values can range from 0.0 to 1.0.</param>
        /// <param name="steering">Steering intensity and direction, values can range from -1.0 to 1.0.</param>
        /// <param name="pitch">Pitch intensity and direction, values can range from -1.0 to 1.0. Only used for flying vehicles.</param>
        /// <param name="handbrake">Brake intensity for rear tires or steering, values can range from 0.0 to 1.0.</param>
        public InputParameters(float throttle, float brake, float steering, float pitch, float handbrake) {
            this.throttle = throttle;
            this.brake = brake;
            this.steering = steering;
            this.pitch = pitch;
            this.handbrake = handbrake;
        }
        /// <summary>
        /// Copy constuctor.
        /// </summary>
        /// <param name="other">Other input parameters to copy.</param>
        public InputParameters(InputParameters other) {
            this.throttle = other.throttle;
            this.brake = other.brake;
            this.steering = other.steering;
            this.pitch = other.pitch;
            this.handbrake = other.handbrake;
        }
    }

    /// <summary>
    /// Simple class that contains calculated behaviour parameters.
    /// </summary>
    protected class BehaviourParameters
    {
        public float grip;                        //!< grip calculated behaviour parameter.
        public float deceleration;                //!< deceleration calculated behaviour parameter.
        public float lookAhead;                   //!< lookAhead calculated behaviour parameter.
        public float driftThrottlingThreshold;    //!< drift throttling threshold calculated behaviour parameter.
        public float driftBrakingThreshold;       //!< drift brake threshold calculated behaviour parameter.
        public float driftCounterSteeringThreshold; //!< drift counter-steering threshold calculated behaviour parameter.
        public float driftThrottling;             //!< drift throttle calculated behaviour parameter.
        public float driftBraking;                //!< drift brake calculated behaviour parameter.
        public float driftCounterSteering;        //!< drift counter-steering calculated behaviour parameter.
        public float steeringExponent;            //!< steering exponent calculated behaviour parameter.
        public float pitchExponent;               //!< pitch exponent calculated behaviour parameter.
    }

    /// <summary>
    /// Enumeration of possible input controls for the AI.
    /// </summary>
    public enum VehicleType {
        AIControlledVehicle,       //!< Standard vehicle which input is controlled by the AI.
        PlayerControlledVehicle    //!< Player controlled vehicle, which visualize path information but isn't driven by the AI.
    }

    /// <summary>
    /// Enumeration of possible input controls for the AI.
    /// </summary>
    public enum AIMode {
        Race,          //!< Use AI logic to control the vehicle input to follow a racing line.
        External       //!< Use external script or logic to control the vehicle input, AI controller will just calculate additional vehicle information.
    }

    public VehicleType vehicleType = VehicleType.AIControlledVehicle;   //!< Controls the vehicle type.
    public AIMode aiMode = AIMode.Race;     //!< Controls the AI controller mode.

    public TextAsset[] racingLineFiles;     //!< Array of in-game created text files that store racing lines data.

    [SerializeField]
    protected int _currentRacingLine = 0;     //!< Index of the current racing line used by the AI controller.
    /// <value>Current index of the racing line used by the AI controller.</value>
    /// <summary>Racing line currently selected in the AI controller. If the AI controller doesn't have any racing line assigned, it will return -1.</summary>
    public int currentRacingLine {
        get { return _currentRacingLine; }
        set {
            // Stays -1 when no racing lines are loaded, so the nodes, nodeTree and step getters
            // fall back to null or 0.
            _currentRacingLine = -1;
            if (racingLineInformation != null && racingLineInformation.Count > 0) {
                // Out-of-range indices are clamped rather than rejected. Setting 7 with three
                // lines loaded selects index 2.
                _currentRacingLine = Mathf.Clamp(value, 0, racingLineInformation.Count - 1);
            }

            // Percentages from a different line are not comparable, so the shortcut check and the
            // speed estimates restart from scratch.
            _previousTrackPercentage = -1.0f;
        }
    }

    public CommonParameters commonParameters;   //!< Parameters that characterize the vehicle.
    public PlayerParameters playerParameters;   //!< Parameters corresponding to player input devices.
    public AIParameters aiParameters;       //!< Parameters used by the AI controller intelligence.

    protected List<RacingLineInformation> racingLineInformation;        //!< Racing line reference used for calculating available nodes for driving the vehicle.
    protected Transform transform;          //!< Transform reference.
    protected Rigidbody rigidbody;          //!< RigidBody/PhysX reference.

    protected float timeSinceRaceStart = 0.0f;      //!< Time since race start, used for special pace at the start of the race.
    protected float timeStuck = 0.0f;       //!< Current time stuck, used for respawning.
    protected float timeCrashRecovery = 0.0f;     //!< Current time the AI controller remained in crash situation.
    protected float sweepingAngle = 0.0f;     //!< Sweeping angle for raycast collision avoidance behaviour.
    
    /// <value>Current vehicle speed in kilometers per hour (Km/h).</value>
    /// <summary>Speed of the vehicle in Kilometer per hour (Km/h).</summary>
    public float speed {
        get { return vehicleInformation.currentSpeed; }
    }
    protected float _driftingTime = 0.0f;   //!< Current amount of time the vehicle has been drifting.
    /// <value>Amount of time the vehicle has been drifting.</value>
    /// <summary>Amount of time the vehicle has been drifting.</summary>
    public float driftingTime {
        get { return _driftingTime; }
    }
    protected bool _isOutOfTrack = false;   //!< Flag that controls if the vehicle is currently out of track.
    /// <value>Indicates if the vehicle is currently out of track.</value>
    /// <summary>Flag that indicates if the vehicle is out of track.</summary>
    public bool isOutOfTrack {
        get { return _isOutOfTrack; }
    }

    /// <value>Racing line used by the AI controller.</value>
    /// <summary>Racing line used by the AI controller, if any available. Otherwise it returns null.</summary>
    public BaseRacingLine racingLine {
        get { return _GetRacingLine(currentRacingLine); }
    }

    protected float _racingLineDistance = 0.0f;     //!< Distance in meters to the racing line.
    /// <value>Distance in meters to the racing line.</value>
    /// <summary>Distance in meters to the racing line.</summary>
    public float racingLineDistance {
        get { return _racingLineDistance; }
    }

    protected float _trackPercentage = 0.0f;        //!< Racing line progress of the car using normalized units (from 0.0 to 1.0). For instance, a value of 0.5 means that the vehicle is at middle of the racing line.
    /// <value>Racing line progress of the car using normalized units (from 0.0 to 1.0).</value>
    /// <summary>Racing line progress of the car using normalized units (from 0.0 to 1.0). For instance, a value of 0.5 means that the vehicle is at middle of the racing line.</summary>
    public float trackPercentage {
        get { return _trackPercentage; }
    }

    protected float _previousTrackPercentage = -1.0f;       //!< Racing line progress used for speed prediction of other vehicles.
    protected Vector3 lastPosition = Vector3.zero;    //!< Last vehicle position. Used for measuring vehicle speed.

    public float timeWrongWay { get; protected set; }   //!< Time going opposite to the track direction when respawnOnWrongWay is true.

    [NonSerialized]
    public Vector3 m_externalDestination;     //!< Destination used when the AI controller is driven by an external script.

    protected Collider[] ownColliders = new Collider[0];      //!< Array of child colliders attached to the vehicle.
    protected List<Collider> detectedObstacles = new List<Collider>();   //!< Array of obstacle colliders for collision avoidance.
    protected List<GameObject> racingLineFileObjects = new List<GameObject>();   //!< Objects holding the racing lines loaded from racingLineFiles.

    protected List<RacingLineNode> nodes {
        get {
            if (racingLineInformation != null && currentRacingLine >= 0 && currentRacingLine < racingLineInformation.Count) {
                return racingLineInformation[currentRacingLine].nodes;
            }

            return null;
        }
    }

    protected KDTree nodeTree {
        get {
            if (racingLineInformation != null && currentRacingLine >= 0 && currentRacingLine < racingLineInformation.Count) {
                return racingLineInformation[currentRacingLine].nodeTree;
            }

            return null;
        }
    }

    protected float step {
        get {
            if (racingLineInformation != null && currentRacingLine >= 0 && currentRacingLine < racingLineInformation.Count) {
                return racingLineInformation[currentRacingLine].step;
            }

            return 0.0f;
        }
    }

    protected float trackLength {
        get {
            var rl = racingLine;

            if (rl != null)
            {
                return rl.trackLength;
            }

            return 0.0f;
        }
    }

    protected Vector3 originalPosition;     //!< Original vehicle position (when starting the race). Used for respawning or restarting the vehicle.
    protected Quaternion originalRotation;  //!< Original vehicle roation (when starting the race). Used for respawning or restarting the vehicle.

    protected InputParameters previousInput;            //!< Last input. Used for smoothing output.

    protected float currentDisplacementOffset = 0.0f;     //!< Current displacement offset. Used for smooth transition for avoiding obstacles.
    protected float currentSpeedOffset = 0.0f;                //!< Current speed offset. Used for smooth transition for avoiding obstacles.

    protected VehicleInformation vehicleInformation = new VehicleInformation();   //!< Vehicle information, calculated on every physics cycle by the AI logic.

    /// <summary>
    /// Method for calculating track percentage for a new vehicle position.
    /// </summary>
    /// <param name="position">New vehicle position.</param>
    /// <returns>Track percentage corresponding to new vehicle position.</returns>
    public float CalculateTrackPercentage(Vector3 position) {
        return _CalculateTrackPercentage(position);
    }

    /// <summary>
    /// Method for calculating track percentage for a new vehicle position.
    /// </summary>
    /// <param name="position">New vehicle position.</param>
    /// <param name="velocity">New vehicle velocity, used to prevent cheating due to shortcuts.</param>
    /// <param name="dt">delta-time in seconds.</param>
    /// <returns>Track percentage corresponding to new vehicle position.</returns>
    public float CalculateTrackPercentage(Vector3 position, Vector3 velocity, float dt) {
        return _CalculateTrackPercentage(position, velocity, dt);
    }

    /// <summary>
    /// Draw calculated racing line depending of vehicle physic situation. 
    /// This method can be used when selected the vehicle item or the entire vehicle object.
    /// </summary>
    public void Draw() {
        _Draw();
    }

    /// <summary>
    /// Get number of available racing lines for a specific vehicle.
    /// </summary>
    /// <returns>Number of available racing lines.</returns>
    public int CountRacingLines() {
        return _CountRacingLines();
    }

    /// <summary>
    /// Calculates vehicle output control based on intelligence of AI controller. It updates physic information.
    /// </summary>
    /// <param name="input">Reference to vehicle input.</param>
    public void GetInput(InputParameters input) {
        _GetInput(input);
    }

    /// <summary>
    /// Get racing line for a racing line index if available.
    /// </summary>
    /// <param name="index">The racing line index</param>
    /// <returns>The racing line stored in a index if available, otherwase returns null.</returns>
    public BaseRacingLine GetRacingLine(int index) {
        return _GetRacingLine(index);
    }

    /// <summary>
    /// Returns the index of a specific racing line. If the AI controller doesn't have the racing line, returns -1.
    /// </summary>
    /// <param name="r">Racing line to search.</param>
    /// <returns>Index if the racing line is already in the controller, otherwise -1.</returns>
    public int IndexOfRacingLine(BaseRacingLine r) {
        return _IndexOfRacingLine(r);
    }

    /// <summary>
    /// Initialice the racing line, player's kart, and the property monobehaviour.
    /// </summary>
    /// <param name="r">RigidBody for vehicle's property monobehaviour. Created by Unity to storage the physic integration of player's kart.</param>
    public void Init(Rigidbody r) {
        _Init(r);
    }

    public void AppendRacingLine(BaseRacingLine r) {
        InsertRacingLine(racingLineInformation != null ? racingLineInformation.Count : 0, r);
    }

    /// <summary>
    /// Insert a new racing line in a specific index for a specific vehicle. If the index is not between 0 and CountRacingLines(), it does nothing.
    /// </summary>
    /// <param name="index">Insert index location, must be geater than or equal to zero and less than or equal to CountRacingLines().</param>
    /// <param name="r">Racing line to insert.</param>
    public void InsertRacingLine(int index, BaseRacingLine r) {
        _InsertRacingLine(index, r);
    }

    /// <summary>
    /// Remove a racing line in a specific index for a specific vehicle. If the index is not between 0 (inclusive) and CountRacingLines() (exclusive), it does nothing.
    /// </summary>
    /// <param name="index">Location to remove, must be geater than or equal to zero and less than CountRacingLines().</param>
    public void RemoveRacingLine(int index) {
        _RemoveRacingLine(index);
    }

    /// <summary>
    /// Remove a racing line for a specific vehicle. If the AI controller doesn't have the racing line, it does nothing.
    /// </summary>
    /// <param name="r">Racing line to be removed.</param>
    public void RemoveRacingLine(BaseRacingLine r) {
        _RemoveRacingLine(r);
    }

    /// <summary>
    /// Remove all racing lines that were added to the AI controller.
    /// </summary>
    public void ClearRacingLines() {
        if (racingLineInformation != null) {
            racingLineInformation.Clear();
        }
    }

    /// <summary>
    /// Respawn vehicle using nearest point in racing line calculated using KD-Tree.
    /// </summary>
    public void Respawn() {
        _Respawn();
    }

    /// <summary>
    /// Restart vehicle at the initial position and orientation, cancelling any pending movement.
    /// </summary>
    public void Restart() {
        _Restart();
    }

    /// <summary>
    /// Teleport vehicle at some position and rotation.
    /// </summary>
    /// <param name="position">Position to teleport the vehicle.</param>
    /// <param name="rotation">Rotation to set to the vehicle.</param>
    public void Teleport(Vector3 position, Quaternion rotation) {
        _Teleport(position, rotation, Vector3.zero, Vector3.zero);
    }

    /// <summary>
    /// Teleport vehicle at some position and rotation with desired physics parameters.
    /// </summary>
    /// <param name="position">Position to teleport the vehicle.</param>
    /// <param name="rotation">Rotation to set to the vehicle.</param>
    /// <param name="velocity">Initial velocity vector (meters per second) of the vehicle after teleport.</param>
    /// <param name="angularVelocity">Initial angular velocity vector (radians per second) of the vehicle after teleport.</param>
    public void Teleport(Vector3 position, Quaternion rotation, Vector3 velocity, Vector3 angularVelocity) {
        _Teleport(position, rotation, velocity, angularVelocity);
    }

    protected float _CalculateTrackPercentage(Vector3 position) {
        // Any position (another vehicle, an obstacle) maps to its nearest node: the shortcut check
        // compares against this vehicle's own previous progress, so it applies to its moves only.
        return nodeTree.FindNearest(position) * step;
    }

    protected virtual float _CalculateTrackPercentage(Vector3 position, Vector3 velocity, float dt) {
        // Throws if no racing line is selected, because nodeTree is null then. Callers in this
        // class check nodeTree first.
        int i = nodeTree.FindNearest(position);
        // Node index times step gives the normalized progress. With step 0.001, node 250 maps to
        // 0.25.
        float trackPercentage = i * step;

        // The check is skipped while the previous value is -1 (after a respawn, teleport or line
        // change) and also when it is exactly 0.
        if (_previousTrackPercentage > 0.0f) {
            float deltaTrackPercentage = Mathf.Abs(trackPercentage - _previousTrackPercentage);

            // Shortcuts cheating prevention
            if (!commonParameters.respawn.allowShortcuts &&
                Mathf.Min(deltaTrackPercentage, 1.0f - deltaTrackPercentage) > 0.1f) {
                // A jump of more than a tenth of the lap is replaced by the distance actually
                // travelled. At 30 m/s, dt 0.02 and a 1200 m track, that adds 0.0005.
                trackPercentage = _previousTrackPercentage + (velocity.magnitude * dt / trackLength);
            }
        }

        return trackPercentage;
    }

    protected void CalculateVehicleInformation(RacingLineNode currentNode, Vector3 destinationPosition, float destinationMaxSpeed, Vector3 velocity, float banking, float dt) {
        CalculateVehicleInformation(currentNode.position,
                                    currentNode.rotation,
                                    currentNode.leftBorderPosition,
                                    currentNode.rightBorderPosition,
                                    currentNode.leftWallPosition,
                                    currentNode.rightWallPosition,
                                    destinationPosition, destinationMaxSpeed, velocity, banking, dt);
    }

    protected void CalculateVehicleInformation(Vector3 nodePosition, Quaternion nodeRotation, Vector3 leftBorder, Vector3 rightBorder, Vector3 leftWall, Vector3 rightWall,
        Vector3 destinationPosition, float destinationMaxSpeed, Vector3 velocity, float banking, float dt) {
        vehicleInformation.vehiclePosition = transform.position;
        vehicleInformation.vehicleRotation = transform.rotation;
        vehicleInformation.dt = dt;
        vehicleInformation.banking = banking;
        vehicleInformation.velocity = velocity;
        vehicleInformation.currentNodePosition = nodePosition;
        vehicleInformation.currentNodeRotation = nodeRotation;
        vehicleInformation.destinationPosition = destinationPosition;
        vehicleInformation.destinationMaxSpeed = destinationMaxSpeed;
        vehicleInformation.leftBorderPosition = leftBorder;
        vehicleInformation.rightBorderPosition = rightBorder;
        vehicleInformation.leftWallPosition = leftWall;
        vehicleInformation.rightWallPosition = rightWall;

        // 2D mode projects every point onto the vehicle's height, so slopes and node elevation do
        // not bias distances or steering angles.
        if (!commonParameters.flyingVehicle && commonParameters.distance == CommonParameters.Distance.Distance2D) {
            vehicleInformation.velocity.y = 0.0f;

            vehicleInformation.currentNodePosition.y = vehicleInformation.vehiclePosition.y;
            vehicleInformation.destinationPosition.y = vehicleInformation.vehiclePosition.y;
            vehicleInformation.leftBorderPosition.y = vehicleInformation.vehiclePosition.y;
            vehicleInformation.rightBorderPosition.y = vehicleInformation.vehiclePosition.y;
            vehicleInformation.leftWallPosition.y = vehicleInformation.vehiclePosition.y;
            vehicleInformation.rightWallPosition.y = vehicleInformation.vehiclePosition.y;

            var forward = transform.forward;
            // Only the yaw is kept, so pitching on bumps does not change the steering reference
            // axes.
            vehicleInformation.vehicleRotation = Quaternion.LookRotation(new Vector3(forward.x, 0.0f, forward.z));

            forward = vehicleInformation.currentNodeRotation * Vector3.forward;
            vehicleInformation.currentNodeRotation = Quaternion.LookRotation(new Vector3(forward.x, 0.0f, forward.z));
        }

        vehicleInformation.leftBorderDirection = vehicleInformation.leftBorderPosition - vehicleInformation.currentNodePosition;
        vehicleInformation.rightBorderDirection = vehicleInformation.rightBorderPosition - vehicleInformation.currentNodePosition;
        vehicleInformation.leftWallDirection = vehicleInformation.leftWallPosition - vehicleInformation.currentNodePosition;
        vehicleInformation.rightWallDirection = vehicleInformation.rightWallPosition - vehicleInformation.currentNodePosition;
        vehicleInformation.leftBorderDistance = vehicleInformation.leftBorderDirection.magnitude;
        vehicleInformation.rightBorderDistance = vehicleInformation.rightBorderDirection.magnitude;
        vehicleInformation.leftWallDistance = vehicleInformation.leftWallDirection.magnitude;
        vehicleInformation.rightWallDistance = vehicleInformation.rightWallDirection.magnitude;

        vehicleInformation.forwardDirection = vehicleInformation.vehicleRotation * Vector3.forward;
        vehicleInformation.rightDirection = vehicleInformation.vehicleRotation * Vector3.right;
        vehicleInformation.upwardDirection = vehicleInformation.vehicleRotation * Vector3.up;
        vehicleInformation.currentNodeForward = vehicleInformation.currentNodeRotation * Vector3.forward;
        vehicleInformation.currentNodeUpVector = vehicleInformation.currentNodeRotation * Vector3.up;

        vehicleInformation.targetDirection = vehicleInformation.destinationPosition - vehicleInformation.vehiclePosition;
        // Signed angle around the vehicle's up axis. Its sign gives the steering direction, and a
        // magnitude above 90 means the target is behind.
        vehicleInformation.steeringAngle = MathHelper.GetAngle(vehicleInformation.forwardDirection, vehicleInformation.targetDirection, vehicleInformation.upwardDirection);
        if (commonParameters.flyingVehicle) {
            vehicleInformation.pitchAngle = MathHelper.GetAngle(vehicleInformation.forwardDirection, vehicleInformation.targetDirection, vehicleInformation.rightDirection);
        }

        vehicleInformation.currentNodeDirection = vehicleInformation.currentNodePosition - vehicleInformation.vehiclePosition;
        vehicleInformation.currentNodeDistance = vehicleInformation.currentNodeDirection.magnitude;
        // The sign tells which side of the racing line the vehicle is on: negative means the left
        // border and wall are the relevant ones, positive the right.
        vehicleInformation.currentNodeAngle = MathHelper.GetAngle(vehicleInformation.currentNodeForward, -vehicleInformation.currentNodeDirection, vehicleInformation.currentNodeUpVector);
    }

    protected virtual void CheckOutOfTrack() {
        _racingLineDistance = vehicleInformation.currentNodeDistance;

        // Only the border on the vehicle's own side is tested. An angle of exactly 0 never counts
        // as out of track.
        _isOutOfTrack = vehicleInformation.currentNodeAngle < 0.0f && vehicleInformation.currentNodeDistance > vehicleInformation.leftBorderDistance ||
                        vehicleInformation.currentNodeAngle > 0.0f && vehicleInformation.currentNodeDistance > vehicleInformation.rightBorderDistance;
    }

    protected virtual void CheckRespawn() {
        // Stuck time measurement
        if (commonParameters.respawn.respawnOnStuck &&
            vehicleInformation.currentSpeed < commonParameters.respawn.maxRespawnSpeed / 3.6f) {
            // Accumulates across frames and is reset by any single frame above the speed, so only
            // continuous slowness triggers a respawn.
            timeStuck += vehicleInformation.dt;
        } else {
            timeStuck = 0.0f;
        }

        // Wrong way time measurement
        if (commonParameters.respawn.respawnOnWrongWay &&
            (Mathf.Abs(vehicleInformation.steeringAngle) > 90.0f ||
             commonParameters.flyingVehicle && Mathf.Abs(vehicleInformation.pitchAngle) > 90.0f)) {
            timeWrongWay += vehicleInformation.dt;
        } else {
            timeWrongWay = 0.0f;
        }

        // Stuck and wrong-way respawns apply only to AI-controlled vehicles. Passing the wall, not
        // the border, respawns any vehicle type, but only in Race mode.
        if ((commonParameters.respawn.respawnOnStuck && vehicleType == VehicleType.AIControlledVehicle && timeStuck > commonParameters.respawn.timeStuckTillRespawn) ||
            (commonParameters.respawn.respawnOnWrongWay && vehicleType == VehicleType.AIControlledVehicle && timeWrongWay > commonParameters.respawn.timeWrongWayTillRespawn) ||
            (commonParameters.respawn.respawnOutOfLimits && aiMode == AIMode.Race && (vehicleInformation.currentNodeAngle < 0.0f && vehicleInformation.currentNodeDistance > vehicleInformation.leftWallDistance ||
                           vehicleInformation.currentNodeAngle > 0.0f && vehicleInformation.currentNodeDistance > vehicleInformation.rightWallDistance))) {
            _Respawn();
        }
    }

    protected virtual void CheckSpeedLimiter(InputParameters input) {
        if (commonParameters.speedLimiter != null && commonParameters.speedLimiter.active &&
            vehicleInformation.currentSpeed * 3.6f > commonParameters.speedLimiter.maxSpeed) {
            // Ramps the effect in over activationTime instead of cutting at once. With dt 0.02 and
            // activationTime 0.5, throttle drops and brake rises by 0.04 per frame.
            input.throttle -= (vehicleInformation.dt / commonParameters.speedLimiter.activationTime);
            input.brake += (vehicleInformation.dt / commonParameters.speedLimiter.activationTime);
            input.throttle = Mathf.Clamp01(input.throttle);
            input.brake = Mathf.Clamp01(input.brake);
        }
    }

    protected virtual void _Draw() {
        if (racingLine != null && nodes != null && nodes.Count > 0) {
            Gizmos.color = Color.cyan;

            int count = nodes.Count;
            if (commonParameters.distance == CommonParameters.Distance.Distance3D) {
                for (int i = 0; i < count - 1; i++) {
                    Gizmos.DrawLine(nodes[i].position, nodes[i + 1].position);
                    Gizmos.DrawSphere(nodes[i].position, 0.1f);
                }
            } else {
                // In 2D mode the line is drawn at the vehicle's height so it matches the flattened
                // distances the AI uses.
                Vector3 p0, p1 = nodes[0].position;
                p1.y = vehicleInformation.vehiclePosition.y;
                for (int i = 1; i < count; i++) {
                    p0 = p1;
                    p1 = nodes[i].position;
                    p1.y = vehicleInformation.vehiclePosition.y;
                    Gizmos.DrawLine(p0, p1);
                    Gizmos.DrawSphere(p0, 0.1f);
                }
            }
            Gizmos.color = Color.red;
            Gizmos.DrawLine(vehicleInformation.vehiclePosition, vehicleInformation.destinationPosition);
            Gizmos.DrawSphere(vehicleInformation.destinationPosition, 0.2f);
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(vehicleInformation.vehiclePosition, vehicleInformation.currentNodePosition);
            Gizmos.DrawSphere(vehicleInformation.currentNodePosition, 0.2f);
            Gizmos.color = racingLine.trackColor;

            // Highlights the relevant border from the current node to the destination node.
            int from = nodeTree.FindNearest(vehicleInformation.currentNodePosition);
            int to = nodeTree.FindNearest(vehicleInformation.destinationPosition);
            int forStart = from;
            // If the destination has wrapped past the end of the lap (to < from), the first loop
            // runs to the last node and the second loop covers 0..to.
            int forEnd = to - from >= 0 ? to : nodes.Count - 1;
            for (int i = forStart; i < forEnd; i++) {
                Vector3 p0 = vehicleInformation.currentNodeAngle < 0.0f ? nodes[i].leftBorderPosition : nodes[i].rightBorderPosition;
                Vector3 p1 = vehicleInformation.currentNodeAngle < 0.0f ? nodes[i + 1].leftBorderPosition : nodes[i + 1].rightBorderPosition;
                if (commonParameters.distance == CommonParameters.Distance.Distance2D) {
                    p0.y = vehicleInformation.vehiclePosition.y;
                    p1.y = vehicleInformation.vehiclePosition.y;
                }
                Gizmos.DrawLine(p0, p1);
            }
            // When no wrap occurs, start and end are both to, so this loop draws nothing.
            forStart = to - from >= 0 ? to : 0;
            forEnd = to;
            for (int i = forStart; i < forEnd; i++) {
                Vector3 p0 = vehicleInformation.currentNodeAngle < 0.0f ? nodes[i].leftBorderPosition : nodes[i].rightBorderPosition;
                Vector3 p1 = vehicleInformation.currentNodeAngle < 0.0f ? nodes[i + 1].leftBorderPosition : nodes[i + 1].rightBorderPosition;
                if (commonParameters.distance == CommonParameters.Distance.Distance2D) {
                    p0.y = vehicleInformation.vehiclePosition.y;
                    p1.y = vehicleInformation.vehiclePosition.y;
                }
                Gizmos.DrawLine(p0, p1);
            }
        }
    }

    protected virtual int _CountRacingLines() {
        if (racingLineInformation != null) {
            return racingLineInformation.Count;
        }

        // -1 means the list was never created, which is distinct from 0 (created but empty).
        return -1;
    }

    protected void _GetInput(InputParameters input) {

        // Measure delta time and other physics information
        float dt = Time.deltaTime;
        timeSinceRaceStart += dt;
        // Velocity is measured from transform displacement rather than read from the rigidbody, so
        // teleports between frames show up as very high speeds.
        Vector3 velocity = (transform.position - lastPosition) / dt;
        lastPosition = transform.position;

        // Calculate destination
        BehaviourParameters behaviour = null;
        float trackPercentage = 0.0f;
        if (aiMode == AIMode.Race) { // AI driving on a racing line
            // Without a racing line the input is left exactly as the caller passed it: no speed
            // limiter, respawn or track update.
            if (nodeTree == null) {
                return;
            }

            // Finding target racing line node
            trackPercentage = CalculateTrackPercentage(transform.position, velocity, dt);
            var currentNode = racingLine.GetNode(trackPercentage);
            behaviour = CalculateBehaviourParameters(trackPercentage);
            // lookAhead is a fraction of the lap added to the progress, and it may exceed 1.
            // GetNode receives the unwrapped value.
            float targetPercentage = trackPercentage + behaviour.lookAhead;
            RacingLineNode targetNode = racingLine.GetNode(targetPercentage);
            // Other-kart avoidance runs before border avoidance, so the border check can still
            // pull a displaced target back inside the track.
            targetNode = DoDistanceCollisionAvoidance(currentNode, targetNode);
            targetNode = DoTrackBordersAvoidance(transform.position, currentNode, targetNode, targetPercentage);

            CalculateVehicleInformation(currentNode, targetNode.position, targetNode.maxSpeed, velocity, currentNode.banking, dt);
        } else { // AI driving for external script controller
            if (aiMode == AIMode.External && vehicleType == VehicleType.AIControlledVehicle) {
                behaviour = DefaultBehaviour();

                Vector3 nodePosition = transform.position;
                // During crash recovery the destination also serves as the current node, so the
                // recovery maneuver steers relative to the destination and not to the vehicle
                // itself.
                if (timeCrashRecovery > float.Epsilon) {
                    nodePosition = m_externalDestination;
                }
                CalculateVehicleInformation(nodePosition, transform.rotation, Vector3.zero, Vector3.zero, Vector3.zero,
                    Vector3.zero, m_externalDestination, 10000.0f, velocity, 0.0f, dt);
            }
        }

        // Remain still if the vehicle doesn't play yet
        if (commonParameters.vehicleMode == CommonParameters.VehicleMode.BrakesOn ||
            commonParameters.vehicleMode == CommonParameters.VehicleMode.RevsUp ||
            commonParameters.vehicleMode == CommonParameters.VehicleMode.ControllerOff) {
            input.throttle = 0.0f;
            input.brake = 0.0f;
            input.steering = 0.0f;
            return;
        }

        // Player vehicles get only the speed limiter and the respawn logic. Their input is never
        // overwritten by driving.
        if (vehicleType != VehicleType.PlayerControlledVehicle) {
            // Checking Crash recovery logic
            bool crash = Mathf.Abs(vehicleInformation.steeringAngle) >= 90.0f || commonParameters.flyingVehicle && Mathf.Abs(vehicleInformation.pitchAngle) >= 90.0f;
            // The product of vehicle length and speed acts as a speed-scaled threshold. Above 11.8
            // a large heading error is treated as a normal turn, not a crash.
            bool crashRecoveryActivationLimitReached = commonParameters.vehicleSize.z * vehicleInformation.currentSpeed > 11.8f;

            // If no crash detected, drive normally...
            if ((timeCrashRecovery < float.Epsilon || timeCrashRecovery >= aiParameters.crashRecovery.time) && (!crash || crashRecoveryActivationLimitReached)) {
                // Check crash situation
                timeCrashRecovery = 0.0f;

                Drive(input, behaviour);

                // Border correction is applied after Drive because Drive overwrites throttle,
                // brake and steering outright.
                DoTrackBordersAvoidance(input);

                CheckDrifting(input, behaviour);
            } else { // ... if a crash is detected, then activate the CRASH RECOVERY MANEUVER!!!
                timeCrashRecovery += dt;
                DoCrashRecoveryManeuver(input);
            }

            // Modify input depending of avoidance situation
            DoRaycastCollisionAvoidance(input);

            // Do smooth input
            DoSmoothInput(input);
        }

        // Do speed limit control
        CheckSpeedLimiter(input);

        // Update track percentage and reset respawn timer if needed
        if (aiMode == AIMode.Race) {
            // Updated only after the avoidance code has read both percentages for this frame.
            // Moving this earlier would make the speed estimates compare a frame with itself.
            _previousTrackPercentage = _trackPercentage;
            _trackPercentage = trackPercentage;
        }
        // Respawn is checked before the out-of-track flag, so after a respawn the flag still
        // reflects this frame's pre-respawn data.
        CheckRespawn();
        CheckOutOfTrack();
    }

    protected virtual BaseRacingLine _GetRacingLine(int index) {
        if (racingLineInformation != null && index >= 0 && index < racingLineInformation.Count) {
            return racingLineInformation[index].racingLine;
        }

        return null;
    }

    protected virtual int _IndexOfRacingLine(BaseRacingLine r) {
        if (r != null && racingLineInformation != null) {
            for (int i = 0; i < racingLineInformation.Count; i++) {
                var ri = racingLineInformation[i];

                if (ri != null && ri.racingLine == r) {
                    return i;
                }
            }
        }

        return -1;
    }

    protected virtual void _Init(Rigidbody r) {
        // Initialize references
        rigidbody = r;
        // The vehicle pose comes from the rigidbody's own transform, so the rigidbody must be on
        // the vehicle root.
        transform = r.transform;

        // Storing initial pose for respawning later
        originalPosition = transform.position;
        originalRotation = transform.rotation;
        // Seeding lastPosition avoids a huge velocity on the first frame.
        lastPosition = originalPosition;

        if (racingLineInformation == null) {
            racingLineInformation = new List<RacingLineInformation>();
        }

        // A quarter of the vehicle length is passed to every racing line created here and on
        // insert.
        float nodeSpacing = commonParameters.vehicleSize.z / 4.0f;
        if (racingLineFiles != null && racingLineFiles.Length > 0) {
            // Assigned files replace any lines already added in code. Scene lines are used only
            // when no files are given and the list is empty.
            ClearRacingLines();
            // The objects of the lines an earlier Init (Restart) loaded go first.
            racingLineFileObjects.ForEach(UnityEngine.Object.Destroy);
            racingLineFileObjects.Clear();

            foreach (var file in racingLineFiles) {
                // A new GameObject named after the file is created for every line loaded.
                var line = BaseRacingLine.FromJson(file.text, new GameObject(file.name));
                racingLineFileObjects.Add(line.gameObject);

                racingLineInformation.Add(new RacingLineInformation(line, nodeSpacing));
            }
        } else if (racingLineInformation.Count == 0) {
            // If there isn't any racing line already created, search in scene for them
            var sceneLines = UnityEngine.Object.FindObjectsOfType(typeof(BaseRacingLine)) as BaseRacingLine[];
            foreach (var line in sceneLines) {
                racingLineInformation.Add(new RacingLineInformation(line, nodeSpacing));
            }
        }

        timeStuck = 0.0f;
        timeWrongWay = 0.0f;
        _driftingTime = 0.0f;
        timeSinceRaceStart = 0.0f;

        // The self-assignment runs the setter, which re-clamps the index to the reloaded list and
        // resets the previous percentage.
        currentRacingLine = currentRacingLine;

        // Calculating vehicle colliders
        ownColliders = r.GetComponentsInChildren<Collider>();

        // Calculating obstacle colliders
        detectedObstacles.Clear();
        // - Scene based obstacles (tagged)
        {
            var distanceParameters = aiParameters.collisionAvoidance.distanceParameters;
            // Tagged obstacles are collected once here. Objects tagged or spawned later are not
            // seen until the next Init.
            if (!string.IsNullOrEmpty(distanceParameters.obstaclesTag)) {
                var gameObjects = GameObject.FindGameObjectsWithTag(distanceParameters.obstaclesTag);
                foreach (var go in gameObjects) {
                    if (go.collider != null) {
                        detectedObstacles.Add(go.collider);
                    }
                }
            }
        }
    }

    protected virtual void _InsertRacingLine(int index, BaseRacingLine r)
    {
        if (racingLineInformation == null)
        {
            racingLineInformation = new List<RacingLineInformation>();
        }

        // Add a racing line
        if (r != null && index >= 0 && index <= racingLineInformation.Count)
        {
            float nodeSpacing = commonParameters.vehicleSize.z / 4.0f;
            racingLineInformation.Insert(index, new RacingLineInformation(r, nodeSpacing));
        }
    }

    protected virtual void _RemoveRacingLine(int index) {
        // Remove racing line at index location
        if (racingLineInformation != null && index >= 0 && index < racingLineInformation.Count) {
            racingLineInformation.RemoveAt(index);
        }
    }

    protected virtual void _RemoveRacingLine(BaseRacingLine r) {
        // Remove a racing line
        _RemoveRacingLine(_IndexOfRacingLine(r));
    }

    protected virtual void _Respawn() {
        // Placement is handled by the current game type, not by the nearest-node lookup described
        // on Respawn.
        MELDENEX.GameType.current.SoftRespawn(GetVehicleInterface(rigidbody));

        timeStuck = 0.0f;
        timeWrongWay = 0.0f;

        // Set to -1 so the next frame skips the shortcut check and the speed estimates that
        // compare against stale progress.
        _previousTrackPercentage = -1.0f;
        _trackPercentage = -1.0f;
    }

    protected virtual void _Restart() {
        // The teleport must happen before Init, because Init records the current pose as the new
        // original pose.
        _Teleport(originalPosition, originalRotation, Vector3.zero, Vector3.zero);
        _Init(rigidbody);
    }

    protected virtual void _Teleport(Vector3 position, Quaternion rotation, Vector3 velocity, Vector3 angularVelocity) {
        timeStuck = 0.0f;
        timeWrongWay = 0.0f;

        _previousTrackPercentage = -1.0f;
        _trackPercentage = -1.0f;

        transform.position = position;
        transform.rotation = rotation;
        rigidbody.velocity = velocity;
        rigidbody.angularVelocity = angularVelocity;
        rigidbody.WakeUp();
    }

    protected virtual BehaviourParameters CalculateBehaviourParameters(float trackPercentage) {
        var sector = racingLine.GetSector(trackPercentage);
        // The sector is resolved twice: first at this point to read the look-ahead distance, then
        // across the look-ahead window, so the modifiers describe the track ahead.
        sector = racingLine.GetTrackInformation(trackPercentage, trackPercentage + Mathf.Max(0.0001f, 0.5f * sector.lookAheadDistance * (1.0f + aiParameters.traits.anticipation)));

        BehaviourParameters b = new BehaviourParameters();
        // Traits act around 0. A trait of 0 leaves a factor of 0.5 × modifier, 1 doubles it, and
        // -1 or below yields 0.
        b.grip = Mathf.Max(0.0f, 0.5f * sector.gripModifier * (1.0f + aiParameters.traits.speed));
        b.deceleration = Mathf.Max(0.0f, 0.5f * sector.decelerationModifier * (1.0f + aiParameters.traits.aggressiveness));
        b.lookAhead = Mathf.Max(0.0f, 0.5f * sector.lookAheadDistance * (1.0f + aiParameters.traits.anticipation));
        // Thresholds are stored as sines so CheckDrifting can compare them directly with the sine
        // of the slip angle. 30 degrees becomes 0.5.
        b.driftThrottlingThreshold = Mathf.Max(0.0f, Mathf.Sin(Mathf.Deg2Rad * aiParameters.driftingBehaviour.throttlingThreshold));
        b.driftBrakingThreshold = Mathf.Max(0.0f, Mathf.Sin(Mathf.Deg2Rad * aiParameters.driftingBehaviour.brakingThreshold));
        b.driftCounterSteeringThreshold = Mathf.Max(0.0f, Mathf.Sin(Mathf.Deg2Rad * aiParameters.driftingBehaviour.counterSteeringThreshold));
        b.driftThrottling = Mathf.Max(0.0f, 0.5f * (1.0f + aiParameters.driftingBehaviour.throttle));
        b.driftBraking = Mathf.Max(0.0f, 0.5f * (1.0f + aiParameters.driftingBehaviour.brake));
        b.driftCounterSteering = Mathf.Max(0.0f, 0.5f * (1.0f + aiParameters.driftingBehaviour.counterSteering));
        // Inverse sensibility, capped at 10. Sensibility 1 gives exponent 1, 0.5 gives 1.5, and
        // values near 0 cap at 5.5.
        b.steeringExponent = Mathf.Max(0.0f, 0.5f * (1.0f + Mathf.Clamp((1.0f / aiParameters.traits.steeringSensibility), 0.0f, 10.0f)));
        b.pitchExponent = Mathf.Max(0.0f, 0.5f * (1.0f + Mathf.Clamp((1.0f / aiParameters.traits.pitchSensibility), 0.0f, 10.0f)));

        // Special behaviour at the beginning of the race
        if (aiParameters.raceStart != null && aiParameters.raceStart.enabled && timeSinceRaceStart < aiParameters.raceStart.duration) {
            // t goes from 0 at the start to 1 at the end of the duration, blending from the
            // race-start values to the normal trait values.
            float t = Mathf.InverseLerp(0.0f, aiParameters.raceStart.duration, timeSinceRaceStart);
            b.grip = Mathf.Lerp(Mathf.Max(0.0f, 0.5f * sector.gripModifier * (1.0f + aiParameters.raceStart.speed)), b.grip, t);
            b.deceleration = Mathf.Lerp(Mathf.Max(0.0f, 0.5f * sector.decelerationModifier * (1.0f + aiParameters.raceStart.aggressiveness)), b.deceleration, t);
            b.lookAhead = Mathf.Lerp(Mathf.Max(0.0f, 0.5f * sector.lookAheadDistance * (1.0f + aiParameters.raceStart.anticipation)), b.lookAhead, t);
            b.steeringExponent = Mathf.Lerp(Mathf.Max(0.0f, 0.5f * (1.0f + Mathf.Clamp((1.0f / aiParameters.raceStart.steeringSensibility), 0.0f, 10.0f))), b.steeringExponent, t);
            b.pitchExponent = Mathf.Lerp(Mathf.Max(0.0f, 0.5f * (1.0f + Mathf.Clamp((1.0f / aiParameters.raceStart.pitchSensibility), 0.0f, 10.0f))), b.pitchExponent, t);
        }

        return b;
    }

    protected BehaviourParameters DefaultBehaviour() {
        BehaviourParameters b = new BehaviourParameters();
        // Same formulas as CalculateBehaviourParameters, without sector modifiers, because
        // External mode has no racing line to read them from.
        b.grip = Mathf.Max(0.0f, 0.5f * (1.0f + aiParameters.traits.speed));
        b.deceleration = Mathf.Max(0.0f, 0.5f * (1.0f + aiParameters.traits.aggressiveness));
        b.lookAhead = Mathf.Max(0.0f, 0.5f * (1.0f + aiParameters.traits.anticipation));
        b.driftThrottlingThreshold = Mathf.Max(0.0f, Mathf.Sin(Mathf.Deg2Rad * aiParameters.driftingBehaviour.throttlingThreshold));
        b.driftBrakingThreshold = Mathf.Max(0.0f, Mathf.Sin(Mathf.Deg2Rad * aiParameters.driftingBehaviour.brakingThreshold));
        b.driftCounterSteeringThreshold = Mathf.Max(0.0f, Mathf.Sin(Mathf.Deg2Rad * aiParameters.driftingBehaviour.counterSteeringThreshold));
        b.driftThrottling = Mathf.Max(0.0f, 0.5f * (1.0f + aiParameters.driftingBehaviour.throttle));
        b.driftBraking = Mathf.Max(0.0f, 0.5f * (1.0f + aiParameters.driftingBehaviour.brake));
        b.driftCounterSteering = Mathf.Max(0.0f, 0.5f * (1.0f + aiParameters.driftingBehaviour.counterSteering));
        b.steeringExponent = Mathf.Max(0.0f, 0.5f * (1.0f + Mathf.Clamp((1.0f / aiParameters.traits.steeringSensibility), 0.0f, 10.0f)));
        b.pitchExponent = Mathf.Max(0.0f, 0.5f * (1.0f + Mathf.Clamp((1.0f / aiParameters.traits.pitchSensibility), 0.0f, 10.0f)));

        return b;
    }

    protected virtual void CheckDrifting(InputParameters input, BehaviourParameters behaviour) {
        if (aiParameters.driftingBehaviour.active) {
            // Drift handling starts only above 11.8 and so after the crash threshold.
            if (commonParameters.vehicleSize.z * vehicleInformation.currentSpeed > 17.7f) {
                // Sine of the slip angle between heading and velocity. Its sign gives the slide
                // direction, which is also the counter-steer direction.
                float slipSine = Mathf.Sin(Mathf.Deg2Rad * MathHelper.GetAngle(vehicleInformation.forwardDirection, vehicleInformation.velocity, vehicleInformation.upwardDirection));
                float absSlipSine = Mathf.Abs(slipSine);
                if (absSlipSine > behaviour.driftThrottlingThreshold) {
                    // Throttle is capped, not set. With the default drifting throttle of 0,
                    // driftThrottling is 0.5 and the cap is 0.75.
                    input.throttle = Mathf.Min(input.throttle, 0.5f + 0.5f * Mathf.Abs(1.0f - behaviour.driftThrottling));
                }
                if (absSlipSine > behaviour.driftBrakingThreshold) {
                    input.brake = Mathf.Max(input.brake, 0.5f * Mathf.Abs(behaviour.driftBraking));
                }
                if (absSlipSine > behaviour.driftCounterSteeringThreshold) {
                    // Counter-steer is added without clamping. DoRaycastCollisionAvoidance clamps
                    // it afterwards.
                    input.steering += behaviour.driftCounterSteering * slipSine;
                }
                // The drift timer runs while any one of the three thresholds is exceeded.
                if (absSlipSine > behaviour.driftThrottlingThreshold || absSlipSine > behaviour.driftBrakingThreshold || absSlipSine > behaviour.driftCounterSteeringThreshold) {
                    _driftingTime += vehicleInformation.dt;
                } else {
                    _driftingTime = 0.0f;
                }
            } else {
                _driftingTime = 0.0f;
            }
        } else {
            _driftingTime = 0.0f;
        }
    }

    protected virtual void DoCrashRecoveryManeuver(InputParameters input)
    {
        float forwardDeltaAngle = Mathf.Abs(MathHelper.GetAngle(vehicleInformation.forwardDirection, vehicleInformation.currentNodeDirection, vehicleInformation.upwardDirection));
        float upwardDeltaAngle = Mathf.Abs(MathHelper.GetAngle(vehicleInformation.forwardDirection, vehicleInformation.currentNodeDirection, vehicleInformation.rightDirection));

        // Apply kart control based on CrashRecovery
        input.steering = Mathf.Sign(aiParameters.crashRecovery.angle - forwardDeltaAngle) * Mathf.Sign(vehicleInformation.steeringAngle) * aiParameters.crashRecovery.steering;
        input.pitch = Mathf.Sign(aiParameters.crashRecovery.angle - upwardDeltaAngle) * Mathf.Sign(vehicleInformation.pitchAngle) * aiParameters.crashRecovery.steering;

        // Near the node direction the vehicle drives forward. Otherwise the throttle and brake
        // roles swap.
        if (forwardDeltaAngle < aiParameters.crashRecovery.angle)
        {
            input.throttle = aiParameters.crashRecovery.throttle;
            // The brake is set to 1 minus the configured value, so a configured 1 means no braking
            // here.
            input.brake = 1.0f - aiParameters.crashRecovery.brake;
        }
        else
        {
            input.throttle = 1.0f - aiParameters.crashRecovery.brake;
            input.brake = aiParameters.crashRecovery.throttle;
        }
    }

    protected virtual RacingLineNode DoDistanceCollisionAvoidance(RacingLineNode currentNode, RacingLineNode targetNode) {
        var ca = aiParameters.collisionAvoidance;

        if (ca.method == CollisionAvoidanceParameters.AvoidanceMethod.Both || ca.method == CollisionAvoidanceParameters.AvoidanceMethod.Distances) {

            var distanceParameters = ca.distanceParameters;

            // Lateral offsets are compared in the same units GetDisplacement returns. The clamp
            // below treats them as fractions between 0.1 and 0.9.
            float currentDisplacement = currentNode.GetDisplacement(rigidbody.position);
            float targetDisplacement = targetNode.GetNodeDisplacement();

            float desiredOffset = 0.0f;
            float maxSpeed = targetNode.maxSpeed;
            // The inspector values are scaled here: safety distance by 5, overtaking by 0.3,
            // defending by 0.1.
            float safetyDistance = distanceParameters.safetyDistanceBetweenCars * 5.0f;
            float overtakingSteeringOffset = distanceParameters.overtakingSteeringOffset * 0.3f;
            float overtakingSpeedBonus = distanceParameters.overtakingSpeedBonus * 0.3f;
            float defendingSteeringOffset = distanceParameters.defendingSteeringOffset * 0.1f;
            float defendingSpeedBonus = distanceParameters.defendingSpeedBonus * 0.1f;
            // steerReaction is the displacement change allowed per second. A larger safety
            // distance makes lateral moves slower.
            float steerReaction = distanceParameters.steeringReaction / safetyDistance;

            // Find displacement of our vehicle
            float ownRate = 0.0f;
            if (_previousTrackPercentage >= 0.0f) {
                // Own progress rate in laps per second. It stays 0 until two valid percentages
                // exist.
                ownRate = (_trackPercentage - _previousTrackPercentage) / vehicleInformation.dt;
            }
            // The look-ahead window for reacting to others is at least 3 × safety distance ×
            // (vehicle length × 3.27), even when stationary.
            float reactionDistance = 3.0f * safetyDistance * Mathf.Max(ownRate, commonParameters.vehicleSize.z * 3.27f);

            foreach (var vi in BaseCheckpointManager.instance.GetVehicles())
            {
                if (vi != null && vi.GetGameObject().active)
                {
                    var other = vi.GetProRacingAI();

                    if (other != null)
                    {
                        if (this != other) {
                            // Calculate distance and apply modification based on displacement
                            float deltaTrackPercentage = other.trackPercentage - trackPercentage;
                            // Wraps the gap into -0.5..0.5 so a kart just across the finish line
                            // counts as just ahead, not most of a lap behind.
                            if (deltaTrackPercentage < -0.5f) {
                                deltaTrackPercentage = 1.0f + deltaTrackPercentage;
                            }
                            if (deltaTrackPercentage > 0.5f) {
                                deltaTrackPercentage = -1.0f + deltaTrackPercentage;
                            }

                            // Half the sum of both lengths, as a lap fraction. Karts whose centers
                            // are closer than this count as alongside (gap 0), and larger gaps are
                            // shortened by it.
                            float deltaPercentage = 0.5f * (commonParameters.vehicleSize.z + other.commonParameters.vehicleSize.z) / racingLine.trackLength;
                            if (Mathf.Abs(deltaTrackPercentage) < deltaPercentage) {
                                deltaTrackPercentage = 0.0f;
                            } else {
                                deltaTrackPercentage -= Mathf.Sign(deltaTrackPercentage) * deltaPercentage;
                            }

                            // Find displacement of other vehicle
                            float otherRate = 0.0f;
                            if (other._previousTrackPercentage >= 0.0f) {
                                otherRate = (other._trackPercentage - other._previousTrackPercentage) / other.vehicleInformation.dt;
                            }

                            // Calculate time-to-position for each vehicle
                            float timeToReach = deltaTrackPercentage / (ownRate - otherRate);

                            RacingLineNode otherNode;
                            float otherDisplacement;
                            if (other.rigidbody != null) {
                                // A kart without a rigidbody is placed at its starting pose.
                                otherNode = nodes[nodeTree.FindNearest(other.rigidbody.position)];
                                otherDisplacement = otherNode.GetDisplacement(other.rigidbody.position);
                            } else {
                                otherNode = nodes[nodeTree.FindNearest(other.originalPosition)];
                                otherDisplacement = otherNode.GetDisplacement(other.originalPosition);
                            }
                            float displacementDelta = Mathf.Abs(otherDisplacement - targetDisplacement);
                            if (deltaTrackPercentage >= 0.0f) { // Check if the other vehicle is in front of us
                                // Needed separation is the offset plus half the combined widths,
                                // divided by the local track width.
                                float overtakingDisplacement = overtakingSteeringOffset + 0.5f / otherNode.trackWidth * (commonParameters.vehicleSize.x + other.commonParameters.vehicleSize.x);
                                if (deltaTrackPercentage < reactionDistance) { // If the other vehicle is close enough to us... adjust displacement for steering accordingly
                                    // The push grows linearly from 0 at the edge of
                                    // reactionDistance to its full amount at a gap of 0.
                                    float shift = Mathf.Lerp(0.0f, overtakingDisplacement, Mathf.InverseLerp(reactionDistance, 0.0f, deltaTrackPercentage));
                                    if (displacementDelta <= shift) {
                                        // A kart ahead that is near the low edge (below 0.25), or
                                        // below our target or current offset, pushes us toward
                                        // higher values. Otherwise it pushes us lower.
                                        if (otherDisplacement < 0.25f || otherDisplacement < targetDisplacement || otherDisplacement < currentDisplacement) {
                                            desiredOffset += shift;
                                        } else {
                                            desiredOffset -= shift;
                                        }
                                    }
                                }

                                if (timeToReach >= 0.0f && timeToReach < safetyDistance) { // Adjust speed for preventing collision by modifying node maxSpeed
                                    float speedCap = targetNode.maxSpeed;
                                    if (displacementDelta < overtakingDisplacement) {
                                        // When lined up behind, the speed is set to the other
                                        // kart's rate plus the gap closed over safetyDistance,
                                        // converted to track units through trackLength.
                                        speedCap = trackLength * (otherRate + deltaTrackPercentage / safetyDistance);
                                    } else {
                                        speedCap *= (1.0f + overtakingSpeedBonus);
                                    }
                                    maxSpeed = Mathf.Min(maxSpeed, speedCap);
                                }
                            } else {
                                // The defending offset is reduced by the combined half-widths, so
                                // it is often negative, which means give way.
                                float defendingDisplacement = defendingSteeringOffset - 0.5f / otherNode.trackWidth * (commonParameters.vehicleSize.x + other.commonParameters.vehicleSize.x);
                                deltaTrackPercentage = Mathf.Abs(deltaTrackPercentage);
                                if (deltaTrackPercentage < reactionDistance) {
                                    float shift;
                                    if (defendingDisplacement > 0.0f) {
                                        // A positive defense first moves over as the chaser enters
                                        // the outer tenth of the window, then slides back to -0.5×
                                        // as the gap closes.
                                        if (deltaTrackPercentage > reactionDistance * 0.9f) {
                                            shift = Mathf.Lerp(0.0f, defendingDisplacement, Mathf.InverseLerp(reactionDistance, reactionDistance * 0.9f, deltaTrackPercentage));
                                        } else {
                                            shift = Mathf.Lerp(defendingDisplacement, -0.5f * defendingDisplacement, Mathf.InverseLerp(reactionDistance * 0.9f, 0.0f, deltaTrackPercentage));
                                        }
                                    } else {
                                        shift = Mathf.Lerp(0.0f, defendingDisplacement, Mathf.InverseLerp(reactionDistance, 0.0f, deltaTrackPercentage));
                                    }
                                    // Moves toward the chaser's side to block it, or away from it
                                    // when shift is negative.
                                    if (otherDisplacement < currentDisplacement) {
                                        desiredOffset -= shift;
                                    } else {
                                        desiredOffset += shift;
                                    }
                                }

                                if (timeToReach >= 0.0f && timeToReach < safetyDistance) {
                                    float speedCap = targetNode.maxSpeed;
                                    if (displacementDelta < defendingDisplacement) {
                                        speedCap *= (1.0f + defendingSpeedBonus);
                                    }
                                    maxSpeed = Mathf.Min(maxSpeed, speedCap);
                                }
                            }
                        }
                    }
                }
            }

            // Also consider obstacle colliders (tagged)
            foreach (var obstacle in detectedObstacles)
            {
                if (obstacle != null && obstacle.gameObject.active)
                {
                    // Calculate distance and apply modification based on displacement
                    float obstacleTrackPercentage = CalculateTrackPercentage(obstacle.bounds.center);
                    float deltaTrackPercentage = obstacleTrackPercentage - trackPercentage;
                    if (deltaTrackPercentage < -0.5f) {
                        deltaTrackPercentage = 1.0f + deltaTrackPercentage;
                    }
                    if (deltaTrackPercentage > 0.5f) {
                        deltaTrackPercentage = -1.0f + deltaTrackPercentage;
                    }

                    // Obstacle size is its bounding radius divided by the average track width.
                    float obstacleSize = obstacle.bounds.extents.magnitude / racingLine.averageTrackWidth;
                    float deltaPercentage = (0.5f * commonParameters.vehicleSize.z + obstacleSize) / racingLine.trackLength;
                    if (Mathf.Abs(deltaTrackPercentage) < deltaPercentage) {
                        deltaTrackPercentage = 0.0f;
                    } else {
                        deltaTrackPercentage -= Mathf.Sign(deltaTrackPercentage) * deltaPercentage;
                    }

                    // Find displacement of other vehicle
                    float otherRate = 0.0f;
                    if (obstacle.rigidbody != null) {
                        // A moving obstacle's rate comes from its position one frame ahead.
                        float otherTrackPercentage = CalculateTrackPercentage(obstacle.bounds.center + obstacle.rigidbody.velocity * vehicleInformation.dt);
                        otherRate = (otherTrackPercentage - obstacleTrackPercentage) / vehicleInformation.dt;
                    }

                    // Calculate time-to-position for each vehicle
                    float timeToReach = deltaTrackPercentage / (ownRate - otherRate);

                    RacingLineNode otherNode = nodes[nodeTree.FindNearest(obstacle.bounds.center)];
                    float otherDisplacement = otherNode.GetDisplacement(obstacle.bounds.center);
                    float displacementDelta = Mathf.Abs(otherDisplacement - targetDisplacement);
                    if (deltaTrackPercentage >= 0.0f) { // Check if the other vehicle is in front of us
                        // Obstacles are only avoided when ahead; no defending logic applies to
                        // them.
                        float overtakingDisplacement = overtakingSteeringOffset + obstacleSize + 0.5f * commonParameters.vehicleSize.x;
                        if (deltaTrackPercentage < reactionDistance) { // If the other vehicle is close enough to us... adjust displacement for steering accordingly
                            float shift = Mathf.Lerp(0.0f, overtakingDisplacement, Mathf.InverseLerp(reactionDistance, 0.0f, deltaTrackPercentage));
                            if (displacementDelta <= shift) {
                                if (otherDisplacement < 0.25f || otherDisplacement < targetDisplacement || otherDisplacement < currentDisplacement) {
                                    desiredOffset += shift;
                                } else {
                                    desiredOffset -= shift;
                                }
                            }
                        }

                        if (timeToReach >= 0.0f && timeToReach < safetyDistance) { // Adjust speed for preventing collision by modifying node maxSpeed
                            float speedCap = targetNode.maxSpeed;
                            if (displacementDelta < overtakingDisplacement) {
                                speedCap = trackLength * (otherRate + deltaTrackPercentage / safetyDistance);
                            } else {
                                speedCap *= (1.0f + overtakingSpeedBonus);
                            }
                            maxSpeed = Mathf.Min(maxSpeed, speedCap);
                        }
                    }
                }
            }

            // The offset moves toward desiredOffset by at most steerReaction × dt per frame and stops exactly
            // at desiredOffset without overshooting.
            if (currentDisplacementOffset > desiredOffset) {
                currentDisplacementOffset -= steerReaction * vehicleInformation.dt;
                if (currentDisplacementOffset < desiredOffset) {
                    currentDisplacementOffset = desiredOffset;
                }
            } else
            if (currentDisplacementOffset < desiredOffset) {
                currentDisplacementOffset += steerReaction * vehicleInformation.dt;
                if (currentDisplacementOffset > desiredOffset) {
                    currentDisplacementOffset = desiredOffset;
                }
            }
            // The target always stays between 0.1 and 0.9, away from the track edges, whatever the
            // avoidance asks for.
            targetDisplacement = Mathf.Clamp(targetDisplacement + currentDisplacementOffset, 0.1f, 0.9f);
            targetNode = targetNode.GetDisplacedNode(targetDisplacement);

            // The speed cap travels on the returned node. With this avoidance method disabled, the
            // target keeps its own maxSpeed.
            targetNode.maxSpeed = maxSpeed;
        }

        return targetNode;
    }

    protected virtual RacingLineNode DoTrackBordersAvoidance(Vector3 position, RacingLineNode currentNode, RacingLineNode targetNode, float targetPercentage) {
        if (!aiParameters.trackBordersAvoidance.active) {
            return targetNode;
        }

        // Only the flattened 2D geometry below is supported. 3D tracks skip border avoidance
        // entirely.
        if (commonParameters.distance == CommonParameters.Distance.Distance3D) {
            return targetNode;
        }

        Vector3 targetDirection = targetNode.position - position;
        Vector3 origin = vehicleInformation.currentNodeAngle < 0.0f ? currentNode.leftBorderPosition : currentNode.rightBorderPosition;

        // Border tangent from a central difference of ±0.0001 around the progress. Only its
        // direction is used.
        Vector3 currentNodeBorder = (vehicleInformation.currentNodeAngle < 0.0f ? 
            (racingLine.InterpolateLeftBorderPosition(trackPercentage + 0.0001f) - racingLine.InterpolateLeftBorderPosition(trackPercentage - 0.0001f)) : 
            (racingLine.InterpolateRightBorderPosition(trackPercentage + 0.0001f) - racingLine.InterpolateRightBorderPosition(trackPercentage - 0.0001f))).normalized;

        if (commonParameters.distance == CommonParameters.Distance.Distance2D) {
            targetDirection.y = 0.0f;
            origin.y = position.y;
            currentNodeBorder.y = 0.0f;
        }

        // Same out-of-track test as CheckOutOfTrack, using this frame's data.
        if (vehicleInformation.currentNodeAngle < 0.0f && vehicleInformation.currentNodeDistance > vehicleInformation.leftBorderDistance ||
            vehicleInformation.currentNodeAngle > 0.0f && vehicleInformation.currentNodeDistance > vehicleInformation.rightBorderDistance) { // This is the situation we're out of limits
            // When outside, the target is projected onto the border direction, giving a point
            // moving parallel to the border. It is then re-snapped to the nearest node.
            Vector3 parallelTarget = position + Vector3.Project(targetDirection, currentNodeBorder);
            int i = nodeTree.FindNearest(parallelTarget);
            var newNode = nodes[i];
            float displacement = newNode.GetDisplacement(parallelTarget);
            var newTargetNode = newNode.GetDisplacedNode(displacement);
            return newTargetNode;
        } else { // Not out of limits, could cut the corner?
            // A target on the opposite side of the border from the vehicle cannot cut this corner.
            if (Mathf.Sign(MathHelper.GetAngle(currentNodeBorder, targetDirection, vehicleInformation.upwardDirection)) != Mathf.Sign(vehicleInformation.currentNodeAngle)) {
                return targetNode;
            }

            Vector3 dest = vehicleInformation.currentNodeAngle < 0.0f ? racingLine.GetNode(targetPercentage).leftBorderPosition : racingLine.GetNode(targetPercentage).rightBorderPosition;
            Vector3 destNodeBorder = (vehicleInformation.currentNodeAngle < 0.0f ?
                (racingLine.InterpolateLeftBorderPosition(targetPercentage + 0.0001f) - racingLine.InterpolateLeftBorderPosition(targetPercentage - 0.0001f)) : 
                (racingLine.InterpolateRightBorderPosition(targetPercentage + 0.0001f) - racingLine.InterpolateRightBorderPosition(targetPercentage - 0.0001f))).normalized;

            if (commonParameters.distance == CommonParameters.Distance.Distance2D) {
                dest.y = position.y;
                destNodeBorder.y = 0.0f;
            }

            Vector3 deltaBorder = currentNodeBorder - destNodeBorder;
            // Near-parallel borders (a straight) have no usable intersection point, so the target
            // is kept.
            if (deltaBorder.sqrMagnitude < 0.00001f) {
                return targetNode;
            }

            // Transform our problem to 2D space
            Quaternion toOriginSpace = Quaternion.LookRotation(vehicleInformation.currentNodeAngle < 0.0f ? Vector3.left : Vector3.right);
            Vector3 currentNodeBorderLocal = toOriginSpace * currentNodeBorder;
            Vector3 destinationNodeBorderLocal = toOriginSpace * destNodeBorder;
            Vector3 normal = Vector3.Cross(currentNodeBorderLocal, destinationNodeBorderLocal);

            // Intersects the current border line with the destination border line in the rotated
            // frame. The length is measured along the current border from origin.
            float intersectionLength = Vector3.Dot(Vector3.Cross(dest - origin, destinationNodeBorderLocal), normal) / normal.sqrMagnitude;
            var intersection = origin + intersectionLength * currentNodeBorderLocal;
            var targetPoint = position + Vector3.Project(intersection - position, targetDirection);

            float intersectionDistance = Vector3.Distance(targetPoint, intersection);
            // The target line passes closer to the corner point than the corner's own distance
            // from the border origin, so the target is pushed out to that distance.
            if (intersectionDistance < intersectionLength) { // We are trying to cut the corner, we must modify the target to prevent this...
                var newTargetPoint = intersection + (targetPoint - intersection).normalized * intersectionLength;

                // Check if the modification of the target point doesn't cause the car to go in other direction, invert the target direction!
                var correctedTarget = position + (newTargetPoint - position).normalized * targetDirection.magnitude;

                float angle = MathHelper.GetAngle(vehicleInformation.forwardDirection, targetDirection, vehicleInformation.upwardDirection);
                float newAngle = MathHelper.GetAngle(vehicleInformation.forwardDirection, correctedTarget - position, vehicleInformation.upwardDirection);
                // If the correction would flip the turn direction, the vehicle aims straight ahead
                // at the same range instead.
                if (Mathf.Sign(angle) != Mathf.Sign(newAngle)) {
                    correctedTarget = position + vehicleInformation.forwardDirection * targetDirection.magnitude;
                }

                int i = nodeTree.FindNearest(correctedTarget);
                var newNode = nodes[i];
                float displacement = newNode.GetDisplacement(correctedTarget);
                var newTargetNode = newNode.GetDisplacedNode(displacement);
                return newTargetNode;
            }

            return targetNode;
        }
    }

    protected virtual void DoRaycastCollisionAvoidance(InputParameters input) {
        var ca = aiParameters.collisionAvoidance;

        if (ca.method == CollisionAvoidanceParameters.AvoidanceMethod.Both || ca.method == CollisionAvoidanceParameters.AvoidanceMethod.Raycasts) {
            var p = ca.raycastParameters;

            // Raycast collision avoidance: We calculate a tangent line for our path from the closest node of the racing line to detect when our vehicle is going to collide with a wall
            float raycastCount = p.raycastCount;
            // The sweep angle is split evenly between rays, and the sweep shifts every ray by up
            // to one slice over raycastSweepTime. A 60 degree sweep with 6 rays gives 10 degree
            // slices.
            float raycastAngle = p.raycastSweepAngle / raycastCount; // Angle range for each raycast
            float raycastDelta = 0.01f;     // Maximum number of steps
            if (p.raycastSweepTime > 0.01f) { // Going to complete the sweeping in this time
                raycastDelta = raycastAngle / p.raycastSweepTime;
            }
            // Each hit contributes in proportion to its slice. A 10 degree slice weighs 10/180.
            float raycastInput = raycastAngle / 180.0f;  // Input strength
            // Length times speed, the same measure used for the crash and drift thresholds.
            float lengthTimesSpeed = commonParameters.vehicleSize.z * vehicleInformation.currentSpeed;
            sweepingAngle += raycastDelta * vehicleInformation.dt;
            // Keeps the sweep offset within one slice, so rays stay inside the sweep arc.
            while (sweepingAngle > raycastAngle) {
                sweepingAngle -= raycastAngle;
            }
            while (sweepingAngle < 0.0f) {
                sweepingAngle += raycastAngle;
            }

            // Raycast origin
            Vector3 origin = vehicleInformation.vehiclePosition + vehicleInformation.vehicleRotation * p.raycastOffset;

            // Calculate collider ignore list
            Dictionary<Collider, int> layers = new Dictionary<Collider, int>();
            foreach (var oc in ownColliders) {
                layers.Add(oc, oc.gameObject.layer);
                // Layer 2 is Unity's Ignore Raycast layer. The vehicle's own colliders are hidden
                // for the casts and restored afterwards.
                oc.gameObject.layer = 2; // Temporary assign the collider to ignore layer
            }

            // Raycast loop
            for (int i = 0; i < p.raycastCount; i++) {
                float angle = (sweepingAngle + i * raycastAngle) - 0.5f * p.raycastSweepAngle;
                // Rays rotate around world up from transform.forward, which is not the flattened
                // heading.
                Vector3 destination = origin + Quaternion.Euler(0.0f, angle, 0.0f) * transform.forward * p.raycastMaxDistance;
                if (p.raycastIgnoreSlope) {
                    destination.y = origin.y;
                }
                Vector3 direction = (destination - origin).normalized;
                // Perform raycast
                LayerMask targets = p.otherVehiclesLayers | p.otherObstaclesLayers;
                RaycastHit hit;
                // A radius of 0 or less uses thin rays, and any larger radius uses sphere casts.
                if ((p.raycastRadius <= float.Epsilon && Physics.Raycast(origin, direction, out hit, p.raycastMaxDistance, targets)) ||
                    (p.raycastRadius > float.Epsilon && Physics.SphereCast(origin, p.raycastRadius, direction, out hit, p.raycastMaxDistance, targets))) {
                    // Found collision
                    Debug.DrawLine(origin, hit.point, Color.red);

                    // Calculate throttle, brake and steering values depending on distance to hit
                    float distance = Vector3.Distance(origin, hit.point);
                    // Calculate angle to hit
                    float side = Vector3.Dot(vehicleInformation.rightDirection, direction);
                    float front = Vector3.Dot(vehicleInformation.forwardDirection, direction);
                    float absSide = Mathf.Abs(side);
                    float absFront = Mathf.Abs(front);
                    RaycastCollisionAvoidanceBehaviour frontBehaviour, sideBehaviour;
                    // Hits on other-vehicle layers use the vehicle profiles. Anything else in the
                    // mask uses the obstacle profiles.
                    if (((1 << hit.transform.gameObject.layer) & p.otherVehiclesLayers) != 0) { // Check if the raycast hit a vehicle or an obstacle
                        if (front > 0.0f) {
                            frontBehaviour = p.frontVehicles;
                        } else {
                            frontBehaviour = p.rearVehicles;
                        }
                        sideBehaviour = p.sideVehicles;
                    } else {
                        if (front > 0.0f) {
                            frontBehaviour = p.frontObstacles;
                        } else {
                            frontBehaviour = p.rearObstacles;
                        }
                        sideBehaviour = p.sideObstacles;
                    }
                    // Front situation
                    float throttle = absFront * (distance <= frontBehaviour.minDistance ? frontBehaviour.minDistanceThrottle : (distance > frontBehaviour.maxDistance ? 0.0f : Mathf.Lerp(frontBehaviour.minDistanceThrottle, frontBehaviour.maxDistanceThrottle, Mathf.InverseLerp(frontBehaviour.minDistance, frontBehaviour.maxDistance, distance)))) +
                        absSide * (distance <= sideBehaviour.minDistance ? sideBehaviour.minDistanceThrottle : (distance > sideBehaviour.maxDistance ? 0.0f : Mathf.Lerp(sideBehaviour.minDistanceThrottle, sideBehaviour.maxDistanceThrottle, Mathf.InverseLerp(sideBehaviour.minDistance, sideBehaviour.maxDistance, distance))));
                    float brake = absFront * (distance <= frontBehaviour.minDistance ? frontBehaviour.minDistanceBrake : (distance > frontBehaviour.maxDistance ? 0.0f : Mathf.Lerp(frontBehaviour.minDistanceBrake, frontBehaviour.maxDistanceBrake, Mathf.InverseLerp(frontBehaviour.minDistance, frontBehaviour.maxDistance, distance)))) +
                        absSide * (distance <= sideBehaviour.minDistance ? sideBehaviour.minDistanceBrake : (distance > sideBehaviour.maxDistance ? 0.0f : Mathf.Lerp(sideBehaviour.minDistanceBrake, sideBehaviour.maxDistanceBrake, Mathf.InverseLerp(sideBehaviour.minDistance, sideBehaviour.maxDistance, distance))));
                    // Front steering uses only the side sign, while side steering scales with the
                    // signed side component.
                    float steering = Mathf.Sign(side) * absFront * (distance <= frontBehaviour.minDistance ? frontBehaviour.minDistanceSteer : (distance > frontBehaviour.maxDistance ? 0.0f : Mathf.Lerp(frontBehaviour.minDistanceSteer, frontBehaviour.maxDistanceSteer, Mathf.InverseLerp(frontBehaviour.minDistance, frontBehaviour.maxDistance, distance)))) +
                        side * (distance <= sideBehaviour.minDistance ? sideBehaviour.minDistanceSteer : (distance > sideBehaviour.maxDistance ? 0.0f : Mathf.Lerp(sideBehaviour.minDistanceSteer, sideBehaviour.maxDistanceSteer, Mathf.InverseLerp(sideBehaviour.minDistance, sideBehaviour.maxDistance, distance))));
                    throttle *= raycastInput;
                    brake *= raycastInput;
                    steering *= raycastInput;

                    // Under 1.18 the correction is ignored. It reaches full strength at 2.36 on
                    // the same scale.
                    input.throttle += (lengthTimesSpeed >= 1.18f ? Mathf.Lerp(0.5f * throttle, throttle, Mathf.InverseLerp(0.0f, 2.36f, lengthTimesSpeed)) : 0.0f);
                    input.brake += (lengthTimesSpeed >= 1.18f ? Mathf.Lerp(0.5f * brake, brake, Mathf.InverseLerp(0.0f, 2.36f, lengthTimesSpeed)) : 0.0f);
                    // Subtracted so a hit on the right steers left.
                    input.steering -= steering;
                } else {
                    // No collision detected
                    Debug.DrawLine(origin, destination, Color.yellow);
                }
            }

            // Recover layers
            foreach (var oc in ownColliders) {
                oc.gameObject.layer = layers[oc];
            }
        }

        // Check input limits
        input.throttle = Mathf.Clamp01(input.throttle);
        input.brake = Mathf.Clamp01(input.brake);
        input.steering = Mathf.Clamp(input.steering, -1.0f, 1.0f);
    }

    protected virtual void DoSmoothInput(InputParameters input) {
        if (aiParameters.traits.smoothOutput &&
            !Mathf.Approximately(aiParameters.traits.smoothingFactor, 0.0f) &&
            commonParameters.vehicleSize.z * vehicleInformation.currentSpeed > 2.36f) {
            // The first active frame only seeds the history, so smoothing starts on the next
            // frame.
            if (previousInput == null) {
                previousInput = new InputParameters();
            } else {
                // Time constant k = 0.01 / factor. Factor 1 gives k 0.01, so with dt 0.02, t ≈
                // 0.67 of the way to the new input each frame.
                float k = 0.01f / Mathf.Clamp(aiParameters.traits.smoothingFactor, 0.01f, 100.0f);
                float t = vehicleInformation.dt / (k + vehicleInformation.dt);
                input.throttle = previousInput.throttle + t * (input.throttle - previousInput.throttle);
                input.brake = previousInput.brake + t * (input.brake - previousInput.brake);
                input.steering = previousInput.steering + t * (input.steering - previousInput.steering);
                input.pitch = previousInput.pitch + t * (input.pitch - previousInput.pitch);
            }

            previousInput.throttle = input.throttle;
            previousInput.brake = input.brake;
            previousInput.steering = input.steering;
            previousInput.pitch = input.pitch;
        } else {
            // Dropping the history makes smoothing restart cleanly after slow driving or after
            // being switched off.
            previousInput = null;
        }
    }

    protected virtual void DoTrackBordersAvoidance(InputParameters input) {
        // Border correction starts only once the vehicle is further from its node than its own
        // width.
        if (aiParameters.trackBordersAvoidance.active && vehicleInformation.currentNodeDistance > commonParameters.vehicleSize.x) {
            float throttle = 0.1f * aiParameters.trackBordersAvoidance.throttle;
            float brake = 0.1f * aiParameters.trackBordersAvoidance.brake;
            float steering = aiParameters.trackBordersAvoidance.steering;
            // Threshold values from 0 to 10 move the start from the border inward. 2 starts at 80%
            // of the border distance.
            float threshold = Mathf.Clamp01(1.0f - 0.1f * aiParameters.trackBordersAvoidance.threshold);
            if (vehicleInformation.currentNodeAngle < 0.0f && vehicleInformation.currentNodeDistance > vehicleInformation.leftBorderDistance * threshold) {
                // Scales from 0 at the threshold to 1 at the wall. The brake is multiplied, so a
                // zero brake stays zero.
                float t = Mathf.InverseLerp(vehicleInformation.leftBorderDistance * threshold, vehicleInformation.leftWallDistance, vehicleInformation.currentNodeDistance);
                input.throttle *= Mathf.Lerp(1.0f, 1.0f - throttle, t);
                input.brake *= Mathf.Lerp(1.0f, 1.0f + brake, t);
                // Steering is positive on the left side and negative on the right.
                input.steering += Mathf.Lerp(0.0f, steering, t);
            } else if (vehicleInformation.currentNodeAngle > 0.0f && vehicleInformation.currentNodeDistance > vehicleInformation.rightBorderDistance * threshold) {
                float t = Mathf.InverseLerp(vehicleInformation.rightBorderDistance * threshold, vehicleInformation.rightWallDistance, vehicleInformation.currentNodeDistance);
                input.throttle *= Mathf.Lerp(1.0f, 1.0f - throttle, t);
                input.brake *= Mathf.Lerp(1.0f, 1.0f + brake, t);
                input.steering -= Mathf.Lerp(0.0f, steering, t);
            }
        }
    }

    protected virtual void Drive(InputParameters input, BehaviourParameters behaviour) {
        float steeringSign = Mathf.Sign(vehicleInformation.steeringAngle);
        float pitchSign = Mathf.Sign(vehicleInformation.pitchAngle);
        float gravity = Physics.gravity.magnitude;
        float maxSpeed = MathHelper.GetMaxSpeed(vehicleInformation.vehiclePosition, vehicleInformation.vehicleRotation, vehicleInformation.destinationPosition, vehicleInformation.destinationMaxSpeed, behaviour.grip, behaviour.deceleration, gravity, vehicleInformation.banking);
        float steeringCircleRadius = MathHelper.GetCircleRadius(vehicleInformation.vehiclePosition, vehicleInformation.vehicleRotation, vehicleInformation.destinationPosition);
        float maxSpeedCircleRadius = MathHelper.GetCircleRadius(vehicleInformation.currentSpeed, behaviour.grip, gravity, vehicleInformation.banking);
        // Speed bands around the allowed speed. With maxSpeed 20: full throttle below 18, throttle
        // fades to 0 by 21, brake ramps to full by 22.
        float maxThrottleSpeed = 0.9f * maxSpeed;
        float maxNeutralSpeed = 1.05f * maxSpeed;
        float maxBrakeSpeed = 1.1f * maxSpeed;
        if (vehicleInformation.currentSpeed < maxThrottleSpeed) {
            input.throttle = 1.0f;
            input.brake = 0.0f;
        } else if (vehicleInformation.currentSpeed >= maxThrottleSpeed && vehicleInformation.currentSpeed < maxNeutralSpeed) {
            input.brake = 0.0f;
            input.throttle = Mathf.Lerp(1.0f, 0.0f, Mathf.InverseLerp(maxThrottleSpeed, maxNeutralSpeed, vehicleInformation.currentSpeed));
        } else if (vehicleInformation.currentSpeed >= maxNeutralSpeed && vehicleInformation.currentSpeed < maxBrakeSpeed) {
            input.throttle = 0.0f;
            input.brake = Mathf.Lerp(0.0f, 1.0f, Mathf.InverseLerp(maxNeutralSpeed, maxBrakeSpeed, vehicleInformation.currentSpeed));
        } else {
            input.throttle = 0.0f;
            input.brake = 1.0f;
        }
        // Full lock when the turn needed is tighter than the grip-limited circle. Otherwise
        // steering follows sin(angle) to the exponent, so an exponent above 1 makes small errors
        // gentler.
        if (maxSpeedCircleRadius > steeringCircleRadius) {
            input.steering = steeringSign;
        } else {
            input.steering = steeringSign * Mathf.Pow(Mathf.Abs(Mathf.Sin(vehicleInformation.steeringAngle * Mathf.Deg2Rad)), behaviour.steeringExponent);
        }
        if (commonParameters.flyingVehicle) {
            float pitchCircleRadius = MathHelper.GetCircleRadius(vehicleInformation.vehiclePosition, vehicleInformation.vehicleRotation * Quaternion.Euler(0.0f, 0.0f, 90.0f), vehicleInformation.destinationPosition);
            if (maxSpeedCircleRadius > pitchCircleRadius) {
                input.pitch = pitchSign;
            } else {
                input.pitch = pitchSign * Mathf.Pow(Mathf.Abs(Mathf.Sin(vehicleInformation.pitchAngle * Mathf.Deg2Rad)), 0.5f * behaviour.pitchExponent);
            }
        }
        // Moving backwards reverses the steering effect, so the signs are flipped.
        if (Vector3.Dot(vehicleInformation.velocity, vehicleInformation.forwardDirection) < 0.0f) {
            input.steering = -input.steering;
            input.pitch = -input.pitch;
        }
    }

    protected virtual void ProcessPlayerInput(InputParameters input) {
        // Check dispositive
        if (Input.acceleration != Vector3.zero) { // Mobile devices... tilt input
            playerParameters.mobileDevices.GetPlayerInput(out input.throttle, out input.brake, out input.steering, out input.pitch, out input.handbrake);
        } else if (commonParameters.flyingVehicle) { // Flying vehicles input
            playerParameters.flyingVehicle.GetPlayerInput(out input.throttle, out input.brake, out input.steering, out input.pitch, out input.handbrake);
        } else {
            playerParameters.wheeledVehicle.GetPlayerInput(out input.throttle, out input.brake, out input.steering, out input.pitch, out input.handbrake);
        }

        // 2D lock
        if (!commonParameters.flyingVehicle) {
            // Non-flying vehicles never use pitch.
            input.pitch = 0.0f;
        }
    }

    /// <summary>
    /// Find a vehicle interface inside the scene.
    /// </summary>
    /// <returns>Vehicle interface if found, otherwise returns null.</returns>
    public static VehicleInterface FindVehicle() {
        // Find RigidBodies
        var rbs = UnityEngine.Object.FindObjectsOfType(typeof(Rigidbody)) as Rigidbody[];
        foreach (var rb in rbs) {
            var iv = GetVehicleInterface(rb);

            if (iv != null) {
                return iv;
            }
        }

        return null;
    }

    /// <summary>
    /// Find all vehicle interfaces inside the scene.
    /// </summary>
    /// <returns>List of vehicles found inside the scene.</returns>
    public static List<VehicleInterface> FindVehicles() {
        var vehicles = new List<VehicleInterface>();

        // Find RigidBodies
        var rbs = UnityEngine.Object.FindObjectsOfType(typeof(Rigidbody)) as Rigidbody[];
        foreach (var rb in rbs) {
            var iv = GetVehicleInterface(rb);

            if (iv != null) {
                vehicles.Add(iv);
            }
        }

        return vehicles;
    }

    /// <summary>
    /// Get AI controller object attached to a rigidbody object.
    /// </summary>
    /// <param name="rigidbody">Rigidbody object to retrieve vehicle interface from.</param>
    /// <returns>AI controller hold by rigidbody associated vehicle interface if found, otherwise returns null.</returns>
    public static ProRacingAI GetProRacingAI(Rigidbody rigidbody) {
        var iv = GetVehicleInterface(rigidbody);

        if (iv != null) {
            return iv.GetProRacingAI();
        }

        return null;
    }

    /// <summary>
    /// Get vehicle interface object attached to a rigidbody object.
    /// </summary>
    /// <param name="rigidbody">Rigidbody object to retrieve vehicle interface from.</param>
    /// <returns>Vehicle interface object hold by rigidbody if found, otherwise returns null.</returns>
    public static VehicleInterface GetVehicleInterface(Rigidbody rigidbody) {
        if (rigidbody != null) {
            // Find a vehicle interface on rigidbody
            var components = rigidbody.GetComponents<Component>();
            // The first component implementing the interface wins.
            foreach (var c in components) {
                var iv = c as VehicleInterface;
                if (iv != null) {
                    return iv;
                }
            }
        }

        return null;
    }
}
