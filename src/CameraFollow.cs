using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Keeps the camera on a target, by default the local networked player, either smoothed with
/// optional look-ahead or copied directly, with optional X/Y clamping.
/// </summary>
public class CameraFollow : MonoBehaviour
{
    [Header("Target Settings")]
    [Tooltip("If null, will auto-find local player")]
    public Transform target;
    public bool autoFindNetworkedPlayer = true;
    /// <summary>
    /// Moves the camera from FixedUpdate; the LateUpdate smoothing step also runs while
    /// useLateUpdateFollowing is set, so both may move it in one frame.
    /// </summary>
    public bool useFixedUpdate = false;
    
    [Header("Follow Mode")]
    [Tooltip("How the camera should follow the player")]
    public FollowMode followMode = FollowMode.Smooth;
    
    [Header("Smooth Follow Settings")]
    [Range(0, 1)]
    public float smoothSpeed = 0.25f;
    public Vector3 offset = new Vector3(0, 0, -10);
    
    [Header("High-Speed Settings")]
    [Tooltip("Camera uses position prediction at high speeds")]
    public bool usePositionPrediction = true;
    [Range(0, 0.5f)]
    public float predictionStrength = 0.15f;
    [Tooltip("At this speed % of max, camera will follow more aggressively")]
    [Range(0.5f, 0.9f)]
    public float highSpeedThreshold = 0.7f;
    [Tooltip("Multiplier for smoothSpeed at high speeds")]
    [Range(1.0f, 3.0f)]
    public float highSpeedMultiplier = 2.0f;
    
    [Header("Boundaries")]
    public bool useBoundaries = false;
    public float minX = -10f;
    public float maxX = 10f;
    public float minY = -10f;
    public float maxY = 10f;
    
    [Header("Advanced")]
    [Tooltip("Instantly move to target if distance exceeds this value")]
    public float snapDistance = 5f;
    public bool maintainOffset = true;
    [Tooltip("Handle camera in LateUpdate for most responsive following")]
    public bool useLateUpdateFollowing = true;
    
    [Header("Centering Options")]
    [Tooltip("Keep player centered in view, regardless of movement")]
    public bool keepPlayerCentered = true;
    [Tooltip("How much to center the player (1=perfect center)")]
    [Range(0f, 1f)]
    public float centeringStrength = 1.0f;
    
    private bool hasFoundTarget = false;
    private Vector3 initialOffset;
    private PlayerController playerController;
    private Rigidbody2D targetRigidbody;
    /// <summary>
    /// The smoothing fraction actually used; it starts as smoothSpeed and is updated each
    /// LateUpdate in Smooth mode.
    /// </summary>
    private float effectiveSmoothSpeed;
    private Vector3 predictedPosition;
    /// <summary>
    /// Ensures the snap on acquiring a target happens only once for this camera, even if SetTarget
    /// changes the target later.
    /// </summary>
    private bool initialSnapDone = false;

    void Start()
    {
        initialOffset = offset;
        effectiveSmoothSpeed = smoothSpeed;
        
        // Try to find local player if auto-find is enabled
        if (target == null && autoFindNetworkedPlayer)
        {
            FindLocalPlayer();
        }
        else if (target != null)
        {
            hasFoundTarget = true;
            InitializeWithTarget();
        }
    }

    private void InitializeWithTarget()
    {
        playerController = target.GetComponent<PlayerController>();
        targetRigidbody = target.GetComponent<Rigidbody2D>();
        
        // Do an initial snap to target for immediate centering
        if (!initialSnapDone)
        {
            SnapToTarget();
            initialSnapDone = true;
        }
    }
    
    private void FindLocalPlayer()
    {
        AttemptToFindLocalPlayer();
        
        // If we didn't find it immediately, set up a repeating check
        if (!hasFoundTarget)
        {
            // Polls every 0.2 s because the local player object may spawn after this camera
            // starts; each successful path cancels the poll.
            InvokeRepeating("AttemptToFindLocalPlayer", 0.2f, 0.2f);
        }
    }
    
