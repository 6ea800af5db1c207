/*
 * Unity component that drives a Cameras instance for one target car. Awake configures it and
 * subscribes to shake and "Camera" index messages, and OnDestroy disposes both subscriptions;
 * Start applies the saved camera option. Update turns on the rear view while the car is in
 * reverse, and LateUpdate lets Cameras smooth the stored pose, then adds a fading shake offset
 * before writing the transform.
 */
using System;
using UnityEngine;
using UniRx;

namespace MELDENEX
{

// Unity wrapper for Cameras
public class CamerasWrapper : BehaviourWrapper<Cameras>
{
    Transform m_target;
    CarControl m_carControl;
    /// <summary>
    /// Smoothed pose carried between frames through Cameras.Update by ref; Start seeds it from the
    /// transform.
    /// </summary>
    Vector3 m_position;
    Quaternion m_rotation;
    float m_shakeStart;
    float m_shakeEnd;
    float m_shakeAmplitude;
    /// <summary>
    /// Starts empty, so OnDestroy has nothing to dispose if Awake never ran.
    /// </summary>
    System.IDisposable[] m_events = new System.IDisposable[0];
    // These relate to Cameras class, but are kept serializable
    public Cameras.Configuration[] m_configurations = new[]
    {
        new Cameras.Configuration // Chase cam 1
        {
            m_position = new Vector3( 0, 1.2f, -4.8f ),
            m_rotation = Quaternion.Euler( 7, 0, 0 ),
            m_fov = 60f
        },
        new Cameras.Configuration // Chase cam 2
        {
            m_position = new Vector3( 0, 1.5f, -6.2f ),
            m_rotation = Quaternion.Euler( 10f, 0, 0 ),
            m_fov = 60f
        },
        new Cameras.Configuration // Hood cam
        {
            m_position = new Vector3( 0, -0.4f, 2.48f ),
            m_rotation = Quaternion.identity,
            m_fixed = true,
            m_fov = 60f,
        },
        new Cameras.Configuration // Cockpit cam
        {
            m_position = new Vector3( -0.4f, 0.45f, -0.15f ),
            m_rotation = Quaternion.identity,
            m_fixed = true,
            m_fov = 45f,
        }
    };
    public float m_heightDamping = 8.0f;
    public float m_rotationDamping = 3.0f;

    public Transform Target
    {
        get
        {
            return m_target;
        }
        set
        {
            m_target = value;
            // Caching CarControl lets Update read the gear each frame; a target without one never
            // gets the rear view.
            m_carControl = value != null ? value.GetComponent<CarControl>() : null;
        }
    }

    public bool freeMode
    {
        get;
        private set;
    }

    void Awake ()
    {
        // Keeps a Cameras already assigned and creates one only when none is set.
        wrapped = wrapped ?? new Cameras();
        wrapped.SetConfigurations( m_configurations );
        wrapped.SetDamping( m_heightDamping, m_rotationDamping );
        m_events = new[]
        {
            Event.Get<CameraShakerOnCollision.ShakeMessage>( CameraShakerOnCollision.MessageType.Shake ).Subscribe( Shake ),
            Event.Get<int>( "Camera" ).Subscribe( SetCamera )
        };
    }

    void Start ()
    {
        // Set initial camera state
        SetCamera( Options.Camera );
        m_position = transform.position;
        m_rotation = transform.rotation;
    }

    void OnDestroy ()
    {
        foreach ( var disp in m_events )
        {
            disp.Dispose();
        }
    }

    void Shake ( CameraShakerOnCollision.ShakeMessage msg )
    {
        if ( m_target != msg.m_origin )
        {
            return;
        }
        // A shake during a running one keeps the larger amplitude, e.g. 0.3 active and 0.1 new
        // stays 0.3; the end time only ever grows, and the fade restarts from now.
        m_shakeAmplitude = Time.time < m_shakeEnd ? Mathf.Max( m_shakeAmplitude, msg.m_amplitude ) : msg.m_amplitude;
        m_shakeStart = Time.time;
        m_shakeEnd = Mathf.Max( m_shakeEnd, Time.time + msg.m_duration );
    }

    void SetCamera ( int cameraIndex )
    {
        wrapped.camera = cameraIndex;
        camera.fieldOfView = wrapped.fov;
    }

    void Update ()
    {
        wrapped.rear = m_carControl != null && m_carControl.gearInput < 0;
    }

    void LateUpdate ()
    {
        if ( m_target == null )
        {
            return;
        }
        wrapped.Update( m_target.position, m_target.rotation, ref m_position, ref m_rotation, Time.deltaTime );

        // Apply camera shake
        Vector3 shakeOffset = UnityEngine.Random.insideUnitCircle * m_shakeAmplitude * Mathf.Cos( Mathf.InverseLerp( m_shakeStart, m_shakeEnd, Time.time ) * Mathf.PI * 0.5f ) * Time.timeScale;
        transform.position = m_position + m_rotation * shakeOffset;
        transform.rotation = m_rotation;
    }
}
}
