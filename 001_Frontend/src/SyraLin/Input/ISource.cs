/*
 * Declares argument-free Attach, Detach and Update methods for an input source.
 */
namespace SyraLin.Input
{
    public interface ISource
    {
        void Attach();
        void Detach();
        void Update();
    }
}
