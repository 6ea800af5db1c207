using UnityEngine;
using UnityEngine.UI;

namespace MELDENEX
{
	[RequireComponent(typeof(Slider))]
	public class SliderAnimator : MonoBehaviour
	{
		public float value { get; set; }
		public float m_speed;

		public bool m_ignoreTimeScale;

		private Slider m_slider;
		private bool m_changedByThis;

		private void Awake()
		{
			m_slider = GetComponent<Slider>();
			m_slider.onValueChanged.AddListener(ValueChanged);
			// NaN marks that no target has been set yet. Start then adopts the slider's current
			// value.
			value = float.NaN;
		}

		private void Start()
		{
			if(float.IsNaN(value))
				value = m_slider.value;
		}

		private void Update()
		{
			// The flag stops this component's own change from being echoed back as a new target.
			m_changedByThis = true;
			// The unscaled delta keeps the easing speed independent of game time when
			// m_ignoreTimeScale is set, even while the game is paused.
			m_slider.value = Mathf.Lerp(m_slider.value, value, (m_ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime) * m_speed);
			m_changedByThis = false;
		}

		private void ValueChanged(float value)
		{
			// Ignore changes made by this component
			if(!m_changedByThis)
				this.value = value;
		}
	}
}
