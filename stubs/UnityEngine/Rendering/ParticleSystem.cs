// Stand-in for the Unity engine (UnityEngine.ParticleSystem): keeps its settings and counts particles; nothing is simulated or drawn.
namespace UnityEngine
{
	[RequireComponent(typeof(ParticleSystemRenderer))]
	public sealed partial class ParticleSystem : Component
	{
		bool m_playing;
		int m_count;
		float m_aliveUntil;

		public float startLifetime { get; set; } = 5f;
		public float startSpeed { get; set; } = 5f;
		public Color startColor { get; set; } = Color.white;
		public int maxParticles { get; set; } = 1000;
		public float emissionRate { get; set; } = 10f;
		public bool isPlaying { get { return m_playing; } }
		// Particles of a batch all live startLifetime from the last Emit; while playing the count is not tracked.
		public int particleCount { get { return Time.time < m_aliveUntil ? m_count : 0; } }

		// Play, Stop and IsAlive cover the child systems too, as in Unity.
		public void Play(bool withChildren = true)
		{
			foreach (var s in Systems(withChildren)) s.m_playing = true;
		}

		// Particles already out live on; the system stays alive until they are gone.
		public void Stop(bool withChildren = true)
		{
			foreach (var s in Systems(withChildren))
			{
				if (s.m_playing && s.emissionRate > 0f) s.m_aliveUntil = Time.time + s.startLifetime;
				s.m_playing = false;
			}
		}

		public void Emit(int count)
		{
			if (count <= 0) return;
			m_count = Mathf.Min(maxParticles, particleCount + count);
			m_aliveUntil = Time.time + startLifetime;
		}

		public bool IsAlive(bool withChildren = true)
		{
			foreach (var s in Systems(withChildren))
				if (s.m_playing || Time.time < s.m_aliveUntil) return true;
			return false;
		}

		ParticleSystem[] Systems(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this }; }
	}
}
