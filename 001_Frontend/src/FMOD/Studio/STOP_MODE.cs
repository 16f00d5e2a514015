/*
 * How an FMOD Studio event stops: with its fade-out allowed, or immediately.
 */
namespace FMOD.Studio
{
	public enum STOP_MODE
	{
		ALLOWFADEOUT, 
		IMMEDIATE
	}
}
