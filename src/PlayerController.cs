using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;

/// <summary>
/// Spaceship controlled by the owning client. The owner reads input, moves its own Rigidbody2D and
/// writes position, rotation and velocity to network variables. Every other copy only eases toward
/// the values it receives.
/// </summary>
[RequireComponent(typeof(NetworkObject))]
public class PlayerController : NetworkBehaviour
{
    [Header("Movement Settings")]
    public float thrustSpeed = 5.0f;
    public float maxSpeed = 10f;
    public float rotationSpeed = 180f;
    [Tooltip("How quickly ship reaches max speed")]
    [Range(0.1f, 10f)]
    public float acceleration = 1.0f;
    [Tooltip("Additional drag applied as ship approaches max speed")]
    [Range(0f, 2f)]
    public float speedBasedDrag = 0.5f;
    [Tooltip("How quickly the ship slows down when not thrusting")]
    [Range(0f, 1f)]
    public float passiveDrag = 0.1f;
    [Tooltip("Limit acceleration as ship approaches max speed")]
    public bool useDynamicThrust = true;
    
    [Header("Network Settings")]
    [SerializeField]
    private float positionSyncThreshold = 0.1f;
    [SerializeField]
    private float rotationSyncThreshold = 1f;
    [SerializeField]
    private float syncFrequency = 0.1f;
    [Tooltip("How strongly to move toward target position when receiving updates")]
    [Range(0.01f, 1.0f)]
    public float networkSmoothingFactor = 0.15f;
    [Tooltip("Maximum network correction per frame")]
    public float maxNetworkCorrection = 0.5f;
    
    [Header("Visual Settings")]
    [SerializeField]
    private bool showDebugVisuals = true;
    [SerializeField]
    private bool useSprite = true;
    [SerializeField]
    private Color ownerColor = Color.green;
    [SerializeField]
    private Color otherPlayerColor = Color.red;
    [SerializeField]
    private Sprite playerSprite;
    [SerializeField]
    private float spriteScale = 0.1f;
    
    [SerializeField]
    private bool showDebugText = false;
    
    [Header("Advanced Debug")]
    [SerializeField]
    private bool showNetworkStats = false;
    [SerializeField]
    private bool showSpeedDebug = false;
    [SerializeField]
    private bool logNetworkEvents = false;
    
    private Rigidbody2D rb;
    /// <summary>
    /// With Owner write permission, only the owning client may set this value, and every peer can
    /// read it. The same rule holds for rotation and velocity below.
    /// </summary>
    private NetworkVariable<Vector3> networkPosition = new NetworkVariable<Vector3>(
        default,
        NetworkVariableReadPermission.Everyone,
        NetworkVariableWritePermission.Owner);
    private NetworkVariable<Quaternion> networkRotation = new NetworkVariable<Quaternion>(
        default,
        NetworkVariableReadPermission.Everyone,
        NetworkVariableWritePermission.Owner);
    private NetworkVariable<Vector2> networkVelocity = new NetworkVariable<Vector2>(
        default,
        NetworkVariableReadPermission.Everyone,
        NetworkVariableWritePermission.Owner);
    
    private NetworkTransform netTransform;
    private float syncTimer = 0f;
    private GameObject visualObject;
    private TextMesh speedDebugText;
    private TextMesh networkDebugText;
    private float currentSpeedPercent = 0f;
    private Vector3 targetNetworkPosition;
    private Quaternion targetNetworkRotation;
    private Vector2 targetNetworkVelocity;
    private bool isNetworkPositionDirty = false;
    private float latestSyncTime = 0f;
    private ParticleSystem thrusterParticles;
    
    private void Awake()
    {
        // This seeds the targets before spawn, so smoothing never heads toward the default origin
        // or identity rotation.
        targetNetworkPosition = transform.position;
        targetNetworkRotation = transform.rotation;
    }
    
