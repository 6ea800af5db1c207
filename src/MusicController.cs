/*
 * Plays background music per scene on two sources, so one clip can fade in while the other fades
 * out. Each scene load picks a coroutine: the scene's LevelMusic if present, the main-menu intro
 * then loop, or a shuffled editor or general playlist. Each Source wraps an AudioSource added to
 * this object, fades through coroutines run on the owner, and follows the music mute and volume
 * events raised by Options. GetAvailableSource decides which source a new clip takes, and Pause
 * and Unpause act on both sources.
 */
using System;
using System.Collections;
using UnityEngine;

namespace MELDENEX {
	public class MusicController : Singleton<MusicController> {

		public float m_fadeDuration = 2f;
		public AudioClip[] m_musics;
		public AudioClip[] m_editorMusics;
		public LoopableMusic m_mainMenuMusic;
		public AudioClip m_mainMenuMusicWithoutIntro;
		public int m_mainMenuSceneIndex;
		public int m_editorSceneIndex;

		Source[] m_sources;
		IEnumerator m_routine;
		int m_previousScene = -1;


		[Serializable]
		public class LoopableMusic {
			public AudioClip m_intro;
			public AudioClip m_loop;
			public AudioClip m_outro;
		}

		class Source : IDisposable {

			public bool isFadingIn { get; private set; }
			public bool isFadingOut { get; private set; }
			public bool isFading { get { return isFadingIn || isFadingOut; } }
			/// <summary>
			/// A paused source still holds its clip in play.
			/// </summary>
			public bool isPlaying { get { return m_audio.isPlaying || m_paused; } }
			/// <summary>
			/// Seconds left of the current clip; StartRandomMusic uses it to start the next clip
			/// while this one still has the fade duration to play.
			/// </summary>
			public float remainingPlayTime { get { return isPlaying ? m_audio.clip.length - m_audio.time : 0f; } }

			readonly MonoBehaviour m_owner;
			readonly AudioSource m_audio;
			IEnumerator m_fadeRoutine;
			float m_fadeEnd;
			bool m_paused;
			IDisposable[] m_events;

			public Source(MonoBehaviour owner) {
				m_owner = owner;
				m_audio = m_owner.gameObject.AddComponent<AudioSource>();
				// Music keeps playing, at its own volume, when the AudioListener is paused or its
				// volume changes.
				m_audio.ignoreListenerPause = true;
				m_audio.ignoreListenerVolume = true;
				m_audio.mute = Options.MusicMute;
				m_events = new[] {
					Event.Get<bool>("MusicMuted").Subscribe(Mute),
					Event.Get<float>("MusicVolume").Subscribe(VolumeChanged),
				};
			}

			public void Dispose() {
				Array.ForEach(m_events, d => d.Dispose());
				m_events = null;
				if (m_fadeRoutine != null) {
					m_owner.StopCoroutine(m_fadeRoutine);
				}
				m_audio.Stop();
				UnityEngine.Object.Destroy(m_audio);
			}

			public void FadeIn(AudioClip clip, float duration, bool loop = false) {
				if (m_fadeRoutine != null) {
					m_owner.StopCoroutine(m_fadeRoutine);
					// A fade interrupted midway continues from the current volume at the whole fade's
					// rate, so only the remaining share of the duration is used: at 0.45 of 0.9, half
					// the duration.
					m_fadeEnd = Time.realtimeSinceStartup + duration * ((Options.MusicVolume - m_audio.volume) / Options.MusicVolume);
				} else {
					m_fadeEnd = Time.realtimeSinceStartup + duration;
					m_audio.volume = 0f;
				}
				Play(clip, loop);
				m_fadeRoutine = FadeIn();
				m_owner.StartCoroutine(m_fadeRoutine);
			}

			public void FadeOut(float duration) {
				if (!isPlaying) {
					return;
				}
				if (m_fadeRoutine != null) {
					m_owner.StopCoroutine(m_fadeRoutine);
					// Duration is scaled by the share of volume still to remove, as in FadeIn.
					m_fadeEnd = Time.realtimeSinceStartup + duration * (m_audio.volume / Options.MusicVolume);
				} else {
					m_fadeEnd = Time.realtimeSinceStartup + duration;
				}
				m_fadeRoutine = FadeOut();
				m_owner.StartCoroutine(m_fadeRoutine);
			}

			public void Play(AudioClip clip, bool loop = false) {
				m_audio.loop = loop;
				m_audio.clip = clip;
				m_audio.Play();
			}

			public void Pause() {
				if (!m_audio.isPlaying) {
					return;
				}
				m_audio.Pause();
				m_paused = true;
			}

			public void Unpause() {
				if (!m_paused) {
					return;
				}
				m_audio.Play();
				m_paused = false;
			}

			public void Stop() {
				m_audio.Stop();
			}

