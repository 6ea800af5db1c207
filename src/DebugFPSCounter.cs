/*
 * Shows a smoothed frames-per-second readout in a Text component on the same object, and
 * deactivates itself outside development builds.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MELDENEX {
    public class DebugFPSCounter : MonoBehaviour {
        private const float SMOOTH_SAMPLING = 0.05f;

        private Text m_text;

        private float m_smoothedValue;

        private void Awake ()
        {
            m_text = GetComponent<Text>();
            gameObject.SetActive (Debug.isDebugBuild);
        }

        private void Update()
        {
            // Exponential moving average in which each frame contributes 5%; at a steady 60 FPS
            // starting from 0, the readout reaches about 38 after 20 frames.
            m_smoothedValue = (1.0f/Time.deltaTime * SMOOTH_SAMPLING + (1f - SMOOTH_SAMPLING) * m_smoothedValue);
            m_text.text = String.Format("FPS: {0:F0}", m_smoothedValue);
        }
    }
}
