using UnityEngine;
using Unity.Netcode;
using System.Collections;

/// <summary>
/// Helper component to find and directly track a player in the spawned objects
/// </summary>
public class PlayerFinder : MonoBehaviour
{
    [SerializeField] private GameManager gameManager;
    [SerializeField] private float scanFrequency = 0.5f;
    [SerializeField] private bool debugMode = true;
    
    private float elapsedTime = 0f;
    private bool playerFound = false;
    
    /// <summary>
    /// GameManager is looked up by scene search only when it is not assigned in the inspector.
    /// </summary>
    void Start()
    {
        if (gameManager == null)
        {
            // Try to find the game manager
            gameManager = FindObjectOfType<GameManager>();
            if (gameManager == null)
            {
                Debug.LogError("PlayerFinder: Cannot find GameManager!");
            }
        }
        
        // Start the scanning coroutine with a small initial delay
        StartCoroutine(DelayedSearch());
    }
    
    IEnumerator DelayedSearch()
    {
        // Give the network time to initialize
        yield return new WaitForSeconds(1.0f);
        
        Debug.Log("PlayerFinder: Starting player scan");
        StartCoroutine(ScanForPlayer());
    }
    
    IEnumerator ScanForPlayer()
    {
        // Both this coroutine and Update scan at the same rate, so once the delay is over the
        // scene is checked up to twice per interval.
        while (!playerFound)
        {
            ScanScene();
            yield return new WaitForSeconds(scanFrequency);
        }
    }
    
    void Update()
    {
        // Also check in Update for faster detection but less frequently
        elapsedTime += Time.deltaTime;
        if (elapsedTime >= scanFrequency && !playerFound)
        {
            elapsedTime = 0f;
            ScanScene();
        }
    }
    
    private void ScanScene()
    {
        // Only scan on clients or hosts
        if (NetworkManager.Singleton == null || !NetworkManager.Singleton.IsClient)
        {
            return;
        }
        
        if (debugMode)
        {
            Debug.Log("PlayerFinder: Scanning for player objects...");
        }
        
        NetworkObject playerObject = null;
        foreach (var networkObject in NetworkManager.Singleton.SpawnManager.SpawnedObjectsList)
        {
            // Look for network objects with PlayerController component
            if (networkObject.gameObject.GetComponent<PlayerController>() && networkObject.IsOwner)
            {
                playerObject = networkObject;
                if (debugMode)
                {
                    Debug.Log($"PlayerFinder: Found local player: {networkObject.name} at {networkObject.transform.position}");
                }
                break;
            }
        }
        
        // playerFound is set only once GameManager is present. Without one, scanning continues
        // every interval indefinitely.
        if (playerObject != null && gameManager != null && !playerFound)
        {
            playerFound = true;
            Debug.Log($"PlayerFinder: Notifying GameManager about player {playerObject.name}");
            gameManager.OnNetworkedPlayerSpawned(playerObject.gameObject);
        }
    }
}
