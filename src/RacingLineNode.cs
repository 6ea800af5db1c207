using UnityEngine;

using System;

/// <summary>
/// A point of a racing line with its heading and the track's borders and walls on each side.
/// Lateral displacements run from 0 at the left border to 1 at the right border.
/// </summary>
[Serializable]
public class RacingLineNode {
    public RacingLineNode() {
        rotation = Quaternion.identity;
        maxSpeed = 10000.0f;
    }

    public RacingLineNode(RacingLineNode other) {
        position = other.position;
        rotation = other.rotation;
        leftBorderDistance = other.leftBorderDistance;
        rightBorderDistance = other.rightBorderDistance;
        leftWallDistance = other.leftWallDistance;
        rightWallDistance = other.rightWallDistance;
        maxSpeed = other.maxSpeed;
        banking = other.banking;
        isCheckpoint = other.isCheckpoint;
    }

    public Vector3 position { get; set; }
    public Quaternion rotation { get; set; }
    public float leftBorderDistance { get; set; }
    public float rightBorderDistance { get; set; }
    public float leftWallDistance { get; set; }
    public float rightWallDistance { get; set; }
    public float maxSpeed { get; set; }
    public float banking { get; set; }
    public bool isCheckpoint { get; set; }

    public Vector3 leftBorderPosition {
        get { return position - rotation * Vector3.right * leftBorderDistance; }
    }

    public Vector3 rightBorderPosition {
        get { return position + rotation * Vector3.right * rightBorderDistance; }
    }

    public Vector3 leftWallPosition {
        get { return position - rotation * Vector3.right * leftWallDistance; }
    }

    public Vector3 rightWallPosition {
        get { return position + rotation * Vector3.right * rightWallDistance; }
    }

    public float trackWidth {
        get { return leftBorderDistance + rightBorderDistance; }
    }

    /// <summary>
    /// Lateral position of a point across the track at this node, 0 at the left border and 1 at the right.
    /// </summary>
    public float GetDisplacement(Vector3 worldPosition) {
        float offset = Vector3.Dot(worldPosition - position, rotation * Vector3.right);
        return (leftBorderDistance + offset) / trackWidth;
    }

    public float GetNodeDisplacement() {
        return leftBorderDistance / trackWidth;
    }

    /// <summary>
    /// A new node moved sideways to the given displacement; borders and walls stay where they are.
    /// </summary>
    public RacingLineNode GetDisplacedNode(float displacement) {
        float offset = displacement * trackWidth - leftBorderDistance;
        var node = new RacingLineNode(this);
        node.position = position + rotation * Vector3.right * offset;
        node.leftBorderDistance += offset;
        node.rightBorderDistance -= offset;
        node.leftWallDistance += offset;
        node.rightWallDistance -= offset;
        return node;
    }
}
