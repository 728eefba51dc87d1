using UnityEngine;
using Unity.Netcode;

/// <summary>
/// Switches between the menu and gameplay cameras, activates the world container, and spawns or
/// adopts the player ship.
/// </summary>
public class GameManager : MonoBehaviour
{
    // Game world components
    [Header("Game World")]
    public GameObject gameWorldContainer;
    public GameObject playerShipPrefab;
    public Transform spawnPoint;
    public Camera mainCamera;
    public Camera gameplayCamera;
    
    private GameObject playerShip;
    
    // Track game state
    [Header("Game State")]
    public bool gameActive = false;

    /// <summary>
    /// Needs gameWorldContainer, spawnPoint and playerShipPrefab assigned, since none is checked
    /// here. Each call spawns a new ship, and playerShip keeps only the latest one.
    /// </summary>
    public void StartLocalGame()
    {
        // Activate game world first
        gameWorldContainer.SetActive(true);
        
        // Set explicit z position for spawn
        Vector3 spawnPosition = spawnPoint.position;
        // z is forced to 1 whatever the spawn point's z is.
        spawnPosition.z = 1f; // Ensure player is at visible z depth
        
        // Spawn player with spawn point rotation
        playerShip = Instantiate(playerShipPrefab, spawnPosition, spawnPoint.rotation);
        
        Debug.Log($"Player ship spawned at: {playerShip.transform.position}");
        
        // Camera follow player
        SetupCamera();
        
        // Enable player controls
        if (playerShip.GetComponent<PlayerController>() != null)
        {
            playerShip.GetComponent<PlayerController>().enabled = true;
        }
        
        // Mark game as active
        gameActive = true;
    }
    
    /// <summary>
    /// Needs playerShip to be set, so it must run after the ship is spawned or adopted.
    /// </summary>
    private void SetupCamera()
    {
        if (gameplayCamera != null && playerShip != null)
        {
            // Deactivate main menu camera
            if (mainCamera != null)
            {
                mainCamera.gameObject.SetActive(false);
            }
            
            // Activate gameplay camera
            gameplayCamera.gameObject.SetActive(true);
            
            // Make sure the camera is properly tagged
            gameplayCamera.tag = "MainCamera";
            
            // Camera settings for Star Wars-like view
            gameplayCamera.orthographic = true;
            // orthographicSize is half the view height, so 5 shows 10 world units vertically.
            gameplayCamera.orthographicSize = 5f;
            
            // Remove existing camera follow if any
            CameraFollow existingCameraFollow = gameplayCamera.GetComponent<CameraFollow>();
            if (existingCameraFollow != null)
            {
                Destroy(existingCameraFollow);
            }
            
            // Add camera following script
            CameraFollow cameraFollow = gameplayCamera.gameObject.AddComponent<CameraFollow>();
            cameraFollow.SetTarget(playerShip.transform);
            // The offset and the direct position set below place the camera on the player from the
            // first frame. z of -10 keeps the camera in front of content at z 0 and above.
            cameraFollow.offset = new Vector3(0, 0, -10);
            
            // Initialize camera position right at the player
            gameplayCamera.transform.position = new Vector3(
                playerShip.transform.position.x,
                playerShip.transform.position.y,
                -10 // Keep this fixed at standard distance
            );
            
            Debug.Log("Camera setup complete - now following: " + playerShip.name);
        }
        else
        {
            Debug.LogError("Camera setup failed - missing references!");
        }
    }
    
    private void Awake()
    {
        // Force check if the game world is activated or not
        Debug.Log($"GameManager Awake: GameWorldContainer is {(gameWorldContainer != null ? "assigned" : "NULL")} and " + 
                 $"{(gameWorldContainer != null && gameWorldContainer.activeSelf ? "ACTIVE" : "INACTIVE")}");
    }
    
    private void OnEnable()
    {
        Debug.Log($"GameManager OnEnable: GameWorldContainer is {(gameWorldContainer != null ? "assigned" : "NULL")} and " +
                 $"{(gameWorldContainer != null && gameWorldContainer.activeSelf ? "ACTIVE" : "INACTIVE")}");
    }