    private void AttemptToFindLocalPlayer()
    {
        if (hasFoundTarget) return;
        
        // First try to find through the NetworkManager
        if (NetworkManager.Singleton != null && NetworkManager.Singleton.LocalClient != null)
        {
            ulong localClientId = NetworkManager.Singleton.LocalClientId;
            // The first owned object flagged as the player object is taken; other owned objects
            // are ignored.
            var localClientData = NetworkManager.Singleton.SpawnManager.GetClientOwnedObjects(localClientId);
            
            if (localClientData != null)
            {
                foreach (var networkObject in localClientData)
                {
                    if (networkObject.IsPlayerObject)
                    {
                        target = networkObject.transform;
                        hasFoundTarget = true;
                        CancelInvoke("AttemptToFindLocalPlayer");
                        InitializeWithTarget();
                        Debug.Log("Camera found local player: " + target.name);
                        return;
                    }
                }
            }
        }
        
        // If that didn't work, try finding by tag
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        foreach (var player in players)
        {
            NetworkObject networkObject = player.GetComponent<NetworkObject>();
            if (networkObject != null && networkObject.IsLocalPlayer)
            {
                target = player.transform;
                hasFoundTarget = true;
                CancelInvoke("AttemptToFindLocalPlayer");
                InitializeWithTarget();
                Debug.Log("Camera found local player by tag: " + target.name);
                return;
            }
        }
    }
    
    private void SnapToTarget()
    {
        if (target == null) return;
        
        Vector3 snapPosition;
        
        switch (followMode)
        {
            // Direct and DirectWithZ leave out the offset; Direct also copies the target's Z,
            // putting the camera at the target's depth.
            case FollowMode.Direct:
                snapPosition = target.position;
                break;
                
            case FollowMode.DirectWithZ:
                snapPosition = new Vector3(target.position.x, target.position.y, transform.position.z);
                break;
                
            case FollowMode.Smooth:
            default:
                snapPosition = CalculateTargetPosition();
                break;
        }
        
        // Apply boundaries if enabled
        if (useBoundaries)
        {
            snapPosition.x = Mathf.Clamp(snapPosition.x, minX, maxX);
            snapPosition.y = Mathf.Clamp(snapPosition.y, minY, maxY);
        }
        
        // Immediately set camera position without damping
        transform.position = snapPosition;
    }

    private Vector3 CalculateTargetPosition()
    {
        // With no target the current position is returned, so smoothing toward it leaves the
        // camera still.
        if (target == null) return transform.position;
        
        Vector3 basePosition = target.position;
        Vector3 positionOffset = Vector3.zero;
        
        // Calculate position prediction based on velocity
        if (usePositionPrediction && targetRigidbody != null && !keepPlayerCentered)
        {
            // Only use prediction if not keeping player centered
            // Get the velocity vector
            Vector2 velocity = targetRigidbody.velocity;
            
            // Calculate speed ratio (0 to 1)
            float speed = velocity.magnitude;
            // Speeds of 1 or less give no look-ahead and leave predictedPosition at its last
            // value.
            if (speed > 1.0f) // Only apply prediction at higher speeds
            {
                // Maximum speed from controller if available
                float maxSpeed = playerController != null ? playerController.maxSpeed : 10f;
                
                // Calculate how fast we're going (0-1 scale)
                float speedRatio = Mathf.Clamp01(speed / maxSpeed);
                
                // Scale prediction by speed
                float adaptivePredictionStrength = predictionStrength * speedRatio;
                
                // Apply prediction - subtle shift in view toward movement direction
                positionOffset = velocity * adaptivePredictionStrength;
                
                // Store for visualization
                predictedPosition = basePosition + positionOffset;
            }
        }
        
        // When keeping the player centered, drop any prediction offset
        if (keepPlayerCentered && targetRigidbody != null) {
            // Centering only clears the look-ahead when a Rigidbody2D is present; offset is still
            // added below.
            positionOffset = Vector3.zero;
            predictedPosition = basePosition;
        }
        
        // Get final position with all offsets
        Vector3 finalPosition = basePosition + positionOffset + offset;
        
        return finalPosition;
    }

    void Update()
    {
        // Update moves the camera only when neither FixedUpdate nor LateUpdate is the chosen path.
        if (!useFixedUpdate && !useLateUpdateFollowing)
        {
            UpdateCameraPosition();
        }
        
        // Periodically check if we've lost our target and are supposed to auto-find
        if (target == null && autoFindNetworkedPlayer && !IsInvoking("AttemptToFindLocalPlayer"))
        {
            // A found target that was destroyed or despawned is lost, so the search starts again
            hasFoundTarget = false;
            InvokeRepeating("AttemptToFindLocalPlayer", 0.2f, 0.2f);
        }
    }
    
    void FixedUpdate()
    {
        if (useFixedUpdate)
        {
            UpdateCameraPosition();
        }
    }
    
