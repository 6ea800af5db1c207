/*
 * An empty MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;

namespace MELDENEX {
    public class AIUtility : MonoBehaviour {



    }
}
