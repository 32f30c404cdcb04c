// Stands in for the websocket-sharp plug-in: a message received.
using System;

namespace WebSocketSharp
{
    public class MessageEventArgs : EventArgs
    {
        internal MessageEventArgs(string data)
        {
            Data = data;
        }

        public string Data { get; private set; }
    }
}
