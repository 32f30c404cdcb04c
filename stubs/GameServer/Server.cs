// Stand-in of the game's server: the HTTP entry point, account creation and the WebSocket commands, on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Data;
using LeopotamGroup.Network;
using LeopotamGroup.Serialization;

namespace GameServer
{
    public partial class Server
    {
        const string WebSocketGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        readonly TcpListener _listener;
        readonly object _lock = new object();
        readonly Dictionary<string, Func<Connection, string, string>> _commands;
        readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>();
        readonly List<Connection> _connections = new List<Connection>();
        readonly Dictionary<string, List<Connection>> _groups = new Dictionary<string, List<Connection>>();
        readonly string _newProfile;
        readonly CompetitionData _competition;
        Connection _waitingForMatch;
        int _lastObjectID;
        int _lastMatchID;

        public Server(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _commands = new Dictionary<string, Func<Connection, string, string>>
            {
                { "ping", Ping },
                { "gtl", GetProfile },
                { "gst", GetStatistics },
                { "gac", GetCompetition },
                { "enc", EnrollInCompetition },
                { "joinToGroup", JoinGroup },
                { "leaveGroup", LeaveGroup },
                { "gguc", GetGroupUserCount },
                { "s2g", SendToGroup },
                { "newGrpObj", CreateGroupObject },
                { "delGrpObj", RemoveGroupObject },
                { "joinToMatch", JoinMatcher },
                { "leaveMatch", LeaveMatcher },
                { "cnn", ChangeNickname },
                { "bcnn", BuyNicknameChange },
                { "bunc", BuyUnit },
                { "aun", ActivateUnit },
                { "unu", UnlockUnit },
                { "uluns", UnlockUnits },
                { "bpu", BuyPowerup },
                { "eqp", EquipPowerup },
                { "cpu", ConsumePowerup },
                { "bus", BuySlot },
                { "adp", AddPiece },
                { "spi", SellPiece },
                { "sar", SellArtefact },
                { "adc", AddCoins },
                { "ecs", EarnCoins },
                { "cec", ConsumeEarnedCoins },
                { "biap", BuyIapDone },
                { "smr", SubmitMatchResult },
                { "tot", GetTopTen },
                { "gra", GetRank }
            };

            // CreatePlayerInfoInstance also sets PlayerProfile.Current, which belongs to the client when both run in one process.
            PlayerProfile current = PlayerProfile.Current;
            _newProfile = JsonSerialization.Serialize(PlayerProfile.CreatePlayerInfoInstance());
            PlayerProfile.Current = current;

            _competition = new CompetitionData
            {
                StartDate = DateTime.Today.ToString("d/M/yyyy", CultureInfo.InvariantCulture),
                EndDate = DateTime.Today.AddDays(30).ToString("d/M/yyyy", CultureInfo.InvariantCulture),
                Prize = "1000 coins",
                Country = string.Empty,
                City = string.Empty,
                Winner = string.Empty,
                Active = true,
                Number = 1
            };
        }

        public int Port { get; private set; }

        public void Start()
        {
            _listener.Start();
            Port = ((IPEndPoint) _listener.LocalEndpoint).Port;
            Task.Run(Listen);
        }

        public void Stop()
        {
            _listener.Stop();
            lock (_lock)
            {
                foreach (Connection connection in _connections)
                {
                    connection.Abort();
                }
            }
        }

        async Task Listen()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        async Task Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    string[] lines = (await ReadHead(stream)).Split("\r\n");
                    string[] request = lines[0].Split(' ');
                    Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 1; i < lines.Length; i++)
                    {
                        int colon = lines[i].IndexOf(':');
                        if (colon > 0)
                        {
                            headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
                        }
                    }
                    string path = request.Length > 1 ? request[1].Split('?')[0] : string.Empty;

