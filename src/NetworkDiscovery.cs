using UnityEngine;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Collections.Generic;

/// <summary>
/// Handles the discovery of available game servers on the local network
/// </summary>
public class NetworkDiscovery : MonoBehaviour
{
    /// <summary>
    /// The interval is in seconds of scaled time, because the timer adds Time.deltaTime.
    /// </summary>
    [SerializeField] private float m_discoveryIntervalSeconds = 1f;
    [SerializeField] private int m_broadcastPort = 47777;
    /// <summary>
    /// Where discovery requests are sent. Point it at 127.0.0.1 to keep discovery on this machine.
    /// </summary>
    [SerializeField] private string m_broadcastAddress = "255.255.255.255";
    
    /// <summary>
    /// While discovering, requests go out and answers are read each frame; while advertising, requests
    /// are answered each frame.
    /// </summary>
    private bool isDiscovering = false;
    private bool isAdvertising = false;
    private UdpClient discoverySocket;
    private UdpClient advertisingSocket;
    private const string DISCOVERY_REQUEST = "DISCOVER_SERVER";
    private float discoveryTimer = 0f;
    private List<DiscoveredServer> m_discoveredServers = new List<DiscoveredServer>();
    
    public float DiscoveryIntervalSeconds => m_discoveryIntervalSeconds;
    public int BroadcastPort => m_broadcastPort;
    
    /// <summary>
    /// List of discovered servers
    /// </summary>
    public IReadOnlyList<DiscoveredServer> DiscoveredServers => m_discoveredServers;
    
    [Serializable]
    public class DiscoveredServer
    {
        public string ipAddress;
        public ushort port;
        public string serverName;
        public int playerCount;
        public float lastSeenTime;
    }
    
    void Update()
    {
        if (isAdvertising)
        {
            AnswerDiscoveryRequests();
        }
        
        if (isDiscovering)
        {
            ReceiveDiscoveryResponses();
            
            discoveryTimer += Time.deltaTime;
            if (discoveryTimer >= m_discoveryIntervalSeconds)
            {
                // Resetting to zero drops any overshoot, so requests drift slightly later than the
                // exact interval.
                discoveryTimer = 0f;
                SendDiscoveryRequest();
            }
            
            // Remove servers we haven't seen in a while (5 seconds)
            CleanupOldServers();
        }
    }
    
    /// <summary>
    /// Start looking for available servers
    /// </summary>
    public void StartDiscovery()
    {
        // The list is cleared on start, so results from an earlier session never carry over.
        isDiscovering = true;
        discoveryTimer = 0f;
        m_discoveredServers.Clear();
        StopDiscoverySocket();
        discoverySocket = new UdpClient(0);
        discoverySocket.EnableBroadcast = true;
        Debug.Log("Started server discovery");
    }
    
    /// <summary>
    /// Stop looking for servers
    /// </summary>
    public void StopDiscovery()
    {
        isDiscovering = false;
        StopDiscoverySocket();
        Debug.Log("Stopped server discovery");
    }
    
    /// <summary>
    /// Start advertising this server
    /// </summary>
    public void StartAdvertising()
    {
        StopAdvertisingSocket();
        try
        {
            advertisingSocket = new UdpClient(m_broadcastPort);
        }
        catch (SocketException e)
        {
            Debug.LogError($"Cannot advertise on port {m_broadcastPort}: {e.Message}");
            return;
        }
        isAdvertising = true;
        Debug.Log("Started server advertising");
    }
    
    /// <summary>
    /// Stop advertising this server
    /// </summary>
    public void StopAdvertising()
    {
        isAdvertising = false;
        StopAdvertisingSocket();
        Debug.Log("Stopped server advertising");
    }
    
    /// <summary>
    /// Send a discovery request
    /// </summary>
    private void SendDiscoveryRequest()
    {
        Debug.Log("Sending discovery request");
        byte[] request = Encoding.UTF8.GetBytes(DISCOVERY_REQUEST);
        discoverySocket.Send(request, request.Length, m_broadcastAddress, m_broadcastPort);
    }
    
