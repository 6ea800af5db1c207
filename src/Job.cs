/*
 * Defines jobs linked into a graph by guarded transitions. Job holds plain transitions, Job<T0>
 * adds a Result and transitions whose guards test that Result, and Job<T0,T1> also takes its
 * Argument1 from a finished predecessor. Flow calls GetNextThreadedJobs and GetNextCoroutineJobs
 * after a job ends, and calls Prepare just before a successor runs. The concrete classes are
 * coroutine jobs that set Progress to 1 once they are done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Frankfort.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace MELDENEX
{
public abstract class Job
{
	/// <summary>
	/// Edge from the owning job to m_target; the guard is checked each time successors are looked
	/// up, not when the edge is added.
	/// </summary>
	private struct Transition
	{
		public Job m_target;
		public Func<bool> m_guard;

		static public bool DefaultGuard()
		{
			return true;
		}
	}
	private List<Transition> m_transitions = new List<Transition>();
	private bool m_abort = false;

	public bool Abort
	{
		get { return m_abort; }
		private set { m_abort = value; }
	}

	/// <summary>
	/// Flow and Prepare treat a value of 1 or more as finished.
	/// </summary>
	public float Progress { get; protected set; }

	public string Description { get; set; }

	public Job SetDescription(string description)
	{
		Description = description;
		return this;
	}
	/// <summary>
	/// A target that is neither IThreadWorkerObject nor ICoroutineJob is returned by neither
	/// lookup, so it never runs.
	/// </summary>
	public virtual IEnumerable<Job> GetNextThreadedJobs()
	{
		return m_transitions.FindAll(t => { return t.m_guard() && t.m_target is IThreadWorkerObject; }).ConvertAll(t => t.m_target);
	}

	public virtual IEnumerable<Job> GetNextCoroutineJobs()
	{
		return m_transitions.FindAll(t => { return t.m_guard() && t.m_target is ICoroutineJob; }).ConvertAll(t => t.m_target);
	}

	public virtual void Prepare()
	{
	}

	public void AbortWork()
	{
		Abort = true;
	}

	/// <summary>
	/// Adds this job as a successor of job (not the other way round) and returns this job for
	/// chaining.
	/// </summary>
	public Job AppendTo(Job job)
	{
		return AppendTo(job, Transition.DefaultGuard);
	}

	public Job AppendTo(Job job, Func<bool> guard)
	{
		job.m_transitions.Add(new Transition(){m_target = this, m_guard = guard});
		return this;
	}
}

public abstract class Job<T0> : Job
{
	internal struct TransitionWithArg
	{
		public Job m_target;
		public Func<T0, bool> m_guard;

		static public bool DefaultGuard(T0 v)
		{
			return true;
		}
	}

	private List<TransitionWithArg> m_transitionsWithArg = new List<TransitionWithArg>();

	public T0 Result { get; protected set; }

	/// <summary>
	/// Lists successors from result-guarded transitions first, then from plain ones, and skips
	/// duplicates so a job linked both ways appears once.
	/// </summary>
	public override IEnumerable<Job> GetNextThreadedJobs()
	{
		var result = m_transitionsWithArg.FindAll(t => { return t.m_guard(Result) && t.m_target is IThreadWorkerObject; }).ConvertAll(t => t.m_target);
		foreach(var job in base.GetNextThreadedJobs())
		{
			if (result.Contains(job) == false)
				result.Add(job);
		}
		return result;
	}

	public override IEnumerable<Job> GetNextCoroutineJobs()
	{
		var result = m_transitionsWithArg.FindAll(t => { return t.m_guard(Result) && t.m_target is ICoroutineJob; }).ConvertAll(t => t.m_target);
		foreach(var job in base.GetNextCoroutineJobs())
		{
			if (result.Contains(job) == false)
				result.Add(job);
		}
		return result;
	}

	/*! \brief 检查目标工作是否是依赖于这个工作，并且发射条件符合结果需求
	*/
	public bool CheckJobGuard(Job job)
	{
		// Counts only result-guarded transitions, so a job linked through a plain AppendTo gives
		// false.
		return m_transitionsWithArg.Exists(t => { return t.m_target == job && t.m_guard(Result) == true; });
	}

	internal void AddTransition(TransitionWithArg t)
	{
		m_transitionsWithArg.Add(t);
	}
}

