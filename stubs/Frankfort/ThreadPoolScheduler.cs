// Stand-in for Frankfort's Loom threading (ThreadPoolScheduler): runs work objects on pool threads and hands the finished ones back on the main thread.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Frankfort.Threading
{
	public class ThreadPoolScheduler : MonoBehaviour
	{
		class Batch
		{
			public IThreadWorkerObject[] m_work;
			public Action<IThreadWorkerObject[]> m_onComplete;
			public Action<IThreadWorkerObject> m_onPackageComplete;
			public List<Exception> m_errors = new List<Exception>();
			public Task m_task;
		}

		List<Batch> m_batches = new List<Batch>();

		public bool isBusy
		{
			get { return m_batches.Count > 0; }
		}

		/// <summary>
		/// maxThreads of 0 or less lets the pool choose. In safe mode a failing work object is logged
		/// and the others still run; otherwise the failure ends the batch and is thrown on the main thread.
		/// </summary>
		public void StartASyncThreads(IThreadWorkerObject[] workerObjects, Action<IThreadWorkerObject[]> onCompleteCallBack, Action<IThreadWorkerObject> onPackageExecuted = null, int maxThreads = -1, bool safeMode = true)
		{
			var batch = new Batch { m_work = workerObjects, m_onComplete = onCompleteCallBack, m_onPackageComplete = onPackageExecuted };
			var options = new ParallelOptions { MaxDegreeOfParallelism = maxThreads > 0 ? maxThreads : -1 };
			batch.m_task = Task.Run(() => Parallel.ForEach(workerObjects, options, work =>
			{
				try
				{
					work.ExecuteThreadedWork();
				}
				catch (Exception e) when (safeMode)
				{
					lock (batch.m_errors)
						batch.m_errors.Add(e);
				}
			}));
			m_batches.Add(batch);
		}

		// The work is collected on the next frame, waiting for it there so that runs repeat exactly.
		// Batches started from the callbacks are collected on the frame after.
		void Update()
		{
			for (int count = m_batches.Count; count > 0; count--)
			{
				Batch batch = m_batches[0];
				m_batches.RemoveAt(0);
				batch.m_task.Wait();
				foreach (Exception e in batch.m_errors)
					Debug.LogException(e);
				if (batch.m_onPackageComplete != null)
					foreach (IThreadWorkerObject work in batch.m_work)
						batch.m_onPackageComplete(work);
				if (batch.m_onComplete != null)
					batch.m_onComplete(batch.m_work);
			}
		}

		void OnDestroy()
		{
			foreach (Batch batch in m_batches)
				foreach (IThreadWorkerObject work in batch.m_work)
					work.AbortThreadedWork();
		}
	}
}
