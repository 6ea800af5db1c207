/*
 * Keeps AudioListener.volume in line with the sound options: zero when muted, otherwise the chosen
 * volume. Start sets it once from Options. After that, the SoundMuted and SoundVolume
 * subscriptions made in Awake update it until OnDestroy disposes them.
 */
using System;
using UnityEngine;

namespace MELDENEX
{
    public class SoundOptionsEventHandler : MonoBehaviour
    {
        private IDisposable[] m_events;

        private void Awake()
        {
            m_events = new IDisposable[] { 
                Event.Get<bool>("SoundMuted").Subscribe(Mute),
                Event.Get<float>("SoundVolume").Subscribe(VolumeChanged)
            };
        }

        private void Start()
        {
            // Have to wait for Options initialization to cache the correct values
            AudioListener.volume = Options.SoundMute ? 0 : Options.SoundVolume;
        }

        void OnDestroy()
        {
            Array.ForEach(m_events, d => d.Dispose());
        }

        private void Mute(bool mute)
        {
            AudioListener.volume = (mute) ? 0 : Options.SoundVolume;
        }

        private void VolumeChanged(float volume)
        {
            AudioListener.volume = (Options.SoundMute) ? 0 : volume;
        }
    }
}
