// The host's side of the engine stand-in (not Unity API): steps frames, registers scene builders, resets between runs.
using System;
using System.IO;

namespace UnityEngine
{
	public static partial class EngineHost
	{
		// Every subsystem with static state subscribes (from its static constructor) to clear itself on Reset.
		// Public, since the library stand-ins (other assemblies) subscribe too.
		public static event Action Resetting;

		// Every Debug.Log* line: kind ("Log", "Warning", "Error", "Exception") and text.
		public static event Action<string, string> Logged;

		public static bool QuitRequested { get; internal set; }
		public static string LastOpenedURL { get; internal set; }

		internal static void RaiseLogged(string kind, string text)
		{
			var handler = Logged;
			if (handler != null)
				handler(kind, text);
		}

		// One frame: time; pending Awake/OnEnable/Start; FixedUpdate, physics, WaitForFixedUpdate (per whole fixed step
		// of game time); Update; coroutines and Invoke; LateUpdate; WaitForEndOfFrame; pending Destroy; pending LoadLevel.
		public static void Step(int frames = 1)
		{
			for (int i = 0; i < frames; i++)
			{
				Time.Advance();
				Input.BeginFrame();
				Scene.FlushDeferred();
				Scene.RunStarts();
				while (Time.NextFixedStep())
				{
					Time.s_inFixed = true;
					try
					{
						Scene.Broadcast("FixedUpdate");
						Physics.Step(Time.fixedDeltaTime);
						Coroutine.Run(Coroutine.Phase.Fixed);
					}
					finally
					{
						Time.s_inFixed = false;
					}
				}
				Scene.Broadcast("Update");
				Coroutine.Run(Coroutine.Phase.Frame);
				Invocation.Run();
				Scene.Broadcast("LateUpdate");
				Coroutine.Run(Coroutine.Phase.EndOfFrame);
				Scene.ProcessDestroys();
				Scene.ProcessLoad();
			}
		}

		// Steps until done() is true, at most maxFrames frames; answers whether it became true.
		public static bool RunUntil(Func<bool> done, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (done())
					return true;
				Step();
			}
			return done();
		}

		// The scene builder for a level: Application.LoadLevel(index or name) destroys what is not kept, runs build
		// (Awake/OnEnable of what it makes wait until it returns, as for a scene file), then sends OnLevelWasLoaded.
		// A null build only names the level.
		public static void RegisterLevel(int index, string name, Action build)
		{
			Scene.s_levels.RemoveAll(l => l.index == index);
			Scene.s_levels.Add(new Scene.Level { index = index, name = name ?? "", build = build });
		}

		// Marks an object (or a component's object) as a prefab asset: never live in the scene (no messages, not found),
		// kept across level loads; Instantiate makes live copies. Components added to it afterwards do not wake.
		public static T Prefab<T>(T original) where T : Object
		{
			var go = original as GameObject ?? (original as Component)?.gameObject;
			if (go != null && !go.m_asset)
				Scene.ChangeHierarchy(go, () => go.m_asset = true);
			return original;
		}

		// The application goes to the background (true) or comes back (false): OnApplicationPause to every live script.
		public static void SetApplicationPaused(bool paused) { Scene.SendToAll("OnApplicationPause", paused); }

		public static void SetPersistentDataPath(string path)
		{
			PlayerPrefs.Unload();
			Application.s_persistentDataPath = Path.GetFullPath(path);
		}

		// Destroys every object at once (OnDisable/OnDestroy run), forgets levels, coroutines and invokes, resets Time
		// and the recorded level, quit and URL, writes PlayerPrefs and reads them again from the file next time.
		public static void Reset()
		{
			Scene.Reset();
			Coroutine.Reset();
			Invocation.Reset();
			Time.Reset();
			Application.s_loadedLevel = 0;
			Application.s_loadedLevelName = "";
			QuitRequested = false;
			LastOpenedURL = null;
			var handler = Resetting;
			if (handler != null)
				handler();
		}
	}
}
