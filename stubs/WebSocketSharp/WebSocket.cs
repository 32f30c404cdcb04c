// Stands in for the websocket-sharp plug-in (the patched fork with UserAgent), over ClientWebSocket.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WebSocketSharp
{
    public class WebSocket
    {
        const ushort AbnormalClosure = 1006;

        readonly Uri _uri;
        readonly ClientWebSocket _socket = new ClientWebSocket();
        readonly CancellationTokenSource _connecting = new CancellationTokenSource();
        readonly object _sendLock = new object();
        Task _sending = Task.CompletedTask;
        string _authorization;
        volatile WebSocketState _readyState = WebSocketState.Connecting;

        public string UserAgent;

        public event EventHandler OnOpen;
        public event EventHandler<MessageEventArgs> OnMessage;
        public event EventHandler<CloseEventArgs> OnClose;
        public event EventHandler<ErrorEventArgs> OnError;

        public WebSocket(string url)
        {
            _uri = new Uri(url);
        }

        public WebSocketState ReadyState
        {
            get { return _readyState; }
        }

        /// <summary>
        /// preAuth is ignored: the Basic header goes with the first handshake regardless, while
        /// websocket-sharp sends it up front only when preAuth is true.
        /// </summary>
        public void SetCredentials(string username, string password, bool preAuth)
        {
            _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
        }

        public void ConnectAsync()
        {
            Task.Run(Run);
        }

        public void SendAsync(string data, Action<bool> completed)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            Enqueue(async () =>
            {
                bool sent = false;
                try
                {
                    await _socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
                    sent = true;
                }
                catch (Exception e)
                {
                    if (OnError != null)
                    {
                        OnError(this, new ErrorEventArgs(e.Message));
                    }
                }
                if (completed != null)
                {
                    completed(sent);
                }
            });
        }

        /// <summary>
        /// Unlike websocket-sharp, whose Close blocks until the closing handshake ends, this
        /// returns at once after queueing the close frame; OnClose is raised later from Run, when
        /// the server's close arrives or the cancelled connect fails.
        /// </summary>
        public void Close()
        {
            if (_readyState == WebSocketState.Connecting)
            {
                _connecting.Cancel();
                return;
            }
            if (_readyState != WebSocketState.Open)
            {
                return;
            }
            _readyState = WebSocketState.Closing;
            Enqueue(async () =>
            {
                try
                {
                    await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                }
                catch (Exception)
                {
                    _socket.Abort();
                }
            });
        }

        void Enqueue(Func<Task> send)
        {
            lock (_sendLock)
            {
                _sending = _sending.ContinueWith(_ => send()).Unwrap();
            }
        }

        async Task Run()
        {
            try
            {
                _socket.Options.CollectHttpResponseDetails = true;
                if (UserAgent != null)
                {
                    _socket.Options.SetRequestHeader("User-Agent", UserAgent);
                }
                if (_authorization != null)
                {
                    _socket.Options.SetRequestHeader("Authorization", _authorization);
                }
                await _socket.ConnectAsync(_uri, _connecting.Token);
            }
            catch (Exception e)
            {
                Closed(AbnormalClosure, e.Message);
                return;
            }

            _readyState = WebSocketState.Open;
            byte[] buffer = new byte[8192];
            MemoryStream message = new MemoryStream();
            ushort code = AbnormalClosure;
            string reason;
            try
            {
                if (OnOpen != null)
                {
                    OnOpen(this, EventArgs.Empty);
                }
                while (true)
                {
                    WebSocketReceiveResult result = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        if (_socket.State == System.Net.WebSockets.WebSocketState.CloseReceived)
                        {
                            Enqueue(() => _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None));
                        }
                        code = (ushort) result.CloseStatus.GetValueOrDefault();
                        reason = result.CloseStatusDescription;
                        break;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        // Binary messages are decoded as UTF-8 text here too, while
                        // websocket-sharp keeps their raw bytes and flags them as binary.
                        string data = Encoding.UTF8.GetString(message.GetBuffer(), 0, (int) message.Length);
                        message.SetLength(0);
                        if (OnMessage != null)
                        {
                            OnMessage(this, new MessageEventArgs(data));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _socket.Abort();
                reason = e.Message;
            }
            Closed(code, reason);
        }

        void Closed(ushort code, string reason)
        {
            _readyState = WebSocketState.Closed;
            if (OnClose != null)
            {
                OnClose(this, new CloseEventArgs(code, reason, (int) _socket.HttpStatusCode));
            }
        }
    }
}
