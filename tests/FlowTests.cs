using System.Collections;
using System.Collections.Generic;
using MELDENEX;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The job-graph runner: coroutine jobs stepped inside the flow's own coroutine.
	/// </summary>
	public class FlowTests : EngineTest
	{
		protected override bool ErrorsFail { get { return true; } }

		static IEnumerator Wait(float seconds, List<float> ends)
		{
			yield return new WaitForSeconds(seconds);
			ends.Add(Time.time);
		}

		[Fact]
		public void Flow_RunsCoroutineJobsInOrder_HoldsTheirWaits_AndRunsAgain()
		{
			var flow = new Flow();
			var ends = new List<float>();
			int runs = 0;
			IEnumerator Run() { yield return flow.Execute(); runs++; }
			// The second job waits as long as the value the first one hands it.
			new EnumeratorJob<int, float>().Enumerator(t => Wait(t, ends)).AppendTo(flow.SetFirstArgument(0.5f));
			for (int run = 1; run <= 2; run++)
			{
				float start = Time.time;
				flow.Scheduler.StartCoroutine(Run());
				Assert.True(EngineHost.RunUntil(() => runs == run, 100));
				Assert.InRange(ends[run - 1] - start, 0.5f, 0.6f);
			}
		}
	}
}
