/*
 * Holds sprites in a ScriptableObject asset, one field per HUD message, with no logic of its own.
 */
using UnityEngine;

namespace MELDENEX {
    public class HUDMessages : ScriptableObject {
        /// <summary>
        /// Array fields hold several sprites for one message and the other fields hold one each;
        /// this class does not choose among them.
        /// </summary>
        public Sprite[] m_opponentWrecked;
        public Sprite[] m_bigCollision;
        public Sprite[] m_headToHead;
        public Sprite[] m_lowLife;
        public Sprite[] m_wheelLost;
        public Sprite[] m_carWrecked;
        public Sprite   m_flying;
        public Sprite   m_air180;
        public Sprite   m_air360;
        public Sprite   m_360;
        public Sprite   m_180;
        public Sprite   m_flip;
        public Sprite   m_frontFlip;
        public Sprite   m_halfRoll;
        public Sprite   m_barrelRoll;
        public Sprite   m_rodeo;
        public Sprite   m_longFlight;
        public Sprite   m_airCrash;
        public Sprite[] m_carBurning;
        public Sprite   m_pushedInFire;
        public Sprite   m_fishes;
        public Sprite   m_wonARide;
    }
}