			IEnumerator FadeIn() {
				isFadingIn = true;
				// The rate is fixed once from volume left over time left; dividing deltaTime by a
				// nonzero timeScale undoes game-speed scaling, so the fade follows real time like
				// m_fadeEnd.
				float factor = (Options.MusicVolume - m_audio.volume) / (m_fadeEnd - Time.realtimeSinceStartup);
				while (m_audio.volume < Options.MusicVolume) {
					m_audio.volume = Mathf.Min(m_audio.volume + Time.deltaTime / Time.timeScale * factor, Options.MusicVolume);
					yield return null;
				}
				m_audio.volume = Options.MusicVolume;
				isFadingIn = false;
				m_fadeRoutine = null;
			}

			IEnumerator FadeOut() {
				isFadingOut = true;
				float factor = m_audio.volume / (m_fadeEnd - Time.realtimeSinceStartup);
				while (m_audio.volume > float.Epsilon) {
					m_audio.volume -= Time.deltaTime / Time.timeScale * factor;
					yield return null;
				}
				m_audio.Stop();
				isFadingOut = false;
				m_fadeRoutine = null;
			}

			void Mute(bool mute) {
				m_audio.mute = mute;
			}

			/// <summary>
			/// During a fade the new volume isn't set directly; FadeIn reads Options.MusicVolume
			/// every frame as its target.
			/// </summary>
			void VolumeChanged(float newVolume) {
				if (!isFading) {
					m_audio.volume = newVolume;
				}
			}
		}

		void Awake() {
			m_sources = new[] { new Source(this), new Source(this) };
		}

		void OnDestroy() {
			Array.ForEach(m_sources, d => d.Dispose());
			m_sources = null;
		}

		/// <summary>
		/// Prefers an idle source, then one fading out, then one fading in, then source 0; a paused
		/// source counts as playing, so it isn't picked as idle.
		/// </summary>
		Source GetAvailableSource() {
			if (!m_sources[0].isPlaying) {
				return m_sources[0];
			}
			if (!m_sources[1].isPlaying) {
				return m_sources[1];
			}
			if (m_sources[0].isFadingOut) {
				return m_sources[0];
			}
			if (m_sources[1].isFadingOut) {
				return m_sources[1];
			}
			if (m_sources[0].isFadingIn) {
				return m_sources[0];
			}
			if (m_sources[1].isFadingIn) {
				return m_sources[1];
			}
			return m_sources[0];
		}

		Source GetTheOtherSource(Source source) {
			return source != m_sources[0] ? m_sources[0] : m_sources[1];
		}

		IEnumerator StartLoopableMusic(LoopableMusic music) {
			var inSource = GetAvailableSource();
			var outSource = GetTheOtherSource(inSource);
			outSource.FadeOut(m_fadeDuration);
			inSource.FadeIn(music.m_intro, m_fadeDuration);
			// Waits while the intro plays, including while it is paused, then switches the same
			// source to the looping clip without a fade.
			while (inSource.isPlaying) {
				yield return null;
			}
			inSource.Play(music.m_loop, loop: true);
		}

		IEnumerator StartLoopableMusic(AudioClip clip) {
			var inSource = GetAvailableSource();
			var outSource = GetTheOtherSource(inSource);
			outSource.FadeOut(m_fadeDuration);
			inSource.FadeIn(clip, m_fadeDuration, loop: true);
			yield return null;
		}

		IEnumerator StartRandomMusic(AudioClip[] clips) {
			// Fades out whatever the other source plays; each new playlist clip then takes
			// whichever source is left idle.
			GetTheOtherSource(GetAvailableSource()).FadeOut(m_fadeDuration);
			while (true) {
				foreach (var clip in clips.Shuffle()) {
					var source = GetAvailableSource();
					source.FadeIn(clip, m_fadeDuration);
					// The next clip starts once the current one has only the fade duration left,
					// so the two overlap while the new one fades in.
					while (source.remainingPlayTime > m_fadeDuration) {
						yield return null;
					}
				}
			}
		}

		void OnLevelWasLoaded(int level) {

			// A load coming from a scene indexed below the main menu only records the level and
			// leaves the music as it is; the first load, with -1, always continues.
			if (m_previousScene != -1 && m_previousScene < m_mainMenuSceneIndex) {
				m_previousScene = level;
				return;
			}

			if (m_routine != null) {
				StopCoroutine(m_routine);
			}
			var levelMusic = FindObjectOfType<LevelMusic>();
			if (levelMusic != null && levelMusic.wrapped != null) {
				m_routine = StartLoopableMusic(levelMusic.wrapped);
			} else if (level <= m_mainMenuSceneIndex) {
				// Returning to the menu from a later scene skips the intro and fades straight into
				// the loop-only clip.
				m_routine = (m_previousScene > m_mainMenuSceneIndex) ? StartLoopableMusic(m_mainMenuMusicWithoutIntro) : StartLoopableMusic(m_mainMenuMusic);
			} else if (level == m_editorSceneIndex) {
				m_routine = StartRandomMusic(m_editorMusics);
			} else {
				m_routine = StartRandomMusic(m_musics);
			}
			StartCoroutine(m_routine);
			m_previousScene = level;
		}

		public void Pause() {
			Array.ForEach(m_sources, s => s.Pause());
		}

		public void Unpause() {
			Array.ForEach(m_sources, s => s.Unpause());
		}
	}
}
