using UnityEngine;

using System;

/// <summary>
/// A method, by name, on a GameObject; the checkpoint manager sends it the event object.
/// </summary>
[Serializable]
public class EventCallback {
    public GameObject gameObject;
    public string methodName;

    public EventCallback(GameObject gameObject, string methodName) {
        this.gameObject = gameObject;
        this.methodName = methodName;
    }
}
