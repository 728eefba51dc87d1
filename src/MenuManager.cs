/*
 * Drives the main menu by switching UI panels on and off and handing control to the game and
 * network managers assigned in the inspector. Each entry point hides mainMenuPanel and shows its
 * own panel. A local game then starts through gameManager, while the host and client paths first
 * call SetupGameCameras to switch to the gameplay camera and then start a session through
 * networkManager. GameWorldContainer is activated on entry and is never deactivated here, so its
 * components stay alive between sessions. ReturnToMainMenu disconnects, ends the game, hides every
 * secondary panel and shows the main menu again.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.Netcode;
using TMPro;
using UnityEngine.UI;

public class MenuManager : MonoBehaviour
{
    /// <summary>
    /// Most methods call SetActive on the panel fields without checking them first, so each panel a
    /// method touches must be assigned before that method is invoked.
    /// </summary>
    public GameObject mainMenuPanel;
    public GameObject localGamePanel;
    public GameObject serverSetupPanel;
    public GameObject joinServerPanel;
    public GameObject optionsPanel;
    /// <summary>
    /// The shared world root. Every entry path activates it and no path here deactivates it.
    /// </summary>
    public GameObject GameWorldContainer;
    /// <summary>
    /// Supplies the camera references read by SetupGameCameras and receives the StartLocalGame and
    /// EndGame calls.
    /// </summary>
    public GameManager gameManager;
    /// <summary>
    /// May be unassigned. The host, client and disconnect calls are then skipped, and the entry
    /// paths log an error instead.
    /// </summary>
    public GameNetworkManager networkManager;

    public void EnterLocalSpace()
    {
        Debug.Log("Starting EnterLocalSpace...");

        // Disable menu panels
        mainMenuPanel.SetActive(false);
        localGamePanel.SetActive(true);

        // KEEP the GameWorldContainer and all its contents active
        GameWorldContainer.SetActive(true);

        // The panels are switched before this check, so with no gameManager the player sees
        // localGamePanel but no game starts.
        if (gameManager == null)
        {
            Debug.LogError("gameManager is null!");
            return;
        }

        Debug.Log("Calling StartLocalGame...");
        gameManager.StartLocalGame();

        Debug.Log("Entered local space successfully");
    }

    public void CreateLocalServer()
    {
        Debug.Log("Creating local server...");
        
        if (GameWorldContainer != null)
        {
            Debug.Log("Activating GameWorldContainer");
            GameWorldContainer.SetActive(true);
        }
        else
        {
            Debug.LogError("GameWorldContainer is null!");
        }
        
        // The camera switch happens before StartHost, whether or not GameWorldContainer was
        // assigned.
        SetupGameCameras(true);
        
        mainMenuPanel.SetActive(false);
        serverSetupPanel.SetActive(true);
        
        if (networkManager != null)
        {
            Debug.Log("Setting up network host...");
            networkManager.StartHost();
        }
        else
        {
            Debug.LogError("Network manager is not assigned!");
        }
    }

    public void ShowJoinServerPanel()
    {
        mainMenuPanel.SetActive(false);
        joinServerPanel.SetActive(true);
    }

    public void JoinServer()
    {
        Debug.Log("Joining server...");
        
        if (GameWorldContainer != null)
        {
            Debug.Log("Activating GameWorldContainer");
            GameWorldContainer.SetActive(true);
        }
        else
        {
            Debug.LogError("GameWorldContainer is null!");
        }
        
        SetupGameCameras(true);
        
        mainMenuPanel.SetActive(false);
        // The client path reuses joinServerPanel, which ShowJoinServerPanel may already have
        // shown; activating it again changes nothing.
        joinServerPanel.SetActive(true);
        
        if (networkManager != null)
        {
            Debug.Log("Connecting to server...");
            networkManager.StartClient("");
        }
        else
        {
            Debug.LogError("Network manager is not assigned!");
        }
    }

    public void OpenOptions()
    {
        mainMenuPanel.SetActive(false);
        optionsPanel.SetActive(true);
    }

    public void ReturnToMainMenu()
    {
        // Disconnect if connected
        if (networkManager != null)
        {
            // Disconnect is always called before EndGame. A null networkManager only skips the
            // disconnect, so the local-game path also comes back through here.
            networkManager.Disconnect();
        }
        
        // End the local game if it's running
        gameManager.EndGame();
        
        // We DON'T hide the GameWorldContainer - we keep it active
        // This ensures all its components are preserved
        
        // Hide all menus and panels
        localGamePanel.SetActive(false);
        // All secondary panels are hidden no matter which one is open, so this one method works as
        // the way back from every screen.
        joinServerPanel.SetActive(false);
        serverSetupPanel.SetActive(false);
        optionsPanel.SetActive(false);
        
        // Show the main menu again
        mainMenuPanel.SetActive(true);
    }
    
    // Helper method to set up the correct camera for the game state
    public void SetupGameCameras(bool useGameplayCamera)
    {
        Debug.Log($"MenuManager: Setting up cameras - useGameplayCamera={useGameplayCamera}");
        
        // Use the references from GameManager
        if (gameManager == null)
        {
            Debug.LogError("Cannot setup cameras - GameManager is null!");
            return;
        }
        
        // At most one of the two cameras is active afterwards: the requested camera is enabled and
        // the other is disabled. If the requested camera is missing, neither camera is changed and
        // only an error is logged.
        if (useGameplayCamera)
        {
            // Activate gameplay camera, deactivate other camera
            if (gameManager.gameplayCamera != null)
            {
                if (gameManager.mainCamera != null)
                {
                    Debug.Log("Deactivating main camera");
                    gameManager.mainCamera.gameObject.SetActive(false);
                }
                
                Debug.Log("Activating gameplay camera");
                // Tagging it MainCamera lets Unity's Camera.main find this camera while it is the
                // enabled one.
                gameManager.gameplayCamera.gameObject.SetActive(true);
                
                // Ensure correct tag
                gameManager.gameplayCamera.tag = "MainCamera";
            }
            else
            {
                Debug.LogError("Gameplay camera reference is missing!");
            }
        }
        else
        {
            // Activate main camera, deactivate other camera
            if (gameManager.mainCamera != null)
            {
                if (gameManager.gameplayCamera != null)
                {
                    Debug.Log("Deactivating gameplay camera");
                    gameManager.gameplayCamera.gameObject.SetActive(false);
                }
                
                Debug.Log("Activating main camera");
                gameManager.mainCamera.gameObject.SetActive(true);
                
                // Ensure correct tag
                gameManager.mainCamera.tag = "MainCamera";
            }
            else
            {
                Debug.LogError("Main camera reference is missing!");
            }
        }
    }

    public void ExitGame()
    {
        // Application.Quit exits a built player and has no effect when running in the editor.
        Application.Quit();
    }
}
