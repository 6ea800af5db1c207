/*
 * An asset holding an editable array of game type factories.
 */
using UnityEngine;

namespace MELDENEX {
    public class GameTypeCollection : ScriptableObject {
        public GameTypeFactory[] m_gameTypes;
    }
}
