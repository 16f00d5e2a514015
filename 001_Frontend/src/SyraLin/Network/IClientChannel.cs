/*
 * Client channel that sends byte messages, closes, and raises an event per received message.
 */
namespace SyraLin.Network
{
  public delegate void RecieveMessage(byte[] message);

  public interface IClientChannel {
    void Send(byte[] message);
    void Close();
    event RecieveMessage OnRecieve;
  }
}
