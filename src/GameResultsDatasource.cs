/*
 * Lists the current game type's player classification. Enumeration and Count each refill the
 * shared array by reference first, so both reflect the latest standings, and the array itself may
 * be replaced.
 */
using System.Collections;
using UnityEngine;

namespace MELDENEX
{
    /// <summary>
    /// Datasource for displaying game results.
    /// </summary>
    public class GameResultsDatasource : MonoBehaviour, MELDENEX.UI.IDatasource
    {
        private PlayerInfo[] m_classification = new PlayerInfo[0];

        public IEnumerator GetEnumerator()
        {
            GameType.current.GetClassification(ref m_classification);
            return m_classification.GetEnumerator();
        }

        public int Count
        {
            get
            {
                GameType.current.GetClassification(ref m_classification);
                return m_classification.Length;
            }
        }
    }
}
