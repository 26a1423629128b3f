/*
 * Defines a unit of work that runs against a platform user connection.
 */
using Terrasoft.Core;

namespace Talneren.Scheduler {
	public interface IJob {
		void Execute(UserConnection userConnection);
	}
}
