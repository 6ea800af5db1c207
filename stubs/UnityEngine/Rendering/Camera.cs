// Stand-in for the Unity engine (UnityEngine.Camera, Screen, GUITexture): headless data holders; nothing is drawn.
namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

	public sealed partial class Camera : Behaviour
	{
		float m_aspect = -1f;

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0.02f);
		public RenderTexture targetTexture { get; set; }
		// Follows the target texture or the screen until set, as in Unity.
		public float aspect
		{
			get
			{
				if (m_aspect > 0f) return m_aspect;
				if (targetTexture != null && targetTexture.height > 0) return (float)targetTexture.width / targetTexture.height;
				return (float)Screen.width / Screen.height;
			}
			set { m_aspect = value; }
		}

		// Headless: there is no image to produce.
		public void Render() { }

		// The first enabled camera tagged MainCamera among the active ones.
		public static Camera main
		{
			get
			{
				foreach (var c in FindObjectsOfType<Camera>())
					if (c.enabled && c.tag == "MainCamera") return c;
				return null;
			}
		}
	}

	public static partial class Screen
	{
		static int s_width = 1280, s_height = 720;

		static Screen() { EngineHost.Resetting += () => { s_width = 1280; s_height = 720; }; }

		public static int width { get { return s_width; } }
		public static int height { get { return s_height; } }

	}

	public partial class GUIElement : Behaviour
	{
		// Position and scale are in viewport units, as for Unity's GUI elements.
		public virtual Rect GetScreenRect()
		{
			Vector3 p = transform.position, s = transform.localScale;
			return new Rect(p.x * Screen.width, p.y * Screen.height, s.x * Screen.width, s.y * Screen.height);
		}

		public bool HitTest(Vector3 screenPosition)
		{
			return GetScreenRect().Contains(new Vector2(screenPosition.x, screenPosition.y));
		}
	}

	public sealed partial class GUITexture : GUIElement
	{
		public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		public Rect pixelInset { get; set; }

		public override Rect GetScreenRect()
		{
			Rect r = base.GetScreenRect(), i = pixelInset;
			return new Rect(r.x + i.x, r.y + i.y, r.width + i.width, r.height + i.height);
		}
	}
}
