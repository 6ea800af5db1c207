using UnityEngine;

namespace MELDENEX {
    /// <summary>
    /// Connects a level straight without going through the
    /// front-end. For debugging purposes only.
    /// </summary>
    public class ConnectFromLevelPlayer : MonoBehaviour {



    }
}
