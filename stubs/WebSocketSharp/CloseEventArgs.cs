// Stands in for the websocket-sharp plug-in (the patched fork that also tells the handshake's HTTP status).
using System;

namespace WebSocketSharp
{
    public class CloseEventArgs : EventArgs
    {
        internal CloseEventArgs(ushort code, string reason, int httpStatusCode)
        {
            Code = code;
            Reason = reason;
            HttpStatusCode = httpStatusCode;
        }

        public ushort Code { get; private set; }
        public string Reason { get; private set; }
        public int HttpStatusCode { get; private set; }
    }
}