    public void StartNetworkedGame()
    {
        Debug.Log("GameManager: Starting networked game...");
        
        // Clean up any existing game state
        EndGame();
        
        // Activate game world with debug output
        if (gameWorldContainer != null)
        {
            Debug.Log($"Activating GameWorldContainer (was {(gameWorldContainer.activeSelf ? "active" : "inactive")})");
            gameWorldContainer.SetActive(true);
            
            // Verify it worked
            if (gameWorldContainer.activeSelf)
            {
                Debug.Log("✓ Game world container successfully activated");
            }
            else
            {
                Debug.LogError("⚠ Game world container SetActive(true) FAILED!");
            }
        }
        else
        {
            Debug.LogError("⚠ Game world container reference is MISSING!");
        }
        
        // Camera setup
        SetupNetworkedCamera();
        
        // Mark game as active
        gameActive = true;
    }
    
    private void SetupNetworkedCamera()
    {
        Debug.Log("Setting up networked camera...");
        
        if (gameplayCamera != null)
        {
            // Deactivate main menu camera
            if (mainCamera != null)
            {
                mainCamera.gameObject.SetActive(false);
            }
            
            // Activate gameplay camera
            gameplayCamera.gameObject.SetActive(true);
            
            // Tag it as the main camera
            gameplayCamera.tag = "MainCamera";
            
            // Camera settings for Star Wars-like view
            gameplayCamera.orthographic = true;
            // A size of 15 shows 30 units vertically, a wider view than the local game's 10.
            gameplayCamera.orthographicSize = 15f;
            
            // Reset to the default position; no follow script is attached here
            gameplayCamera.transform.position = new Vector3(0f, 0f, -10f); // Default position
            
            Debug.Log("Network camera setup complete at position: " + gameplayCamera.transform.position);
        }
        else
        {
            Debug.LogError("Gameplay camera reference is missing!");
        }
    }
    
    // Called when networked player is ready
    public void OnNetworkedPlayerSpawned(GameObject networkedPlayer)
    {
        if (networkedPlayer == null)
        {
            Debug.LogError("OnNetworkedPlayerSpawned called with null player!");
            return;
        }
        
        // Keep reference
        playerShip = networkedPlayer;
        
        Debug.Log($"GameManager.OnNetworkedPlayerSpawned: Player={playerShip.name} at {playerShip.transform.position}");
        
        // Setup camera to follow player
        if (gameplayCamera != null)
        {
            Debug.Log($"Setting up camera to follow player at {playerShip.transform.position}");
            
            // Deactivate main menu camera
            if (mainCamera != null)
            {
                mainCamera.gameObject.SetActive(false);
            }
            
            // Make sure camera is active
            gameplayCamera.gameObject.SetActive(true);
            
            // Remove any existing follow scripts
            CameraFollow existingFollow = gameplayCamera.gameObject.GetComponent<CameraFollow>();
            if (existingFollow != null)
            {
                Debug.Log("Removing existing camera follow");
                // Destroy is deferred, so both follow components exist until the end of the frame.
                Destroy(existingFollow);
            }
            
            // Add new camera follow
            CameraFollow cameraFollow = gameplayCamera.gameObject.AddComponent<CameraFollow>();
            cameraFollow.SetTarget(playerShip.transform);
            cameraFollow.offset = new Vector3(0, 0, -10);
            
            Debug.Log($"Camera now following player at position: {gameplayCamera.transform.position}");
        }
        else
        {
            Debug.LogError("Cannot follow player - gameplayCamera is null!");
        }
    }
    
    /// <summary>
    /// Only acts while a game is active. Hides the world, destroys a locally spawned ship and
    /// restores the menu camera.
    /// </summary>
    public void EndGame()
    {
        if (gameActive)
        {
            Debug.Log("Ending active game...");
            gameActive = false;
            
            // Deactivate game world (NetworkManager will handle actual cleanup)
            if (gameWorldContainer != null)
            {
                gameWorldContainer.SetActive(false);
            }
            
            // A ship from a local game is outside the container and not cleaned up by the network
            if (playerShip != null && !playerShip.GetComponent<NetworkObject>().IsSpawned)
            {
                Destroy(playerShip);
            }
            
            // Switch back to main menu camera
            if (mainCamera != null)
            {
                mainCamera.gameObject.SetActive(true);
            }
            
            if (gameplayCamera != null)
            {
                gameplayCamera.gameObject.SetActive(false);
            }
        }
    }
}
