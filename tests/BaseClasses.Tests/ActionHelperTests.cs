using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Xunit;
using ActionHelper = global::BaseClasses.ActionHelper;

namespace BaseClasses.Tests
{
	/// <summary>Timer tests run alone, so that busy pool threads of other tests do not delay the timers.</summary>
	[CollectionDefinition("Timing", DisableParallelization = true)]
	public class TimingCollection
	{
	}

	[Collection("Timing")]
	public class ActionHelperTests
	{
		private const int DelayMs = 800;

		/// <summary>
		/// Calls ExecuteAsync every 50 ms for 2.4 s with an 800 ms delay; counts the runs during
		/// and after the calls, and notes the longest pause between two calls.
		/// </summary>
		private static (int during, int after, long longestPauseMs) CallRepeatedly(bool enableIntermediateSteps)
		{
			int runs = 0;
			var ran = new SemaphoreSlim(0);
			Action action = () => { Interlocked.Increment(ref runs); ran.Release(); };
			var watch = Stopwatch.StartNew();
			long lastCall = 0, longestPause = 0;
			while (watch.ElapsedMilliseconds < 2400)
			{
				ActionHelper.ExecuteAsync(action, TimeSpan.FromMilliseconds(DelayMs), enableIntermediateSteps);
				longestPause = Math.Max(longestPause, watch.ElapsedMilliseconds - lastCall);
				lastCall = watch.ElapsedMilliseconds;
				Thread.Sleep(50);
			}
			int during = Volatile.Read(ref runs);
			while (ran.Wait(2000))
			{
			}
			return (during, Volatile.Read(ref runs) - during, longestPause);
		}

		[Fact]
		public void ExecuteAsync_DebounceRunsOnceAfterTheLastCall_ThrottleRunsWhileCalled()
		{
			var debounce = CallRepeatedly(false);
			// (a machine too busy to call within the delay lets a run through)
			if (debounce.longestPauseMs < DelayMs)
				Assert.Equal(0, debounce.during);
			Assert.Equal(1, debounce.after);

			var throttle = CallRepeatedly(true);
			Assert.True(throttle.during >= 2, "throttled runs while called: " + throttle.during);
			Assert.True(throttle.after <= 1);
		}

		[Fact]
		public void ExecuteAsync_RunsAfterTheDelay()
		{
			var done = new ManualResetEventSlim();
			var watch = Stopwatch.StartNew();
			long ranAt = 0;
			ActionHelper.ExecuteAsync(() => { ranAt = watch.ElapsedMilliseconds; done.Set(); }, TimeSpan.FromMilliseconds(300));
			Assert.True(done.Wait(5000));
			Assert.True(ranAt >= 280, "ran after " + ranAt + " ms");
		}

		[Fact]
		public void ExecuteAsyncWithParameter_KeepsTheLastOrEachDistinctParameter()
		{
			var latest = new List<int>();
			var latestDone = new ManualResetEventSlim();
			Action<int> keepLatest = value => { lock (latest) latest.Add(value); latestDone.Set(); };
			foreach (int value in new[] { 1, 2, 3 })
				ActionHelper.ExecuteAsync(keepLatest, value, TimeSpan.FromMilliseconds(200));
			Assert.True(latestDone.Wait(5000));
			Thread.Sleep(300);
			Assert.Equal(new[] { 3 }, latest.ToArray());

			var each = new List<string>();
			var eachDone = new CountdownEvent(2);
			Action<string> keepEach = value => { lock (each) each.Add(value); eachDone.Signal(); };
			foreach (string value in new[] { "a1", "b1", "a2" })
				ActionHelper.ExecuteAsync(keepEach, value, TimeSpan.FromMilliseconds(200), comparer: new FirstLetterComparer());
			Assert.True(eachDone.Wait(5000));
			// "a2" replaces "a1" in its place
			Assert.Equal(new[] { "a2", "b1" }, each.ToArray());

			// An action that queues itself again while it runs gets a run for the new parameter,
			// after the ones already queued.
			var chained = new List<int>();
			var chainedDone = new CountdownEvent(3);
			Action<int> queueAgain = null;
			queueAgain = value =>
			{
				lock (chained) chained.Add(value);
				if (value == 1)
					ActionHelper.ExecuteAsync(queueAgain, 2, TimeSpan.FromMilliseconds(100), comparer: EqualityComparer<int>.Default);
				chainedDone.Signal();
			};
			foreach (int value in new[] { 1, 3 })
				ActionHelper.ExecuteAsync(queueAgain, value, TimeSpan.FromMilliseconds(100), comparer: EqualityComparer<int>.Default);
			Assert.True(chainedDone.Wait(5000));
			Assert.Equal(new[] { 1, 3, 2 }, chained.ToArray());
		}

		private class FirstLetterComparer : IEqualityComparer<string>
		{
			public bool Equals(string x, string y) => x[0] == y[0];

			public int GetHashCode(string value) => value[0];
		}
	}
}
