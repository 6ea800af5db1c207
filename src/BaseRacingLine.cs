using UnityEngine;

using System;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// A racing line: nodes along the track, parametrized by track percentage (the fraction of the
/// line's length from its first node, 0 to 1), and the track sectors along it.
/// Its JSON holds "closedPath", "nodes" (each with "position" [x,y,z], "rotation" [x,y,z,w], the
/// border and wall distances, "maxSpeed", "banking", "isCheckpoint") and "sectors" (each with
/// "gripModifier", "decelerationModifier", "lookAheadDistance", "percentageEndOfSector").
/// </summary>
public class BaseRacingLine : MonoBehaviour {
    [SerializeField]
    protected List<RacingLineNode> _nodes = new List<RacingLineNode>();
    [SerializeField]
    protected List<TrackSector> _sectors = new List<TrackSector>();
    [SerializeField]
    protected bool _closedPath = true;
    [SerializeField]
    protected Color _trackColor = Color.cyan;

    protected float[] _distances;   //!< Distance along the line from the first node to each node (and back to it when closed).

    public bool closedPath {
        get { return _closedPath; }
        set { _closedPath = value; _distances = null; }
    }

    public Color trackColor {
        get { return _trackColor; }
        set { _trackColor = value; }
    }

    public float trackLength {
        get {
            var d = GetDistances();
            return d[d.Length - 1];
        }
    }

    public float averageTrackWidth {
        get {
            float sum = 0.0f;
            foreach (var n in _nodes) {
                sum += n.trackWidth;
            }
            return _nodes.Count > 0 ? sum / _nodes.Count : 0.0f;
        }
    }

    public static BaseRacingLine FromJson(string json, GameObject host) {
        var line = host.AddComponent("RacingLine") as BaseRacingLine;
        JsonData data = JsonMapper.ToObject(json);
        if (data.ContainsKey("closedPath")) {
            line._closedPath = (bool)data["closedPath"];
        }
        foreach (JsonData n in data["nodes"]) {
            var node = new RacingLineNode();
            node.position = new Vector3(Number(n["position"][0]), Number(n["position"][1]), Number(n["position"][2]));
            if (n.ContainsKey("rotation")) {
                node.rotation = new Quaternion(Number(n["rotation"][0]), Number(n["rotation"][1]), Number(n["rotation"][2]), Number(n["rotation"][3]));
            }
            node.leftBorderDistance = Number(n, "leftBorderDistance", 0.0f);
            node.rightBorderDistance = Number(n, "rightBorderDistance", 0.0f);
            node.leftWallDistance = Number(n, "leftWallDistance", node.leftBorderDistance);
            node.rightWallDistance = Number(n, "rightWallDistance", node.rightBorderDistance);
            node.maxSpeed = Number(n, "maxSpeed", node.maxSpeed);
            node.banking = Number(n, "banking", 0.0f);
            node.isCheckpoint = n.ContainsKey("isCheckpoint") && (bool)n["isCheckpoint"];
            line._nodes.Add(node);
        }
        var sectors = new List<TrackSector>();
        if (data.ContainsKey("sectors")) {
            foreach (JsonData s in data["sectors"]) {
                var sector = new TrackSector();
                sector.gripModifier = Number(s, "gripModifier", sector.gripModifier);
                sector.decelerationModifier = Number(s, "decelerationModifier", sector.decelerationModifier);
                sector.lookAheadDistance = Number(s, "lookAheadDistance", sector.lookAheadDistance);
                sector.percentageEndOfSector = Number(s, "percentageEndOfSector", sector.percentageEndOfSector);
                sectors.Add(sector);
            }
        }
        line.SetSectors(sectors);
        line._distances = null;
        return line;
    }

    static float Number(JsonData d) {
        return d.IsInt ? (int)d : d.IsLong ? (long)d : (float)(double)d;
    }

    static float Number(JsonData d, string key, float defaultValue) {
        return d.ContainsKey(key) ? Number(d[key]) : defaultValue;
    }

    protected float[] GetDistances() {
        var distances = _distances;
        if (distances == null || distances.Length != _nodes.Count + 1) {
            distances = new float[_nodes.Count + 1];
            for (int i = 1; i < _nodes.Count; i++) {
                distances[i] = distances[i - 1] + Vector3.Distance(_nodes[i - 1].position, _nodes[i].position);
            }
            distances[_nodes.Count] = _nodes.Count == 0 ? 0.0f : distances[_nodes.Count - 1];
            if (_closedPath && _nodes.Count > 1) {
                distances[_nodes.Count] += Vector3.Distance(_nodes[_nodes.Count - 1].position, _nodes[0].position);
            }
            _distances = distances;
        }
        return distances;
    }