    void LateUpdate()
    {
        if (target == null) return;
        
        // For direct follow modes, immediately follow without damping
        if (followMode == FollowMode.Direct || followMode == FollowMode.DirectWithZ)
        {
            DirectFollow();
            return;
        }
        
        if (target != null)
        {
            // Calculate speed-based adjustments
            UpdateSpeedBasedParameters();
            
            // Check if we need to snap for high-speed or significant position difference
            if (Vector3.Distance(transform.position, target.position + offset) > snapDistance)
            {
                // The snap is followed by a smoothing step in the same frame, which can pull the
                // camera toward the look-ahead point.
                SnapToTarget();
            }
            
            // Normal update for smooth following
            if (useLateUpdateFollowing)
            {
                UpdateCameraPosition();
            }
        }
    }
    
    private void DirectFollow()
    {
        if (target == null) return;
        
        Vector3 newPosition;
        if (followMode == FollowMode.Direct)
        {
            // Direct 3D follow
            newPosition = target.position;
        }
        else
        {
            // Keep current Z, follow X/Y directly
            newPosition = new Vector3(
                target.position.x,
                target.position.y,
                transform.position.z
            );
        }
        
        // Apply boundaries if needed
        if (useBoundaries)
        {
            newPosition.x = Mathf.Clamp(newPosition.x, minX, maxX);
            newPosition.y = Mathf.Clamp(newPosition.y, minY, maxY);
        }
        
        // Immediately set position without interpolation
        transform.position = newPosition;
    }
    
    private void UpdateSpeedBasedParameters()
    {
        if (targetRigidbody == null) return;
        
        // Calculate speed ratio
        float speed = targetRigidbody.velocity.magnitude;
        float maxSpeed = playerController != null ? playerController.maxSpeed : 10f;
        float speedRatio = Mathf.Clamp01(speed / maxSpeed);
        
        // Adjust smooth speed based on player speed
        if (speedRatio >= highSpeedThreshold)
        {
            // Scale the smooth speed by the high-speed multiplier
            effectiveSmoothSpeed = smoothSpeed * highSpeedMultiplier;
            
            // At very high speeds, make sure we're really close to the player
            if (speedRatio > 0.9f)
            {
                // Force camera first to the target position for high-speed reactivity
                SnapToTarget();
            }
        }
        else
        {
            effectiveSmoothSpeed = smoothSpeed;
        }
    }

    private void UpdateCameraPosition()
    {
        if (target == null) return;
        
        // Calculate target position with all adjustments
        Vector3 targetPosition = CalculateTargetPosition();

        // Apply boundaries if enabled
        if (useBoundaries)
        {
            // Clamping is applied after the offset, so the bounds limit the camera position, not
            // the player position.
            targetPosition.x = Mathf.Clamp(targetPosition.x, minX, maxX);
            targetPosition.y = Mathf.Clamp(targetPosition.y, minY, maxY);
        }

        // Use linear interpolation instead of Vector3.SmoothDamp for more direct control
        // Lerp with speed factor will be more responsive for small movements while smooth for larger ones
        Vector3 newPosition = Vector3.Lerp(transform.position, targetPosition, effectiveSmoothSpeed);
        
        // Update camera position
        transform.position = newPosition;
    }
    
    // Public method to force recentering
    public void ResetToTarget()
    {
        if (target != null)
        {
            // Use snap method for immediate reset
            SnapToTarget();
        }
    }
    
    // Public method to change the target
    public void SetTarget(Transform newTarget)
    {
        target = newTarget;
        // Passing null clears the target; Update then restarts auto-find polling.
        hasFoundTarget = newTarget != null;
        
        if (hasFoundTarget)
        {
            InitializeWithTarget();
        }
    }
    
    // Change the follow mode
    public void SetFollowMode(FollowMode newMode)
    {
        followMode = newMode;
        
        // Re-center immediately
        if (target != null)
        {
            // Snaps at once so switching modes does not glide from the old framing.
            SnapToTarget();
        }
    }
    
    private void OnDrawGizmos()
    {
        // Show predicted position
        if (usePositionPrediction && Application.isPlaying && target != null && followMode == FollowMode.Smooth)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(predictedPosition, 0.5f);
            
            Gizmos.color = Color.red;
            Gizmos.DrawLine(target.position, predictedPosition);
        }
    }

    public enum FollowMode
    {
        Smooth,
        Direct,
        DirectWithZ
    }
}
