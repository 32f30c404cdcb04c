// Stands in for the websocket-sharp plug-in: the states of a WebSocket.
namespace WebSocketSharp
{
    public enum WebSocketState : ushort
    {
        Connecting,
        Open,
        Closing,
        Closed
    }
}
