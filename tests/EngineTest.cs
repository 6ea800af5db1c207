using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using MELDENEX;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Base of the tests: a fresh engine and an empty data folder for each test, as a new install.
	/// </summary>
	public abstract class EngineTest : IDisposable
	{
		protected readonly string m_dataPath;
		readonly List<string> m_errors = new List<string>();

		/// <summary>
		/// Whether an error or exception that the game logs during a test fails it.
		/// </summary>
		protected virtual bool ErrorsFail { get { return false; } }

		protected EngineTest()
		{
			m_dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + System.Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(m_dataPath);
			EngineHost.Reset();
			EngineHost.SetPersistentDataPath(m_dataPath);
			// KeyValueStorageCache keeps what it has read for the whole process.
			((Dictionary<string, string>)typeof(KeyValueStorageCache).GetField("s_cache", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
			EngineHost.Logged += Logged;
		}

		void Logged(string kind, string text)
		{
			if (kind == "Error" || kind == "Exception")
				m_errors.Add(text);
		}

		public virtual void Dispose()
		{
			// The game's Parse saves finish on the thread pool; let them land before the data folder goes.
			SpinWait.SpinUntil(() => ThreadPool.PendingWorkItemCount == 0, 1000);
			EngineHost.Reset();
			EngineHost.Logged -= Logged;
			Directory.Delete(m_dataPath, true);
			if (ErrorsFail)
				Assert.Empty(m_errors);
		}
	}
}
