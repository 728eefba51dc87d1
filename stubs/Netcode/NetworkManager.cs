// Stand-in for Unity's Netcode for GameObjects package (Unity.Netcode): NetworkManager and its spawn
// manager, written from the calls in src/. Host and server sessions run in this process; a client in
// another process connects through the UnityTransport stand-in, and the two only agree on who is
// connected and with which client id: no game state crosses between the processes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Unity.Netcode.Transports.UTP;
using Debug = UnityEngine.Debug;

namespace Unity.Netcode
{
    /// <summary>
    /// Settings of a session; only the player prefab is used.
    /// </summary>
    [Serializable]
    public class NetworkConfig
    {
        public GameObject PlayerPrefab;
    }

    /// <summary>
    /// The local client of a session and its player object.
    /// </summary>
    public class NetworkClient
    {
        public ulong ClientId;
        public NetworkObject PlayerObject;
    }

    /// <summary>
    /// The spawned objects of this process, by id.
    /// </summary>
    public class NetworkSpawnManager
    {
        public readonly Dictionary<ulong, NetworkObject> SpawnedObjects = new Dictionary<ulong, NetworkObject>();
        public readonly HashSet<NetworkObject> SpawnedObjectsList = new HashSet<NetworkObject>();

        public List<NetworkObject> GetClientOwnedObjects(ulong clientId)
        {
            List<NetworkObject> owned = new List<NetworkObject>();
            foreach (NetworkObject networkObject in SpawnedObjectsList)
            {
                if (networkObject.OwnerClientId == clientId)
                {
                    owned.Add(networkObject);
                }
            }
            return owned;
        }
    }

    /// <summary>
    /// Starts and stops sessions. Singleton is set while its component is enabled. A host or server
    /// spawns the scene's NetworkObjects and a player object for each client; a client connects over
    /// the transport and spawns its own player object when the server accepts it.
    /// </summary>
    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;

        /// <summary>
        /// Seconds a client waits for the server's answer before it gives up.
        /// </summary>
        private const double k_ConnectTimeoutSeconds = 5.0;

        public NetworkConfig NetworkConfig = new NetworkConfig();

        private readonly List<ulong> m_ConnectedClients = new List<ulong>();
        private NetworkClient m_LocalClient;
        private ulong m_NextObjectId = 1;
        private bool m_Connected;
        private readonly Stopwatch m_ConnectWatch = new Stopwatch();

        public static NetworkManager Singleton { get; private set; }

        private readonly NetworkSpawnManager m_SpawnManager = new NetworkSpawnManager();

        /// <summary>
        /// There is a spawn manager only while a session runs, as in Netcode.
        /// </summary>
        public NetworkSpawnManager SpawnManager => IsListening ? m_SpawnManager : null;

        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost { get; private set; }
        public bool IsListening { get; private set; }
        public ulong LocalClientId { get; private set; }

        public NetworkClient LocalClient => IsClient ? m_LocalClient : null;

        /// <summary>
        /// The ids of the connected clients, the host's own included; only a server knows them.
        /// </summary>
        public IReadOnlyList<ulong> ConnectedClientsIds => m_ConnectedClients;

        public event Action OnServerStarted;
        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;
        public event Action OnTransportFailure;

        private UnityTransport Transport => GetComponent<UnityTransport>();

        private void OnEnable()
        {
            Singleton = this;
        }

        private void OnDestroy()
        {
            if (IsListening)
            {
                Shutdown();
            }
            if (Singleton == this)
            {
                Singleton = null;
            }
        }

        private void OnApplicationQuit()
        {
            Shutdown();
        }

        public bool StartServer()
        {
            return StartSession(false);
        }

        public bool StartHost()
        {
            return StartSession(true);
        }

        public bool StartClient()
        {
            if (IsListening)
            {
                Debug.LogWarning("[Netcode] Cannot start Client while an instance is already running");
                return false;
            }
            IsClient = true;
            IsListening = true;
            m_Connected = false;
            LocalClientId = 0;
            m_LocalClient = new NetworkClient();
            m_ConnectWatch.Restart();
            Transport.StartClient();
            return true;
        }

        private bool StartSession(bool host)
        {
            if (IsListening)
            {
                Debug.LogWarning($"[Netcode] Cannot start {(host ? "Host" : "Server")} while an instance is already running");
                return false;
            }
            if (!Transport.StartServer())
            {
                Debug.LogError($"[Netcode] Server failed to bind to {Transport.ConnectionData.Address}:{Transport.ConnectionData.Port}");
                OnTransportFailure?.Invoke();
                return false;
            }
            IsServer = true;
            IsHost = host;
            IsClient = host;
            IsListening = true;
            m_Connected = true;
            LocalClientId = ServerClientId;
            m_LocalClient = new NetworkClient { ClientId = ServerClientId };
            m_ConnectedClients.Clear();

            SpawnSceneObjects();
            OnServerStarted?.Invoke();
            if (host)
            {
                ConnectClient(ServerClientId);
            }
            return true;
        }

