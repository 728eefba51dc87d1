// Stand-in for Unity Transport for Netcode (Unity.Netcode.Transports.UTP), written from the calls in
// src/. It speaks a minimal line protocol over TCP on this machine: a client sends HELLO, the server
// answers WELCOME <client id>, and either side sends BYE when it shuts down. Sockets are polled from
// the frame loop and never block it. Nothing else crosses between the processes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace Unity.Netcode
{
    internal enum TransportEvent
    {
        Connected,
        Message,
        Disconnected
    }
}

namespace Unity.Netcode.Transports.UTP
{
    /// <summary>
    /// A server listens on localhost at ConnectionData.Port; a client connects to
    /// ConnectionData.Address and Port.
    /// </summary>
    public class UnityTransport : MonoBehaviour
    {
        [Serializable]
        public struct ConnectionAddressData
        {
            public string Address;
            public ushort Port;
        }

        public ConnectionAddressData ConnectionData = new ConnectionAddressData { Address = "127.0.0.1", Port = 7777 };

        private readonly Dictionary<ulong, Peer> m_Peers = new Dictionary<ulong, Peer>();
        private TcpListener m_Listener;
        private TcpClient m_Connecting;
        private Task m_ConnectTask;
        private ulong m_NextPeerId = 1;

        internal bool StartServer()
        {
            try
            {
                m_Listener = new TcpListener(IPAddress.Loopback, ConnectionData.Port);
                m_Listener.Start();
                return true;
            }
            catch (SocketException)
            {
                m_Listener = null;
                return false;
            }
        }

        internal void StartClient()
        {
            m_Connecting = new TcpClient(AddressFamily.InterNetwork);
            m_ConnectTask = m_Connecting.ConnectAsync(ConnectionData.Address, ConnectionData.Port);
        }

        internal void Send(ulong peer, string message)
        {
            if (m_Peers.TryGetValue(peer, out Peer target))
            {
                target.Send(message);
            }
        }

        internal void DisconnectPeer(ulong peer)
        {
            if (m_Peers.TryGetValue(peer, out Peer target))
            {
                target.Client.Close();
                m_Peers.Remove(peer);
            }
        }

        /// <summary>
        /// Says BYE to every peer and closes all sockets.
        /// </summary>
        internal void Shutdown()
        {
            foreach (Peer peer in m_Peers.Values)
            {
                peer.Send("BYE");
                peer.Client.Close();
            }
            m_Peers.Clear();
            m_Listener?.Stop();
            m_Listener = null;
            m_Connecting?.Close();
            m_Connecting = null;
            m_ConnectTask = null;
        }

        /// <summary>
        /// What happened since the last poll: new connections, whole lines received, and peers gone.
        /// A client's only peer, the server, has id 0.
        /// </summary>
        internal List<(TransportEvent, ulong, string)> Poll()
        {
            List<(TransportEvent, ulong, string)> events = new List<(TransportEvent, ulong, string)>();
            if (m_ConnectTask != null && m_ConnectTask.IsCompleted)
            {
                if (m_ConnectTask.IsCompletedSuccessfully)
                {
                    m_Peers[0] = new Peer(m_Connecting);
                    events.Add((TransportEvent.Connected, 0, null));
                }
                else
                {
                    events.Add((TransportEvent.Disconnected, 0, null));
                }
                m_ConnectTask = null;
                m_Connecting = null;
            }
            while (m_Listener != null && m_Listener.Pending())
            {
                ulong id = m_NextPeerId++;
                m_Peers[id] = new Peer(m_Listener.AcceptTcpClient());
                events.Add((TransportEvent.Connected, id, null));
            }
            foreach (KeyValuePair<ulong, Peer> pair in new List<KeyValuePair<ulong, Peer>>(m_Peers))
            {
                bool open = pair.Value.Read(out List<string> lines);
                foreach (string line in lines)
                {
                    events.Add((TransportEvent.Message, pair.Key, line));
                }
                if (!open)
                {
                    pair.Value.Client.Close();
                    m_Peers.Remove(pair.Key);
                    events.Add((TransportEvent.Disconnected, pair.Key, null));
                }
            }
            return events;
        }

        /// <summary>
        /// One connection, read without blocking and split into lines.
        /// </summary>
        private sealed class Peer
        {
            private readonly StringBuilder m_Pending = new StringBuilder();

            public Peer(TcpClient client)
            {
                Client = client;
            }

            public TcpClient Client { get; }

            public void Send(string message)
            {
                try
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(message + "\n");
                    Client.GetStream().Write(bytes, 0, bytes.Length);
                }
                catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    // A peer that is gone is noticed by the next Read.
                }
            }

            /// <summary>
            /// The complete lines received so far; false once the other side has closed.
            /// </summary>
            public bool Read(out List<string> lines)
            {
                lines = new List<string>();
                try
                {
                    Socket socket = Client.Client;
                    if (socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0)
                    {
                        return false;
                    }
                    byte[] buffer = new byte[1024];
                    while (socket.Available > 0)
                    {
                        int count = socket.Receive(buffer);
                        m_Pending.Append(Encoding.UTF8.GetString(buffer, 0, count));
                    }
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    return false;
                }
                string text = m_Pending.ToString();
                int end = text.LastIndexOf('\n');
                if (end >= 0)
                {
                    lines.AddRange(text.Substring(0, end).Split('\n'));
                    m_Pending.Remove(0, end + 1);
                }
                return true;
            }
        }
    }
}