    /// <summary>
    /// A closed line wraps percentages outside 0..1 around; an open one clamps them.
    /// </summary>
    protected float Wrap(float trackPercentage) {
        return _closedPath ? Mathf.Repeat(trackPercentage, 1.0f) : Mathf.Clamp01(trackPercentage);
    }

    /// <summary>
    /// A new node interpolated between the two nodes around the percentage.
    /// </summary>
    public RacingLineNode GetNode(float trackPercentage) {
        var d = GetDistances();
        float distance = Wrap(trackPercentage) * d[d.Length - 1];
        int i = Array.BinarySearch(d, 0, _nodes.Count, distance);
        if (i < 0) {
            i = ~i - 1;
        }
        i = Mathf.Clamp(i, 0, _nodes.Count - 1);
        var a = _nodes[i];
        var b = _nodes[i + 1 < _nodes.Count ? i + 1 : (_closedPath ? 0 : i)];
        float segment = d[i + 1] - d[i];
        float t = segment > 0.0f ? Mathf.Clamp01((distance - d[i]) / segment) : 0.0f;
        var node = new RacingLineNode();
        node.position = Vector3.Lerp(a.position, b.position, t);
        node.rotation = Quaternion.Slerp(a.rotation, b.rotation, t);
        node.leftBorderDistance = Mathf.Lerp(a.leftBorderDistance, b.leftBorderDistance, t);
        node.rightBorderDistance = Mathf.Lerp(a.rightBorderDistance, b.rightBorderDistance, t);
        node.leftWallDistance = Mathf.Lerp(a.leftWallDistance, b.leftWallDistance, t);
        node.rightWallDistance = Mathf.Lerp(a.rightWallDistance, b.rightWallDistance, t);
        node.maxSpeed = Mathf.Lerp(a.maxSpeed, b.maxSpeed, t);
        node.banking = Mathf.Lerp(a.banking, b.banking, t);
        node.isCheckpoint = t == 0.0f && a.isCheckpoint;
        return node;
    }

    public RacingLineNode[] GetNodes() {
        return _nodes.ConvertAll(n => new RacingLineNode(n)).ToArray();
    }

    public void SetNodes(RacingLineNode[] nodes) {
        _nodes = new List<RacingLineNode>(nodes);
        _distances = null;
    }

    /// <summary>
    /// Every node of the line, in order; the ones marking a checkpoint have isCheckpoint set.
    /// </summary>
    public RacingLineNode[] GetCheckpoints() {
        return GetNodes();
    }

    public float GetNodeTrackPercentage(int nodeIndex) {
        var d = GetDistances();
        return d[nodeIndex] / d[d.Length - 1];
    }

    /// <summary>
    /// Meters along the line from one percentage to a later one (wrapping on a closed line).
    /// </summary>
    public float GetDistance(float fromTrackPercentage, float toTrackPercentage) {
        float delta = toTrackPercentage - fromTrackPercentage;
        if (delta < 0.0f && _closedPath) {
            delta += 1.0f;
        }
        return Mathf.Abs(delta) * trackLength;
    }

    public Vector3 InterpolateLeftBorderPosition(float trackPercentage) {
        return GetNode(trackPercentage).leftBorderPosition;
    }

    public Vector3 InterpolateRightBorderPosition(float trackPercentage) {
        return GetNode(trackPercentage).rightBorderPosition;
    }

    /// <summary>
    /// Each sector starts where the previous one ends.
    /// </summary>
    public void SetSectors(List<TrackSector> sectors) {
        _sectors = new List<TrackSector>(sectors);
        for (int i = 0; i < _sectors.Count; i++) {
            _sectors[i].percentageStartOfSector = i > 0 ? _sectors[i - 1].percentageEndOfSector : 0.0f;
        }
    }

    /// <summary>
    /// The sector holding the percentage; a default sector when the line has none.
    /// </summary>
    public TrackSector GetSector(float trackPercentage) {
        float p = Wrap(trackPercentage);
        foreach (var s in _sectors) {
            if (p <= s.percentageEndOfSector) {
                return s;
            }
        }
        return _sectors.Count > 0 ? _sectors[_sectors.Count - 1] : new TrackSector();
    }

    /// <summary>
    /// A sector whose modifiers are the averages of the sectors over the window, weighted by how
    /// much of the window each covers.
    /// </summary>
    public TrackSector GetTrackInformation(float fromTrackPercentage, float toTrackPercentage) {
        var info = new TrackSector(0.0f, 0.0f, 0.0f, fromTrackPercentage, toTrackPercentage, _trackColor);
        const int samples = 16;
        for (int i = 0; i < samples; i++) {
            var s = GetSector(Mathf.Lerp(fromTrackPercentage, toTrackPercentage, (i + 0.5f) / samples));
            info.gripModifier += s.gripModifier / samples;
            info.decelerationModifier += s.decelerationModifier / samples;
            info.lookAheadDistance += s.lookAheadDistance / samples;
        }
        return info;
    }
}
