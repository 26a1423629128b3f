/*
 * Checks that the scheduler first runs a job one interval after it is added, runs it again after
 * each interval, passes its own UserConnection, and keeps looping when a job throws. RecordingJob
 * writes a timestamp and the connection into a concurrent queue that the test thread reads while
 * runs go on. WaitUntil polls until enough runs are seen.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using Talneren.Scheduler;
using Terrasoft.Core;
using Xunit;

namespace Talneren.Tests {
	public class SchedulerTests {
		private class RecordingJob : IJob {
			private readonly bool _throws;

			public RecordingJob(bool throws = false) {
				_throws = throws;
			}

			public ConcurrentQueue<(DateTime Time, UserConnection Connection)> Runs { get; } =
				new ConcurrentQueue<(DateTime, UserConnection)>();

			public void Execute(UserConnection userConnection) {
				Runs.Enqueue((DateTime.UtcNow, userConnection));
				if (_throws) {
					throw new InvalidOperationException("job failed");
				}
			}
		}

		/// <summary>
		/// Polls every 50 ms and gives up after 60 seconds, returning false so the assertion fails
		/// instead of the test hanging.
		/// </summary>
		private static bool WaitUntil(Func<bool> condition) {
			var watch = Stopwatch.StartNew();
			while (!condition()) {
				if (watch.Elapsed > TimeSpan.FromSeconds(60)) {
					return false;
				}
				Thread.Sleep(50);
			}
			return true;
		}

		[Fact]
		public void Job_RunsOneIntervalAfterAddingThenRepeats_WithSchedulersConnection() {
			var connection = new UserConnection();
			var scheduler = new Scheduler.Scheduler(connection);
			var job = new RecordingJob();
			// Taken before AddJob, so the first run's time checks the delay from adding.
			var added = DateTime.UtcNow;
			scheduler.AddJob(job, Interval.FromSeconds(1));
			scheduler.Start();

			Assert.True(WaitUntil(() => job.Runs.Count >= 2));
			var runs = job.Runs.ToArray();
			Assert.True(runs[0].Time >= added.AddSeconds(1));
			Assert.True(runs[1].Time >= runs[0].Time.AddSeconds(1));
			// Assert.Same requires the very instance given to the scheduler's constructor.
			Assert.All(runs, r => Assert.Same(connection, r.Connection));
		}

		[Fact]
		public void ThrowingJob_DoesNotStopTheLoop() {
			var scheduler = new Scheduler.Scheduler(new UserConnection());
			var failing = new RecordingJob(throws: true);
			var working = new RecordingJob();
			scheduler.AddJob(failing, new Interval(1));
			scheduler.AddJob(working, new Interval(1));
			scheduler.Start();

			// Both jobs reaching two runs shows that the exception stops neither the failing job
			// nor the other one.
			Assert.True(WaitUntil(() => failing.Runs.Count >= 2 && working.Runs.Count >= 2));
		}
	}
}
