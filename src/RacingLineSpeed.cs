/*
 * Serializable pair of a speed and a display colour, defaulting to 50 and red, with a
 * field-by-field copy constructor.
 */
using UnityEngine;

using System;

[Serializable]
public class RacingLineSpeed {
    public float speed;
    public Color color;

    public RacingLineSpeed() : this(50f, Color.red) {
        // NOP
    }

    public RacingLineSpeed(float speed, Color color) {
    	this.speed = speed;
        this.color = color;
    }

    public RacingLineSpeed(RacingLineSpeed other) {
        this.speed = other.speed;
        this.color = other.color;
    }
}
