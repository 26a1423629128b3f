/*
 * Abstracts a repeat period, read back as a whole number of seconds.
 */
namespace Talneren.Scheduler {
	public interface IInterval {
		int GetSeconds();
	}
}
