/*
 * Switches to a target version and returns a bool for success or failure.
 */
namespace Frontend
{
	public interface IVersionControl
	{
		bool SwitchVersion(int targetVersion);
	}
}
