//
// Utility class for making texture overlay effect.
//

using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

namespace MELDENEX
{
  #region Texture drawer class

  /// <summary>
  /// Each instance queues one drawing session on a shared hidden behaviour. The constructor queues
  /// the target setup and the Add methods queue graphics. Dispose queues the render, the callback
  /// and the cleanup, so the callback fires in a later Update, not inside a using block.
  /// </summary>
  public class TextureDrawer : IDisposable
  {
    /// <summary>
    /// Created on first construction and shared by all drawers, whose sessions run one after
    /// another in queue order.
    /// </summary>
    static TextureDrawerBehaviour s_behaviour;

    System.Action<Texture> m_callback;

    public TextureDrawer(RenderTexture texture, System.Action<Texture> callback)
    {
      if (s_behaviour == null)
        s_behaviour = new GameObject("TextureDrawer").AddComponent<TextureDrawerBehaviour>();

      s_behaviour.PushNewTexture(texture);

      m_callback = callback;
    }

    public void Dispose()
    {
      s_behaviour.PushFinish(m_callback);
    }

    public void AddText(string text, Vector2 uvPosition, float yOffset, float rotation, Font font, int size, Color color, bool outline, Color outlineColor)
    {
      s_behaviour.PushAddText(text, uvPosition, yOffset, rotation, font, size, color, outline, outlineColor);
    }

    public void AddSprite(Sprite sprite, Vector2 uvPosition, float rotation, Vector2 size)
    {
      s_behaviour.PushAddSprite(sprite, uvPosition, rotation, size);
    }
  }

  /// <summary>
  /// Renders UI graphics into a RenderTexture by running queued actions in Update. It uses a
  /// disabled camera that sees only the UI layer and a canvas bound to that camera.
  /// </summary>
  public class TextureDrawerBehaviour : MonoBehaviour
  {
    static int uiLayer
    {
      get
      {
        // Zero marks a layer not yet looked up.
        if (s_uiLayer == 0)
          s_uiLayer = LayerMask.NameToLayer("UI");

        return s_uiLayer;
      }
    }

    Camera m_camera;
    RectTransform m_canvas;
    static int s_uiLayer;

    Queue<System.Action> m_actions;

    /// <summary>
    /// Awake runs inside AddComponent, so the queue exists before the constructor's first push.
    /// </summary>
    void Awake()
    {
      if (m_canvas == null)
      {
        var go_camera = new GameObject("TextureDrawer Camera");
        m_camera = go_camera.AddComponent<Camera>();
        // While disabled, the camera draws only when Render calls it explicitly.
        m_camera.enabled = false;
        m_camera.clearFlags = CameraClearFlags.SolidColor;
        m_camera.backgroundColor = Color.clear;
        m_camera.cullingMask = 1 << uiLayer;

        var go_canvas = new GameObject("TextureDrawer");
        go_canvas.layer = uiLayer;
        m_canvas = go_canvas.AddComponent<RectTransform>();
        var canvas = go_canvas.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.worldCamera = m_camera;
      }

      m_actions = new Queue<System.Action>();
    }

    public void PushNewTexture(RenderTexture rt)
    {
      m_actions.Enqueue(() =>
        {
          Initialize(rt);
        });
    }

    public void PushAddText(string text, Vector2 uvPosition, float yOffset, float rotation, Font font, int size, Color color, bool outline, Color outlineColor)
    {
      m_actions.Enqueue(() =>
        {
          AddText(text, uvPosition, yOffset, rotation, font, size, color, outline, outlineColor);
        });
    }

    public void PushAddSprite(Sprite sprite, Vector2 uvPosition, float rotation, Vector2 size)
    {
      m_actions.Enqueue(() =>
        {
          AddSprite(sprite, uvPosition, rotation, size);
        });
    }

    /// <summary>
    /// Update stops at the null marker, so rendering, the callback and cleanup run one Update after
    /// the graphics were set up.
    /// </summary>
    public void PushFinish(System.Action<Texture> callback)
    {
      m_actions.Enqueue(null);

      m_actions.Enqueue(() =>
        {
          Render();
        });

      m_actions.Enqueue(() =>
        {
          callback(m_camera.targetTexture);
        });

      m_actions.Enqueue(() =>
        {
          Finalize();
        });
    }

    /// <summary>
    /// Two sessions queued in one frame run as follows. Frame 1 sets up A. Frame 2 renders A, calls
    /// back, finalizes A and sets up B. Frame 3 finishes B.
    /// </summary>
    void Update()
    {
      while (m_actions.Count > 0)
      {
        var action = m_actions.Dequeue();
        if (action == null)
          break;

        action();
      }
    }

