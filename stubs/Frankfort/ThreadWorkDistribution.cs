// Stand-in for Frankfort's Loom threading (ThreadWorkDistribution, ThreadWorkDistributionSession): one slice of a workload run as a package, and the session that reports the packages.
using System;

namespace Frankfort.Threading.Internal
{
	public class ThreadWorkDistribution<T> : IThreadWorkerObject
	{
		public int ID;

		readonly T[] m_workLoad;
		readonly int m_start;
		readonly int m_end;
		readonly Action<int> m_execute;
		internal readonly object m_arg;
		volatile bool m_aborted;

		public ThreadWorkDistribution(ThreadWorkloadExecutor<T> executor, T[] workLoad, int start, int end)
			: this(workLoad, null, start, end, i => executor(workLoad[i]))
		{
		}

		public ThreadWorkDistribution(ThreadWorkloadExecutorIndexed<T> executor, T[] workLoad, int start, int end)
			: this(workLoad, null, start, end, i => executor(i, workLoad[i]))
		{
		}

		public ThreadWorkDistribution(ThreadWorkloadExecutorArg<T> executor, T[] workLoad, object arg, int start, int end)
			: this(workLoad, arg, start, end, i => executor(workLoad[i], arg))
		{
		}

		public ThreadWorkDistribution(ThreadWorkloadExecutorArgIndexed<T> executor, T[] workLoad, object arg, int start, int end)
			: this(workLoad, arg, start, end, i => executor(i, workLoad[i], arg))
		{
		}

		ThreadWorkDistribution(T[] workLoad, object arg, int start, int end, Action<int> execute)
		{
			m_workLoad = workLoad;
			m_arg = arg;
			m_start = start;
			m_end = end;
			m_execute = execute;
		}

		// The units from start up to (not including) end; a trailing package can be empty.
		internal T[] Slice
		{
			get { return m_end > m_start ? m_workLoad[m_start..m_end] : new T[0]; }
		}

		public void ExecuteThreadedWork()
		{
			for (int i = m_start; i < m_end && !m_aborted; i++)
				m_execute(i);
		}

		public void AbortThreadedWork()
		{
			m_aborted = true;
		}
	}

	public class ThreadWorkDistributionSession<T>
	{
		public T[] workLoad;
		public MultithreadedWorkloadComplete<T> onComplete;
		public MultithreadedWorkloadPackageComplete<T> onPackageComplete;
		public ThreadWorkDistribution<T>[] packages;

		public void onPackageCompleteBubble(IThreadWorkerObject finishedObject)
		{
			var package = (ThreadWorkDistribution<T>)finishedObject;
			if (onPackageComplete != null)
				onPackageComplete(package.ID, package.Slice, package.m_arg);
		}

		public void onCompleteBubble(IThreadWorkerObject[] finishedObjects)
		{
			if (onComplete != null)
				onComplete(workLoad, packages.Length > 0 ? packages[0].m_arg : null);
		}
	}
}
