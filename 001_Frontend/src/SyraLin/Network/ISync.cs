/*
 * Change callbacks with their reason, a sync interface, and an async result that can be cancelled.
 */
namespace SyraLin.Network {

  public delegate void Change(ChangeReason reason);
  public enum ChangeReason { ServerUpdate, ClientAction, Syncronisation }

  public interface ISync {
    bool Sync();
    void FireChange(ChangeReason reason);
  }
  public interface ICancelableAssyncResult : System.IAsyncResult { void Cancel(); }
}
