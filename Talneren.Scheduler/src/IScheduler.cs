/*
 * Contract for registering jobs with their repeat periods, then starting execution.
 */
namespace Talneren.Scheduler {
	public interface IScheduler {
		void AddJob(IJob job, IInterval interval);
		void Start();
	}
}