    void Initialize(RenderTexture rt)
    {
      m_camera.targetTexture = rt;
      m_canvas.gameObject.SetActive(true);
      m_camera.gameObject.SetActive(true);
    }

    /// <summary>
    /// Takes an inactive graphic of type T under the canvas, searching inactive children too, or
    /// creates one. It then anchors the graphic at uvPosition as a fraction of the canvas.
    /// </summary>
    void AddComponentFromPool<T>(out T comp, out RectTransform rect, string name, Vector2 uvPosition, float rotation)
      where T : UnityEngine.UI.Graphic
    {
      // Finalize deactivates every child, so inactive graphics are free leftovers, while active
      // ones belong to the current session.
      comp = Array.Find(m_canvas.GetComponentsInChildren<T>(true), IsInactive);
      if (comp == null)
      {
        var go = new GameObject(string.Format("{0}: {1}", typeof(T).Name, name));
        go.layer = uiLayer;
        rect = go.AddComponent<RectTransform>();
        rect.SetParent(m_canvas, false);
        rect.localPosition = Vector3.zero;
        rect.sizeDelta = Vector2.zero;
        comp = go.AddComponent<T>();
      }
      else
      {
        var go = comp.gameObject;
        go.SetActive(true);
        go.name = string.Format("{0}: {1}", typeof(T).Name, name);
        rect = comp.rectTransform;
      }
      rect.localRotation = Quaternion.Euler(0f, 0f, rotation);
      rect.anchorMin = uvPosition;
      rect.anchorMax = uvPosition;
    }

    void AddText(string text, Vector2 uvPosition, float yOffset, float rotation, Font font, int size, Color color, bool outline, Color outlineColor)
    {
      UnityEngine.UI.Text comp;
      RectTransform rect;
      AddComponentFromPool(out comp, out rect, text, uvPosition, rotation);

      // Moves the text yOffset along its rotated up direction rather than the canvas's own up.
      rect.anchoredPosition3D = rect.TransformDirection(0f, yOffset, 0f);

      comp.alignment = TextAnchor.MiddleCenter;
      comp.horizontalOverflow = HorizontalWrapMode.Overflow;
      comp.verticalOverflow = VerticalWrapMode.Overflow;
      comp.text = text;
      comp.font = font;
      comp.fontSize = size;
      comp.color = color;

      if (outline)
      {
        var outline_comp = rect.gameObject.GetComponent<UnityEngine.UI.Outline>();
        if (outline_comp == null)
          outline_comp = rect.gameObject.AddComponent<UnityEngine.UI.Outline>();
        outline_comp.enabled = true;
        outline_comp.effectColor = outlineColor;
        // The outline scales with font size: size 32 gives an offset of (2, −2).
        outline_comp.effectDistance = new Vector2(1f, -1f) * size / 16f;
      }
      else
      {
        // A reused text may still carry an outline from an earlier session.
        var outline_comp = rect.gameObject.GetComponent<UnityEngine.UI.Outline>();
        if (outline_comp != null)
          outline_comp.enabled = false;
      }
    }

    void AddSprite(Sprite sprite, Vector2 uvPosition, float rotation, Vector2 size)
    {
      UnityEngine.UI.Image comp;
      RectTransform rect;
      AddComponentFromPool(out comp, out rect, sprite.name, uvPosition, rotation);

      // With both anchors on one point, sizeDelta is the image's width and height.
      rect.sizeDelta = size;

      comp.sprite = sprite;
    }
    void Render()
    {
      if (!m_camera.targetTexture.IsCreated())
        m_camera.targetTexture.Create();

      m_camera.Render();
    }

    /// <summary>
    /// Detaches the target and deactivates the graphics, which returns them to the pool for the
    /// next session.
    /// </summary>
    void Finalize()
    {
      m_camera.gameObject.SetActive(false);
      m_camera.targetTexture = null;

      foreach (Transform child in m_canvas)
      {
        child.gameObject.SetActive(false);
      }
      m_canvas.gameObject.SetActive(false);
    }

    /// <summary>
    /// activeSelf checks only the graphic's own flag, unaffected by whether the canvas is active.
    /// </summary>
    static bool IsInactive<T>(T c) where T : UnityEngine.UI.Graphic
    {
      return !c.gameObject.activeSelf;
    }
  }
  #endregion
}