                    if (request[0] != "GET")
                    {
                        await Respond(stream, "405 Method Not Allowed", string.Empty);
                    }
                    else if (path == "/")
                    {
                        await Respond(stream, "200 OK", "ws://127.0.0.1:" + Port + "/ws");
                    }
                    else if (path == "/account")
                    {
                        await Respond(stream, "200 OK", CreateAccount());
                    }
                    else if (path == "/ws")
                    {
                        await Accept(stream, headers);
                    }
                    else
                    {
                        await Respond(stream, "404 Not Found", string.Empty);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        static async Task<string> ReadHead(Stream stream)
        {
            StringBuilder head = new StringBuilder();
            byte[] one = new byte[1];
            while (head.Length < 4 || head.ToString(head.Length - 4, 4) != "\r\n\r\n")
            {
                if (head.Length > 16384 || await stream.ReadAsync(one, 0, 1) == 0)
                {
                    throw new IOException("Bad HTTP request");
                }
                head.Append((char) one[0]);
            }
            return head.ToString(0, head.Length - 4);
        }

        static async Task Respond(Stream stream, string status, string body)
        {
            byte[] content = Encoding.UTF8.GetBytes(body);
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
            await stream.WriteAsync(head, 0, head.Length);
            await stream.WriteAsync(content, 0, content.Length);
        }

        async Task Accept(Stream stream, Dictionary<string, string> headers)
        {
            string key;
            if (!headers.TryGetValue("Sec-WebSocket-Key", out key))
            {
                await Respond(stream, "400 Bad Request", string.Empty);
                return;
            }
            Account account = Authenticate(headers);
            if (account == null)
            {
                await Respond(stream, "401 Unauthorized", string.Empty);
                return;
            }

            string accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + WebSocketGuid)));
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
            await stream.WriteAsync(head, 0, head.Length);

            Connection connection = new Connection(WebSocket.CreateFromStream(stream, new WebSocketCreationOptions { IsServer = true }), account);
            lock (_lock)
            {
                _connections.Add(connection);
            }
            await connection.Receive(Handle);
            lock (_lock)
            {
                _connections.Remove(connection);
                LeaveMatcher(connection, null);
                foreach (string group in new List<string>(_groups.Keys))
                {
                    LeaveGroup(connection, group);
                }
            }
        }

        Account Authenticate(Dictionary<string, string> headers)
        {
            string authorization;
            if (!headers.TryGetValue("Authorization", out authorization) || !authorization.StartsWith("Basic ", StringComparison.Ordinal))
            {
                return null;
            }
            string[] credentials;
            try
            {
                credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))).Split(':', 2);
            }
            catch (FormatException)
            {
                return null;
            }
            lock (_lock)
            {
                Account account;
                if (credentials.Length == 2 && _accounts.TryGetValue(credentials[0], out account) && account.Password == credentials[1])
                {
                    return account;
                }
            }
            return null;
        }

        string CreateAccount()
        {
            lock (_lock)
            {
                Account account = new Account("player" + (_accounts.Count + 1), Guid.NewGuid().ToString("N"), JsonSerialization.Deserialize<PlayerProfile>(_newProfile));
                _accounts.Add(account.Login, account);
                return JsonSerialization.Serialize(new NetworkMessage { Target = account.Login, Payload = account.Password });
            }
        }

        void Handle(Connection client, string frame)
        {
            NetworkMessage msg;
            string reply;
            try
            {
                msg = JsonSerialization.Deserialize<NetworkMessage>(frame);
                Func<Connection, string, string> command;
                if (msg == null || msg.Command == null || !_commands.TryGetValue(msg.Command, out command))
                {
                    return;
                }
                lock (_lock)
                {
                    reply = command(client, msg.Payload);
                }
            }
            catch (Exception)
            {
                return;
            }
            if (msg.ID.HasValue)
            {
                client.Send(new NetworkMessage { ID = msg.ID, Payload = reply });
            }
        }

        static void Broadcast(List<Connection> members, Connection except, string command, string payload)
        {
            foreach (Connection member in members)
            {
                if (member != except)
                {
                    member.Send(new NetworkMessage { Command = command, Payload = payload });
                }
            }
        }

        List<Connection> Members(string group)
        {
            List<Connection> members;
            return group != null && _groups.TryGetValue(group, out members) ? members : new List<Connection>();
        }

        string Ping(Connection client, string payload)
        {
            return payload;
        }

        string GetProfile(Connection client, string payload)
        {
            return JsonSerialization.Serialize(client.Account.Profile);
        }

        string GetStatistics(Connection client, string nickname)
        {
            Account account = FindAccount(nickname);
            return JsonSerialization.Serialize(account != null ? account.Statistics : new Statistics());
        }

        Account FindAccount(string name)
        {
            foreach (Account account in _accounts.Values)
            {
                if (account.DisplayName == name || account.Login == name)
                {
                    return account;
                }
            }
            return null;
        }

        string GetCompetition(Connection client, string payload)
        {
            return JsonSerialization.Serialize(_competition);
        }

        string EnrollInCompetition(Connection client, string payload)
        {
            client.Account.Profile.CompetitionNumber = _competition.Number;
            return _competition.Number.ToString(CultureInfo.InvariantCulture);
        }

        string JoinGroup(Connection client, string group)
        {
            if (!_groups.ContainsKey(group))
            {
                _groups.Add(group, new List<Connection>());
            }
            List<Connection> members = _groups[group];
            if (!members.Contains(client))
            {
                members.Add(client);
            }
            Broadcast(members, null, "_join", JsonSerialization.Serialize(new NetworkMessage { Target = client.Account.Login, Payload = group }));
            return group;
        }

        string LeaveGroup(Connection client, string group)
        {
            List<Connection> members = Members(group);
            if (members.Remove(client))
            {
                if (members.Count == 0)
                {
                    _groups.Remove(group);
                }
                Broadcast(members, null, "_leave", JsonSerialization.Serialize(new NetworkMessage { Target = client.Account.Login, Payload = group }));
            }
            return group;
        }

        string GetGroupUserCount(Connection client, string group)
        {
            return Members(group).Count.ToString(CultureInfo.InvariantCulture);
        }

        string SendToGroup(Connection client, string payload)
        {
            NetworkMessage body = JsonSerialization.Deserialize<NetworkMessage>(payload);
            Broadcast(Members(body.Target), client, body.Command, body.Payload);
            return null;
        }

        string CreateGroupObject(Connection client, string payload)
        {
            NetworkMessage body = JsonSerialization.Deserialize<NetworkMessage>(payload);
            NetworkMessage created = new NetworkMessage { ID = ++_lastObjectID, Target = client.Account.Login, Payload = body.Payload };
            Broadcast(Members(body.Target), null, "_newObj", JsonSerialization.Serialize(created));
            return null;
        }

        string RemoveGroupObject(Connection client, string payload)
        {
            NetworkMessage body = JsonSerialization.Deserialize<NetworkMessage>(payload);
            Broadcast(Members(body.Target), null, "_delObj", JsonSerialization.Serialize(int.Parse(body.Payload, CultureInfo.InvariantCulture)));
            return null;
        }

        string JoinMatcher(Connection client, string payload)
        {
            if (_waitingForMatch == null || _waitingForMatch == client)
            {
                _waitingForMatch = client;
                return null;
            }
            string group = "match" + ++_lastMatchID;
            // side 0 is GamePlay.Match.INITIATOR_SIDE, who plays first
            Matched(_waitingForMatch, 0, group, client);
            Matched(client, 1, group, _waitingForMatch);
            _waitingForMatch = null;
            return null;
        }

        string LeaveMatcher(Connection client, string payload)
        {
            if (_waitingForMatch == client)
            {
                _waitingForMatch = null;
            }
            return null;
        }

        static void Matched(Connection client, int side, string group, Connection opponent)
        {
            MatchInfo info = new MatchInfo { localColor = side, remoteColor = 1 - side };
            NetworkMessage match = new NetworkMessage { ID = side, Target = group, Command = opponent.Account.DisplayName, Payload = JsonSerialization.Serialize(info) };
            client.Send(new NetworkMessage { Command = "_match", Payload = JsonSerialization.Serialize(match) });
        }
    }
}
