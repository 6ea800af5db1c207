// Stand-in for the Unity engine (UnityEngine.AudioSource, AudioClip, AudioListener): silent; a source plays for its clip's length in game time.
namespace UnityEngine
{
	public sealed partial class AudioClip : Object
	{
		public float length { get; private set; }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
		{
			// The channels, _3D and stream arguments are ignored and only the name and the length
			// in seconds are kept, whereas Unity also uses them to build the playable clip.
			return new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
		}
	}

	public sealed partial class AudioSource : Behaviour
	{
		float m_volume = 1f, m_start, m_position, m_oneShotEnd;
		bool m_playing, m_paused, m_loop;

		static float Now { get { return Time.time; } }
		float Length { get { return clip != null ? clip.length : 0f; } }

		public AudioClip clip { get; set; }
		public bool mute { get; set; }
		public bool ignoreListenerPause { get; set; }
		public bool ignoreListenerVolume { get; set; }
		public float volume { get { return m_volume; } set { m_volume = Mathf.Clamp01(value); } }

		// Turning loop off keeps the current pass, which then ends on its own.
		public bool loop
		{
			get { return m_loop; }
			set
			{
				if (m_loop && !value && m_playing && Length > 0f) m_start = Now - (Now - m_start) % Length;
				m_loop = value;
			}
		}

		public float time
		{
			get
			{
				float t = m_playing ? Now - m_start : m_position;
				return m_loop && Length > 0f ? t % Length : Mathf.Min(t, Length);
			}
			set
			{
				if (m_playing) m_start = Now - value;
				else m_position = value;
			}
		}

		public bool isPlaying
		{
			get { return (m_playing && clip != null && (m_loop || Now - m_start < Length)) || Now < m_oneShotEnd; }
		}

		// After Pause, Play goes on from where it stopped (Unity 4).
		public void Play()
		{
			if (clip == null) return;
			m_start = Now - (m_paused ? m_position : 0f);
			m_playing = true;
			m_paused = false;
		}

		public void PlayOneShot(AudioClip clip)
		{
			if (clip != null) m_oneShotEnd = Mathf.Max(m_oneShotEnd, Now + clip.length);
		}

		public void Pause()
		{
			if (!m_playing) return;
			m_position = Now - m_start;
			m_playing = false;
			m_paused = true;
		}

		public void Stop()
		{
			m_playing = m_paused = false;
			m_position = 0f;
			m_oneShotEnd = 0f;
		}
	}

	public sealed partial class AudioListener : Behaviour
	{
		static float s_volume = 1f;

		static AudioListener() { EngineHost.Resetting += () => { s_volume = 1f; pause = false; }; }

		public static float volume { get { return s_volume; } set { s_volume = Mathf.Clamp01(value); } }
		public static bool pause { get; set; }
	}
}
