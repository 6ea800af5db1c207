using System;
using System.Collections.Generic;

/// <summary>
/// What the checkpoint manager records of one vehicle's race.
/// </summary>
public class RaceInformation {
    public VehicleInterface vehicle;
    public float? startTime;
    public List<List<float?>> laps = new List<List<float?>>();     //!< Per lap, the time each checkpoint was reached.
    public int personalBestLap = -1;
    public List<int> personalBestSectors = new List<int>();        //!< Per sector, the lap of the personal best (-1 for none).
    public PitStopType plannedPitStop = PitStopType.None;
    public readonly PitStops pitStops = new PitStops();

    /// <summary>
    /// Pit stops by lap; a lap without one gives null.
    /// </summary>
    public class PitStops {
        Dictionary<int, PitStopInformation> byLap = new Dictionary<int, PitStopInformation>();

        public PitStopInformation this[int lap] {
            get {
                PitStopInformation p;
                byLap.TryGetValue(lap, out p);
                return p;
            }
            set { byLap[lap] = value; }
        }
    }
}

public enum PitStopType {
    None,
    DriveThroughPenalty,
    StopAndGoPenalty
}

public class PitStopInformation {
    public int lap;
    public float? pitInTime;
    public float? pitOutTime;
    public float? pitStopStartTime;
    public float? pitStopEndTime;
    public PitStopType pitStopType = PitStopType.None;

    public float? GetPitLaneTime() {
        return pitOutTime - pitInTime;
    }

    public float? GetPitStopTime() {
        return pitStopEndTime - pitStopStartTime;
    }
}

/// <summary>
/// Leader first: the vehicle that reached more checkpoints, and on a tie the one that reached the
/// last of them earlier. Vehicles not started come last.
/// </summary>
public class RaceInformationAccurateComparer : IComparer<RaceInformation> {
    public int Compare(RaceInformation a, RaceInformation b) {
        int byCount = RaceInformationFastComparer.CompareCounts(a, b);
        if (byCount != 0 || a == null || b == null || a.startTime == null) {
            return byCount;
        }
        return Nullable.Compare(LastCheckpointTime(a), LastCheckpointTime(b));
    }

    static float? LastCheckpointTime(RaceInformation r) {
        if (r.laps.Count > 0 && r.laps[r.laps.Count - 1].Count > 0) {
            var lap = r.laps[r.laps.Count - 1];
            return lap[lap.Count - 1];
        }
        return r.startTime;
    }
}

/// <summary>
/// Leader first by checkpoints reached only; vehicles not started come last.
/// </summary>
public class RaceInformationFastComparer : IComparer<RaceInformation> {
    public int Compare(RaceInformation a, RaceInformation b) {
        return CompareCounts(a, b);
    }

    public static int CompareCounts(RaceInformation a, RaceInformation b) {
        return CheckpointsReached(b).CompareTo(CheckpointsReached(a));
    }

    /// <summary>
    /// Checkpoints reached over every lap; -1 before the start, -2 for no record.
    /// </summary>
    static int CheckpointsReached(RaceInformation r) {
        if (r == null) {
            return -2;
        }
        if (r.startTime == null) {
            return -1;
        }
        int count = 0;
        foreach (var lap in r.laps) {
            count += lap.Count;
        }
        return count;
    }
}
