/*
 * Tracks a race for a set of vehicles: it builds or adopts trigger colliders as checkpoints,
 * records the Time.fixedTime at which each vehicle crosses each checkpoint in order, and derives
 * lap, sector and total times, positions and laps down from those timestamps. Crossings, pit lane
 * entries and exits and race starts come in through the Register methods. These update a
 * per-vehicle RaceInformation record and the overall best holders, then notify listeners through
 * SendMessage-based EventCallbacks. Start must run SetCheckpointColliders before vehicles are
 * added, because each vehicle's per-sector best list and the overall best-sector list are sized to
 * the checkpoint count at that moment. One instance is kept: the first to wake becomes the shared
 * instance, and the getter creates one on demand unless the application is quitting.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BaseCheckpointManager : MonoBehaviour
{
    /// <summary>
    /// Shared manager read through instance; set by the first manager to wake or by Init.
    /// </summary>
    private static BaseCheckpointManager _instance;

    /// <summary>
    /// Set once the application quits, so the instance getter stops building a fresh manager object
    /// during teardown.
    /// </summary>
    private static bool isShuttingDown = false;

    /// <summary>
    /// Returns the shared manager, creating one through Init when none exists; once quitting has
    /// begun it can return null.
    /// </summary>
    public static BaseCheckpointManager instance
    {
        get
        {
            if (_instance == null)
            {
                Init();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Adds a component by the type name "CheckpointManager" to a new object named by goName; the
    /// cast yields null if that component is not a BaseCheckpointManager. Does nothing after quit
    /// has begun.
    /// </summary>
    private static void Init()
    {
        if (!isShuttingDown)
        {
            if (_instance != null)
            {
                Destroy(_instance.gameObject);
            }

            _instance = new GameObject(goName).AddComponent("CheckpointManager") as BaseCheckpointManager;
        }
    }

    protected void Awake()
    {
        _Awake();
    }

    protected void _Awake()
    {
        // Background loading runs at a lower thread priority, so it takes less time from the
        // running game.
        Application.backgroundLoadingPriority = ThreadPriority.BelowNormal;

        // The first manager to wake becomes the shared instance; a later one destroys the game
        // object of every manager not on the instance's object, its own included.
        if (_instance == null)
        {
            _instance = this;
        }
        else
        {
            foreach (BaseCheckpointManager m in GameObject.FindObjectsOfType(typeof(BaseCheckpointManager)))
            {
                if (_instance.gameObject != m.gameObject)
                {
                    Destroy(m.gameObject);
                }
            }
        }
    }

    protected void OnApplicationQuit()
    {
        _OnApplicationQuit();
    }

    protected void _OnApplicationQuit()
    {
        isShuttingDown = true;
    }

    protected void Start()
    {
        _Start();
    }

    protected void _Start()
    {
        // Checkpoints come first: the vehicles added next size their per-sector best lists from
        // checkpoints.Count, and generation may also create startTimeCollider, so that field is
        // tested only afterwards.
        SetCheckpointColliders();

        _SearchVehicles();

        if (startTimeCollider != null)
        {
            SetStartTimeCollider();
        }
        else
        {
            // With no start line, every vehicle starts the race now; otherwise a start time stays
            // null until RegisterStartOfRace sets it, and until then the vehicle's crossings and
            // pit calls are ignored.
            foreach (VehicleInterface v in vehicles)
            {
                info[v].startTime = Time.fixedTime;
            }
        }
    }

    /// <summary>
    /// How SetCheckpointColliders obtains checkpoints: the list as assigned; checkpoints spaced
    /// evenly along a racing line taken from racingLineFile or from the line set or found in the
    /// scene; or the racing line's own nodes flagged as checkpoints. CheckpointList falls back to
    /// even spacing along the set or found line when the list is empty.
    /// </summary>
    public enum CheckpointGeneration
    {
        CheckpointList,
        GenerateFromFile,
        GenerateFromRacingLine,
        ReadFromFile,
        ReadFromRacingLine
    }

    public CheckpointGeneration checkpointGeneration;

    /// <summary>
    /// Optional start line; when null, race timing starts in Start for every vehicle.
    /// </summary>
    public Collider startTimeCollider;

    public BaseRacingLine racingLine;

    public TextAsset racingLineFile;

    /// <summary>
    /// Builds a start collider at the racing line's first node, but only when no startTimeCollider
    /// is assigned and checkpoints are being rebuilt.
    /// </summary>
    public bool generateStartTimeCollider = false;

    /// <summary>
    /// Checkpoint i closes sector i, so a collider's position in this list is its sector index, and
    /// the last one closes the lap.
    /// </summary>
    public List<Collider> checkpoints = new List<Collider>();

    /// <summary>
    /// Race length; a vehicle whose current lap reaches this value has finished, and further
    /// crossings and pit calls for it are ignored.
    /// </summary>
    public int laps = 3;

    /// <summary>
    /// Count of generated checkpoints; raised to 3 on a closed racing line and to 1 on an open one
    /// when lower.
    /// </summary>
    public int numberOfCheckpoints = 3;

    /// <summary>
    /// Box height and depth along the track for generated checkpoints and the start line; the box
    /// width comes from the wall distances at each node.
    /// </summary>
    public float colliderHeight = 10;

    public float colliderWidth = 0.5f;

    protected List<VehicleInterface> vehicles = new List<VehicleInterface>();

    /// <summary>
    /// Per-vehicle record. laps[l][s] holds the time checkpoint s was crossed on lap l, so a lap is
    /// complete when its list has checkpoints.Count entries. Example with 3 checkpoints:
    /// [[12,20,31],[40]] means lap 0 is done and the car has closed sector 0 of lap 1.
    /// </summary>
    protected Dictionary<VehicleInterface, RaceInformation> info = new Dictionary<VehicleInterface, RaceInformation>();

    /// <summary>
    /// Holder of the fastest lap. Its time is not stored here; it is re-read through the holder's
    /// personalBestLap.
    /// </summary>
    protected VehicleInterface absoluteBestLapVehicle;

    /// <summary>
    /// One slot per checkpoint, null until someone completes that sector; rebuilt in
    /// SetCheckpointColliders.
    /// </summary>
    protected List<VehicleInterface> absoluteBestSectorVehicles;

    static private string goName = "CheckpointManager";

    /// <summary>
    /// Each callback, when set, receives a SendMessage carrying the matching event object; see
    /// InvokeEventCallback.
    /// </summary>
    public EventCallback checkpointReachedEvent;

    public EventCallback checkpointMissedEvent;

    public EventCallback lapCompletedEvent;

    public EventCallback pitInEvent;

    public EventCallback pitOutEvent;

    public EventCallback pitStopStartEvent;

    public EventCallback pitStopCompletedEvent;

    public EventCallback raceStartEvent;

    public EventCallback raceCompletedEvent;

    public EventCallback raceEndEvent;

    /// <summary>
    /// The public methods below forward to the underscore versions, which hold the logic.
    /// </summary>
    public void AddVehicle(VehicleInterface v)
    {
        _AddVehicle(v);
    }

    public void CancelPitStop(VehicleInterface vehicle)
    {
        _CancelPitStop(vehicle);
    }

    public float? GetAbsoluteBestLapTime()
    {
        return _GetAbsoluteBestLapTime();
    }

    public VehicleInterface GetAbsoluteBestLapVehicle()
    {
        return _GetAbsoluteBestLapVehicle();
    }

    public float? GetAbsoluteBestSectorTime(int sector)
    {
        return _GetAbsoluteBestSectorTime(sector);
    }

    public VehicleInterface GetAbsoluteBestSectorVehicle(int sector)
    {
        return _GetAbsoluteBestSectorVehicle(sector);
    }

    public VehicleInterface[] GetAccurateClasification()
    {
        return _GetAccurateClasification();
    }

    public VehicleInterface[] GetClasification(IComparer<RaceInformation> comparer)
    {
        return _GetClasification(comparer);
    }

    public VehicleInterface[] GetClasification(Comparison<RaceInformation> comparison)
    {
        return _GetClasification(comparison);
    }

    public int GetCurrentLap(VehicleInterface car)
    {
        return _GetCurrentLap(car);
    }

    public VehicleInterface[] GetFastClasification()
    {
        return _GetFastClasification();
    }

    public int GetLapsDown(VehicleInterface car)
    {
        return _GetLapsDown(car);
    }

    public float? GetLapStartTime(VehicleInterface car, int lap)
    {
        return _GetLapStartTime(car, lap);
    }

    public float? GetLapTime(VehicleInterface car, int lap)
    {
        return _GetLapTime(car, lap);
    }

    public int GetLastCompletedLap(VehicleInterface car)
    {
        return _GetLastCompletedLap(car);
    }

    public int GetLastCompletedSector(VehicleInterface car)
    {
        return _GetLastCompletedSector(car);
    }

    public float? GetPersonalBestLapTime(VehicleInterface car)
    {
        return _GetPersonalBestLapTime(car);
    }

    public int GetPersonalBestLap(VehicleInterface car)
    {
        return _GetPersonalBestLap(car);
    }

    public float? GetPersonalBestSectorTime(VehicleInterface car, int sector)
    {
        return _GetPersonalBestSectorTime(car, sector);
    }

    public int GetPersonalBestSectorLap(VehicleInterface car, int sector)
    {
        return _GetPersonalBestSectorLap(car, sector);
    }

    public bool IsLappedCar(VehicleInterface car)
    {
        return _IsLappedCar(car);
    }

    public int GetVehicleAccuratePosition(VehicleInterface car)
    {
        return _GetVehicleAccuratePosition(car);
    }

    public int GetVehicleFastPosition(VehicleInterface car)
    {
        return _GetVehicleFastPosition(car);
    }

    public int GetVehiclePosition(VehicleInterface car, IComparer<RaceInformation> comparer)
    {
        return _GetVehiclePosition(car, comparer);
    }

    public VehicleInterface[] GetVehicles()
    {
        return _GetVehicles();
    }

    public float? GetSectorStartTime(VehicleInterface car, int lap, int sector)
    {
        return _GetSectorStartTime(car, lap, sector);
    }

    public float? GetSectorTime(VehicleInterface car, int lap, int sector)
    {
        return _GetSectorTime(car, lap, sector);
    }

    public float? GetStartTime(VehicleInterface car)
    {
        return _GetStartTime(car);
    }

    public float? GetTotalTime(VehicleInterface car)
    {
        return _GetTotalTime(car);
    }

    public float? GetTotalTime(VehicleInterface car, int lap)
    {
        return _GetTotalTime(car, lap);
    }

    public float? GetTotalTime(VehicleInterface car, int lap, int sector)
    {
        return _GetTotalTime(car, lap, sector);
    }

    public void PlanPitStop(VehicleInterface vehicle, PitStopType pitStopType)
    {
        _PlanPitStop(vehicle, pitStopType);
    }

    public void RegisterCheckpoint(VehicleInterface car, Collider checkpoint)
    {
        _RegisterCheckpoint(car, checkpoint);
    }

    public void RegisterPitIn(VehicleInterface car)
    {
        _RegisterPitIn(car);
    }

    public void RegisterPitOut(VehicleInterface car)
    {
        _RegisterPitOut(car);
    }

    public void RegisterPitStopStart(VehicleInterface car, bool stopAndGo)
    {
        _RegisterPitStopStart(car);
    }

    public void RegisterPitStopEnd(VehicleInterface car)
    {
        _RegisterPitStopEnd(car);
    }

    public void RegisterStartOfRace(VehicleInterface car, float time)
    {
        _RegisterStartOfRace(car, time);
    }

    public void RemoveVehicle(VehicleInterface v)
    {
        _RemoveVehicle(v);
    }

    public void Reset()
    {
        _Reset();
    }

    public void SearchVehicles()
    {
        _SearchVehicles();
    }

    /// <summary>
    /// Clears a planned stop only for a tracked vehicle that has started and not finished.
    /// </summary>
    protected void _CancelPitStop(VehicleInterface car)
    {
        if (car != null && vehicles.Contains(car))
        {
            RaceInformation raceInformation = info[car];
            float? startTime = raceInformation.startTime;

            if (startTime == null)
            {
                return;
            }

            int currentLap = _GetCurrentLap(car);

            if (currentLap >= laps)
            {
                return;
            }

            raceInformation.plannedPitStop = PitStopType.None;
        }
    }

    protected float? _GetAbsoluteBestLapTime()
    {
        // The fastest lap time is re-read from the holder's personal best lap, so it is null until
        // some vehicle completes a lap.
        VehicleInterface car = _GetAbsoluteBestLapVehicle();

        float? lapTime = null;
        if (car != null)
        {
            lapTime = _GetLapTime(car, _GetPersonalBestLap(car));
        }
        return lapTime;
    }

    protected VehicleInterface _GetAbsoluteBestLapVehicle()
    {
        return absoluteBestLapVehicle;
    }

    protected float? _GetAbsoluteBestSectorTime(int sector)
    {
        VehicleInterface car = _GetAbsoluteBestSectorVehicle(sector);

        float? sectorTime = null;
        if (car != null)
        {
            sectorTime = _GetSectorTime(car, _GetPersonalBestSectorLap(car, sector), sector);
        }
        return sectorTime;
    }

    /// <summary>
    /// sector must lie between 0 and checkpoints.Count - 1; any other value makes the list indexer
    /// throw.
    /// </summary>
    protected VehicleInterface _GetAbsoluteBestSectorVehicle(int sector)
    {
        return absoluteBestSectorVehicles[sector];
    }

    protected VehicleInterface[] _GetAccurateClasification()
    {
        return _GetClasification(new RaceInformationAccurateComparer());
    }

    protected VehicleInterface[] _GetFastClasification()
    {
        return _GetClasification(new RaceInformationFastComparer());
    }

    /// <summary>
    /// Wraps the comparer in a Comparison so both overloads share one sort.
    /// </summary>
    protected VehicleInterface[] _GetClasification(IComparer<RaceInformation> comparer)
    {
        return _GetClasification(delegate(RaceInformation i1, RaceInformation i2)
        {
            return comparer.Compare(i1, i2);
        });
    }

    protected VehicleInterface[] _GetClasification(Comparison<RaceInformation> comparison)
    {
        // Sorts a copy of the records, so the stored dictionary is untouched; records without a
        // vehicle are skipped, and element 0 is treated as the leader by _GetLapsDown.
        List<RaceInformation> sorted = new List<RaceInformation>(info.Values);
        sorted.Sort(comparison);

        List<VehicleInterface> classification = new List<VehicleInterface>();
        foreach (RaceInformation r in sorted)
        {
            if (r != null && r.vehicle != null)
            {
                classification.Add(r.vehicle);
            }
        }

        return classification.ToArray();
    }

    /// <summary>
    /// Laps are zero-based: with no completed lap this gives 0, and a car that has not started also
    /// gets 0 because its last completed lap is -1.
    /// </summary>
    protected int _GetCurrentLap(VehicleInterface car)
    {
        return _GetLastCompletedLap(car) + 1;
    }

    /// <summary>
    /// Counts whole laps the car trails the leader of the accurate classification; 0 for the leader
    /// or any car on the leader's lap, and -1 when the classification is empty.
    /// </summary>
    protected int _GetLapsDown(VehicleInterface car)
    {
        VehicleInterface[] classification = _GetAccurateClasification();

        if (classification.Length > 0)
        {
            VehicleInterface leader = classification[0];

            if (car == leader)
            {
                return 0;
            }
            int leaderLap = _GetCurrentLap(leader);
            int leaderLastSector = _GetLastCompletedSector(leader);
            // A lap whose last sector is complete counts as finished, so the lap number is lowered
            // to compare the two cars on the same lap they last closed. Example: 3 checkpoints,
            // sector 2 means the lap is full.
            if (leaderLastSector == checkpoints.Count - 1)
            {
                leaderLap--;
            }

            // Example with 3 checkpoints: the leader is on lap 3 with sector 1 closed, the car on
            // lap 1 with sector 2 closed; lapsDown is 3 - 1 = 2, then drops to 1 because the car
            // is further round its lap.
            int lap = _GetCurrentLap(car);
            int lastSector = _GetLastCompletedSector(car);
            if (lastSector == checkpoints.Count - 1)
            {
                lap--;
            }

            if (lap >= leaderLap)
            {
                return 0;
            }

            int lapsDown = leaderLap - lap;

            // A car further round its own lap than the leader has not yet lost the full
            // difference; at the same sector, the race times of the two crossings decide instead.
            if (lastSector > leaderLastSector)
            {
                lapsDown--;
            }
            else if (lastSector == leaderLastSector)
            {
                float? leaderTime = _GetTotalTime(leader, leaderLap, leaderLastSector);
                float? time = _GetTotalTime(car, lap, lastSector);

                if (time != null && leaderTime != null && time.Value < leaderTime.Value)
                {
                    lapsDown--;
                }
            }
            return lapsDown;
        }

        // IsLappedCar treats this -1 as not lapped.
        return -1;
    }

    /// <summary>
    /// Lap n starts at the crossing that closed lap n - 1, and lap 0 at startTime; the current,
    /// unfinished lap is allowed. Example: start 5, lap 0 closed at 47, so lap 1 starts at 47.
    /// </summary>
    protected float? _GetLapStartTime(VehicleInterface car, int lap)
    {
        float? time = null;

        if (info.ContainsKey(car))
        {
            RaceInformation raceInformation = info[car];

            float? startTime = raceInformation.startTime;
            if (startTime != null && lap >= 0 && lap <= _GetCurrentLap(car))
            {
                int lastSectorIndex = checkpoints.Count - 1;

                if (lap == 0)
                {
                    time = raceInformation.startTime;
                }
                else
                {
                    time = raceInformation.laps[lap - 1][lastSectorIndex];
                }
            }
        }

        return time;
    }

    /// <summary>
    /// Only completed laps have a time: the lap's last crossing minus the previous lap's last
    /// crossing, or minus startTime for lap 0. Example: start 5, lap 0 closes at 47 and lap 1 at
    /// 86, so lap 1 takes 39. A lap of -1 gives null, which is how best-lap queries answer before
    /// any lap is done.
    /// </summary>
    protected float? _GetLapTime(VehicleInterface car, int lap)
    {
        float? time = null;

        if (info.ContainsKey(car))
        {
            RaceInformation raceInformation = info[car];

            float? startTime = raceInformation.startTime;
            if (startTime != null && lap >= 0 && lap <= _GetLastCompletedLap(car))
            {
                int lastSectorIndex = checkpoints.Count - 1;

                if (lap == 0)
                {
                    time = raceInformation.laps[lap][lastSectorIndex] - raceInformation.startTime;
                }
                else
                {
                    time = raceInformation.laps[lap][lastSectorIndex] - raceInformation.laps[lap - 1][lastSectorIndex];
                }
            }
        }

        return time;
    }

    /// <summary>
    /// -1 before the start or before the first lap closes; a partial newest lap is left out of the
    /// count.
    /// </summary>
    protected int _GetLastCompletedLap(VehicleInterface car)
    {
        int lap = -1;

        if (info.ContainsKey(car))
        {
            RaceInformation r = info[car];
            float? startTime = r.startTime;

            if (startTime != null)
            {
                lap = r.laps.Count - 1;
                // Only the newest lap can be partial, so one decrement is enough.
                if (lap >= 0 && r.laps[lap].Count < checkpoints.Count)
                {
                    lap--;
                }
            }
        }

        return lap;
    }

    /// <summary>
    /// Index of the newest crossed checkpoint in the newest lap, so right after a lap closes it is
    /// the last index; -1 before any crossing.
    /// </summary>
    protected int _GetLastCompletedSector(VehicleInterface car)
    {
        int sector = -1;

        if (info.ContainsKey(car))
        {
            RaceInformation r = info[car];
            float? startTime = r.startTime;

            if (startTime != null)
            {
                int lap = r.laps.Count - 1;

                if (lap >= 0)
                {
                    sector = r.laps[lap].Count - 1;
                }
            }
        }

        return sector;
    }

    protected float? _GetPersonalBestLapTime(VehicleInterface car)
    {
        return _GetLapTime(car, _GetPersonalBestLap(car));
    }

    /// <summary>
    /// Lap index of the car's fastest lap; -1 for an unknown car, before the start, or before any
    /// completed lap.
    /// </summary>
    protected int _GetPersonalBestLap(VehicleInterface car)
    {
        if (info.ContainsKey(car))
        {
            RaceInformation raceInformation = info[car];

            float? startTime = raceInformation.startTime;
            if (startTime != null)
            {
                return info[car].personalBestLap;
            }
        }
        return -1;
    }

    protected float? _GetPersonalBestSectorTime(VehicleInterface car, int sector)
    {
        return _GetSectorTime(car, _GetPersonalBestSectorLap(car, sector), sector);
    }

    /// <summary>
    /// Lap in which the car set its fastest time for this sector; -1 when the sector is out of
    /// range, the car has not started, or no time is set yet.
    /// </summary>
    protected int _GetPersonalBestSectorLap(VehicleInterface car, int sector)
    {
        if (info.ContainsKey(car))
        {
            RaceInformation raceInformation = info[car];

            float? startTime = raceInformation.startTime;
            if (startTime != null && checkpoints != null && sector >= 0 && sector < checkpoints.Count)
            {
                return info[car].personalBestSectors[sector];
            }
        }
        return -1;
    }

    protected bool _IsLappedCar(VehicleInterface car)
    {
        return _GetLapsDown(car) > 0;
    }

    /// <summary>
    /// Positions are zero-based indexes into the classification; -1 when the car is not found.
    /// </summary>
    public int _GetVehicleAccuratePosition(VehicleInterface car)
    {
        return _GetVehiclePosition(car, new RaceInformationAccurateComparer());
    }

    public int _GetVehicleFastPosition(VehicleInterface car)
    {
        return _GetVehiclePosition(car, new RaceInformationFastComparer());
    }

    public int _GetVehiclePosition(VehicleInterface car, IComparer<RaceInformation> comparer)
    {
        VehicleInterface[] classification = _GetClasification(comparer);
        for (int i = 0; i < classification.Length; i++)
        {
            if (classification[i].Equals(car))
            {
                return i;
            }
        }
        return -1;
    }

    public VehicleInterface[] _GetVehicles()
    {
        return vehicles.ToArray();
    }

    /// <summary>
    /// Answers only once the sector's closing crossing is recorded. Sector 0 starts at the previous
    /// lap's last crossing, or at startTime on lap 0; later sectors start at the previous
    /// checkpoint's crossing.
    /// </summary>
    protected float? _GetSectorStartTime(VehicleInterface car, int lap, int sector)
    {
        float? time = null;

        if (info.ContainsKey(car))
        {
            RaceInformation raceInformation = info[car];

            float? startTime = raceInformation.startTime;
            if (startTime != null && lap >= 0 && lap < raceInformation.laps.Count && raceInformation.laps[lap] != null && raceInformation.laps[lap].Count > sector)
            {
                int lastSectorIndex = checkpoints.Count - 1;

                if (lap == 0 && sector == 0)
                {
                    time = raceInformation.startTime;
                }
                else if (sector == 0)
                {
                    time = raceInformation.laps[lap - 1][lastSectorIndex];
                }
                else
                {
                    time = raceInformation.laps[lap][sector - 1];
                }
            }
        }

        return time;
    }

    /// <summary>
    /// Same start rules as _GetSectorStartTime, taken from the sector's own crossing. Example:
    /// start 10 and laps[0] = [25, 40, 52] give sector times 15, 15 and 12.
    /// </summary>
    protected float? _GetSectorTime(VehicleInterface car, int lap, int sector)
    {
        float? time = null;

        if (info.ContainsKey(car))
        {
            RaceInformation raceInformation = info[car];

            float? startTime = raceInformation.startTime;
            if (startTime != null && lap >= 0 && lap < raceInformation.laps.Count && raceInformation.laps[lap] != null && raceInformation.laps[lap].Count > sector)
            {
                int lastSectorIndex = checkpoints.Count - 1;

                if (lap == 0 && sector == 0)
                {
                    time = raceInformation.laps[lap][sector] - raceInformation.startTime;
                }
                else if (sector == 0)
                {
                    time = raceInformation.laps[lap][sector] - raceInformation.laps[lap - 1][lastSectorIndex];
                }
                else
                {
                    time = raceInformation.laps[lap][sector] - raceInformation.laps[lap][sector - 1];
                }
            }
        }

        return time;
    }
    protected float? _GetStartTime(VehicleInterface car)
    {
        if (info.ContainsKey(car))
        {
            return info[car].startTime;
        }
        return null;
    }

    /// <summary>
    /// Aims at the final lap's last checkpoint, so a finished car gets its race time and any other
    /// car the running time since its start.
    /// </summary>
    protected float? _GetTotalTime(VehicleInterface car)
    {
        return _GetTotalTime(car, laps - 1, checkpoints.Count - 1);
    }

    protected float? _GetTotalTime(VehicleInterface car, int lap)
    {
        return _GetTotalTime(car, lap, checkpoints.Count - 1);
    }

    protected float? _GetTotalTime(VehicleInterface car, int lap, int sector)
    {
        float? time = null;

        if (info.ContainsKey(car))
        {
            RaceInformation raceInformation = info[car];

            float? startTime = raceInformation.startTime;
            if (startTime != null)
            {
                // A recorded crossing gives its time since the start. Any point not yet reached,
                // including a negative lap or one beyond the newest, gives the time elapsed so
                // far. On an earlier lap the sector must be a valid checkpoint index.
                if (lap >= 0 && ((lap < raceInformation.laps.Count - 1) || (lap == raceInformation.laps.Count - 1 && sector >= 0 && sector < raceInformation.laps[lap].Count)))
                {
                    time = raceInformation.laps[lap][sector] - raceInformation.startTime;
                }
                else
                {
                    time = Time.fixedTime - raceInformation.startTime;
                }
            }
        }

        return time;
    }

    /// <summary>
    /// Stores the stop type that is announced at the next stop start; ignored for unknown cars,
    /// before the start or after the finish.
    /// </summary>
    protected void _PlanPitStop(VehicleInterface car, PitStopType pitStopType)
    {
        if (car != null && vehicles.Contains(car))
        {
            RaceInformation raceInformation = info[car];
            float? startTime = raceInformation.startTime;

            if (startTime == null)
            {
                return;
            }

            int currentLap = _GetCurrentLap(car);

            if (currentLap >= laps)
            {
                return;
            }

            raceInformation.plannedPitStop = pitStopType;
        }
    }

    /// <summary>
    /// Handles each crossing of a checkpoint collider. A crossing counts only in order: checkpoint
    /// 0 to open a lap, or the next index within the open lap. Anything else, once the car has
    /// crossed at least one checkpoint, fires the missed event and records nothing.
    /// </summary>
    protected void _RegisterCheckpoint(VehicleInterface car, Collider checkpoint)
    {
        if (car != null && checkpoint != null && vehicles.Contains(car))
        {
            RaceInformation raceInformation = info[car];
            float? startTime = raceInformation.startTime;

            if (startTime == null)
            {
                return;
            }

            // Read before the new crossing is added, so on the lap's last checkpoint currentLap
            // still names the lap being closed.
            int currentLap = _GetCurrentLap(car);

            if (currentLap >= laps)
            {
                return;
            }

            int checkpointIndex = checkpoints.IndexOf(checkpoint);

            if (checkpointIndex < 0)
            {
                return;
            }

            int lastSector = _GetLastCompletedSector(car);

            int lastSectorIndex = checkpoints.Count - 1;

            // Opens a lap at checkpoint 0 when the car has no crossings yet or its newest lap is
            // complete; in both cases laps.Count equals currentLap, so the new list lands at that
            // index.
            if (((currentLap == 0 && lastSector < 0) || (currentLap > 0 && currentLap < laps && lastSector == lastSectorIndex)) && checkpointIndex == 0)
            {
                raceInformation.laps.Add(new List<float?>());
                raceInformation.laps[currentLap].Add(Time.fixedTime);

                // sectorTime cannot be null here, since the crossing was just recorded; the
                // personal best is null when no earlier lap set one.
                float? personalBestSectorTime = _GetPersonalBestSectorTime(car, checkpointIndex);
                float? sectorTime = _GetSectorTime(car, currentLap, checkpointIndex);

                bool isPB = false;
                bool isOAB = false;

                if (sectorTime != null && (personalBestSectorTime == null || (sectorTime != null && personalBestSectorTime != null && sectorTime.Value < personalBestSectorTime.Value)))
                {
                    // Read before the personal best moves, as the holder may be this car.
                    float? absoluteBestSectorTime = _GetAbsoluteBestSectorTime(checkpointIndex);
                    raceInformation.personalBestSectors[checkpointIndex] = currentLap;
                    isPB = true;

                    if (absoluteBestSectorTime == null || (sectorTime != null && absoluteBestSectorTime != null && sectorTime.Value < absoluteBestSectorTime.Value))
                    {
                        absoluteBestSectorVehicles[checkpointIndex] = car;
                        isOAB = true;
                    }
                }

                InvokeEventCallback(checkpointReachedEvent, new CheckpointReachedEvent(car, currentLap, checkpointIndex, sectorTime.Value, isPB, isOAB));
            }
            else if (checkpointIndex == lastSector + 1)
            {
                raceInformation.laps[currentLap].Add(Time.fixedTime);

                float? personalBestSectorTime = _GetPersonalBestSectorTime(car, checkpointIndex);
                float? sectorTime = _GetSectorTime(car, currentLap, checkpointIndex);

                bool isPB = false;
                bool isOAB = false;

                if (sectorTime != null && (personalBestSectorTime == null || (sectorTime != null && personalBestSectorTime != null && sectorTime.Value < personalBestSectorTime.Value)))
                {
                    // Read before the personal best moves, as the holder may be this car.
                    float? absoluteBestSectorTime = _GetAbsoluteBestSectorTime(checkpointIndex);
                    raceInformation.personalBestSectors[checkpointIndex] = currentLap;
                    isPB = true;

                    if (absoluteBestSectorTime == null || (sectorTime != null && absoluteBestSectorTime != null && sectorTime.Value < absoluteBestSectorTime.Value))
                    {
                        absoluteBestSectorVehicles[checkpointIndex] = car;
                        isOAB = true;
                    }
                }

                InvokeEventCallback(checkpointReachedEvent, new CheckpointReachedEvent(car, currentLap, checkpointIndex, sectorTime.Value, isPB, isOAB));

                // The crossing closed the lap; _GetLastCompletedLap now equals currentLap, so
                // _GetLapTime can answer for it.
                if (checkpointIndex == checkpoints.Count - 1)
                {
                    float? personalBestLapTime = _GetPersonalBestLapTime(car);
                    float? lapTime = _GetLapTime(car, currentLap);

                    bool isLapPB = false;
                    bool isLapOAB = false;

                    if (lapTime != null && (personalBestLapTime == null || (lapTime != null && personalBestLapTime != null && lapTime.Value < personalBestLapTime.Value)))
                    {
                        // Reads the current holder's time before personalBestLap and
                        // absoluteBestLapVehicle change, so the comparison is against the old best
                        // even when the holder is this car.
                        float? absoluteBestLapTime = _GetAbsoluteBestLapTime();

                        raceInformation.personalBestLap = currentLap;
                        isLapPB = true;

                        // Carries the new best into the race-completed event; when this lap is not
                        // a personal best, the earlier best read above is sent instead.
                        personalBestLapTime = _GetLapTime(car, currentLap);

                        if (absoluteBestLapTime == null || (lapTime != null && absoluteBestLapTime != null && lapTime.Value < absoluteBestLapTime.Value))
                        {
                            absoluteBestLapVehicle = car;
                            isLapOAB = true;
                        }
                    }

                    InvokeEventCallback(lapCompletedEvent, new LapCompletedEvent(car, currentLap, lapTime.Value, isLapPB, isLapOAB));

                    // The final lap has closed, so this car has finished.
                    if (currentLap == laps - 1)
                    {
                        InvokeEventCallback(raceCompletedEvent, new RaceCompletedEvent(car, personalBestLapTime.Value, _GetTotalTime(car).Value));

                        bool raceEnd = true;

                        // The race ends only when every vehicle's current lap is at least laps,
                        // that is, each has completed its final lap.
                        foreach (VehicleInterface v in vehicles)
                        {
                            // A vehicle that never started has current lap 0, so it keeps raceEnd
                            // false.
                            int lap = _GetCurrentLap(v);

                            if (lap < laps)
                            {
                                raceEnd = false;
                            }
                        }

                        if (raceEnd)
                        {
                            InvokeEventCallback(raceEndEvent, new RaceEndEvent(_GetAccurateClasification()));
                        }
                    }
                }
            }
            else if (lastSector >= 0)
            {
                // Repeated or out-of-order crossings land here. The expected index wraps, so with
                // 4 checkpoints and lastSector 3, a crossing of checkpoint 2 reports 0 as
                // expected. With two or more checkpoints, crossing the same one twice in a row
                // also lands here. A car with no crossings yet gets no event.
                InvokeEventCallback(checkpointMissedEvent, new CheckpointMissedEvent(car, currentLap, lastSector, (lastSector + 1) % checkpoints.Count, checkpointIndex));
            }
        }
    }

    /// <summary>
    /// Opens the pit record for the current lap on first entry; a second entry on the same lap is
    /// ignored because the record already exists.
    /// </summary>
    public void _RegisterPitIn(VehicleInterface car)
    {
        if (car != null && vehicles.Contains(car))
        {
            RaceInformation raceInformation = info[car];
            float? startTime = raceInformation.startTime;

            if (startTime == null)
            {
                return;
            }

            int currentLap = _GetCurrentLap(car);

            if (currentLap >= laps)
            {
                return;
            }

            // pitStops is indexed by lap number.
            PitStopInformation pitStopInformation = raceInformation.pitStops[currentLap];

            if (pitStopInformation == null)
            {
                pitStopInformation = new PitStopInformation();
                pitStopInformation.lap = currentLap;
                pitStopInformation.pitInTime = Time.fixedTime;
                raceInformation.pitStops[currentLap] = pitStopInformation;

                InvokeEventCallback(pitInEvent, new PitInEvent(car, currentLap));
            }
        }
    }

    public void _RegisterPitOut(VehicleInterface car)
    {
        if (car != null && vehicles.Contains(car))
        {
            RaceInformation raceInformation = info[car];
            float? startTime = raceInformation.startTime;

            if (startTime == null)
            {
                return;
            }

            int currentLap = _GetCurrentLap(car);

            if (currentLap >= laps)
            {
                return;
            }

            PitStopInformation pitStopInformation = raceInformation.pitStops[currentLap];

            // Falls back to the previous lap's record because a lap can be completed between
            // pit-in and pit-out, which moves currentLap on.
            if (pitStopInformation == null)
            {
                pitStopInformation = raceInformation.pitStops[currentLap - 1];
            }

            if (pitStopInformation != null && pitStopInformation.pitInTime != null && pitStopInformation.pitOutTime == null)
            {
                pitStopInformation.pitOutTime = Time.fixedTime;

                // Leaving without both a stop start and a stop end turns the visit into a
                // drive-through with no stop time.
                if (pitStopInformation.pitStopStartTime == null || pitStopInformation.pitStopEndTime == null)
                {
                    pitStopInformation.pitStopStartTime = null;
                    pitStopInformation.pitStopEndTime = null;
                    pitStopInformation.pitStopType = PitStopType.DriveThroughPenalty;
                }

                InvokeEventCallback(pitOutEvent, new PitOutEvent(car, currentLap, pitStopInformation.GetPitLaneTime().Value, pitStopInformation.pitStopType, pitStopInformation.GetPitStopTime()));
            }
        }
    }

    public void _RegisterPitStopStart(VehicleInterface car)
    {
        if (car != null && vehicles.Contains(car))
        {
            RaceInformation raceInformation = info[car];
            float? startTime = raceInformation.startTime;

            if (startTime == null)
            {
                return;
            }

            int currentLap = _GetCurrentLap(car);

            if (currentLap >= laps)
            {
                return;
            }

            // Prefers the previous lap's record while it has no stop start, since a lap may have
            // closed after pit-in; otherwise it takes the current lap's. A record's stop start is
            // set only once.
            PitStopInformation pitStopInformation = raceInformation.pitStops[currentLap - 1];

            if (pitStopInformation == null || pitStopInformation.pitStopStartTime != null)
            {
                pitStopInformation = raceInformation.pitStops[currentLap];
            }

            if (pitStopInformation != null && pitStopInformation.pitStopStartTime == null)
            {
                pitStopInformation.pitStopStartTime = Time.fixedTime;

                float? duration = null;
                // Only a planned stop-and-go penalty puts a fixed duration of 10 in the event;
                // other types send null.
                if (raceInformation.plannedPitStop == PitStopType.StopAndGoPenalty) duration = 10;

                InvokeEventCallback(pitStopStartEvent, new PitStopStartEvent(car, currentLap, raceInformation.plannedPitStop, duration));
            }
        }
    }

    public void _RegisterPitStopEnd(VehicleInterface car)
    {
        if (car != null && vehicles.Contains(car))
        {
            RaceInformation raceInformation = info[car];
            float? startTime = raceInformation.startTime;

            if (startTime == null)
            {
                return;
            }

            int currentLap = _GetCurrentLap(car);

            if (currentLap >= laps)
            {
                return;
            }

            // Takes the previous lap's record if it holds a started, unfinished stop, else the
            // current lap's; the end is set only once.
            PitStopInformation pitStopInformation = raceInformation.pitStops[currentLap - 1];

            if (pitStopInformation == null || pitStopInformation.pitStopStartTime == null || pitStopInformation.pitStopEndTime != null)
            {
                pitStopInformation = raceInformation.pitStops[currentLap];
            }

            if (pitStopInformation != null && pitStopInformation.pitStopStartTime != null && pitStopInformation.pitStopEndTime == null)
            {
                pitStopInformation.pitStopEndTime = Time.fixedTime;

                InvokeEventCallback(pitStopCompletedEvent, new PitStopCompletedEvent(car, currentLap, pitStopInformation.pitStopType, pitStopInformation.GetPitStopTime().Value));
            }
        }
    }

    /// <summary>
    /// Sets the start only once; later calls for the same car are ignored and fire no event. The
    /// other Register methods ignore a car until this time is set.
    /// </summary>
    protected void _RegisterStartOfRace(VehicleInterface car, float time)
    {
        if (car != null && vehicles.Contains(car) && info.ContainsKey(car))
        {
            float? startTime = info[car].startTime;

            if (startTime == null)
            {
                info[car].startTime = time;

                InvokeEventCallback(raceStartEvent, new RaceStartEvent(car));

            }
        }
    }

    /// <summary>
    /// Forgets all vehicles and records and destroys generated checkpoint objects, keeping an
    /// assigned list. It then reruns _Start, which rebuilds checkpoints and overall bests and
    /// searches for vehicles again.
    /// </summary>
    public void _Reset()
    {
        if (vehicles != null)
        {
            vehicles.Clear();
        }

        if (info != null)
        {
            info.Clear();
        }

        if (checkpointGeneration != CheckpointGeneration.CheckpointList)
        {
            foreach (Collider c in checkpoints)
            {
                Destroy(c.gameObject);
            }

            checkpoints.Clear();
        }

        _Start();
    }

    /// <summary>
    /// Adds each vehicle from ProRacingAI.FindVehicles that is not already tracked.
    /// </summary>
    protected void _SearchVehicles()
    {
        foreach (VehicleInterface v in ProRacingAI.FindVehicles())
        {
            if (!vehicles.Contains(v))
            {
                _AddVehicle(v);
            }
        }
    }

    /// <summary>
    /// Duplicates are ignored. personalBestSectors gets one -1 per checkpoint that exists now, so
    /// vehicles need adding after checkpoints are set.
    /// </summary>
    protected void _AddVehicle(VehicleInterface v)
    {
        if (!vehicles.Contains(v))
        {
            vehicles.Add(v);
            info[v] = new RaceInformation();
            info[v].vehicle = v;
            info[v].startTime = null;
            info[v].laps = new List<List<float?>>();
            info[v].personalBestLap = -1;
            info[v].personalBestSectors = new List<int>();

            int numberOfSectors = checkpoints.Count;
            for (int i = 0; i < numberOfSectors; i++)
            {
                info[v].personalBestSectors.Add(-1);
            }
        }
    }

    /// <summary>
    /// absoluteBestLapVehicle and absoluteBestSectorVehicles keep their references; best-time
    /// queries for a removed holder then return null, since its record is gone.
    /// </summary>
    protected void _RemoveVehicle(VehicleInterface v)
    {
        vehicles.Remove(v);
        info.Remove(v);
    }

    /// <summary>
    /// Throws InvalidOperationException unless oldV is tracked and newV is not. The new vehicle is
    /// appended to the end of vehicles.
    /// </summary>
    public void ReplaceVehicle(VehicleInterface oldV, VehicleInterface newV)
    {
        if (!vehicles.Contains(oldV) || vehicles.Contains(newV))
        {
            throw new InvalidOperationException();
        }

        vehicles.Add(newV);
        // The new vehicle takes over the old one's record, which then names the new vehicle, and
        // the overall bests the old one held.
        info[newV] = info[oldV];
        info[newV].vehicle = newV;
        if (absoluteBestLapVehicle == oldV)
        {
            absoluteBestLapVehicle = newV;
        }
        // ConvertAll builds a new list with oldV swapped for newV in each sector slot.
        absoluteBestSectorVehicles = absoluteBestSectorVehicles.ConvertAll(v => v == oldV ? newV : v);
        // Runs last, so the record, already stored under newV, survives the removal of oldV's key.
        _RemoveVehicle(oldV);
    }

    /// <summary>
    /// RequireReceiver makes Unity log an error when the target object has no method of that name;
    /// the event object is the single message argument.
    /// </summary>
    protected void InvokeEventCallback(EventCallback callback, System.Object parameters)
    {
        if (callback != null && callback.gameObject != null && callback.methodName != null)
        {
            callback.gameObject.SendMessage(callback.methodName, parameters, SendMessageOptions.RequireReceiver);
        }
    }

    /// <summary>
    /// Builds or adopts the checkpoint colliders, makes them triggers and resets the overall bests
    /// to match their count.
    /// </summary>
    public void SetCheckpointColliders()
    {
        if (checkpoints == null)
        {
            checkpoints = new List<Collider>();
        }

        // An assigned list is kept unless it is empty; every other mode rebuilds. A rebuild first
        // destroys every BaseCheckpoint object in the scene.
        if (checkpoints.Count == 0 || checkpointGeneration != CheckpointGeneration.CheckpointList)
        {
            BaseCheckpoint[] oldCheckpoints = GameObject.FindObjectsOfType(typeof(BaseCheckpoint)) as BaseCheckpoint[];
            foreach (BaseCheckpoint c in oldCheckpoints)
            {
                Destroy(c.gameObject);
            }

            if (checkpointGeneration == CheckpointGeneration.GenerateFromFile || checkpointGeneration == CheckpointGeneration.ReadFromFile)
            {
                // Parses the text asset as JSON into a racing line attached to a new game object
                // named after the asset.
                racingLine = BaseRacingLine.FromJson(racingLineFile.text, new GameObject(racingLineFile.name));
            }

            // Without a file, the assigned racing line is used, else the first one found in the
            // scene; if none exists, the checkpoint list stays empty.
            if (racingLine == null)
            {
                racingLine = GameObject.FindObjectOfType(typeof(BaseRacingLine)) as BaseRacingLine;
            }

            checkpoints.Clear();

            if (racingLine != null)
            {
                if (checkpointGeneration == CheckpointGeneration.CheckpointList || checkpointGeneration == CheckpointGeneration.GenerateFromFile || checkpointGeneration == CheckpointGeneration.GenerateFromRacingLine)
                {
                    if (racingLine.closedPath && numberOfCheckpoints < 3)
                    {
                        numberOfCheckpoints = 3;
                    }

                    if (!racingLine.closedPath && numberOfCheckpoints < 1)
                    {
                        numberOfCheckpoints = 1;
                    }

                    // Spaces checkpoints evenly along the line, with the last at 1. Example: 4
                    // checkpoints give GetNode arguments 0.25, 0.5, 0.75 and 1.
                    float delta = 1f / numberOfCheckpoints;

                    for (int i = 0; i < numberOfCheckpoints; i++)
                    {
                        RacingLineNode node = racingLine.GetNode(Mathf.Clamp01(delta * (i + 1)));

                        // Center x is 0.5 * width - left. With left 4 and right 6, width is 10 and
                        // center x is 1, so a box of that width centred there reaches from -4 to
                        // 6.
                        float width = node.leftWallDistance + node.rightWallDistance;
                        Vector3 center = new Vector3(0.5f * width - node.leftWallDistance, 0, 0);
                        Vector3 scale = new Vector3(width, colliderHeight, colliderWidth);

                        BaseCheckpoint checkpoint = BaseCheckpoint.Create(BaseCheckpoint.DEFAULT_GAME_OBJECT_NAME + " " + i, node.position, node.rotation, center, scale);
                        checkpoint.transform.parent = transform;
                        checkpoints.Add(checkpoint.collider);
                    }
                }
                else
                {
                    RacingLineNode[] nodes = racingLine.GetCheckpoints();

                    // Starts at index 1, so the first returned node never becomes a checkpoint;
                    // only nodes flagged isCheckpoint are used.
                    for (int i = 1; i < nodes.Length; i++)
                    {
                        RacingLineNode node = nodes[i];

                        if (node.isCheckpoint)
                        {
                            float width = node.leftWallDistance + node.rightWallDistance;
                            Vector3 center = new Vector3(0.5f * width - node.leftWallDistance, 0, 0);
                            Vector3 scale = new Vector3(width, colliderHeight, colliderWidth);

                            BaseCheckpoint checkpoint = BaseCheckpoint.Create(node.position, node.rotation, center, scale);
                            checkpoint.transform.parent = transform;
                            checkpoints.Add(checkpoint.collider);
                        }
                    }
                }

                // Builds a start line at the first node only when asked and none is assigned.
                if (startTimeCollider == null && generateStartTimeCollider)
                {
                    RacingLineNode node = racingLine.GetNode(0);
                    float width = node.leftWallDistance + node.rightWallDistance;
                    Vector3 center = new Vector3(0.5f * width - node.leftWallDistance, 0, 0);
                    Vector3 scale = new Vector3(width, colliderHeight, colliderWidth);

                    BaseStartTimeCollider c = BaseStartTimeCollider.Create(node.position, node.rotation, center, scale);
                    startTimeCollider = c.collider;
                    startTimeCollider.transform.parent = transform;
                }
            }
        }

        // Every checkpoint becomes a trigger, and mesh colliders are made convex so they can work
        // as triggers.
        foreach (Collider c in checkpoints)
        {
            if (c != null)
            {
                c.isTrigger = true;

                if (c is MeshCollider)
                {
                    ((MeshCollider)c).convex = true;
                }
            }
        }

        // Overall bests restart with one empty slot per checkpoint; this runs whether or not the
        // list was rebuilt.
        absoluteBestLapVehicle = null;

        absoluteBestSectorVehicles = new List<VehicleInterface>();
        for (int i = 0; i < checkpoints.Count; i++)
        {
            absoluteBestSectorVehicles.Add(null);
        }
    }

    /// <summary>
    /// Makes sure the start object carries a component named "StartTimeCollider", adding one when
    /// missing, and sets it up as a trigger like the checkpoints.
    /// </summary>
    protected void SetStartTimeCollider()
    {
        if (startTimeCollider != null)
        {
            string startTimeCCComponentName = "StartTimeCollider";

            GameObject startTimeGO = startTimeCollider.gameObject;
            BaseStartTimeCollider startTimeCC = startTimeGO.GetComponent(startTimeCCComponentName) as BaseStartTimeCollider;
            if (startTimeCC == null)
            {
                startTimeCC = startTimeGO.AddComponent(startTimeCCComponentName) as BaseStartTimeCollider;
            }

            startTimeCollider.isTrigger = true;

            if (startTimeCollider is MeshCollider)
            {
                ((MeshCollider)startTimeCollider).convex = true;
            }
        }
    }
}
