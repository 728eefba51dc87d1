using UnityEngine;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using System;
using System.Net.Sockets;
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
    /// isAdvertising is only set and cleared. Nothing in this class reads it.
    /// </summary>
    private bool isDiscovering = false;
    private bool isAdvertising = false;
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
        if (isDiscovering)
        {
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
        Debug.Log("Started server discovery");
    }
    
    /// <summary>
    /// Stop looking for servers
    /// </summary>
    public void StopDiscovery()
    {
        isDiscovering = false;
        Debug.Log("Stopped server discovery");
    }
    
    /// <summary>
    /// Start advertising this server
    /// </summary>
    public void StartAdvertising()
    {
        isAdvertising = true;
        Debug.Log("Started server advertising");
    }
    
    /// <summary>
    /// Stop advertising this server
    /// </summary>
    public void StopAdvertising()
    {
        isAdvertising = false;
        Debug.Log("Stopped server advertising");
    }
    
    /// <summary>
    /// Send a discovery request
    /// </summary>
    private void SendDiscoveryRequest()
    {
        Debug.Log("Sending discovery request");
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
