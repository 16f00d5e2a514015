/*
 * Callbacks a WebSocketClient raises when it opens, closes or receives binary data.
 */
using WebSocket4Net;

using WebSockets = WebSocket4Net;

namespace SyraLin.Network
{
	public delegate void WebSocketOpened(WebSocketClient client);
	public delegate void WebSocketClosed(WebSocketClient client);
	public delegate void WebSocketData(WebSocketClient client, byte[] data);
}
