// Plain stand-in for the host platform's Terrasoft.Core assembly, which no registry serves;
// it holds only what this package uses.
namespace Terrasoft.Core {
	public class UserConnection {
	}
}
