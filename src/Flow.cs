/*
 * Runs a graph of jobs that starts at Root, as a Unity coroutine. Coroutine jobs run one after
 * another inside Execute. Threaded jobs go to a ThreadPoolScheduler, whose callback OnAllCompleted
 * starts their threaded successors and queues their coroutine successors. Both sides share the
 * running, completed and to-execute lists under locks, and Execute keeps looping until no job is
 * running or queued.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Frankfort.Threading;
using UnityEngine;

namespace MELDENEX
{
public class Flow
{
	/// <summary>
	/// Reuses a scheduler already in the scene, and otherwise creates one through Loom.
	/// </summary>
	ThreadPoolScheduler m_scheduler = UnityEngine.Object.FindObjectOfType<ThreadPoolScheduler>() ?? Loom.CreateThreadPoolScheduler(string.Empty);
	Job m_root;
	List<Job> m_runningJobs = new List<Job>();
	List<Job> m_completedJobs = new List<Job>();
	/// <summary>
	/// Queue of coroutine jobs waiting for Execute's next pass; scheduler callbacks also append to
	/// it.
	/// </summary>
	List<Job> m_toExecute = new List<Job>();
	bool m_isRunning;
	int m_countOfJobs;

	public Job Root
	{
		get { return m_root; }
		set { m_root = value; }
	}

	/// <summary>
	/// Averages the Progress of the jobs running right now, and finished jobs are not counted. For
	/// example, two running jobs at 0.5 and 1 give 0.25 + 0.5 = 0.75. With no running jobs it
	/// returns 0.
	/// </summary>
	public float Progress
	{
		get
		{
			float progress = 0f;
			foreach (Job job in m_runningJobs)
			{
				progress += job.Progress / m_runningJobs.Count;
			}
			return progress;
		}
	}

	public string[] CurrentDescriptions
	{
		get
		{
			return m_runningJobs.ConvertAll(j => { return j.Description; }).ToArray();
		}
	}

	public ThreadPoolScheduler Scheduler
	{
		get { return m_scheduler; }
		set { m_scheduler = value; }
	}

	/// <summary>
	/// Replaces Root with a ValueJob that holds arg, and returns it typed so that the next job can
	/// AppendTo it and receive arg as Argument1.
	/// </summary>
	public Job<T> SetFirstArgument<T>(T arg)
	{
		var valueJob = new ValueJob<T>();
		valueJob.SetValue(arg).SetDescription("Initialization");
		Root = valueJob;
		return valueJob;
	}

	/// <summary>
	/// Must be driven as a coroutine. A second call while a run is in progress only logs an error
	/// and ends.
	/// </summary>
	public IEnumerator Execute()
	{
		if (m_isRunning == false)
		{
			m_isRunning = true;
			m_countOfJobs = -1;
			m_runningJobs.Clear();
			m_completedJobs.Clear();

			// A root may be threaded, a coroutine job, both or neither; with neither, the loop
			// below never runs.
			if (m_root is IThreadWorkerObject)
			{
				m_runningJobs.Add(m_root);
				m_scheduler.StartASyncThreads(new IThreadWorkerObject[]{(IThreadWorkerObject)m_root}, OnAllCompleted);
			}

			if (m_root is ICoroutineJob)
			{
				m_toExecute.Add(m_root);
			}

			while (m_runningJobs.Count > 0 || m_toExecute.Count > 0)
			{
				Job[] jobs = null;
				// Takes a snapshot and clears the queue under the lock, because a scheduler
				// callback may add to it at the same time.
				lock (m_toExecute)
				{
					jobs = m_toExecute.ToArray();
					m_toExecute.Clear();
				}
				for (int i = 0; i < jobs.Length; ++i)
				{
					var job = jobs[i];
					lock (m_runningJobs)
						m_runningJobs.Add(job);
					// Prepare runs just before execution so that the job reads its argument from a
					// predecessor that has already finished.
					job.Prepare();
					var ie = ((ICoroutineJob)job).ExecuteCoroutineWork();
					// Passes the job's own yields through, so Unity honours any yield instructions
					// it returns.
					while (ie.MoveNext()) 
					{
						yield return ie.Current;
					}
					lock (m_runningJobs)
						m_runningJobs.Remove(job);
					lock (m_completedJobs)
						m_completedJobs.Add(job);
				}
				// 将刚才的所有工作的后缀工作加入到这里
				lock (m_toExecute)
				{
					for (int i = 0; i < jobs.Length; ++i)
					{
						m_toExecute.AddRange(jobs[i].GetNextCoroutineJobs());
					}
				}

				// Prepares each threaded successor of the batch, then starts them together, with
				// OnAllCompleted as the callback.
				for (int i = 0; i < jobs.Length; ++i)
				{
					int threadedJobCount = 0;
					foreach (var job in jobs[i].GetNextThreadedJobs())
					{
						job.Prepare();
						threadedJobCount++;
					}
					if (threadedJobCount > 0)
					{
						m_runningJobs.AddRange(jobs[i].GetNextThreadedJobs());
						m_scheduler.StartASyncThreads(new List<Job>(jobs[i].GetNextThreadedJobs()).ConvertAll(j => (IThreadWorkerObject)j).ToArray(), OnAllCompleted);
					}
				}
				// Yields one frame per pass, so waiting on threaded jobs alone does not spin
				// within a single frame.
				yield return null;
			}
			m_isRunning = false;
		}
		else
		{
			Debug.LogError("The flow is already running");
		}
	}

	/// <summary>
	/// Called by the scheduler when a batch of threaded jobs ends. It moves those jobs from running
	/// to completed, starts their threaded successors, and hands their coroutine successors to
	/// Execute.
	/// </summary>
	void OnAllCompleted(IThreadWorkerObject[] finishedObjects)
	{
		if (finishedObjects != null)
		{
			Job[] finishedJobs = Array.ConvertAll(finishedObjects, o => (Job)o);
			lock (m_runningJobs)
				m_runningJobs.RemoveAll(j => { return Array.IndexOf(finishedJobs, j) != -1; });

			lock (m_completedJobs)
				m_completedJobs.AddRange(finishedJobs);

			foreach (Job job in finishedJobs)
			{
				int threadJobCount = 0;
				foreach (var nextThreadedJob in job.GetNextThreadedJobs())
				{
					nextThreadedJob.Prepare();
					threadJobCount++;
				}
				if (threadJobCount > 0)
				{
					lock (m_runningJobs)
						m_runningJobs.AddRange(job.GetNextThreadedJobs());
					m_scheduler.StartASyncThreads(new List<Job>(job.GetNextThreadedJobs()).ConvertAll(j => (IThreadWorkerObject)j).ToArray(), OnAllCompleted);
				}
				lock (m_toExecute)
					m_toExecute.AddRange(job.GetNextCoroutineJobs());
			}
		}
	}
}
}
