/*
 * Registers the optional sprites for the killed and killer override feedback types in Start and
 * unregisters them in OnDestroy, so a registration lasts only as long as this object. A null
 * sprite leaves its type untouched.
 */
using UnityEngine;

namespace MELDENEX
{
	public class KillFeedbackOverrides : MonoBehaviour
	{
		public Sprite m_killedSprite;
		public Sprite m_killerSprite;

		void Start()
		{
			if (m_killedSprite != null) SpriteVisualFeedback<CarWreckedFeedbackOverride>.RegisterSprite(m_killedSprite);
			if (m_killerSprite != null) SpriteVisualFeedback<GeneralSpriteVisualFeedback<OpponentWreckedFeedbackOverride>>.RegisterSprite(m_killerSprite);
		}

		void OnDestroy()
		{
			if (m_killedSprite != null) SpriteVisualFeedback<CarWreckedFeedbackOverride>.UnregisterSprite();
			if (m_killerSprite != null) SpriteVisualFeedback<GeneralSpriteVisualFeedback<OpponentWreckedFeedbackOverride>>.UnregisterSprite();
		}
	}
}
