// Stand-in of the game's server: one logged-in client's WebSocket.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LeopotamGroup.Network;
using LeopotamGroup.Serialization;

namespace GameServer
{
    class Connection
    {
        public readonly Account Account;

        readonly WebSocket _socket;
        readonly object _sendLock = new object();
        Task _sending = Task.CompletedTask;

        public Connection(WebSocket socket, Account account)
        {
            _socket = socket;
            Account = account;
        }

        public void Send(NetworkMessage msg)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(JsonSerialization.Serialize(msg));
            Enqueue(() => _socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None));
        }

        public async Task Receive(Action<Connection, string> handle)
        {
            byte[] buffer = new byte[8192];
            MemoryStream message = new MemoryStream();
            try
            {
                while (true)
                {
                    WebSocketReceiveResult result = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await Enqueue(() => _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None));
                        return;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        handle(this, Encoding.UTF8.GetString(message.GetBuffer(), 0, (int) message.Length));
                        message.SetLength(0);
                    }
                }
            }
            catch (Exception)
            {
                _socket.Abort();
            }
        }

        public void Abort()
        {
            _socket.Abort();
        }

        Task Enqueue(Func<Task> send)
        {
            lock (_sendLock)
            {
                _sending = _sending.ContinueWith(_ => send()).Unwrap();
                return _sending;
            }
        }
    }
}
