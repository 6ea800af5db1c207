using UnityEngine;

namespace MELDENEX
{
    /// <summary>
    ///     For feedbacks that have just the sprite variation.
    ///     Subclasses are expected to be exceptionally simple, like issuing the sprite list registration.
    /// </summary>
    public abstract class SpriteVisualFeedback<T> : VisualFeedback
        where T : SpriteVisualFeedback<T>
    {
        /// <summary>
        /// One sprite per closed type T; instances built before RegisterSprite or after
        /// UnregisterSprite get a null sprite.
        /// </summary>
        private static Sprite s_sprite;

        public SpriteVisualFeedback()
            : base(s_sprite)
        {
        }


        public static void RegisterSprite(Sprite s)
        {
            s_sprite = s;
        }


        public static void UnregisterSprite()
        {
            s_sprite = null;
        }
    }
}
