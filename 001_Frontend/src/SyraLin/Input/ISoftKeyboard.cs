namespace SyraLin.Input
{
    /// <summary>
    /// Source that brings an on-screen keyboard (Android.Keyboard). InputManager.AddSource keeps
    /// the last one registered.
    /// </summary>
    public interface ISoftKeyboard : ISource
    {
    }
}