    private void Update()
    {
        // For remote players, we only interpolate owner's position
        if (IsOwner)
        {
            // Process local player input
            HandleInput();
            
            // Sync player state to network frequently enough but not every frame
            syncTimer += Time.deltaTime;
            // The timer resets to zero instead of subtracting the period, so any overshoot is
            // dropped. The gap between sync checks is therefore never shorter than syncFrequency.
            if (syncTimer >= syncFrequency)
            {
                syncTimer = 0f;
                SyncPositionToNetwork();
            }
        }
        else
        {
            // For all non-owner entities (including remote players),
            // we only interpolate toward network position
            SmoothMoveToNetworkPosition();
        }
        
        // Handle debug displays for all players
        if (showSpeedDebug)
        {
            UpdateSpeedDebug();
        }
        
        if (showNetworkStats)
        {
            UpdateNetworkDebug();
        }
    }
    
    private void FixedUpdate()
    {
        if (IsOwner)
        {
            // Handle owner-specific physics
            LimitMaxSpeed();
            ApplyPassiveDrag();
        }
    }
    
    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        
        // Initialize rigidbody first
        InitializeRigidbody();
        
        // Setup network transform
        EnsureNetworkTransformSetup();
        
        // Log spawn
        NetworkDebugLog($"Player spawned - ID:{NetworkObjectId}, Owner:{OwnerClientId}, " +
                        $"IsOwner:{IsOwner}, Position:{transform.position}");
        
        // Make sure we're enabled
        enabled = true;
        
        // Initialize network position values
        if (IsOwner)
        {
            // Owner sends initial values
            networkPosition.Value = transform.position;
            networkRotation.Value = transform.rotation;
            if (rb != null)
            {
                networkVelocity.Value = rb.velocity;
            }
        }
        
        // Set initial target positions
        targetNetworkPosition = transform.position;
        targetNetworkRotation = transform.rotation;
        
        // Create visuals for all players
        CreatePlayerVisual();
        
        // Register for network variable changes
        networkPosition.OnValueChanged += OnPositionChanged;
        networkRotation.OnValueChanged += OnRotationChanged;
        networkVelocity.OnValueChanged += OnVelocityChanged;
        
