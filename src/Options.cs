/*
 * Holds game settings in PlayerPrefs, with defaults for unset keys. Every setter saves at once and
 * publishes the new value on the Event channel named after its key, which is how input and music
 * components learn of changes. Booleans are stored as strings and read back with Boolean.Parse.
 */
using System;
using System.ComponentModel;
using UnityEngine;

namespace MELDENEX {

	public static class Options {

		public enum CarScope {
			[Description("None")]
			None,
			[Description("Own car only")]
			SelfOnly,
			[Description("All cars")]
			AllCars,

			/// <summary>
			/// Has the same value as AllCars, the highest member.
			/// </summary>
			[Description("All cars")]
			__Max = AllCars,
		}

		/// <summary>
		/// Values of Camera: indices into the camera configurations (chase cam, hood cam).
		/// </summary>
		public static class CameraType {
			public const int Pursuit = 0;
			public const int Front = 2;
		}

		/// <summary>
		/// True only once InputType has been written; reading InputType with its default doesn't
		/// set the key.
		/// </summary>
		public static bool IsInputTypeSet { get { return PlayerPrefs.HasKey("InputType"); } }

		public static int InputType {
			// Stored as an int and cast to MobileCarInput.Type by readers, whose switch rejects
			// values outside the enum.
			get { return PlayerPrefs.GetInt("InputType", (int)MobileCarInput.Type.TurnWheelPedals); }
			set { Set("InputType", value); }
		}

		public static float InputSensitivity {
			get { return PlayerPrefs.GetFloat("InputSensi", 1.2f); }
			set { Set("InputSensi", value); }
		}

		public static float MusicVolume {
			get { return PlayerPrefs.GetFloat("MusicVolume", 0.9f); }
			set { Set("MusicVolume", value); }
		}

		public static bool MusicMute {
			get { return Boolean.Parse(PlayerPrefs.GetString("MusicMuted", false.ToString())); }
			set { Set("MusicMuted", value); }
		}

		public static float SoundVolume {
			get { return PlayerPrefs.GetFloat("SoundVolume", 0.9f); }
			set { Set("SoundVolume", value); }
		}

		public static bool SoundMute {
			get { return Boolean.Parse(PlayerPrefs.GetString("SoundMuted", false.ToString())); }
			set { Set("SoundMuted", value); }
		}

		public static bool GraphicShadows {
			get { return Boolean.Parse(PlayerPrefs.GetString("GraphicShadows", true.ToString())); }
			set { Set("GraphicShadows", value); }
		}

		public static CarScope CrashParticles {
			get { return (CarScope)PlayerPrefs.GetInt("CrashParticles", (int)CarScope.SelfOnly); }
			set { Set("CrashParticles", (int)value); }
		}

		public static bool HUDDamage {
			get { return Boolean.Parse(PlayerPrefs.GetString("HUDDamage", true.ToString())); }
			set { Set("HUDDamage", value); }
		}

		public static bool HUDScore {
			get { return Boolean.Parse(PlayerPrefs.GetString("HUDScore", true.ToString())); }
			set { Set("HUDScore", value); }
		}

		public static bool HUDPosition {
			get { return Boolean.Parse(PlayerPrefs.GetString("HUDPosition", true.ToString())); }
			set { Set("HUDPosition", value); }
		}

		public static bool HUDTime {
			get { return Boolean.Parse(PlayerPrefs.GetString("HUDTime", true.ToString())); }
			set { Set("HUDTime", value); }
		}

		public static int Camera {
			get { return PlayerPrefs.GetInt("Camera", CameraType.Pursuit); }
			set { Set("Camera", value); }
		}

		public static bool QualityDetected {
			get { return Boolean.Parse(PlayerPrefs.GetString("QualityDetected", false.ToString())); }
			set { Set("QualityDetected", value); }
		}

		/// <summary>
		/// Each overload publishes on a channel typed by its value, so subscribers must call
		/// Event.Get with the setter's type: bool for mute flags, int for InputType, and float for
		/// volumes and sensitivity.
		/// </summary>
		static void Set(string key, bool value) {
			PlayerPrefs.SetString(key, value.ToString());
			PlayerPrefs.Save();
			Event.Get<bool>(key).OnNext(value);
		}

		static void Set(string key, int value) {
			PlayerPrefs.SetInt(key, value);
			PlayerPrefs.Save();
			Event.Get<int>(key).OnNext(value);
		}

		static void Set(string key, float value) {
			PlayerPrefs.SetFloat(key, value);
			PlayerPrefs.Save();
			Event.Get<float>(key).OnNext(value);
		}
	}
}
