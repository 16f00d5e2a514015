/*
 * Adapts a WebSocketClient to IClientChannel: Send and Close are passed through, and each payload
 * the client delivers in order is raised again as OnRecieve.
 */
namespace SyraLin.Network
{
	public class WebSocketClientChannel : IClientChannel
	{
		WebSocketClient m_Client;

		public WebSocketClientChannel(WebSocketClient client)
		{
			m_Client = client;
			m_Client.OnData += ClientOnData;
		}

		public void Send(byte[] message)
		{
			m_Client.Send(message);
		}

		public void Close()
		{
			m_Client.Close();
		}

		void ClientOnData(WebSocketClient client, byte[] data)
		{
			if (OnRecieve != null)
				OnRecieve(data);
		}

		#region IClientChannel implementation

		public event RecieveMessage OnRecieve;

		#endregion
	}
}