        // Register with GameManager
        if (IsOwner)
        {
            NetworkDebugLog("This is OUR player: Notifying GameManager");
            
            // Try multiple ways to find GameManager
            GameManager gameManager = FindAnyGameManager();
            
            // Only the owner reaches this point, so the GameManager hears about the local player
            // alone.
            if (gameManager != null)
            {
                gameManager.OnNetworkedPlayerSpawned(gameObject);
            }
            else
            {
                Debug.LogError("Cannot find GameManager!");
            }
        }
    }
    
    public override void OnNetworkDespawn()
    {
        // Clean up event subscriptions
        networkPosition.OnValueChanged -= OnPositionChanged;
        networkRotation.OnValueChanged -= OnRotationChanged;
        networkVelocity.OnValueChanged -= OnVelocityChanged;
        
        base.OnNetworkDespawn();
    }
    
    // Network variable change callbacks
    private void OnPositionChanged(Vector3 previousValue, Vector3 newValue)
    {
        if (!IsOwner)
        {
            targetNetworkPosition = newValue;
            isNetworkPositionDirty = true;
            latestSyncTime = Time.time;
            
            // Immediate teleport if very far
            if (Vector3.Distance(transform.position, newValue) > maxSpeed * 2)
            {
                transform.position = newValue;
                NetworkDebugLog($"Snapped to distant position: {newValue}");
            }
        }
    }
    
    private void OnRotationChanged(Quaternion previousValue, Quaternion newValue)
    {
        if (!IsOwner)
        {
            targetNetworkRotation = newValue;
            isNetworkPositionDirty = true;
            latestSyncTime = Time.time;
        }
    }
    
    private void OnVelocityChanged(Vector2 previousValue, Vector2 newValue)
    {
        if (!IsOwner && rb != null)
        {
            targetNetworkVelocity = newValue;
            
            // Apply velocity directly for more responsive remote movement
            if (Vector2.Distance(rb.velocity, newValue) > maxSpeed * 0.5f)
            {
                rb.velocity = newValue;
                NetworkDebugLog($"Applied new velocity directly: {newValue}");
            }
        }
    }
    
    private void CreatePlayerVisual()
    {
        // Remove the existing visual
        if (visualObject != null)
        {
            // Destroy takes effect at the end of the frame, so the old visual and its thruster can
            // still exist this frame next to the new one. thrusterParticles is reassigned to the
            // new thruster below.
            Destroy(visualObject);
        }
        
        // Create visual object as child of the player
        visualObject = new GameObject("PlayerVisual");
        visualObject.transform.SetParent(transform, false);
        visualObject.transform.localPosition = Vector3.zero;
        
        if (useSprite && playerSprite != null)
        {
            CreateSpriteVisual();
        }
        
        // Create thruster effect
        CreateThrusterEffect();
        
        if (showDebugText)
        {
            AddDebugText();
        }
    }
    
    private void CreateSpriteVisual()
    {
        // Create sprite child object
        GameObject spriteObject = new GameObject("PlayerSprite");
        spriteObject.transform.SetParent(visualObject.transform, false);
        spriteObject.transform.localPosition = Vector3.zero;
        
        // Add and configure SpriteRenderer
        SpriteRenderer spriteRenderer = spriteObject.AddComponent<SpriteRenderer>();
        spriteRenderer.sprite = playerSprite;
        
        // Set color based on ownership
        spriteRenderer.color = IsOwner ? ownerColor : otherPlayerColor;
        
        // Set layer
        spriteRenderer.sortingLayerName = "Player";
        // Order 10 on the "Player" sorting layer. That layer must exist in the project's sorting
        // layers.
        spriteRenderer.sortingOrder = 10;
        
        // Apply scale
        spriteObject.transform.localScale = new Vector3(spriteScale, spriteScale, spriteScale);
        
        NetworkDebugLog($"Created sprite visual for player {NetworkObjectId}");
    }
    
    private void CreateThrusterEffect()
    {
        // Create a simple thruster particle effect
        GameObject particleObj = new GameObject("Thruster");
        particleObj.transform.SetParent(visualObject.transform, false);
        // The emitter sits behind the ship's centre and is tilted so the cone's axis (local Z)
        // points out of the rear.
        particleObj.transform.localPosition = new Vector3(0, -0.5f, 0);
        particleObj.transform.localRotation = Quaternion.Euler(90, 0, 0);
        
        // Add and configure particle system
        thrusterParticles = particleObj.AddComponent<ParticleSystem>();
        ParticleSystem.MainModule main = thrusterParticles.main;
        main.startSpeed = 2f;
        main.startSize = 0.2f;
        main.startLifetime = 0.5f;
        // World simulation space leaves emitted particles behind as the ship moves and turns, so
        // they form a trail.
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        
        // Configure emission
        ParticleSystem.EmissionModule emission = thrusterParticles.emission;
        // Emission stays at zero until HandleInput sets a rate of 20 per unit of thrust.
        emission.rateOverTime = 0;  // Start with no particles
        emission.enabled = true;
        
        // Configure shape
        ParticleSystem.ShapeModule shape = thrusterParticles.shape;
        shape.shapeType = ParticleSystemShapeType.Cone;
        shape.angle = 15f;
        
        // Configure color
        ParticleSystem.ColorOverLifetimeModule colorOverLifetime = thrusterParticles.colorOverLifetime;
        colorOverLifetime.enabled = true;
        Gradient gradient = new Gradient();
        gradient.SetKeys(
            new GradientColorKey[] { 
                new GradientColorKey(Color.yellow, 0.0f), 
                new GradientColorKey(Color.red, 0.5f), 
                new GradientColorKey(Color.clear, 1.0f) },
            new GradientAlphaKey[] { 
                new GradientAlphaKey(1.0f, 0.0f), 
                new GradientAlphaKey(0.5f, 0.5f), 
                new GradientAlphaKey(0.0f, 1.0f) }
        );
        colorOverLifetime.color = gradient;
        
        // Stop particle system initially
        thrusterParticles.Stop();
    }
    
    private void AddDebugText()
    {
        // Create debug text child object
        GameObject textObject = new GameObject("DebugText");
        textObject.transform.SetParent(visualObject.transform, false);
        textObject.transform.localPosition = new Vector3(0, 1f, 0);
        
        // Add text mesh
        TextMesh textMesh = textObject.AddComponent<TextMesh>();
        textMesh.text = $"ID:{NetworkObjectId}\nOwner:{OwnerClientId}";
        textMesh.fontSize = 20;
        textMesh.alignment = TextAlignment.Center;
        textMesh.color = Color.white;
        textMesh.characterSize = 0.1f;
        
        // Make text always face camera
        textObject.AddComponent<Billboard>();
    }
    
    private void InitializeRigidbody()
    {
        rb = GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            // These settings only apply to a Rigidbody2D added here. A rigidbody that already
            // exists keeps its own values. Gravity is turned off for top-down motion.
            rb = gameObject.AddComponent<Rigidbody2D>();
            rb.gravityScale = 0f;
            rb.drag = passiveDrag;
            rb.angularDrag = 0.5f;
            rb.interpolation = RigidbodyInterpolation2D.Interpolate;
            rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
            
            NetworkDebugLog("Added Rigidbody2D to player");
        }
    }
    
    private void EnsureNetworkTransformSetup()
    {
        // Get the NetworkTransform component
        netTransform = GetComponent<NetworkTransform>();
        if (netTransform == null)
        {
            NetworkDebugLog("NetworkTransform missing! Adding one...");
            netTransform = gameObject.AddComponent<NetworkTransform>();
        }
        
        // Check NetworkTransform state
        string syncMode = netTransform.SyncPositionX ? "Syncing" : "Not Syncing";
        NetworkDebugLog($"NetworkTransform config: {syncMode}, CanCommit:{netTransform.CanCommitToTransform}");
    }

    /// <summary>
    /// This tries the type search first, then an object tagged GameManager. If neither is found, it
    /// logs and returns null.
    /// </summary>
    private GameManager FindAnyGameManager()
    {
        // Try to find GameManager directly
        GameManager gameManager = Object.FindObjectOfType<GameManager>();
        if (gameManager != null)
        {
            return gameManager;
        }
        
        // Try to find by tag if available
        GameObject gameManagerObj = GameObject.FindWithTag("GameManager");
        if (gameManagerObj != null)
        {
            gameManager = gameManagerObj.GetComponent<GameManager>();
            if (gameManager != null)
            {
                return gameManager;
            }
        }
        
        // Nothing found
        Debug.LogError("Could not find GameManager!");
        return null;
    }
    
    // Recreates visuals with the given debug setting
    public void RefreshVisuals(bool showDebug = false)
    {
        // Both flags are set before the rebuild so that CreatePlayerVisual sees the new debug-text
        // setting.
        showDebugVisuals = showDebug;
        showDebugText = showDebug;
        CreatePlayerVisual();
    }
    
    private void HandleInput()
    {
        if (rb == null)
        {
            return;
        }
        
        // Handle rotation (A/D or Left/Right)
        float rotation = Input.GetAxis("Horizontal") * rotationSpeed * Time.deltaTime;
        // The rotation is negated so that positive Horizontal input (D or Right) turns the ship
        // clockwise.
        transform.Rotate(0, 0, -rotation);
        
        // Handle thrust (W or Up)
        float thrust = Input.GetAxis("Vertical");
        
        // Enable/disable particle effect based on thrust
        if (thrusterParticles != null)
        {
            var emission = thrusterParticles.emission;
            if (thrust > 0.1f)
            {
                if (!thrusterParticles.isPlaying)
                {
                    thrusterParticles.Play();
                }
                emission.rateOverTime = 20f * thrust;
            }
            else
            {
                if (thrusterParticles.isPlaying)
                {
                    thrusterParticles.Stop();
                }
            }
        }
        
        if (thrust != 0)
        {
            // Reverse input (thrust below zero) skips the dynamic scaling and always pushes at the
            // full thrustSpeed.
            float currentThrustForce = thrustSpeed;
            
            // Gradual speed increase
            if (useDynamicThrust && thrust > 0)
            {
                // Calculate how close we are to max speed (1.0 at max speed, 0 at standstill)
                float speedRatio = 1.0f - (rb.velocity.magnitude / maxSpeed);
                
                // Clamp to ensure we don't go below a minimum thrust level
                speedRatio = Mathf.Clamp01(speedRatio);
                
                // Apply dynamic thrust that gets weaker as we approach max speed
                currentThrustForce *= (speedRatio + 0.2f);
            }
            
            // Apply thrust in the direction the ship is facing
            Vector2 thrustDirection = transform.up * thrust;
            rb.AddForce(thrustDirection * currentThrustForce * acceleration);
        }
        
        // Calculate current speed percentage for debug display
        currentSpeedPercent = rb.velocity.magnitude / maxSpeed;
    }
    
    private void LimitMaxSpeed()
    {
        if (rb == null)
        {
            return;
        }
        
        float currentSpeed = rb.velocity.magnitude;
        
        // Apply progressive drag as we approach max speed
        if (speedBasedDrag > 0 && currentSpeed > maxSpeed * 0.7f)
        {
            // Calculate how much extra drag to apply based on speed
            float speedRatio = currentSpeed / maxSpeed;
            // The extra drag grows with the square of the speed ratio. At speed 8 of 10, extraDrag
            // is 0.5 * 0.64 = 0.32, and the force is 0.32 * 8 = 2.56 against the motion.
            float extraDrag = speedBasedDrag * speedRatio * speedRatio; // Quadratic increase
            
            // Apply extra drag proportional to speed
            Vector2 dragForce = -rb.velocity.normalized * extraDrag * currentSpeed;
            rb.AddForce(dragForce);
        }
        
        // Hard cap at max speed
        if (currentSpeed > maxSpeed)
        {
            rb.velocity = rb.velocity.normalized * maxSpeed;
        }
    }
    
    private void ApplyPassiveDrag()
    {
        if (rb == null || passiveDrag <= 0)
        {
            return;
        }
        
        // When not actively thrusting, apply more drag for better control
        // This feels more responsive when trying to stop or change direction
        if (Mathf.Abs(Input.GetAxis("Vertical")) < 0.1f)
        {
            // Apply passive drag based on current velocity
            Vector2 dragForce = -rb.velocity * passiveDrag;
            rb.AddForce(dragForce);
        }
    }
    
    private void SyncPositionToNetwork()
    {
        if (!IsOwner)
        {
            return;
        }
        
        // Only sync when position/rotation has changed significantly
        if (Vector3.Distance(transform.position, networkPosition.Value) > positionSyncThreshold ||
            Quaternion.Angle(transform.rotation, networkRotation.Value) > rotationSyncThreshold ||
            Vector2.Distance(rb.velocity, networkVelocity.Value) > maxSpeed * 0.1f)
        {
            // Update network variables
            networkPosition.Value = transform.position;
            // All three variables are written together, even if only one of them passed its
            // threshold.
            networkRotation.Value = transform.rotation;
            networkVelocity.Value = rb.velocity; // Sync velocity explicitly
            
            NetworkDebugLog($"Synced position to network: {transform.position}, vel: {rb.velocity.magnitude:F1}");
            
            // Force NetworkTransform to update immediately
            if (netTransform != null && netTransform.CanCommitToTransform)
            {
                netTransform.Teleport(transform.position, transform.rotation, transform.localScale);
            }
        }
    }
    
    private void SmoothMoveToNetworkPosition()
    {
        // Don't do anything if we don't have an update pending
        if (!isNetworkPositionDirty)
        {
            return;
        }
        
        // Don't smooth if we haven't received an update in a while (stopped/idle)
        if (Time.time - latestSyncTime > 2.0f)
        {
            return;
        }
        
        // Interpolate position
        if (rb != null)
        {
            // Calculate the difference between current and target position
            Vector3 positionDifference = targetNetworkPosition - transform.position;
            float distance = positionDifference.magnitude;
            
            // Only if there's a meaningful difference
            if (distance > 0.01f)
            {
                // Calculate correction amount (limited by max per frame)
                float correctionAmount = Mathf.Min(maxNetworkCorrection, distance * networkSmoothingFactor);
                
                // Apply correction as movement, not velocity
                Vector3 correction = positionDifference.normalized * correctionAmount;
                // This moves the transform directly rather than through a force, so the correction
                // lands this frame whatever the physics step is.
                transform.position += correction;
                
                // Also interpolate velocity to ensure physics match
                rb.velocity = Vector2.Lerp(rb.velocity, targetNetworkVelocity, networkSmoothingFactor);
            }
            else if (Quaternion.Angle(transform.rotation, targetNetworkRotation) <= 0.1f)
            {
                // Close enough in position and rotation, we're done with this particular update
                isNetworkPositionDirty = false;
            }
        }
        
        // Interpolate rotation (separate from position for more natural feel)
        if (Quaternion.Angle(transform.rotation, targetNetworkRotation) > 0.1f)
        {
            transform.rotation = Quaternion.Slerp(
                transform.rotation,
                targetNetworkRotation,
                networkSmoothingFactor
            );
        }
    }
    
    private void UpdateSpeedDebug()
    {
        if (!showSpeedDebug)
        {
            if (speedDebugText != null)
            {
                speedDebugText.gameObject.SetActive(false);
            }
            return;
        }
        
        // Create text object if it doesn't exist
        if (speedDebugText == null)
        {
            GameObject textObj = new GameObject("SpeedDebugText");
            // The label is parented to the player root rather than visualObject, so it survives
            // RefreshVisuals rebuilding the visual.
            textObj.transform.SetParent(transform, false);
            textObj.transform.localPosition = new Vector3(0, -0.8f, 0);
            
            speedDebugText = textObj.AddComponent<TextMesh>();
            speedDebugText.fontSize = 14;
            speedDebugText.alignment = TextAlignment.Center;
            speedDebugText.anchor = TextAnchor.UpperCenter;
            speedDebugText.color = Color.yellow;
            
            // Make text always face camera
            textObj.AddComponent<Billboard>();
        }
        
        speedDebugText.gameObject.SetActive(true);
        
        // Update speed display
        float currentSpeed = rb != null ? rb.velocity.magnitude : 0;
        // Remote copies run no input handling, so the percentage is also taken here
        currentSpeedPercent = currentSpeed / maxSpeed;
        float percentOfMax = Mathf.Round(currentSpeedPercent * 100);
        speedDebugText.text = $"{Mathf.Round(currentSpeed * 10) / 10} / {maxSpeed} ({percentOfMax}%)";
        
        // Change color based on speed
        if (currentSpeed >= maxSpeed * 0.9f)
        {
            speedDebugText.color = Color.red;
        }
        else if (currentSpeed >= maxSpeed * 0.7f)
        {
            speedDebugText.color = Color.yellow;
        }
        else
        {
            speedDebugText.color = Color.green;
        }
    }
    
    private void UpdateNetworkDebug()
    {
        if (!showNetworkStats)
        {
            if (networkDebugText != null)
            {
                networkDebugText.gameObject.SetActive(false);
            }
            return;
        }
        
        // Create text object if it doesn't exist
        if (networkDebugText == null)
        {
            GameObject textObj = new GameObject("NetworkDebugText");
            textObj.transform.SetParent(transform, false);
            textObj.transform.localPosition = new Vector3(0, 0.8f, 0);
            
            networkDebugText = textObj.AddComponent<TextMesh>();
            networkDebugText.fontSize = 14;
            networkDebugText.alignment = TextAlignment.Center;
            networkDebugText.anchor = TextAnchor.LowerCenter;
            networkDebugText.color = Color.cyan;
            
            // Make text always face camera
            textObj.AddComponent<Billboard>();
        }
        
        networkDebugText.gameObject.SetActive(true);
        
        // Update network stats display
        string ownershipText = IsOwner ? "Owner" : "Remote";
        // latestSyncTime is only set in non-owner callbacks, so on the owner this shows the time
        // since the game started.
        string syncInfo = $"Sync: {Time.time - latestSyncTime:F1}s ago";
        networkDebugText.text = $"{ownershipText}\n{syncInfo}";
        
        // Change color based on sync quality
        if (Time.time - latestSyncTime > 1f)
        {
            networkDebugText.color = Color.red; // Poor sync
        }
        else
        {
            networkDebugText.color = Color.cyan; // Good sync
        }
    }
    
    // Helper method for network debug logging
    private void NetworkDebugLog(string message)
    {
        if (logNetworkEvents)
        {
            Debug.Log($"[Player {NetworkObjectId}] {message}");
        }
    }
    
    // Simple billboard script to make debug text face the camera
    private class Billboard : MonoBehaviour
    {
        private void LateUpdate()
        {
            if (Camera.main != null)
            {
                // The text is turned to match the camera's orientation instead of looking at the
                // camera's position, so all labels stay parallel to the screen.
                transform.LookAt(
                    transform.position + Camera.main.transform.rotation * Vector3.forward,
                    Camera.main.transform.rotation * Vector3.up);
            }
        }
    }
}
