using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using System.Net.Sockets;

/// <summary>
/// Handles the UI for connecting to or hosting a server
/// </summary>
public class ServerConnectionUI : MonoBehaviour
{
    [Header("Join Server Elements")]
    [SerializeField] private GameObject joinServerPanel;
    [SerializeField] private TMP_InputField ipAddressInput;
    [SerializeField] private TMP_InputField portInput;
    [SerializeField] private Button connectButton;
    [SerializeField] private Button backButton;
    
    [Header("Connection Status")]
    [SerializeField] private TextMeshProUGUI statusText;
    [SerializeField] private Image connectionStatusIcon;
    [SerializeField] private Color connectedColor = Color.green;
    [SerializeField] private Color disconnectedColor = Color.red;
    [SerializeField] private Color connectingColor = Color.yellow;
    
    [Header("References")]
    [SerializeField] private GameNetworkManager networkManager;
    
    void Start()
    {
        // Set default connection values
        ipAddressInput.text = "127.0.0.1"; // Default to localhost
        portInput.text = "7777";
        
        // Set up button listeners
        connectButton.onClick.AddListener(ConnectToServer);
        backButton.onClick.AddListener(BackToMainMenu);
        
        // Initialize UI state
        UpdateConnectionStatus("Ready to connect", false);
    }
    
    /// <summary>
    /// Shows the join server panel
    /// </summary>
    public void ShowJoinPanel()
    {
        joinServerPanel.SetActive(true);
    }
    
    /// <summary>
    /// Hides the join server panel
    /// </summary>
    public void HideJoinPanel()
    {
        joinServerPanel.SetActive(false);
    }
    
    /// <summary>
    /// Connects to a server using the provided IP and port
    /// </summary>
    private void ConnectToServer()
    {
        string ip = ipAddressInput.text.Trim();
        if (string.IsNullOrEmpty(ip))
        {
            UpdateConnectionStatus("Please enter a valid IP address", false);
            return;
        }
        
        // ushort.TryParse rejects negative numbers, non-digits and anything above 65535. Port 0 is
        // still accepted.
        if (!ushort.TryParse(portInput.text, out ushort port))
        {
            UpdateConnectionStatus("Please enter a valid port number", false);
            return;
        }
        
        UpdateConnectionStatus("Connecting...", false, connectingColor);
        
        // Make sure we set the connection details directly in the transport
        if (NetworkManager.Singleton.gameObject.TryGetComponent<UnityTransport>(out var transport))
        {
            // Directly set the connection details
            transport.ConnectionData.Address = ip;
            transport.ConnectionData.Port = port;
            
            if (networkManager != null)
            {
                // Start the client with the provided IP
                networkManager.StartClient("");  // Empty IP as we've set it directly in transport
            }
            else
            {
                NetworkManager.Singleton.StartClient();
            }
        }
        else
        {
            UpdateConnectionStatus("Network transport not found!", false);
        }
    }
    
    private void BackToMainMenu()
    {
        HideJoinPanel();
        
        MenuManager menuManager = FindObjectOfType<MenuManager>();
        if (menuManager != null)
        {
            menuManager.ReturnToMainMenu();
        }
    }
    
    /// <summary>
    /// Updates the connection status display
    /// </summary>
    public void UpdateConnectionStatus(string message, bool isConnected, Color color = default)
    {
        statusText.text = message;
        
        if (connectionStatusIcon != null)
        {
            // Color's default is transparent black (0,0,0,0). Passing that exact color therefore
            // falls back to disconnectedColor, and isConnected true ignores the color argument
            // altogether.
            connectionStatusIcon.color = isConnected ? connectedColor : 
                (color == default ? disconnectedColor : color);
        }
    }
}
