/*
 * Byte-sized overflow states for achievements; None is the zero default.
 */
namespace Frontend.Achievements
{
	public enum EOverflowState : byte
	{
		None,
		RecoverAll,
		RecoverPackage
	}
}
