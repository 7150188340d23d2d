// Stand-in for Lidgren.Network (the 2009 'gen2' API), a small working replacement over TCP: messages
// are framed by their length and delivered reliably and in order on every channel. Only the members
// BrikWars calls are here. Left out: UDP, unreliable and sequenced channels, discovery, encryption,
// throttling, statistics and the NAT and ping machinery.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Lidgren.Network
{
    public enum NetChannel { Unreliable, ReliableUnordered, ReliableInOrder1 }

    public enum NetConnectionStatus { None, Connecting, Connected, Disconnecting, Disconnected }

    public enum NetMessageType { None, Data, StatusChanged }

    public class NetConfiguration
    {
        /// <summary>
        /// ApplicationIdentifier is only stored in this stub; Lidgren sends it in the connection
        /// handshake and refuses peers whose identifier differs.
        /// </summary>
        public NetConfiguration(string applicationIdentifier)
        {
            ApplicationIdentifier = applicationIdentifier;
        }

        public string ApplicationIdentifier { get; private set; }
        public int Port { get; set; }
        public int MaxConnections { get; set; }
    }

    /// <summary>
    /// A message: ints, floats, strings, bools and bytes written and read in order. Position and
    /// LengthBits count bits.
    /// </summary>
    public class NetBuffer
    {
        private byte[] data = new byte[0];
        private int length;
        private int position;

        public int LengthBits { get { return length * 8; } }

        public int Position
        {
            get { return position * 8; }
            // Position is kept in whole bytes, so a value that is not a multiple of 8 is rounded
            // down; Lidgren keeps the exact bit offset.
            set { position = value / 8; }
        }

        public byte[] ToArray()
        {
            byte[] result = new byte[length];
            Array.Copy(data, result, length);
            return result;
        }

        internal void Reset(byte[] content)
        {
            data = content;
            length = content.Length;
            position = 0;
        }

        public void Write(byte[] source)
        {
            if (data.Length < length + source.Length)
            {
                Array.Resize(ref data, Math.Max(data.Length * 2, length + source.Length));
            }
            Array.Copy(source, 0, data, length, source.Length);
            length += source.Length;
        }

        public void Write(int source) { Write(BitConverter.GetBytes(source)); }
        public void Write(float source) { Write(BitConverter.GetBytes(source)); }
        /// <summary>
        /// A bool takes a whole byte here, unlike Lidgren, which packs it into a single bit, so the
        /// two lay out the same writes differently.
        /// </summary>
        public void Write(bool source) { Write(new[] { source ? (byte)1 : (byte)0 }); }

        public void Write(string source)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(source);
            Write(bytes.Length);
            Write(bytes);
        }

        public byte[] ReadBytes(int count)
        {
            if (count < 0 || position + count > length)
            {
                throw new EndOfStreamException("Read past the end of the message");
            }
            byte[] result = new byte[count];
            Array.Copy(data, position, result, 0, count);
            position += count;
            return result;
        }

        public int ReadInt32() { return BitConverter.ToInt32(ReadBytes(4), 0); }
        public float ReadSingle() { return BitConverter.ToSingle(ReadBytes(4), 0); }
        public bool ReadBoolean() { return ReadBytes(1)[0] != 0; }
        public string ReadString() { return Encoding.UTF8.GetString(ReadBytes(ReadInt32())); }
    }

    /// <summary>
    /// One peer at the other end of a TCP connection. Its reader thread queues what arrives.
    /// </summary>
    public class NetConnection
    {
        private readonly TcpClient tcp;
        private readonly NetBase owner;
        private readonly object sendLock = new object();

        internal NetConnection(TcpClient tcp, NetBase owner)
        {
            this.tcp = tcp;
            this.owner = owner;
            RemoteEndpoint = (IPEndPoint)tcp.Client.RemoteEndPoint;
            Status = NetConnectionStatus.Connected;
        }

        // Tells the owner of the connection, then queues what arrives.
        internal void Start()
        {
            // StatusChanged messages have an empty body in this stub, so ReadString on one throws
            // EndOfStreamException at its 4-byte length read; Lidgren puts a status text in them.
            owner.Enqueue(NetMessageType.StatusChanged, new byte[0], this);
            Thread reader = new Thread(Read);
            reader.IsBackground = true;
            reader.Start();
        }

        public NetConnectionStatus Status { get; private set; }
        public IPEndPoint RemoteEndpoint { get; private set; }

        internal void Send(NetBuffer msg)
        {
            byte[] body = msg.ToArray();
            lock (sendLock)
            {
                try
                {
                    NetworkStream stream = tcp.GetStream();
                    stream.Write(BitConverter.GetBytes(body.Length), 0, 4);
                    stream.Write(body, 0, body.Length);
                }
                catch (Exception)
                {
                    Close();
                }
            }
        }

        private void Read()
        {
            try
            {
                NetworkStream stream = tcp.GetStream();
                while (true)
                {
                    int size = BitConverter.ToInt32(ReadFully(stream, 4), 0);
                    owner.Enqueue(NetMessageType.Data, ReadFully(stream, size), this);
                }
            }
            catch (Exception)
            {
                if (Status == NetConnectionStatus.Connected)
                {
                    Status = NetConnectionStatus.Disconnected;
                    owner.Enqueue(NetMessageType.StatusChanged, new byte[0], this);
                }
            }
        }

        private static byte[] ReadFully(NetworkStream stream, int count)
        {
            byte[] result = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(result, read, count - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }
            return result;
        }

        internal void Close()
        {
            Status = NetConnectionStatus.Disconnected;
            tcp.Close();
        }
    }

    public abstract class NetBase
    {
        private readonly Queue<KeyValuePair<NetMessageType, KeyValuePair<byte[], NetConnection>>> incoming =
            new Queue<KeyValuePair<NetMessageType, KeyValuePair<byte[], NetConnection>>>();
        protected readonly NetConfiguration Configuration;
        protected bool IsShutdown;

        protected NetBase(NetConfiguration config)
        {
            Configuration = config;
        }

        public NetBuffer CreateBuffer()
        {
            return new NetBuffer();
        }

        internal void Enqueue(NetMessageType type, byte[] data, NetConnection sender)
        {
            lock (incoming)
            {
                if (!IsShutdown)
                {
                    incoming.Enqueue(new KeyValuePair<NetMessageType, KeyValuePair<byte[], NetConnection>>(
                        type, new KeyValuePair<byte[], NetConnection>(data, sender)));
                }
            }
        }

        protected bool Dequeue(NetBuffer intoBuffer, out NetMessageType type, out NetConnection sender)
        {
            lock (incoming)
            {
                type = NetMessageType.None;
                sender = null;
                if (IsShutdown || incoming.Count == 0)
                {
                    return false;
                }
                var item = incoming.Dequeue();
                type = item.Key;
                sender = item.Value.Value;
                intoBuffer.Reset(item.Value.Key);
                return true;
            }
        }

        protected void StopReading()
        {
            lock (incoming)
            {
                IsShutdown = true;
                incoming.Clear();
            }
        }
    }

    /// <summary>
    /// Listens on the configured port and takes up to MaxConnections peers.
    /// </summary>
    public class NetServer : NetBase
    {
        private readonly List<NetConnection> connections = new List<NetConnection>();
        private TcpListener listener;

        public NetServer(NetConfiguration config)
            : base(config)
        {
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Any, Configuration.Port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            Thread accepter = new Thread(Accept);
            accepter.IsBackground = true;
            accepter.Start();
        }

        private void Accept()
        {
            try
            {
                while (!IsShutdown)
                {
                    TcpClient tcp = listener.AcceptTcpClient();
                    lock (connections)
                    {
                        connections.RemoveAll(c => c.Status != NetConnectionStatus.Connected);
                        if (IsShutdown || connections.Count >= Configuration.MaxConnections)
                        {
                            tcp.Close();
                            continue;
                        }
                        NetConnection connection = new NetConnection(tcp, this);
                        connections.Add(connection);
                        connection.Start();
                    }
                }
            }
            catch (Exception)
            {
                // the listener was stopped
            }
        }

        public bool ReadMessage(NetBuffer intoBuffer, out NetMessageType type, out NetConnection sender)
        {
            return Dequeue(intoBuffer, out type, out sender);
        }

        /// <summary>
        /// The channel is ignored and every message goes over TCP reliably and in order, whereas
        /// Lidgren may drop or reorder messages sent on NetChannel.Unreliable.
        /// </summary>
        public void SendMessage(NetBuffer msg, NetConnection recipient, NetChannel channel)
        {
            if (!IsShutdown && recipient.Status == NetConnectionStatus.Connected)
            {
                recipient.Send(msg);
            }
        }

        public void SendToAll(NetBuffer msg, NetChannel channel)
        {
            SendToAll(msg, channel, null);
        }

        public void SendToAll(NetBuffer msg, NetChannel channel, NetConnection exclude)
        {
            List<NetConnection> recipients;
            lock (connections)
            {
                recipients = new List<NetConnection>(connections);
            }
            foreach (NetConnection connection in recipients)
            {
                if (connection != exclude)
                {
                    SendMessage(msg, connection, channel);
                }
            }
        }

        /// <summary>
        /// The reason is ignored and peers only see the socket close; Lidgren sends the reason to
        /// them in its disconnect message.
        /// </summary>
        public void Shutdown(string reason)
        {
            StopReading();
            if (listener != null)
            {
                listener.Stop();
            }
            lock (connections)
            {
                foreach (NetConnection connection in connections)
                {
                    connection.Close();
                }
                connections.Clear();
            }
        }
    }

    /// <summary>
    /// Connects to a server in the background; the outcome arrives as a StatusChanged message.
    /// </summary>
    public class NetClient : NetBase
    {
        private NetConnection connection;
        private NetConnectionStatus status = NetConnectionStatus.None;

        public NetClient(NetConfiguration config)
            : base(config)
        {
        }

        public NetConnectionStatus Status
        {
            get { return connection != null ? connection.Status : status; }
        }

        public void Connect(string host, int port)
        {
            status = NetConnectionStatus.Connecting;
            Thread connecter = new Thread(delegate()
            {
                TcpClient tcp = new TcpClient();
                try
                {
                    tcp.Connect(host, port);
                    connection = new NetConnection(tcp, this);
                    connection.Start();
                }
                catch (Exception)
                {
                    tcp.Close();
                    status = NetConnectionStatus.Disconnected;
                    Enqueue(NetMessageType.StatusChanged, new byte[0], null);
                }
            });
            connecter.IsBackground = true;
            connecter.Start();
        }

        public bool ReadMessage(NetBuffer intoBuffer, out NetMessageType type)
        {
            NetConnection sender;
            return Dequeue(intoBuffer, out type, out sender);
        }

        public void SendMessage(NetBuffer msg, NetChannel channel)
        {
            if (!IsShutdown && connection != null && connection.Status == NetConnectionStatus.Connected)
            {
                connection.Send(msg);
            }
        }

        /// <summary>
        /// As on the server, the reason is ignored here instead of being sent to the peer as
        /// Lidgren does.
        /// </summary>
        public void Shutdown(string reason)
        {
            StopReading();
            if (connection != null)
            {
                connection.Close();
            }
        }
    }
}
