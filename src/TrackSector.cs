/*
 * Serializable description of one stretch of a racing line, bounded by start and end fractions of
 * the track, with grip, deceleration and look-ahead factors and a display colour. Unity serializes
 * the backing fields, and the properties read and write them without validation. A default sector
 * spans from 0 to 1 in cyan.
 */
using UnityEngine;

using System;

[Serializable]
public class TrackSector {
    /// <summary>
    /// GenerateSectors never sets this, deriving each start from the previous sector's end, so
    /// there it stays at 0.
    /// </summary>
    [SerializeField]
    protected float _percentageStartOfSector;
    [SerializeField]
    protected float _gripModifier = 0.5f;
    [SerializeField]
    protected float _decelerationModifier = 0.1f;
    [SerializeField]
    protected float _lookAheadDistance = 0.01f;
    /// <summary>
    /// Defaults to 1, so a sector reaches the end of the track until its end is set.
    /// </summary>
    [SerializeField]
    protected float _percentageEndOfSector = 1f;
    [SerializeField]
    protected Color _color = Color.cyan;

    public TrackSector() {
        // NOP
    }

    /// <summary>
    /// Copies every serialized field; the start is written to its backing field directly, with the
    /// same effect as the property.
    /// </summary>
    public TrackSector(TrackSector other) {
        this.gripModifier = other.gripModifier;
        this.decelerationModifier = other.decelerationModifier;
        this.lookAheadDistance = other.lookAheadDistance;
        this._percentageStartOfSector = other.percentageStartOfSector;
        this.percentageEndOfSector = other.percentageEndOfSector;
        this.color = other.color;
    }

    /// <summary>
    /// The start defaults to 0, so the sector runs from the beginning of the track.
    /// </summary>
    public TrackSector(float gripModifier, float decelerationModifier, float lookAheadDistance, float percentageEndOfSector, Color color) : this(gripModifier, decelerationModifier, lookAheadDistance, 0f, percentageEndOfSector, color) {
        // NOP
    }

    public TrackSector(float gripModifier, float decelerationModifier, float lookAheadDistance, float percentageStartOfSector, float percentageEndOfSector, Color color) {
    	this.gripModifier = gripModifier;
        this.decelerationModifier = decelerationModifier;
        this.lookAheadDistance = lookAheadDistance;
        this.percentageStartOfSector = percentageStartOfSector;
        this.percentageEndOfSector = percentageEndOfSector;
        this.color = color;
    }

    public float gripModifier {
        get {
            return _gripModifier;
        }
        set {
            _gripModifier = value;
        }
    }

    public float decelerationModifier {
        get {
            return _decelerationModifier;
        }
        set {
            _decelerationModifier = value;
        }
    }

    public float lookAheadDistance {
        get {
            return _lookAheadDistance;
        }
        set {
            _lookAheadDistance = value;
        }
    }

    public float percentageStartOfSector {
        get {
            return _percentageStartOfSector;
        }
        set {
            _percentageStartOfSector = value;
        }
    }
    public float percentageEndOfSector {
        get {
            return _percentageEndOfSector;
        }
        set {
            _percentageEndOfSector = value;
        }
    }
    /// <summary>
    /// For example, start 0.2 and end 0.5 give 0.3; the result is negative if the start exceeds the
    /// end.
    /// </summary>
    public float length {
    	get {
    		return _percentageEndOfSector - _percentageStartOfSector;
    	}
    }
    public Color color {
        get {
            return _color;
        }
        set {
            _color = value;
        }
    }
}
