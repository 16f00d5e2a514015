/*
 * Three modes for dispatching network events: free, game thread, and game thread paused.
 */
namespace SyraLin.Network {
  public enum EventDispatchMode {
    Free,
    GameThread,
    GameThreadPaused
  }
}
