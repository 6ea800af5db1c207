/*
 * Moves every child collider's GameObject to the "Ghost" layer and blinks the renderers, then
 * moves them back to "Car" once time is up and no "Car" collider overlaps the car. Activate sets
 * the end time, and Start applies ghost or normal state. The enabled flag mirrors the ghost state,
 * so Update runs only while ghosted. Disabling makes the renderers visible again.
 */
using UnityEngine;
using System;

namespace MELDENEX
{
  public class Ghost : MonoBehaviour
  {
    public float m_blinkTime = 0.5f;

    static int s_normalLayerId;
    static int s_ghostLayerId;
    GameObject[] m_colliders;
    Renderer[] m_renderers;

    float m_capsuleHalfLength;
    float m_capsuleRadius;

    float m_end;

    float m_blinkNextSwitch;

    void Awake()
    {
      // The lookups run once, and later instances reuse the static ids.
      if (s_normalLayerId == 0)
      {
        s_normalLayerId = LayerMask.NameToLayer("Car");
        s_ghostLayerId = LayerMask.NameToLayer("Ghost");
      }
    }

    void Start()
    {
      m_colliders = Array.ConvertAll(GetComponentsInChildren<Collider>(), c => c.gameObject);
      m_renderers = GetComponentsInChildren<Renderer>();

      var bounds = GetComponentInChildren<CarCollidersWrapper>().wrapped.m_bounds;
      m_capsuleRadius = bounds.extents.x;
      // The capsule's rounded ends add the radius, so its full length matches the bounds. With
      // extents x=1 and z=2.5, the radius is 1 and the half length 1.5, giving a length of 2·1.5 +
      // 2·1 = 5.
      m_capsuleHalfLength = bounds.extents.z - m_capsuleRadius;
      // m_end is zero only if Activate was not called before Start.
      if (m_end < float.Epsilon)
      {
        Deactivate();
      }
      else
      {
        SetAsGhost(true);
      }
    }

    public void Activate(float duration)
    {
      // A zero or negative duration ghosts forever, because an infinite end time is never passed.
      if (duration > float.Epsilon)
        m_end = Time.time + duration;
      else
        m_end = float.PositiveInfinity;

      // Before Start the colliders are not collected yet, so Start applies the ghost state
      // instead.
      if (m_colliders != null)
        SetAsGhost(true);
    }

    void Deactivate()
    {
      SetAsGhost(false);
    }

    void SetAsGhost(bool ghost)
    {
      int layer = ghost ? s_ghostLayerId : s_normalLayerId;
      Array.ForEach(m_colliders, go => go.layer = layer);
      m_blinkNextSwitch = Time.time + m_blinkTime;
      // Setting enabled to false stops Update and runs OnDisable, which turns the renderers back
      // on.
      enabled = ghost;
    }

    void OnDisable()
    {
      // Disabled or destroyed before Start has collected the renderers.
      if (m_renderers == null) return;

      if (Array.Exists(m_renderers, r => r == null))
      {
        m_renderers = Array.FindAll(m_renderers, r => r != null);
      }

      Array.ForEach(m_renderers, r => r.enabled = true);
    }

    void Update()
    {
      if (Time.time > m_blinkNextSwitch)
      {
        if (Array.Exists(m_renderers, r => r == null))
        {
          m_renderers = Array.FindAll(m_renderers, r => r != null);
        }

        Array.ForEach(m_renderers, r => r.enabled = !r.enabled);
        m_blinkNextSwitch = Time.time + m_blinkTime;
      }

      // The mask checks only the "Car" layer, so the car's own colliders, which are still on
      // "Ghost", never block the switch back.
      if (m_end > float.Epsilon && Time.time > m_end && !Physics.CheckCapsule(
            transform.position + transform.forward * m_capsuleHalfLength,
            transform.position - transform.forward * m_capsuleHalfLength,
            m_capsuleRadius,
            1 << s_normalLayerId
        )
      )
      {
        Deactivate();
      }
    }
  }
}