        /// <summary>
        /// Ends the session: tells the other side, despawns what this process spawned (destroying all
        /// but the scene's own objects), stops listening, clears the roles and, for a client or host,
        /// raises OnClientDisconnectCallback for the local client.
        /// </summary>
        public void Shutdown()
        {
            if (!IsListening)
            {
                return;
            }
            bool wasClient = IsClient;
            Transport.Shutdown();
            foreach (NetworkObject networkObject in new List<NetworkObject>(m_SpawnManager.SpawnedObjectsList))
            {
                DespawnLocally(networkObject, !networkObject.m_SceneObject);
            }
            IsServer = false;
            IsClient = false;
            IsHost = false;
            IsListening = false;
            m_Connected = false;
            m_ConnectedClients.Clear();
            if (wasClient)
            {
                OnClientDisconnectCallback?.Invoke(LocalClientId);
            }
        }

        private void Update()
        {
            if (!IsListening)
            {
                return;
            }
            foreach ((TransportEvent kind, ulong peer, string message) in Transport.Poll())
            {
                if (IsServer)
                {
                    HandleServerEvent(kind, peer, message);
                }
                else
                {
                    HandleClientEvent(kind, message);
                }
                if (!IsListening)
                {
                    return;
                }
            }
            if (IsClient && !IsServer && !m_Connected && m_ConnectWatch.Elapsed.TotalSeconds > k_ConnectTimeoutSeconds)
            {
                Debug.Log("[Netcode] No answer from the server");
                Shutdown();
            }
        }

        private void HandleServerEvent(TransportEvent kind, ulong peer, string message)
        {
            if (kind == TransportEvent.Message && message == "HELLO")
            {
                Transport.Send(peer, "WELCOME " + peer);
                ConnectClient(peer);
            }
            else if ((kind == TransportEvent.Disconnected || message == "BYE") && m_ConnectedClients.Remove(peer))
            {
                Transport.DisconnectPeer(peer);
                foreach (NetworkObject owned in m_SpawnManager.GetClientOwnedObjects(peer))
                {
                    DespawnLocally(owned, true);
                }
                OnClientDisconnectCallback?.Invoke(peer);
            }
        }

        private void HandleClientEvent(TransportEvent kind, string message)
        {
            if (kind == TransportEvent.Connected)
            {
                Transport.Send(0, "HELLO");
            }
            else if (kind == TransportEvent.Message && message.StartsWith("WELCOME "))
            {
                LocalClientId = ulong.Parse(message.Substring("WELCOME ".Length));
                m_LocalClient.ClientId = LocalClientId;
                m_Connected = true;
                SpawnSceneObjects();
                ConnectClient(LocalClientId);
            }
            else if (kind == TransportEvent.Disconnected || message == "BYE")
            {
                Debug.Log("[Netcode] Disconnected from the server");
                Shutdown();
            }
        }

        /// <summary>
        /// Spawns the client's player object, owned by it, then tells the listeners it connected.
        /// </summary>
        private void ConnectClient(ulong clientId)
        {
            m_ConnectedClients.Add(clientId);
            if (NetworkConfig.PlayerPrefab != null)
            {
                GameObject player = Instantiate(NetworkConfig.PlayerPrefab);
                SpawnLocally(player.GetComponent<NetworkObject>(), clientId, true, false);
            }
            OnClientConnectedCallback?.Invoke(clientId);
        }

        /// <summary>
        /// Spawns the NetworkObjects placed in the scene; those made by Instantiate wait for Spawn.
        /// </summary>
        private void SpawnSceneObjects()
        {
            foreach (NetworkObject networkObject in FindObjectsOfType<NetworkObject>())
            {
                if (!networkObject.IsSpawned && !networkObject.gameObject.m_Instantiated)
                {
                    SpawnLocally(networkObject, ServerClientId, false, true);
                }
            }
        }

        internal void SpawnLocally(NetworkObject networkObject, ulong ownerClientId, bool playerObject, bool sceneObject)
        {
            if (networkObject.IsSpawned)
            {
                Debug.LogError($"[Netcode] {networkObject.name} is already spawned");
                return;
            }
            networkObject.NetworkObjectId = m_NextObjectId++;
            networkObject.OwnerClientId = ownerClientId;
            networkObject.IsPlayerObject = playerObject;
            networkObject.m_SceneObject = sceneObject;
            networkObject.IsSpawned = true;
            m_SpawnManager.SpawnedObjects[networkObject.NetworkObjectId] = networkObject;
            m_SpawnManager.SpawnedObjectsList.Add(networkObject);
            if (playerObject && ownerClientId == LocalClientId && IsClient)
            {
                m_LocalClient.PlayerObject = networkObject;
            }
            foreach (NetworkBehaviour behaviour in networkObject.GetComponentsInChildren<NetworkBehaviour>())
            {
                behaviour.BindVariables();
                try
                {
                    behaviour.OnNetworkSpawn();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal void DespawnLocally(NetworkObject networkObject, bool destroy)
        {
            foreach (NetworkBehaviour behaviour in networkObject.GetComponentsInChildren<NetworkBehaviour>())
            {
                try
                {
                    behaviour.OnNetworkDespawn();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            m_SpawnManager.SpawnedObjects.Remove(networkObject.NetworkObjectId);
            m_SpawnManager.SpawnedObjectsList.Remove(networkObject);
            networkObject.IsSpawned = false;
            if (destroy)
            {
                Destroy(networkObject.gameObject);
            }
        }
    }
}
