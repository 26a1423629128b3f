/*
 * Holds a fixed repeat period in seconds, built directly or through factories taking seconds or
 * minutes.
 */
namespace Talneren.Scheduler {
	public class Interval : IInterval {
		private readonly int _seconds;

		public Interval(int seconds) {
			_seconds = seconds;
		}

		public int GetSeconds() {
			return _seconds;
		}

		public static Interval FromSeconds(int seconds) {
			return new Interval(seconds);
		}

		public static Interval FromMinutes(int minutes) {
			// Minutes convert at 60 seconds each, so 5 gives 300.
			return new Interval(minutes * 60);
		}
	}
}
