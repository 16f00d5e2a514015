/*
 * Event playback states; the ordinals 0 to 4 follow declaration order and must match FMOD Studio.
 */
namespace FMOD.Studio
{
	public enum PLAYBACK_STATE
	{
		PLAYING, 
		SUSTAINING, 
		STOPPED, 
		STARTING, 
		STOPPING
	}
}
