/*
 * Keeps the object's world rotation fixed at its Awake value by reapplying it every frame.
 */
using UnityEngine;

namespace MELDENEX
{
    public class FreezeRotation : MonoBehaviour
    {
        private Quaternion m_rotation;

        private void Awake()
        {
            m_rotation = transform.rotation;
        }

        private void Update()
        {
            transform.rotation = m_rotation;
        }
    }
}
