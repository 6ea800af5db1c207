using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Base of the tests: a fresh engine and an empty data folder for each test.
	/// </summary>
	public abstract class EngineTest : IDisposable
	{
		protected readonly string m_dataPath;

		protected EngineTest()
		{
			m_dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(m_dataPath);
			EngineHost.Reset();
			EngineHost.SetPersistentDataPath(m_dataPath);
		}

		public virtual void Dispose()
		{
			EngineHost.Reset();
			Directory.Delete(m_dataPath, true);
		}
	}
}
