/*
 * Loading states whose ordinals, 0 to 4, follow declaration order as FMOD Studio expects.
 */
namespace FMOD.Studio
{
	public enum LOADING_STATE
	{
		UNLOADING, 
		UNLOADED, 
		LOADING, 
		LOADED, 
		ERROR
	}
}
