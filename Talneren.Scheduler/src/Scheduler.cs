/*
 * Runs registered jobs one after another on a single background loop that polls every 100
 * milliseconds, rerunning each job once its period has passed since its last start. AddJob stamps
 * the current UTC time, so a first run waits one full period, and Start launches the loop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Terrasoft.Core;

namespace Talneren.Scheduler {
	public class Scheduler : IScheduler {
		private readonly UserConnection _userConnection;
		private readonly IList<JobItem> _jobItems = new List<JobItem>(4);

		public class JobItem {
			public IJob Job { get; }
			public IInterval Interval { get; }
			public DateTime LastRun { get; private set; }

			public JobItem(IJob job, IInterval interval, DateTime lastRun) {
				Job = job;
				Interval = interval;
				LastRun = lastRun;
			}

			public void Run(UserConnection userConnection) {
				// Stamped before executing, so periods count start to start, even when Execute
				// throws.
				LastRun = DateTime.UtcNow;
				try {
					Job.Execute(userConnection);
				} catch (Exception) {
					// ignored
				}
			}
		}

		public Scheduler(UserConnection userConnection) {
			_userConnection = userConnection;
		}

		public void AddJob(IJob job, IInterval interval) {
			_jobItems.Add(new JobItem(job, interval, DateTime.UtcNow));
		}

		public void Start() {
			Task.Run(RunJobs);
		}

		private void RunJobs() {
			while (true) {
				foreach (var jobItem in _jobItems) {
					var now = DateTime.UtcNow;
					// A 60-second period stamped at 12:00:00 reruns on the first poll from
					// 12:01:00.
					if (jobItem.LastRun.AddSeconds(jobItem.Interval.GetSeconds()) <= now) {
						jobItem.Run(_userConnection);
					}
				}
				Thread.Sleep(100);
			}
		}
	}
}