    /// <summary>
    /// Reads the answers that have arrived, without waiting; each is "port|player count|name".
    /// </summary>
    private void ReceiveDiscoveryResponses()
    {
        try
        {
            while (discoverySocket.Available > 0)
            {
                IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                string[] answer = Encoding.UTF8.GetString(discoverySocket.Receive(ref sender)).Split('|', 3);
                if (answer.Length == 3 && ushort.TryParse(answer[0], out ushort port) && int.TryParse(answer[1], out int playerCount))
                {
                    AddDiscoveredServer(sender.Address.ToString(), port, answer[2], playerCount);
                }
            }
        }
        catch (SocketException e)
        {
            Debug.LogWarning($"Discovery receive failed: {e.Message}");
        }
    }
    
    /// <summary>
    /// Answers each waiting request with this server's game port, player count and name.
    /// </summary>
    private void AnswerDiscoveryRequests()
    {
        try
        {
            while (advertisingSocket.Available > 0)
            {
                IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                if (Encoding.UTF8.GetString(advertisingSocket.Receive(ref sender)) != DISCOVERY_REQUEST)
                {
                    continue;
                }
                
                ushort port = NetworkManager.Singleton.TryGetComponent<UnityTransport>(out var transport) ? transport.ConnectionData.Port : (ushort)0;
                int playerCount = NetworkManager.Singleton.ConnectedClientsIds.Count;
                byte[] answer = Encoding.UTF8.GetBytes($"{port}|{playerCount}|{Environment.MachineName}");
                advertisingSocket.Send(answer, answer.Length, sender);
            }
        }
        catch (SocketException e)
        {
            Debug.LogWarning($"Discovery answer failed: {e.Message}");
        }
    }
    
    private void StopDiscoverySocket()
    {
        discoverySocket?.Close();
        discoverySocket = null;
    }
    
    private void StopAdvertisingSocket()
    {
        advertisingSocket?.Close();
        advertisingSocket = null;
    }
    
    private void OnDestroy()
    {
        StopDiscoverySocket();
        StopAdvertisingSocket();
    }
    
    /// <summary>
    /// Remove servers we haven't seen in a while
    /// </summary>
    private void CleanupOldServers()
    {
        // An entry is dropped once more than 5 seconds pass since it was last seen. For example, a
        // server last seen at t=10 is removed from t=15.01.
        float currentTime = Time.time;
        m_discoveredServers.RemoveAll(server => currentTime - server.lastSeenTime > 5f);
    }
    
    /// <summary>
    /// Add a server to the list or update existing one
    /// </summary>
    private void AddDiscoveredServer(string ipAddress, ushort port, string serverName, int playerCount)
    {
        // Check if we already have this server
        for (int i = 0; i < m_discoveredServers.Count; i++)
        {
            if (m_discoveredServers[i].ipAddress == ipAddress && m_discoveredServers[i].port == port)
            {
                m_discoveredServers[i].serverName = serverName;
                m_discoveredServers[i].playerCount = playerCount;
                m_discoveredServers[i].lastSeenTime = Time.time;
                return;
            }
        }
        
        // Add new server
        m_discoveredServers.Add(new DiscoveredServer
        {
            ipAddress = ipAddress,
            port = port,
            serverName = serverName,
            playerCount = playerCount,
            lastSeenTime = Time.time
        });
        
        Debug.Log($"Discovered server: {serverName} at {ipAddress}:{port}");
    }
    
    /// <summary>
    /// Connect to a discovered server
    /// </summary>
    public void ConnectToDiscoveredServer(DiscoveredServer server)
    {
        // If there is no UnityTransport this does nothing and gives no feedback.
        if (NetworkManager.Singleton.gameObject.TryGetComponent<UnityTransport>(out var transport))
        {
            transport.ConnectionData.Address = server.ipAddress;
            transport.ConnectionData.Port = server.port;
            NetworkManager.Singleton.StartClient();
        }
    }
}
