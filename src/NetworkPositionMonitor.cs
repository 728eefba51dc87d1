/*
 * Shows where networked players are, in three ways, to check that their positions stay in sync. A
 * coroutine logs every spawned object that has a PlayerController once per interval. OnGUI draws a
 * screen label beside each such object and a status line in the corner. OnDrawGizmos draws a
 * sphere for each one and a line from the world origin to it in the Scene view. All three read the
 * spawned-object list of NetworkManager.Singleton; the only shared state is the serialized toggles
 * and the label style.
 */
using UnityEngine;
using Unity.Netcode;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Utility script to check if player positions are synchronized properly
/// </summary>
public class NetworkPositionMonitor : MonoBehaviour
{
    [SerializeField] private float updateInterval = 1f;
    [SerializeField] private bool showLabels = true;
    [SerializeField] private bool drawLines = true;
    /// <summary>
    /// Built once in Start and reused for every label OnGUI draws.
    /// </summary>
    private GUIStyle labelStyle;
    
    void Start()
    {
        labelStyle = new GUIStyle();
        labelStyle.normal.textColor = Color.white;
        labelStyle.fontSize = 14;
        labelStyle.fontStyle = FontStyle.Bold;
        
        // The loop never exits by itself; Unity stops it only when this object is disabled or
        // destroyed.
        StartCoroutine(MonitorPositions());
    }
    
    IEnumerator MonitorPositions()
    {
        while (true)
        {
            // The wait comes before the checks, so the first log appears one interval after Start.
            // A missing or idle manager just retries after the next wait instead of ending the
            // loop.
            yield return new WaitForSeconds(updateInterval);
            
            if (NetworkManager.Singleton == null)
                continue;
                
            // Only monitor on clients or server
            if (!NetworkManager.Singleton.IsListening)
                continue;
                
            // Find all network objects
            foreach (var networkObject in NetworkManager.Singleton.SpawnManager.SpawnedObjectsList)
            {
                if (networkObject.TryGetComponent<PlayerController>(out var player))
                {
                    Debug.Log($"Player {networkObject.NetworkObjectId} position: {networkObject.transform.position}, " +
                         $"IsOwner={networkObject.IsOwner}, IsSpawned={networkObject.IsSpawned}, " +
                         $"OwnerClientId={networkObject.OwnerClientId}");
                }
            }
        }
    }
    
    void OnGUI()
    {
        if (!showLabels || NetworkManager.Singleton == null)
            return;
            
        // Camera.main is the camera tagged MainCamera; without one, neither the labels nor the
        // status line are drawn.
        Camera mainCamera = Camera.main;
        if (mainCamera == null)
            return;
            
        int playerCount = 0;
        
        // Draw labels for each player; there is no spawn manager while networking is stopped
        foreach (var networkObject in NetworkManager.Singleton.SpawnManager?.SpawnedObjectsList ?? new HashSet<NetworkObject>())
        {
            if (networkObject.TryGetComponent<PlayerController>(out var player))
            {
                // Convert world position to screen position
                Vector3 screenPos = mainCamera.WorldToScreenPoint(networkObject.transform.position);
                
                // Only draw if the point is in front of the camera
                if (screenPos.z > 0)
                {
                    // Flip y coordinate since screen coords have origin at bottom-left
                    screenPos.y = Screen.height - screenPos.y;
                    
                    // Draw player info label
                    GUI.Label(new Rect(screenPos.x + 20, screenPos.y, 200, 60),
                        $"Player {networkObject.NetworkObjectId}\nOwner: {networkObject.OwnerClientId}\nPos: {networkObject.transform.position}",
                        labelStyle);
                }
                    
                playerCount++;
            }
        }
        
        // Draw network status
        string networkStatus = "Disconnected";
        // Host is tested first because a host is also a server and a client; with none of the
        // three set, the text stays "Disconnected".
        if (NetworkManager.Singleton.IsHost)
            networkStatus = "Host";
        else if (NetworkManager.Singleton.IsServer)
            networkStatus = "Server";
        else if (NetworkManager.Singleton.IsClient)
            networkStatus = "Client";
            
        GUI.Label(new Rect(10, 10, 200, 30), $"Network: {networkStatus}", labelStyle);
    }
    
    void OnDrawGizmos()
    {
        // OnDrawGizmos also runs in the editor outside Play mode, so the pass returns then and
        // whenever networking is not listening.
        if (!drawLines || !Application.isPlaying || NetworkManager.Singleton == null || !NetworkManager.Singleton.IsListening)
            return;
            
        // Draw a line between each player and origin
        foreach (var networkObject in NetworkManager.Singleton.SpawnManager.SpawnedObjectsList)
        {
            if (networkObject.TryGetComponent<PlayerController>(out var player))
            {
                // Green marks the object this instance owns and blue marks the others; each sphere
                // has a radius of one world unit.
                Gizmos.color = networkObject.IsOwner ? Color.green : Color.blue;
                Gizmos.DrawWireSphere(networkObject.transform.position, 1f);
                
                Gizmos.color = Color.yellow;
                Gizmos.DrawLine(Vector3.zero, networkObject.transform.position);
            }
        }
    }
}
