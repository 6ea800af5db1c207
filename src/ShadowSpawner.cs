/*
 * Keeps a single pooled shadow projector following this object while the "GraphicShadows" option
 * is on. Start applies the current option, the event toggles it afterwards, and OnDestroy removes
 * the projector and ends the subscription.
 */
using UnityEngine;
using System;

namespace MELDENEX
{
  public class ShadowSpawner : MonoBehaviour
  {
    public GameObject m_prefab;

    ProjectorFollow m_projector;
    System.IDisposable m_event;

    void Awake()
    {
      m_event = Event.Get<bool>("GraphicShadows").Subscribe(SetShadowEnabled);
    }

    void Start()
    {
      SetShadowEnabled(Options.GraphicShadows);
    }

    void OnDestroy()
    {
      SetShadowEnabled(false);

      m_event.Dispose();
      m_event = null;
    }

    void SetShadowEnabled(bool enable)
    {
      // The null checks make repeated enable or disable calls no-ops.
      if (enable && m_projector == null)
      {
        m_projector = Pool.InstantiateFromPool(m_prefab).GetComponent<ProjectorFollow>();
        m_projector.m_target = transform;
      }
      else if (!enable && m_projector != null)
      {
        m_projector.gameObject.Kill();
        m_projector = null;
      }
    }
  }
}
