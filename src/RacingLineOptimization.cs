/*
 * Reshapes a racing line by modelling its nodes as masses joined in a chain by springs, each
 * pushed sideways by a curvature force chosen by Technique and held within 60% of the track
 * borders. It can also resample the nodes by distance along the line, and split the track into
 * alternating straight and curved sectors with grip and deceleration factors. Optimize and
 * RedistributeNodes reset progress and start a background thread, which later writes the result
 * back through SetNodes; GenerateSectors runs on the caller's thread. Each optimization iteration
 * calls ProcessForces, ProcessVelocities and ProcessPositions in that order, and every 100
 * iterations WeldNodes merges masses that have come too close. The stopThread flag is polled only
 * by the optimization loop.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Serialization;

/// <summary>
/// Holds no racing line itself, since every method takes the line as an argument. The only
/// per-instance state is the progress value, the stop flag and the iteration limit, and every
/// worker thread started from this instance shares them.
/// </summary>
public class RacingLineOptimization {
    //
    // Nested Types
    //
    public class Mass {
        //
        // Fields
        //
        public Vector3 position;

        /// <summary>
        /// Persists between iterations: ProcessForces scales it by 0.9 each time, and
        /// ProcessPositions adds it to position in full, so it is a displacement per iteration.
        /// </summary>
        public Vector3 velocity;

        /// <summary>
        /// Cleared at the start of every ProcessForces call, then summed from the spring forces and
        /// the technique forces.
        /// </summary>
        public Vector3 force;

        /// <summary>
        /// Divides the velocity change in ProcessVelocities, and WeldNodes averages it when two
        /// masses merge.
        /// </summary>
        public float weight;

        //
        // Constructors
        //
        public Mass(float weight, Vector3 position) {
            this.weight = weight;
            this.position = position;
            velocity = Vector3.zero;
            force = Vector3.zero;
        }
    }

    /// <summary>
    /// Link between two consecutive masses. The Mass objects are shared by reference with the
    /// neighbouring springs, so moving one mass moves the ends of both links that touch it.
    /// </summary>
    public class Spring {
        //
        // Static Fields
        //
        public static float DEFAULT_REST_LENGTH_MODIFIER = 0.875f;

        //
        // Fields
        //
        public float restLength;

        /// <summary>
        /// Scales the Hooke force in ProcessForces; DoOptimization creates every spring with 1.
        /// </summary>
        public float stiffness;

        //
        // Properties
        //
        public Mass mass1 {
            get;
            set;
        }

        /// <summary>
        /// Both ends are settable because WeldNodes rewires the following spring onto the surviving
        /// mass when two masses merge.
        /// </summary>
        public Mass mass2 {
            get;
            set;
        }

        /// <summary>
        /// Heading from mass1 towards mass2. Its right axis is the sideways direction along which
        /// every Apply method pushes, and it is identity while either end is null.
        /// </summary>
        public Quaternion rotation {
            get {
                Quaternion result = Quaternion.identity;
                if ((mass1 != null) && (mass2 != null)) {
                    result = Quaternion.LookRotation(mass2.position - mass1.position);
                }
                return result;
            }
        }

        /// <summary>
        /// Current straight-line distance between the two ends, or 0 when either end is null;
        /// WeldNodes compares it against a tenth of the track width.
        /// </summary>
        public float length {
            get {
                float result = 0f;
                if ((mass1 != null) && (mass2 != null)) {
                    result = Vector3.Distance(mass1.position, mass2.position);
                }
                return result;
            }
        }

        //
        // Constructors
        //
        public Spring(Mass mass1, Mass mass2, float stiffness) : this(mass1, mass2, (mass1 == null || mass2 == null) ? float.NaN : Spring.DEFAULT_REST_LENGTH_MODIFIER * Vector3.Distance(mass1.position, mass2.position), stiffness) {
        }

        /// <summary>
        /// The three-argument overload arrives here with a rest length of 0.875 times the current
        /// distance, so each new spring starts stretched and pulls its ends together. For example,
        /// masses 10 apart give a rest length of 8.75. A null end gives NaN instead.
        /// </summary>
        public Spring(Mass mass1, Mass mass2, float restLength, float stiffness) {
            this.mass1 = mass1;
            this.mass2 = mass2;
            this.restLength = restLength;
            this.stiffness = stiffness;
        }
    }

    /// <summary>
    /// Selects which Apply method ProcessForces calls; the methods differ only in how a bend angle
    /// becomes a push strength.
    /// </summary>
    public enum Technique {
        AsymmetricalAccelerationDeceleration,
        AsymmetricalMinimumCurvatureAroundTightCorners,
        MinimumCurvature,
        MinimumCurvatureAroundTightCorners,
        ShortestPath,
        SymmetricalAccelerationDeceleration,
        SymmetricalMinimumCurvatureAroundTightCorners
    }

    //
    // Fields
    //
    protected bool _stopThread;
    /// <summary>
    /// Fraction from 0 to 1, reset by the caller before each worker starts and set to 1 when that
    /// worker finishes.
    /// </summary>
    protected float _progress;
    /// <summary>
    /// Upper bound on optimization iterations; the loop also ends early when stopThread becomes
    /// true.
    /// </summary>
    protected int _maxIterations = 100000;
    protected float _step = 1f;

    //
    // Properties
    //
    public int maxIterations {
        get {
            return _maxIterations;
        }
    }

    /// <summary>
    /// Setting this true makes DoOptimization leave its loop and skip copying mass positions back,
    /// though it still calls SetNodes with the unchanged nodes. DoRedistributeNodes never reads it.
    /// </summary>
    public bool stopThread {
        get {
            return _stopThread;
        }
        set {
            _stopThread = value;
        }
    }

    public float progress {
        get {
            return _progress;
        }
    }

    //
    // Constructors
    //
    public RacingLineOptimization() {
    }

    //
    // Methods
    //
    public void GenerateSectors(BaseRacingLine r) {
        _GenerateSectors(r);
    }

    /// <summary>
    /// Returns at once; the optimized nodes reach the line later, from the worker thread.
    /// </summary>
    public void Optimize(BaseRacingLine racingLine, Technique technique) {
        _Optimize(racingLine, technique);
    }

    /// <summary>
    /// The node count is derived from the track length and width in _RedistributeNodes.
    /// </summary>
    public void RedistributeNodes(BaseRacingLine r) {
        _RedistributeNodes(r);
    }

    public void RedistributeNodes(BaseRacingLine r, int numberOfNodes) {
        _RedistributeNodes(r, numberOfNodes);
    }

    //
    // Protected/Internals
    //
    protected void _GenerateSectors(BaseRacingLine r) {
        // Catching NullReferenceException abandons the whole pass, and SetSectors is then never
        // called.
        try {
            List<TrackSector> sectors = new List<TrackSector>();
            // Both modifier formulas below scale with the strength of gravity.
            float gravity = Physics.gravity.magnitude;
            bool? wasStraight = null;
            bool? isStraight = null;
            float angle;
            // A new TrackSector defaults to cyan and is made blue when this flag is false, so new
            // sectors alternate in colour.
            bool nextIsCyan = true;
            bool firstChange = true;
            RacingLineNode node = r.GetNode(0f);
            float halfWidth = r.averageTrackWidth / 2f;
            // Sample spacing as a track fraction equal to half the average width. For example,
            // width 10 and length 1000 give halfWidth 5 and step 0.005, which is about 200
            // samples.
            float step = halfWidth / r.trackLength;
            for (float percentage = step; percentage <= 1f; percentage += step) {
                wasStraight = isStraight;
                RacingLineNode previousNode = node;
                node = r.GetNode(percentage);
                // Angle between the previous node's heading and the chord to the new sample,
                // measured about the previous node's up axis.
                angle = MathHelper.GetAngle(previousNode.rotation * Vector3.forward, node.position - previousNode.position, previousNode.rotation * Vector3.up);
                // The threshold is a quarter of the half width, so it grows with track width:
                // width 10 gives 1.25, in whatever unit GetAngle returns.
                isStraight = Mathf.Abs(angle) < halfWidth / 4f;
                // On the first sample wasStraight is null, so execution always falls through and
                // opens the first sector.
                if (wasStraight.HasValue && isStraight == wasStraight) {
                    continue;
                }
                // The first change only opens a sector, whose end stays at its default of 1. Each
                // later change closes the previous sector midway between the last two samples and
                // opens the next.
                if (firstChange) {
                    firstChange = false;
                    sectors.Add(new TrackSector());
                } else {
                    sectors[sectors.Count - 1].percentageEndOfSector = percentage - step / 2f;
                    TrackSector sector = new TrackSector();
                    if (!nextIsCyan) {
                        sector.color = Color.blue;
                    }
                    sectors.Add(sector);
                }
                nextIsCyan = !nextIsCyan;
            }
            TrackSector firstSector = new TrackSector();
            // A sector is prepended that ends halfway to the old first sector's end, coloured as
            // the average of the last and first sectors so the colour blends where a closed track
            // wraps around.
            firstSector.percentageEndOfSector = sectors[0].percentageEndOfSector / 2f;
            firstSector.color = (sectors[sectors.Count - 1].color + sectors[0].color) / 2f;
            sectors.Insert(0, firstSector);
            TrackSector lastSector = new TrackSector();
            // The last sector still ends at its default of 1. The new sector is inserted before it
            // and ends halfway between the preceding end and 1; for example, 0.8 gives 0.9.
            lastSector.percentageEndOfSector = (sectors[sectors.Count - 2].percentageEndOfSector + 1f) / 2f;
            lastSector.color = (sectors[sectors.Count - 1].color + sectors[sectors.Count - 2].color) / 2f;
            sectors.Insert(sectors.Count - 1, lastSector);
            for (int i = 0; i < sectors.Count; i++) {
                float sectorStart = 0f;
                float sectorEnd = sectors[i].percentageEndOfSector;
                if (i > 0) {
                    sectorStart = sectors[i - 1].percentageEndOfSector;
                }
                // Twenty distance units expressed as a track fraction for this sector. For
                // example, a sector spanning 0.1 of the track over 100 units gets 20 × 0.1 / 100 =
                // 0.02.
                sectors[i].lookAheadDistance = 20f * (sectorEnd - sectorStart) / r.GetDistance(sectorStart, sectorEnd);
            }
            // The second pass samples each sector at the same step to collect its mean width, mean
            // turning radius and tightest radius.
            for (int j = 0; j < sectors.Count; j++) {
                float sectorStart = 0f;
                float sectorEnd = sectors[j].percentageEndOfSector;
                if (j > 0) {
                    sectorStart = sectors[j - 1].percentageEndOfSector;
                }
                float percentage = sectorStart;
                float minRadius = float.PositiveInfinity;
                float meanWidth = 0f;
                float meanRadius = 0f;
                int samples = 0;
                node = r.GetNode(percentage);
                // Always samples at least once, so samples is never zero in the averages below.
                do {
                    // Stepping starts just past the sector start and can overshoot the sector end
                    // by less than one step.
                    percentage += step;
                    samples++;
                    RacingLineNode previousNode = node;
                    node = r.GetNode(percentage);
                    meanWidth += node.trackWidth;
                    // The checks below allow for this radius being infinite or NaN; an infinite
                    // sample makes the mean infinite even when the minimum stays finite.
                    float circleRadius = MathHelper.GetCircleRadius(previousNode.position, previousNode.rotation, node.position);
                    meanRadius += circleRadius;
                    if (circleRadius < minRadius) {
                        minRadius = circleRadius;
                    }
                } while (percentage < sectorEnd);
                float distance = r.GetDistance(sectorStart, sectorEnd);
                meanWidth /= samples;
                meanRadius /= samples;
                float widthGravity = meanWidth * gravity;
                // Example with width 10, gravity 9.81, minimum radius 50, mean radius 80 and
                // distance 100: grip is 0.005 × 98.1 × 50 / 100 ≈ 0.245, and deceleration is 0.05
                // × 98.1 × 30 / (80 × 100) ≈ 0.018.
                if (distance > float.Epsilon && ((!float.IsInfinity(minRadius)) && (!float.IsNaN(minRadius)))) {
                    sectors[j].gripModifier = 0.005f * widthGravity * minRadius / distance;
                    if (float.IsNaN(meanRadius) || float.IsInfinity(meanRadius)) {
                        sectors[j].decelerationModifier = 0.001f * widthGravity;
                    } else {
                        sectors[j].decelerationModifier = 0.05f * widthGravity * (meanRadius - minRadius) / (meanRadius * distance);
                    }
                } else {
                    // When the distance is near zero or no finite radius was found, fallback
                    // values scaled only by width and gravity are used, for example 4.905 and
                    // 0.0981 for width 10.
                    sectors[j].gripModifier = 0.05f * widthGravity;
                    sectors[j].decelerationModifier = 0.001f * widthGravity;
                }
            }
            r.SetSectors(sectors);
        } catch (NullReferenceException) {
        }
    }

    protected void _Optimize(BaseRacingLine racingLine, Technique technique) {
        // Resetting progress before the thread starts keeps a caller from reading the previous
        // run's 1. Each call starts its own unjoined thread, and every run on this instance shares
        // progress and stopThread.
        _progress = 0f;
        new Thread(delegate() {
            this.DoOptimization(racingLine, technique);
        }).Start();
    }

    protected void _RedistributeNodes(BaseRacingLine r) {
        try {
            // One node per half track width, with at least 10. For example, length 1000 and width
            // 10 give 200 nodes.
            _RedistributeNodes(r, Mathf.Max(10, Mathf.FloorToInt(2f * r.trackLength / r.averageTrackWidth)));
        } catch (NullReferenceException) {
        }
    }

    protected void _RedistributeNodes(BaseRacingLine r, int numberOfNodes) {
        _progress = 0f;
        new Thread(delegate() {
            this.DoRedistributeNodes(r, numberOfNodes);
        }).Start();
    }

    /// <summary>
    /// Builds one unit-weight mass per node and a spring between each neighbouring pair, adding a
    /// closing spring on closed paths. It then iterates, and maps the final mass positions back
    /// onto the node list.
    /// </summary>
    protected void DoOptimization(BaseRacingLine racingLine, Technique technique) {
        RacingLineInformation info = new RacingLineInformation(racingLine, racingLine.averageTrackWidth / 25f);
        // This list is a copy that receives the new positions, while info.nodes and info.nodeTree
        // serve as the fixed reference for border limits and nearest-node lookups.
        List<RacingLineNode> nodes = new List<RacingLineNode>(info.racingLine.GetNodes());
        List<Mass> masses = new List<Mass>();
        foreach (RacingLineNode node in nodes) {
            masses.Add(new Mass(1f, node.position));
        }
        List<Spring> springs = new List<Spring>();
        for (int i = 0; i < masses.Count - 1; i++) {
            // Spring i joins mass i to mass i+1; inserting at index i on a list of length i is the
            // same as appending.
            springs.Insert(i, new Spring(masses[i], masses[i + 1], 1f));
        }
        if (info.racingLine.closedPath) {
            springs.Add(new Spring(masses[masses.Count - 1], masses[0], 1f));
        }
        for (int j = 0; !stopThread && j < _maxIterations; j++) {
            // For example, with 100000 iterations the first pass reports about 0.00001; the value
            // never reaches 1 inside the loop.
            _progress = (j + 1f) / (_maxIterations + 1f);
            ProcessForces(info, springs, masses, technique);
            ProcessVelocities(masses);
            ProcessPositions(info, masses);
            // Runs on the first iteration and every hundredth after it; the zero-length sleep
            // yields the thread.
            if (j % 100 == 0) {
                WeldNodes(info, springs, masses);
                Thread.Sleep(0);
            }
        }
        if (!stopThread) {
            // Mass k writes into nodes[k]. After welds there are fewer masses than nodes, so the
            // trailing nodes are removed below.
            for (int k = 0; k < masses.Count; k++) {
                int index = info.nodeTree.FindNearest(masses[k].position);
                RacingLineNode nearestNode = info.nodes[index];
                // The wall gaps are measured before the border distances change, so each wall
                // stays the same distance outside its border.
                float leftWallGap = nodes[k].leftWallDistance - nodes[k].leftBorderDistance;
                float rightWallGap = nodes[k].rightWallDistance - nodes[k].rightBorderDistance;
                // The shift moves the left border distance down and the right one up by the same
                // amount, keeping their sum. For example, left 5 and right 5 with the mass 3 from
                // the reference left border give shift 2, so left becomes 3 and right becomes 7.
                float shift = nearestNode.leftBorderDistance - (nearestNode.leftBorderPosition - masses[k].position).magnitude;
                nodes[k].position = masses[k].position;
                nodes[k].leftBorderDistance -= shift;
                nodes[k].rightBorderDistance += shift;
                nodes[k].leftWallDistance = nodes[k].leftBorderDistance + leftWallGap;
                nodes[k].rightWallDistance = nodes[k].rightBorderDistance + rightWallGap;
            }
            for (int l = nodes.Count - 1; l >= masses.Count; l--) {
                nodes.RemoveAt(l);
            }
        }
        // Runs even after a stop, in which case the nodes still hold their original positions.
        racingLine.SetNodes(nodes.ToArray());
        _progress = 1f;
    }

    /// <summary>
    /// Works in two phases. It first adds midpoint nodes to the longest spans until there are four
    /// times the target, then repeatedly drops the node inside the shortest two-span stretch until
    /// the target remains. Densely sampled regions therefore lose nodes first.
    /// </summary>
    protected void DoRedistributeNodes(BaseRacingLine r, int numberOfNodes) {
        try {
            SortedList<float, RacingLineNode> byPercentage = new SortedList<float, RacingLineNode>();
            RacingLineNode[] nodes = r.GetNodes();
            for (int i = 0; i < nodes.Length; i++) {
                // Nodes sharing a percentage sit at the same place on the line; the last one is kept.
                byPercentage[r.GetNodeTrackPercentage(i)] = nodes[i];
            }
            // If the line already has at least four times the target, this is zero or negative and
            // the first phase adds nothing. For example, target 200 with 150 existing nodes gives
            // 650 insertions.
            int count = 4 * numberOfNodes - byPercentage.Count;
            for (int j = 0; j < count; j++) {
                _progress = 0.8f * j / (count + 1f);
                int longestIndex = -1;
                float longestStart = 0f;
                float longestEnd = 0f;
                float longestDistance = 0f;
                // Span k runs from key k to key k+1, and the last span runs to 1, the end of the
                // track.
                for (int k = 0; k < byPercentage.Count; k++) {
                    float start = byPercentage.Keys[k];
                    float end = 1f;
                    if (k < byPercentage.Count - 1) {
                        end = byPercentage.Keys[k + 1];
                    }
                    float distance = r.GetDistance(start, end);
                    if (distance > longestDistance) {
                        longestIndex = k;
                        longestStart = start;
                        longestEnd = end;
                        longestDistance = distance;
                    }
                }
                if (longestIndex >= 0) {
                    float middle = (longestStart + longestEnd) / 2f;
                    // The midpoint is sampled from the line itself, so the new node gets the
                    // line's interpolated data at that fraction.
                    byPercentage.Add(middle, r.GetNode(middle));
                }
                if (j % 10 == 0) {
                    Thread.Sleep(0);
                }
            }
            _progress = 0.8f;
            // Removals bring the count down to exactly numberOfNodes, unless the first phase left
            // fewer than that.
            count = byPercentage.Count - numberOfNodes;
            for (int l = 0; l < count; l++) {
                _progress = 0.8f + 0.2f * l / (count + 1f);
                int shortestIndex = -1;
                float shortestDistance = float.PositiveInfinity;
                // Candidate m measures from key m to key m+2 and, if chosen, removes the node at
                // m+1 between them. For the final candidate the span runs to 1 instead of to the
                // last key. The node at index 0 is never removed.
                for (int m = 0; m < byPercentage.Count - 2; m++) {
                    float start = byPercentage.Keys[m];
                    float end = 1f;
                    if (m < byPercentage.Count - 3) {
                        end = byPercentage.Keys[m + 2];
                    }
                    float distance = r.GetDistance(start, end);
                    if (distance < shortestDistance) {
                        shortestIndex = m;
                        shortestDistance = distance;
                    }
                }
                if (r.closedPath) {
                    // On closed paths, the last node is also a candidate, measured from the
                    // second-last key to the end of the track.
                    int lastSpanIndex = byPercentage.Count - 2;
                    float start = byPercentage.Keys[lastSpanIndex];
                    float end = 1f;
                    float distance = r.GetDistance(start, end);
                    if (distance < shortestDistance) {
                        shortestIndex = lastSpanIndex;
                        shortestDistance = distance;
                    }
                }
                if (shortestIndex >= 0) {
                    byPercentage.RemoveAt(shortestIndex + 1);
                }
                if (l % 10 == 0) {
                    Thread.Sleep(0);
                }
            }
            nodes = new RacingLineNode[byPercentage.Values.Count];
            byPercentage.Values.CopyTo(nodes, 0);
            r.SetNodes(nodes);
        } catch (NullReferenceException) {
        }
        // Set to 1 even when the NullReferenceException path left the line unchanged.
        _progress = 1f;
    }

    /// <summary>
    /// Shared pattern of the Apply methods: for each pair of consecutive springs, the bend angle
    /// between their headings becomes a strength. The outer masses are pushed one way along the
    /// springs' right axes, scaled by spring length, and the shared middle mass is pushed the other
    /// way. The sum of absolute angles is returned, and ProcessForces ignores it. This variant
    /// walks backwards, and the smoothed angle rises faster than it falls.
    /// </summary>
    protected float ApplyAsymmetricalAccelerationDeceleration(RacingLineInformation info, List<Spring> springs) {
        float lastAngle = 0f;
        float smoothedAngle = 0.1f;
        float totalAngle = 0f;
        float strength = 0f;
        for (int i = springs.Count - 1; i >= 0; i--) {
            int next = (i + 1) % springs.Count;
            // On an open path the last spring has no successor; the wrapped index 0 is smaller, so
            // that pair is skipped.
            if (info.racingLine.closedPath || i < next) {
                float angle = MathHelper.GetAngle(springs[i].rotation * Vector3.forward, springs[next].rotation * Vector3.forward, springs[i].rotation * Vector3.up);
                if (lastAngle > smoothedAngle) {
                    // Uses the previous pair's absolute angle. For example, smoothed 0.1 and last
                    // 0.5 give 0.18; an angle of 0.3 then gives strength −2 × 0.3 / 0.181 ≈ −3.31.
                    smoothedAngle = smoothedAngle * 0.8f + 0.2f * lastAngle;
                } else {
                    smoothedAngle = smoothedAngle * 0.9f + 0.1f * lastAngle;
                }
                strength = -2f * angle / (0.001f + smoothedAngle);
                Vector3 push = springs[i].rotation * Vector3.right * springs[i].length;
                Vector3 nextPush = springs[next].rotation * Vector3.right * springs[next].length;
                springs[i].mass1.force -= strength * push;
                springs[i].mass2.force += strength * push;
                springs[next].mass1.force += strength * nextPush;
                springs[next].mass2.force -= strength * nextPush;
                lastAngle = Mathf.Abs(angle);
                totalAngle += lastAngle;
            }
        }
        return totalAngle;
    }

    /// <summary>
    /// Same as the asymmetric method above but walks forwards, and cubes the angle so gentle bends
    /// get little push. For example, an angle of 0.5 contributes 0.125 before division.
    /// </summary>
    protected float ApplyAsymmetricalMinimumCurvatureAroundTightCorners(RacingLineInformation info, List<Spring> springs) {
        float lastAngle = 0f;
        float smoothedAngle = 0.1f;
        float totalAngle = 0f;
        float strength = 0f;
        for (int i = 0; i < springs.Count; i++) {
            int next = (i + 1) % springs.Count;
            if (!info.racingLine.closedPath && i >= next) {
                break;
            }
            float angle = MathHelper.GetAngle(springs[i].rotation * Vector3.forward, springs[next].rotation * Vector3.forward, springs[i].rotation * Vector3.up);
            if (lastAngle > smoothedAngle) {
                smoothedAngle = smoothedAngle * 0.8f + 0.2f * lastAngle;
            } else {
                smoothedAngle = smoothedAngle * 0.9f + 0.1f * lastAngle;
            }
            strength = -2f * Mathf.Pow(angle, 3f) / (0.001f + smoothedAngle);
            Vector3 push = springs[i].rotation * Vector3.right * springs[i].length;
            Vector3 nextPush = springs[next].rotation * Vector3.right * springs[next].length;
            springs[i].mass1.force -= strength * push;
            springs[i].mass2.force += strength * push;
            springs[next].mass1.force += strength * nextPush;
            springs[next].mass2.force -= strength * nextPush;
            lastAngle = Mathf.Abs(angle);
            totalAngle += lastAngle;
        }
        return totalAngle;
    }

    /// <summary>
    /// Strength is linear in the bend: an angle of 0.1 gives −10, with no smoothing.
    /// </summary>
    protected float ApplyMinimumCurvature(RacingLineInformation info, List<Spring> springs) {
        float lastAngle = 0f;
        float totalAngle = 0f;
        float strength = 0f;
        for (int i = 0; i < springs.Count; i++) {
            int next = (i + 1) % springs.Count;
            if (!info.racingLine.closedPath && i >= next) {
                break;
            }
            float angle = MathHelper.GetAngle(springs[i].rotation * Vector3.forward, springs[next].rotation * Vector3.forward, springs[i].rotation * Vector3.up);
            strength = -100f * angle;
            Vector3 push = springs[i].rotation * Vector3.right * springs[i].length;
            Vector3 nextPush = springs[next].rotation * Vector3.right * springs[next].length;
            springs[i].mass1.force -= strength * push;
            springs[i].mass2.force += strength * push;
            springs[next].mass1.force += strength * nextPush;
            springs[next].mass2.force -= strength * nextPush;
            lastAngle = Mathf.Abs(angle);
            totalAngle += lastAngle;
        }
        return totalAngle;
    }

    /// <summary>
    /// Cubed angle times 100, so an angle of 0.1 gives only −0.1 while sharp bends dominate.
    /// </summary>
    protected float ApplyMinimumCurvatureAroundTightCorners(RacingLineInformation info, List<Spring> springs) {
        float lastAngle = 0f;
        float totalAngle = 0f;
        float strength = 0f;
        for (int i = 0; i < springs.Count; i++) {
            int next = (i + 1) % springs.Count;
            if (!info.racingLine.closedPath && i >= next) {
                break;
            }
            float angle = MathHelper.GetAngle(springs[i].rotation * Vector3.forward, springs[next].rotation * Vector3.forward, springs[i].rotation * Vector3.up);
            strength = -100f * Mathf.Pow(angle, 3f);
            Vector3 push = springs[i].rotation * Vector3.right * springs[i].length;
            Vector3 nextPush = springs[next].rotation * Vector3.right * springs[next].length;
            springs[i].mass1.force -= strength * push;
            springs[i].mass2.force += strength * push;
            springs[next].mass1.force += strength * nextPush;
            springs[next].mass2.force -= strength * nextPush;
            lastAngle = Mathf.Abs(angle);
            totalAngle += lastAngle;
        }
        return totalAngle;
    }

    protected float ApplyShortestPath(RacingLineInformation info, List<Spring> springs) {
        float lastAngle = 0f;
        float totalAngle = 0f;
        float strength = 0f;
        for (int i = 0; i < springs.Count; i++) {
            int next = (i + 1) % springs.Count;
            if (!info.racingLine.closedPath && i >= next) {
                break;
            }
            float angle = MathHelper.GetAngle(springs[i].rotation * Vector3.forward, springs[next].rotation * Vector3.forward, springs[i].rotation * Vector3.up);
            // Every bend gets a push of unit strength whatever its size; only the side depends on
            // the angle.
            strength = -Mathf.Sign(angle);
            Vector3 push = springs[i].rotation * Vector3.right * springs[i].length;
            Vector3 nextPush = springs[next].rotation * Vector3.right * springs[next].length;
            springs[i].mass1.force -= strength * push;
            springs[i].mass2.force += strength * push;
            springs[next].mass1.force += strength * nextPush;
            springs[next].mass2.force -= strength * nextPush;
            lastAngle = Mathf.Abs(angle);
            totalAngle += lastAngle;
        }
        return totalAngle;
    }

    /// <summary>
    /// The smoothing always uses weights of 0.9 and 0.1, and the larger 0.05 offset softens the
    /// division. For example, smoothed 0.1 and last 0.3 give 0.12, and an angle of 0.3 then gives
    /// −2 × 0.3 / 0.17 ≈ −3.53.
    /// </summary>
    protected float ApplySymmetricalAccelerationDeceleration(RacingLineInformation info, List<Spring> springs) {
        float lastAngle = 0f;
        float smoothedAngle = 0.1f;
        float totalAngle = 0f;
        float strength = 0f;
        for (int i = 0; i < springs.Count; i++) {
            int next = (i + 1) % springs.Count;
            if (!info.racingLine.closedPath && i >= next) {
                break;
            }
            float angle = MathHelper.GetAngle(springs[i].rotation * Vector3.forward, springs[next].rotation * Vector3.forward, springs[i].rotation * Vector3.up);
            smoothedAngle = smoothedAngle * 0.9f + 0.1f * lastAngle;
            strength = -2f * angle / (0.05f + smoothedAngle);
            Vector3 push = springs[i].rotation * Vector3.right * springs[i].length;
            Vector3 nextPush = springs[next].rotation * Vector3.right * springs[next].length;
            springs[i].mass1.force -= strength * push;
            springs[i].mass2.force += strength * push;
            springs[next].mass1.force += strength * nextPush;
            springs[next].mass2.force -= strength * nextPush;
            lastAngle = Mathf.Abs(angle);
            totalAngle += lastAngle;
        }
        return totalAngle;
    }

    /// <summary>
    /// Symmetric smoothing as above, applied to the cubed angle.
    /// </summary>
    protected float ApplySymmetricalMinimumCurvatureAroundTightCorners(RacingLineInformation info, List<Spring> springs) {
        float lastAngle = 0f;
        float smoothedAngle = 0.1f;
        float totalAngle = 0f;
        float strength = 0f;
        for (int i = 0; i < springs.Count; i++) {
            int next = (i + 1) % springs.Count;
            if (!info.racingLine.closedPath && i >= next) {
                break;
            }
            float angle = MathHelper.GetAngle(springs[i].rotation * Vector3.forward, springs[next].rotation * Vector3.forward, springs[i].rotation * Vector3.up);
            smoothedAngle = smoothedAngle * 0.9f + 0.1f * lastAngle;
            strength = -2f * Mathf.Pow(angle, 3f) / (0.05f + smoothedAngle);
            Vector3 push = springs[i].rotation * Vector3.right * springs[i].length;
            Vector3 nextPush = springs[next].rotation * Vector3.right * springs[next].length;
            springs[i].mass1.force -= strength * push;
            springs[i].mass2.force += strength * push;
            springs[next].mass1.force += strength * nextPush;
            springs[next].mass2.force -= strength * nextPush;
            lastAngle = Mathf.Abs(angle);
            totalAngle += lastAngle;
        }
        return totalAngle;
    }

    /// <summary>
    /// Rebuilds every mass's force from scratch. Velocity is damped here, before ProcessVelocities
    /// adds to it, so each iteration keeps 90% of the previous motion.
    /// </summary>
    protected void ProcessForces(RacingLineInformation info, List<Spring> springs, List<Mass> masses, Technique technique) {
        foreach (Mass mass in masses) {
            mass.force = Vector3.zero;
            mass.velocity *= 0.9f;
        }
        foreach (Spring spring in springs) {
            Vector3 stretch = spring.mass1.position - spring.mass2.position;
            // Hooke force along the link; the stretch is not normalised, so force grows with
            // length squared.
            spring.mass1.force += stretch * spring.stiffness * (stretch.magnitude - spring.restLength);
            // Example: ends 10 apart with rest length 8.75 and stiffness 1 give a force of
            // magnitude 12.5 on each end. It points from mass2 to mass1 on mass1, and
            // ProcessVelocities reverses that direction.
            spring.mass2.force -= stretch * spring.stiffness * (stretch.magnitude - spring.restLength);
        }
        // The Apply methods add their sideways forces on top of the spring forces; an unlisted
        // value leaves only the springs.
        switch (technique) {
            case Technique.AsymmetricalAccelerationDeceleration:
                ApplyAsymmetricalAccelerationDeceleration(info, springs);
                return;
            case Technique.AsymmetricalMinimumCurvatureAroundTightCorners:
                ApplyAsymmetricalMinimumCurvatureAroundTightCorners(info, springs);
                return;
            case Technique.MinimumCurvature:
                ApplyMinimumCurvature(info, springs);
                return;
            case Technique.MinimumCurvatureAroundTightCorners:
                ApplyMinimumCurvatureAroundTightCorners(info, springs);
                return;
            case Technique.ShortestPath:
                ApplyShortestPath(info, springs);
                return;
            case Technique.SymmetricalAccelerationDeceleration:
                ApplySymmetricalAccelerationDeceleration(info, springs);
                return;
            case Technique.SymmetricalMinimumCurvatureAroundTightCorners:
                ApplySymmetricalMinimumCurvatureAroundTightCorners(info, springs);
                return;
            default:
                return;
        }
    }

    protected void ProcessPositions(RacingLineInformation info, List<Mass> masses) {
        // On open paths the first and last masses never move; on closed paths every mass may move.
        int first = 1;
        int last = masses.Count - 2;
        if (info.racingLine.closedPath) {
            first = 0;
            last = masses.Count - 1;
        }
        for (int i = first; i <= last; i++) {
            Mass mass = masses[i];
            int index = info.nodeTree.FindNearest(mass.position);
            RacingLineNode nearest = info.nodes[index];
            Vector3 offset = mass.position - nearest.position;
            float distance = offset.magnitude;
            // The side is taken from the nearest reference node: a positive angle is checked
            // against the right border limit and a negative one against the left.
            float angle = MathHelper.GetAngle(nearest.rotation * Vector3.forward, offset, nearest.rotation * Vector3.up);
            float leftLimit = 0.6f * nearest.leftBorderDistance;
            float rightLimit = 0.6f * nearest.rightBorderDistance;
            Vector3 oldPosition = mass.position;
            // A mass moves only if it starts within 60% of the border distance on its side. For
            // example, a right border at 10 gives a limit of 6.
            if (Mathf.Approximately(angle, 0f) || (angle > float.Epsilon && distance <= rightLimit) || (angle < -float.Epsilon && distance <= leftLimit)) {
                mass.position += mass.velocity;
                offset = mass.position - nearest.position;
                distance = offset.magnitude;
                angle = MathHelper.GetAngle(nearest.rotation * Vector3.forward, offset, nearest.rotation * Vector3.up);
            }
            // A move that ends beyond the limit is undone and the velocity is zeroed. A mass that
            // already started outside does not move, and only loses its velocity.
            if (angle > float.Epsilon && distance > rightLimit) {
                mass.position = oldPosition;
                mass.velocity = Vector3.zero;
            } else if (angle < -float.Epsilon && distance > leftLimit) {
                mass.position = oldPosition;
                mass.velocity = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Normalises by the largest force, so the most pushed mass changes velocity by 0.1 divided by
    /// its weight. The negative scale makes velocity run opposite to the stored force. For example,
    /// maximum force 50 and a mass force of 25 at weight 1 give a change of 0.05.
    /// </summary>
    protected void ProcessVelocities(List<Mass> masses) {
        float maxForce = 0f;
        foreach (Mass mass in masses) {
            float magnitude = mass.force.magnitude;
            if (magnitude > maxForce) {
                maxForce = magnitude;
            }
        }
        foreach (Mass mass in masses) {
            float scale = -0.1f / (mass.weight * maxForce);
            mass.velocity += mass.force * scale;
        }
    }

    protected void WeldNodes(RacingLineInformation info, List<Spring> springs, List<Mass> masses) {
        int count = springs.Count;
        // Walking backwards keeps RemoveAt from shifting springs that are still to be visited.
        for (int i = count - 1; i >= 0; i--) {
            Spring spring = springs[i];
            // For example, an average width of 10 welds any spring shorter than 1; mass2 is folded
            // into mass1 by averaging position, weight, force and velocity.
            if (spring.length < info.racingLine.averageTrackWidth / 10f) {
                spring.mass1.position = 0.5f * (spring.mass1.position + spring.mass2.position);
                spring.mass1.weight = 0.5f * (spring.mass1.weight + spring.mass2.weight);
                spring.mass1.force = 0.5f * (spring.mass1.force + spring.mass2.force);
                spring.mass1.velocity = 0.5f * (spring.mass1.velocity + spring.mass2.velocity);
                int lastIndex = springs.Count - 1;
                if (i > 0) {
                    // The previous spring keeps its ends, but mass1 has moved, so its rest length
                    // is reset to 0.875 of the new distance.
                    springs[i - 1].restLength = Spring.DEFAULT_REST_LENGTH_MODIFIER * Vector3.Distance(springs[i - 1].mass1.position, spring.mass1.position);
                } else if (info.racingLine.closedPath) {
                    springs[lastIndex].restLength = Spring.DEFAULT_REST_LENGTH_MODIFIER * Vector3.Distance(springs[lastIndex].mass1.position, spring.mass1.position);
                }
                if (i < lastIndex) {
                    // The following spring's mass1 was the discarded mass2, so it is rewired to
                    // the merged mass before mass2 is removed.
                    springs[i + 1].mass1 = spring.mass1;
                    springs[i + 1].restLength = Spring.DEFAULT_REST_LENGTH_MODIFIER * Vector3.Distance(spring.mass1.position, springs[i + 1].mass2.position);
                } else if (info.racingLine.closedPath) {
                    springs[0].mass1 = spring.mass1;
                    springs[0].restLength = Spring.DEFAULT_REST_LENGTH_MODIFIER * Vector3.Distance(spring.mass1.position, springs[0].mass2.position);
                }
                masses.Remove(spring.mass2);
                springs.RemoveAt(i);
            }
        }
    }
}
