/*
 * Checks the GameManager's game world container every two seconds and logs when its active state
 * flips and, while it is active, how many children it has. Start looks up a GameManager in the
 * scene when none is assigned, then launches the polling coroutine. The coroutine runs until this
 * object is deactivated or destroyed.
 */
using UnityEngine;
using System.Collections;

public class GameWorldMonitor : MonoBehaviour
{
    public GameManager gameManager;
    
    /// <summary>
    /// Starts false, so a container already active at startup produces one changed-to-ACTIVE
    /// message on the first check.
    /// </summary>
    private bool lastActiveState = false;
    
    void Start()
    {
        if (gameManager == null)
        {
            gameManager = FindObjectOfType<GameManager>();
            
            if (gameManager == null)
            {
                Debug.LogError("GameWorldMonitor: Cannot find GameManager!");
            }
        }
        
        StartCoroutine(MonitorGameWorld());
    }
    
    private IEnumerator MonitorGameWorld()
    {
        while (true)
        {
            // The null checks repeat on every pass, so a missing manager or container skips that
            // pass instead of ending the loop.
            if (gameManager != null && gameManager.gameWorldContainer != null)
            {
                bool currentlyActive = gameManager.gameWorldContainer.activeSelf;
                
                if (currentlyActive != lastActiveState)
                {
                    Debug.Log($"GameWorldMonitor: Container state changed to {(currentlyActive ? "ACTIVE" : "INACTIVE")}");
                    lastActiveState = currentlyActive;
                }
                
                // Log child count periodically to see if objects are still there
                if (currentlyActive)
                {
                    // childCount counts every direct child, whatever its own active state, and no
                    // grandchildren.
                    int childCount = gameManager.gameWorldContainer.transform.childCount;
                    Debug.Log($"GameWorldContainer has {childCount} active children");
                }
            }
            
            yield return new WaitForSeconds(2f);
        }
    }
    
    // Force container active manually if needed
    public void ForceContainerActive()
    {
        // Does nothing when either reference is missing; the next poll logs the resulting state
        // change.
        if (gameManager != null && gameManager.gameWorldContainer != null)
        {
            gameManager.gameWorldContainer.SetActive(true);
            Debug.Log("Forced GameWorldContainer active via GameWorldMonitor");
        }
    }
}
