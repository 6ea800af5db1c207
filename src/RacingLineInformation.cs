using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Information about a racing line.
/// This class allows to optimize the performance, by not getting a node from different racing lines, but instead defining non-uniform distance on nodes.
/// If too many racing lines are created, the calculations needed to get the nodes and other information started to be expensive. Hence, this class was created.
/// </summary>
[System.Serializable]
public class RacingLineInformation {
    /// <summary>
    /// Initializes a new instance of the <see cref="RacingLineInformation"/> class.
    /// </summary>
    /// <param name="racingLine">The racing line.</param>
    public RacingLineInformation(BaseRacingLine racingLine) : this(racingLine, 1) {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RacingLineInformation"/> class.
    /// </summary>
    /// <param name="racingLine">The racing line.</param>
    /// <param name="distanceBetweenNodes">The distance between nodes.</param>
    public RacingLineInformation(BaseRacingLine racingLine, float distanceBetweenNodes) {
        this.racingLine = racingLine;

        try {
            // Step is a fraction of the track, not a distance; for example 1 unit on a 500-unit
            // track gives 0.002, about 500 nodes.
            this.step = distanceBetweenNodes / racingLine.trackLength;
            List<Vector3> positions = new List<Vector3>();
            this.nodes = new List<RacingLineNode>();

            // Sampling covers 0 up to but not including 1, so the closing point at 1 is not added
            // twice.
            for (float percentage = 0; percentage < 1; percentage += step) {
                // Nodes and positions are added together, so an index returned by the tree matches
                // the same index in nodes.
                RacingLineNode node = racingLine.GetNode(percentage);
                positions.Add(node.position);
                nodes.Add(node);
            }

            // The tree is built once from every sampled position, to answer nearest-node lookups
            // quickly.
            this.nodeTree = KDTree.MakeFromPoints(positions.ToArray());
        }
        catch (NullReferenceException) { // racingLine == null
        }
    }

    /// <summary>
    /// Gets the racing line.
    /// </summary>
    /// <value>The racing line.</value>
    public BaseRacingLine racingLine { get; private set; }

    /// <summary>
    /// Gets the nodes.
    /// </summary>
    /// <value>The nodes.</value>
    public List<RacingLineNode> nodes { get; private set; }

    /// <summary>
    /// Gets the node's KD tree.
    /// Used to quickly get the closest node to a given position.
    /// </summary>
    /// <value>The node tree.</value>
    public KDTree nodeTree { get; private set; }

    /// <summary>
    /// Gets the step.
    /// A node index every time index += step.
    /// </summary>
    /// <value>The step.</value>
    public float step { get; private set; }
}
