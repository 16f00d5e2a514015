/*
 * Callbacks that begin a load and report load progress as a float.
 */
namespace SyraLin.Util
{
	public delegate void BeginLoadMethod();

	public delegate float LoadProgressMethod();
}