public abstract class Job<T0, T1> : Job<T0>
{
	/// <summary>
	/// Every predecessor linked through the typed AppendTo; Prepare chooses among them.
	/// </summary>
	List<Job<T1>> m_argument1Jobs = new List<Job<T1>>();

	public T1 Argument1 { get; private set; }
	
	public Job<T0, T1> AppendTo(Job<T1> job)
	{
		return AppendTo(job, Job<T1>.TransitionWithArg.DefaultGuard);
	}

	public Job<T0, T1> AppendTo(Job<T1> job, Func<T1, bool> guard)
	{
		job.AddTransition(new Job<T1>.TransitionWithArg(){m_target = this, m_guard = guard});
		m_argument1Jobs.Add(job);
		return this;
	}

	/// <summary>
	/// Takes Result from the first predecessor that has finished and whose guard toward this job
	/// passes. For example, with A unfinished and B finished, Argument1 becomes B.Result. At least
	/// one such predecessor must exist when this runs.
	/// </summary>
	public override void Prepare()
	{
		Argument1 = m_argument1Jobs.Find(job => { return job.Progress >= 1f && job.CheckJobGuard(this); }).Result;
	}
}

public class InlineJob<T1, T2> : Job<T1, T2>, ICoroutineJob
{
	Action<T2> m_body;
	/// <summary>
	/// With no Select, Result stays default(T1).
	/// </summary>
	Func<T2, T1> m_select = t => { return default(T1); };

	public InlineJob<T1, T2> Body(Action<T2> body)
	{
		m_body = body;
		return this;
	}

	public InlineJob<T1, T2> Select(Func<T2, T1> select)
	{
		m_select = select;
		return this;
	}

	/// <summary>
	/// Runs the body, the selector and the Progress update all on the first MoveNext, then yields
	/// once.
	/// </summary>
	public IEnumerator ExecuteCoroutineWork()
	{
		if (m_body != null)
			m_body(Argument1);
		Result = m_select(Argument1);
		Progress = 1f;
		yield return null;
	}
}

public class EnumeratorJob<T1, T2> : Job<T1, T2>, ICoroutineJob
{
	Func<T2, IEnumerator> m_enumerator;
	Func<T2, T1> m_select = t => { return default(T1); };

	public EnumeratorJob<T1, T2> Enumerator(Func<T2, IEnumerator> enumerator)
	{
		m_enumerator = enumerator;
		return this;
	}

	public EnumeratorJob<T1, T2> Select(Func<T2, T1> select)
	{
		m_select = select;
		return this;
	}

	public IEnumerator ExecuteCoroutineWork()
	{
		if (m_enumerator != null)
		{
			// Forwards the inner enumerator's yields before computing Result, so Select sees the
			// argument only after the wait.
			var ie = m_enumerator(Argument1);
			while (ie.MoveNext())
			{
				yield return ie.Current;
			}
		}
		Result = m_select(Argument1);
		Progress = 1f;
		yield return null;
	}
}

public class WaitForJob : Job, ICoroutineJob
{
	Func<bool> m_predicate;

	public WaitForJob Predicate(Func<bool> predicate)
	{
		m_predicate = predicate;
		return this;
	}

	public IEnumerator ExecuteCoroutineWork()
	{
		// Checks the predicate once per frame; this job sets no Result.
		while (m_predicate() == false)
		{
			yield return null;
		}
		Progress = 1f;
	}
}

public class WaitForJob<T> : Job<T, T>, ICoroutineJob
{
	Func<bool> m_predicate;

	public WaitForJob<T> Predicate(Func<bool> predicate)
	{
		m_predicate = predicate;
		return this;
	}

	public IEnumerator ExecuteCoroutineWork()
	{
		// Passes the argument through unchanged as Result before waiting.
		Result = Argument1;
		while (m_predicate() == false)
		{
			yield return null;
		}
		Progress = 1f;
	}
}

/// <summary>
/// SetValue must be called before the run; its coroutine work only marks the job as finished.
/// </summary>
public class ValueJob<TArgument> : Job<TArgument>, ICoroutineJob
{
	public ValueJob<TArgument> SetValue(TArgument value)
	{
		Result = value;
		return this;
	}

	public IEnumerator ExecuteCoroutineWork()
	{
		Progress = 1f;
		yield return null;
	}
}
}
