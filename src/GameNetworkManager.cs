using UnityEngine;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine.UI;
using TMPro;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// Manages the network connection and game initialization for multiplayer
/// </summary>
public class GameNetworkManager : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField] private GameObject mainMenuPanel;
    [SerializeField] private GameObject serverSetupPanel;
    [SerializeField] private GameObject joinServerPanel;
    [SerializeField] private GameObject networkGamePanel;
    [SerializeField] private GameObject loadingPanel;
    
    [Header("Network Settings")]
    [SerializeField] private string defaultServerIP = "127.0.0.1";
    [SerializeField] private ushort defaultServerPort = 7777;
    
    [Header("Network Spawn Settings")]
    [SerializeField] private GameObject playerPrefabOverride;
    [SerializeField] private Transform[] spawnPoints;
    [SerializeField] private bool debugVisualMode = true;
    
    [Header("Game References")]
    [SerializeField] private GameManager gameManager;
    
    private bool isConnecting = false;
    
    /// <summary>
    /// NetworkManager.Singleton must already exist when this Awake runs, or these subscriptions
    /// throw. Each one is removed again in OnDestroy.
    /// </summary>
    private void Awake()
    {
        // Register network callbacks
        NetworkManager.Singleton.OnClientConnectedCallback += OnClientConnected;
        NetworkManager.Singleton.OnClientDisconnectCallback += OnClientDisconnect;
        NetworkManager.Singleton.OnServerStarted += OnServerStarted;
        NetworkManager.Singleton.OnTransportFailure += OnTransportFailure;
    }
    
    /// <summary>
    /// The NetworkManager may be torn down first during scene unload or quit, hence the null check
    /// before unsubscribing.
    /// </summary>
    private void OnDestroy()
    {
        // Unregister network callbacks
        if (NetworkManager.Singleton != null)
        {
            NetworkManager.Singleton.OnClientConnectedCallback -= OnClientConnected;
            NetworkManager.Singleton.OnClientDisconnectCallback -= OnClientDisconnect;
            NetworkManager.Singleton.OnServerStarted -= OnServerStarted;
            NetworkManager.Singleton.OnTransportFailure -= OnTransportFailure;
        }
    }
    
    /// <summary>
    /// Starts the game as host (both server and client)
    /// </summary>
    public void StartHost()
    {
        // Order matters: the world and the gameplay camera are switched on first so spawned
        // network objects land in an active scene, then the transport is configured, and only then
        // is the host started.
        Debug.Log("Starting as Host...");
        
        // Make sure the game world is active BEFORE spawning network objects
        EnsureGameWorldActive();
        
        // Ensure the gameplay camera is active before spawning network objects
        EnsureGameplayCameraActive();
        
        HideAllPanels();
        if (loadingPanel != null) loadingPanel.SetActive(true);
        
        SetupLocalServer();
        // isConnecting is set before StartHost because the connect callbacks can fire during that
        // call, and OnClientConnected reads the flag.
        isConnecting = true;
        NetworkManager.Singleton.StartHost();
    }
    
    /// <summary>
    /// Starts the game as a dedicated server
    /// </summary>
    public void StartServer()
    {
        // No loading panel and no isConnecting here: a dedicated server has no local client, so
        // OnClientConnected would never clear them.
        Debug.Log("Starting dedicated server...");
        
        // Make sure the game world is active BEFORE spawning network objects
        EnsureGameWorldActive();
        
        // Ensure the gameplay camera is active before spawning network objects
        EnsureGameplayCameraActive();
        
        HideAllPanels();
        
        SetupLocalServer();
        NetworkManager.Singleton.StartServer();
    }
    
    /// <summary>
    /// Starts the game as a client connecting to a server
    /// </summary>
    public void StartClient(string serverIP = "")
    {
        // An empty serverIP leaves the address already in the transport unless a non-localhost
        // default is configured. ServerConnectionUI relies on this by writing the transport itself
        // and passing "".
        Debug.Log($"Starting as Client, connecting to {serverIP}...");
        
        // Make sure the game world is active BEFORE spawning network objects
        EnsureGameWorldActive();
        
        // Ensure the gameplay camera is active before spawning network objects
        EnsureGameplayCameraActive();
        
        HideAllPanels();
        if (loadingPanel != null) loadingPanel.SetActive(true);
        
        // If we have a specific IP, use it
        if (!string.IsNullOrEmpty(serverIP))
        {
            // The port always comes from defaultServerPort here, replacing any port already set in
            // the transport.
            SetConnectionDetails(serverIP, defaultServerPort);
        }
        else
        {
            // Only use default if we don't have a better option
            if (defaultServerIP != "127.0.0.1") 
            {
                SetConnectionDetails(defaultServerIP, defaultServerPort);
            }
            else
            {
                // This only logs. The client still starts with whatever address the transport
                // already holds.
                Debug.LogError("No server IP provided and default is localhost - this won't work across different machines!");
            }
        }
        
        isConnecting = true;
        NetworkManager.Singleton.StartClient();
    }
    
    /// <summary>
    /// Makes sure the game world container is active
    /// </summary>
    private void EnsureGameWorldActive()
    {
        // Missing references only log an error. The caller goes on to start networking either way.
        if (gameManager != null && gameManager.gameWorldContainer != null)
        {
            if (!gameManager.gameWorldContainer.activeSelf)
            {
                Debug.Log("GameNetworkManager: Activating game world container");
                gameManager.gameWorldContainer.SetActive(true);
            }
        }
        else
        {
            Debug.LogError("GameNetworkManager: Cannot activate game world - missing references");
        }
    }
    
    /// <summary>
    /// Ensures the gameplay camera is active and the menu camera is disabled
    /// </summary>
    private void EnsureGameplayCameraActive()
    {
        if (gameManager != null)
        {
            // First disable the main camera
            if (gameManager.mainCamera != null)
            {
                Debug.Log("GameNetworkManager: Deactivating main camera");
                gameManager.mainCamera.gameObject.SetActive(false);
            }
            
            // Then enable the gameplay camera
            if (gameManager.gameplayCamera != null)
            {
                Debug.Log("GameNetworkManager: Activating gameplay camera");
                gameManager.gameplayCamera.gameObject.SetActive(true);
                // Tagging it MainCamera makes Camera.main resolve to this camera, which
                // NetworkPositionMonitor's labels depend on.
                gameManager.gameplayCamera.tag = "MainCamera";
            }
            else
            {
                Debug.LogError("GameNetworkManager: Gameplay camera reference is missing!");
            }
        }
        else
        {
            Debug.LogError("GameNetworkManager: Cannot set up cameras - GameManager is null!");
        }
    }
    
    /// <summary>
    /// Sets up the connection details in the transport
    /// </summary>
    public void SetConnectionDetails(string ip, ushort port)
    {
        // The transport must sit on the same GameObject as the NetworkManager. Otherwise nothing
        // is changed and the connection uses the old values.
        if (NetworkManager.Singleton.gameObject.TryGetComponent<UnityTransport>(out var transport))
        {
            transport.ConnectionData.Address = ip;
            transport.ConnectionData.Port = port;
            Debug.Log($"Set connection details to {ip}:{port}");
        }
        else
        {
            Debug.LogError("Could not find UnityTransport component!");
        }
    }
    
    /// <summary>
    /// Sets up local server - determines best IP address to use
    /// </summary>
    private void SetupLocalServer()
    {
        // Get LAN IP address for better connectivity
        string ipAddress = GetLocalIPAddress();
        Debug.Log($"Server will be hosted on IP: {ipAddress}");
        
        // Set the IP in the transport
        if (NetworkManager.Singleton.gameObject.TryGetComponent<UnityTransport>(out var transport))
        {
            transport.ConnectionData.Address = ipAddress;
            transport.ConnectionData.Port = defaultServerPort;
        }
        
    }
    
    /// <summary>
    /// Gets the local IP address of this machine
    /// </summary>
    private string GetLocalIPAddress()
    {
        // First check if we have a valid default IP set in the inspector
        if (defaultServerIP != "127.0.0.1" && !string.IsNullOrEmpty(defaultServerIP))
        {
            return defaultServerIP;
        }
        
        // Otherwise, try to auto-detect the IP
        var host = Dns.GetHostEntry(Dns.GetHostName());
        foreach (var ip in host.AddressList)
        {
            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                Debug.Log($"Found local IP address: {ip}");
                return ip.ToString();
            }
        }
        
        Debug.LogWarning("Failed to find a local IP address, using fallback 127.0.0.1 (this will only work locally!)");
        return "127.0.0.1";
    }
    
    // Network event callbacks
    private void OnClientConnected(ulong clientId)
    {
        Debug.Log($"Client connected: {clientId} - IsHost: {NetworkManager.Singleton.IsHost}, IsServer: {NetworkManager.Singleton.IsServer}, IsClient: {NetworkManager.Singleton.IsClient}");
        // Only this instance's own connection switches to the game; later joins on a host leave it
        if (isConnecting)
        {
            isConnecting = false;
            HideAllPanels();
            
            // Important: Make sure to hide loading panel and show the game panel
            if (networkGamePanel != null)
            {
                networkGamePanel.SetActive(true);
                Debug.Log("Showing network game panel");
            }
            else
            {
                Debug.LogError("Network game panel reference is missing!");
            }
            
            // On a host, OnServerStarted has already started the game and spawned the players
            if (!NetworkManager.Singleton.IsHost)
            {
                StartNetworkedGame();

                // Spawn players after network game is started
                if(NetworkManager.Singleton.IsServer || NetworkManager.Singleton.IsHost)
                {
                    SpawnNetworkPlayer();
                }
            }
        }
    }
    
    private void OnClientDisconnect(ulong clientId)
    {
        Debug.Log($"Client disconnected: {clientId}");
        
        // If it's our own disconnect
        if (NetworkManager.Singleton.LocalClientId == clientId)
        {
            isConnecting = false;
            HideAllPanels();
            if (mainMenuPanel != null) mainMenuPanel.SetActive(true);
            
            // Return to main menu
            if (gameManager != null)
            {
                gameManager.EndGame();
            }
        }
    }
    
    private void OnServerStarted()
    {
        Debug.Log("Server started successfully");
        
        // Only auto-start when this is a host
        if (NetworkManager.Singleton.IsHost)
        {
            StartNetworkedGame();
            
            // Spawn players after network game is started
            SpawnNetworkPlayer();
        }
    }
    
    private void OnTransportFailure()
    {
        Debug.Log("Network transport failure!");
        isConnecting = false;
        HideAllPanels();
        if (mainMenuPanel != null) mainMenuPanel.SetActive(true);
    }
    
    /// <summary>
    /// Transitions to the actual game after connecting
    /// </summary>
    private void StartNetworkedGame()
    {
        Debug.Log("Starting networked game...");
        
        // Signal the game manager to start the networked game
        if (gameManager != null)
        {
            gameManager.StartNetworkedGame();
            Debug.Log("GameManager.StartNetworkedGame called");
        }
        else
        {
            Debug.LogError("GameManager reference is missing!");
        }
    }
    
    /// <summary>
    /// Nothing is instantiated here. Netcode spawns NetworkConfig.PlayerPrefab itself, so this
    /// method only checks that a prefab is set and draws debug markers.
    /// </summary>
    private void SpawnNetworkPlayer()
    {
        Debug.Log("SpawnNetworkPlayer called");

        // Check if our player prefab is registered with the NetworkManager
        if (!IsPlayerPrefabRegistered())
        {
            Debug.LogError("Player prefab not registered with NetworkManager! Check your NetworkPrefabs list.");
            
            // If in debug mode, show visual indicator of the error
            if (debugVisualMode)
            {
                CreateDebugVisual("ERROR: Player prefab not registered!", Color.red);
            }
            return;
        }
        
        // Create visual indicators for debugging if needed
        if (debugVisualMode)
        {
            // Create a visual at expected spawn position
            Vector3 expectedSpawnPos = GetSpawnPosition();
            // The marker shows one random candidate position. It is not where Netcode actually
            // places the player.
            CreateDebugVisual("Network Spawn Point", Color.yellow, expectedSpawnPos);
            
            // Create a visual at world origin
            CreateDebugVisual("Game Origin", Color.blue, Vector3.zero);
            
            // Create a floor indicator for better orientation
            CreateDebugFloor();
        }
        
        // The NetworkManager will spawn the player automatically if PlayerPrefab is set,
        // so we don't need to manually instantiate anything
        Debug.Log("Network player objects will be spawned automatically by NetworkManager");
    }
    
    // Helper method to check if the player prefab is registered
    private bool IsPlayerPrefabRegistered()
    {
        // Check if NetworkManager has a player prefab set
        return NetworkManager.Singleton.NetworkConfig.PlayerPrefab != null;
    }
    
    // Helper to get a spawn position
    private Vector3 GetSpawnPosition()
    {
        // The bounds are zero-based and exclusive at the top: with 4 spawn points the index is
        // 0..3. A null entry in the array would throw.
        if (spawnPoints != null && spawnPoints.Length > 0)
        {
            // Use configured spawn points
            int spawnIndex = Random.Range(0, spawnPoints.Length);
            return spawnPoints[spawnIndex].position;
        }
        else
        {
            // Calculate random position in player area
            float randomX = Random.Range(-3f, 3f);
            float randomY = Random.Range(-3f, 3f);
            return new Vector3(randomX, randomY, 0f);
        }
    }
    
    // Create a visual marker that shows debug info
    private void CreateDebugVisual(string message, Color color, Vector3 position = default)
    {
        // Create a sphere at the position
        GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere.name = "DebugVisual_" + message;
        sphere.transform.position = position;
        sphere.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        
        // Set color
        Renderer renderer = sphere.GetComponent<Renderer>();
        if (renderer != null)
        {
            // Renderer.material creates a per-object material instance, so the shared primitive
            // material stays untouched.
            renderer.material.color = color;
        }
        
        // Add a text label above it
        GameObject textObj = new GameObject("DebugText");
        textObj.transform.parent = sphere.transform;
        // This offset is in the sphere's scaled space: a local 1 at scale 0.5 puts the label 0.5
        // world units above the centre.
        textObj.transform.localPosition = new Vector3(0, 1f, 0); // Position above sphere
        
        TextMesh textMesh = textObj.AddComponent<TextMesh>();
        textMesh.text = message;
        textMesh.fontSize = 24;
        textMesh.alignment = TextAlignment.Center;
        textMesh.anchor = TextAnchor.LowerCenter;
        textMesh.color = Color.white;
        
        // Make text face camera
        textObj.AddComponent<Billboard>();
        
        Debug.Log($"Created debug visual '{message}' at {position}");
    }
    
    // Create indicator for floor/origin of game
    private void CreateDebugFloor()
    {
        // Create a large plane
        GameObject floorObj = GameObject.CreatePrimitive(PrimitiveType.Plane);
        floorObj.name = "DebugFloor";
        floorObj.transform.position = new Vector3(0, -2f, 0);
        // A Unity Plane is 10 by 10 units, so scale 5 gives a 50 by 50 floor, placed 2 units below
        // the origin.
        floorObj.transform.localScale = new Vector3(5, 1, 5);
        
        // Set a gray color
        Renderer renderer = floorObj.GetComponent<Renderer>();
        if (renderer != null)
        {
            renderer.material.color = new Color(0.3f, 0.3f, 0.3f);
        }
        
        Debug.Log("Created debug floor for spatial reference");
    }
    
    // Disconnects and returns to the main menu
    public void Disconnect()
    {
        // After Shutdown the local disconnect callback may also run, which again shows the main
        // menu and calls EndGame.
        NetworkManager.Singleton.Shutdown();
        Debug.Log("Disconnected from server");
        HideAllPanels();
        if (mainMenuPanel != null) mainMenuPanel.SetActive(true);
    }
    
    // Helper method to hide all UI panels
    private void HideAllPanels()
    {
        if (mainMenuPanel != null) mainMenuPanel.SetActive(false);
        if (serverSetupPanel != null) serverSetupPanel.SetActive(false);
        if (joinServerPanel != null) joinServerPanel.SetActive(false);
        if (networkGamePanel != null) networkGamePanel.SetActive(false);
        if (loadingPanel != null) loadingPanel.SetActive(false);
    }
} 
