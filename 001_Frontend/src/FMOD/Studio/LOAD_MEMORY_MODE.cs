/*
 * Chooses whether FMOD Studio copies bank memory or uses it in place.
 */
namespace FMOD.Studio
{
	internal enum LOAD_MEMORY_MODE
	{
		LOAD_MEMORY, 
		LOAD_MEMORY_POINT
	}
}
