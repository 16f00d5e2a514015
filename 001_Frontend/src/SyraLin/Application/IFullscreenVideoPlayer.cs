/*
 * Starts playback of a video identified by its path string.
 */
namespace SyraLin.Application
{
    public interface IFullscreenVideoPlayer
    {
        void PlayVideo(string path);
    }
}
