/*
 * Gives each feedback type its own endless supply of sprites. RegisterSprites wraps the array in a
 * looping enumerator held in a static field, and each constructor call takes the next sprite from
 * it for the base VisualFeedback. Because T is the deriving type, each closed generic type has its
 * own static field, so sprite sets never mix between feedback kinds. RegisterSprites has to run
 * before the first construction, and UnregisterSprites disposes the sequence.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELDENEX
{
    /// <summary>
    ///     For feedbacks that have just the sprite variation.
    ///     Subclasses are expected to be exceptionally simple, like issuing the sprite list registration.
    /// </summary>
    public abstract class RandomSpriteVisualFeedback<T> : VisualFeedback
        where T : RandomSpriteVisualFeedback<T>
    {
        /// <summary>
        /// The sprite is picked inside the base-constructor argument, so it is fixed before any
        /// derived constructor body runs.
        /// </summary>
        public RandomSpriteVisualFeedback()
            : base(NextSprite())
        {
        }


        private class LoopableShuffleEnumerator : System.IDisposable, System.Collections.IEnumerator, System.Collections.Generic.IEnumerator<Sprite>
        {
            public LoopableShuffleEnumerator(Sprite[] sprites)
            {
                m_sprites = sprites;
                Shuffle();
            }


            private void Shuffle()
            {
                // Each pass is a new enumerator over m_sprites.Shuffle(), and the array itself is
                // kept to build later passes.
                m_shuffled = m_sprites.Shuffle().GetEnumerator();
            }


            private readonly Sprite[] m_sprites;

            private IEnumerator<Sprite> m_shuffled;


            #region IDisposable, implements IEnumerator<Sprite>

            public void Dispose()
            {
                m_shuffled.Dispose();
                m_shuffled = null;
            }

            #endregion

            #region IEnumerator

            object System.Collections.IEnumerator.Current => m_shuffled.Current;

            public bool MoveNext()
            {
                // When a pass runs out, a new pass is built from the same array and advanced once,
                // so callers never see an end. With two sprites, the third call starts the second
                // pass.
                if (!m_shuffled.MoveNext())
                {
                    Shuffle();
                    return m_shuffled.MoveNext();
                }
                return true;
            }


            public void Reset()
            {
                Shuffle();
            }

            #endregion

            #region IEnumerator<Sprite>

            public Sprite Current => m_shuffled.Current;

            #endregion
        }


        private static LoopableShuffleEnumerator s_enumerator;

        private static Sprite NextSprite()
        {
            s_enumerator.MoveNext();
            return s_enumerator.Current;
        }


        public static void RegisterSprites(Sprite[] sprites)
        {
            s_enumerator = new LoopableShuffleEnumerator(sprites);
        }


        public static void UnregisterSprites()
        {
            s_enumerator.Dispose();
            s_enumerator = null;
        }
    }
}
