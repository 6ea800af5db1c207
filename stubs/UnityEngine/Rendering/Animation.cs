// Stand-in for the Unity engine (UnityEngine.Animator, AnimationState/Clip, AnimationCurve): parameters are kept, no state machine runs; curves are evaluated for real.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed partial class Animator : Behaviour
	{
		Dictionary<string, object> m_params;
		AnimatorStateInfo m_state;

		public void SetBool(string name, bool value) { m_params = Props.With(m_params, name, value); }
		// A trigger stays set: no transition consumes it.
		public void SetTrigger(string name) { m_params = Props.With(m_params, name, true); }

		/// <summary>
		/// The layerIndex argument is ignored, so every layer reports the same state, which Unity
		/// keeps separately for each layer.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return m_state; }
		/// <summary>
		/// Always false here because nothing transitions; Unity returns true while a layer blends
		/// between states.
		/// </summary>
		public bool IsInTransition(int layerIndex) { return false; }
	}

	public partial struct AnimatorStateInfo
	{
		internal string m_tag;

		public bool IsTag(string tag) { return tag == (m_tag ?? ""); }
	}

	public sealed partial class AnimationClip : Object
	{
		public float length { get; internal set; }
	}

	public sealed partial class AnimationState
	{
		public AnimationClip clip { get; internal set; }
		public float length { get { return clip != null ? clip.length : 0f; } }
	}

	public partial struct Keyframe
	{
		public float time, value, inTangent, outTangent;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	public sealed partial class AnimationCurve
	{
		Keyframe[] m_keys;

		public AnimationCurve() : this(new Keyframe[0]) { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public Keyframe[] keys
		{
			get { return (Keyframe[])m_keys.Clone(); }
			set { m_keys = (Keyframe[])value.Clone(); System.Array.Sort(m_keys, (a, b) => a.time.CompareTo(b.time)); }
		}

		// Cubic Hermite between the two keys around time; clamped outside the keys.
		public float Evaluate(float time)
		{
			if (m_keys.Length == 0) return 0f;
			if (time <= m_keys[0].time) return m_keys[0].value;
			int i = 1;
			while (i < m_keys.Length && m_keys[i].time < time) i++;
			if (i == m_keys.Length) return m_keys[i - 1].value;
			Keyframe a = m_keys[i - 1], b = m_keys[i];
			float dt = b.time - a.time;
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
			float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
			return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * a.outTangent * dt
				+ (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * b.inTangent * dt;
		}

	}
}
