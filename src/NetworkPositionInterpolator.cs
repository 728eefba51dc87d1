using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Moves non-owned copies of a networked object toward the last position and rotation passed to
/// OnNetworkUpdate, optionally extrapolating along the velocity between updates and jumping when
/// the gap is too large.
/// </summary>
public class NetworkPositionInterpolator : NetworkBehaviour
{
    [Header("Interpolation Settings")]
    [Tooltip("Higher values = smoother but more latency")]
    [Range(0.01f, 0.5f)]
    public float positionLerpTime = 0.1f;

    [Range(0.01f, 0.5f)]
    public float rotationLerpTime = 0.1f;

    [Header("Prediction")]
    [Tooltip("Predict movement based on velocity")]
    public bool usePrediction = true;
    [Range(0f, 2f)]
    public float predictionFactor = 1f;

    [Header("Teleport Threshold")]
    [Tooltip("Distance beyond which object will teleport instead of interpolate")]
    public float teleportDistanceThreshold = 5f;

    private Vector3 targetNetworkPosition;
    private Quaternion targetNetworkRotation;
    private Vector3 previousPosition;
    private Vector3 velocity;
    private float lastNetworkUpdate;
    private float lastUpdateInterval;

    // Components
    private Rigidbody2D rb2d;
    private Rigidbody rb3d;
    private bool useRigidbody;

    private void Awake()
    {
        rb2d = GetComponent<Rigidbody2D>();
        rb3d = GetComponent<Rigidbody>();
        // Decides once, at Awake, whether movement goes through a rigidbody or the transform; a
        // rigidbody added later is not picked up.
        useRigidbody = rb2d != null || rb3d != null;

        targetNetworkPosition = transform.position;
        targetNetworkRotation = transform.rotation;
        previousPosition = transform.position;
        lastNetworkUpdate = Time.time;
    }

    /// <summary>
    /// Owned objects are moved directly by their owner, so this component turns itself off for them
    /// and never smooths them.
    /// </summary>
    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        
        // Don't interpolate for the owner - it's already handled in client-side
        if (IsOwner)
        {
            // Disable this component for the owner since they control the object directly
            this.enabled = false;
            return;
        }
        
        // Initialize with current position
        targetNetworkPosition = transform.position;
        targetNetworkRotation = transform.rotation;
        previousPosition = transform.position;
    }

    /// <summary>
    /// Call this whenever a new position and rotation arrive for this object; it is the only place
    /// the targets and the velocity change.
    /// </summary>
    public void OnNetworkUpdate(Vector3 newPosition, Quaternion newRotation)
    {
        // Calculate velocity for prediction
        if (usePrediction && Time.time > lastNetworkUpdate)
        {
            float deltaTime = Time.time - lastNetworkUpdate;
            // Example: moving from (0,0,0) to (1,0,0) over 0.2 s gives a velocity of (5,0,0) per
            // second.
            velocity = (newPosition - previousPosition) / deltaTime;
            lastUpdateInterval = deltaTime;
        }
        
        targetNetworkPosition = newPosition;
        targetNetworkRotation = newRotation;
        // Keeps the received position as the start of the next velocity sample, not the smoothed
        // on-screen position.
        previousPosition = targetNetworkPosition;
        lastNetworkUpdate = Time.time;
        
        // If distance is too great, teleport instead of lerping
        if (Vector3.Distance(transform.position, targetNetworkPosition) > teleportDistanceThreshold)
        {
            transform.position = targetNetworkPosition;
            transform.rotation = targetNetworkRotation;
        }
    }

    private void Update()
    {
        // Skip for owner (their transform is already correctly positioned)
        if (IsOwner)
            return;
            
        InterpolatePosition();
        InterpolateRotation();
    }

    private void InterpolatePosition()
    {
        // Base position to interpolate toward
        Vector3 targetPosition = targetNetworkPosition;
        
        // Add prediction if enabled
        if (usePrediction)
        {
            // Extrapolation grows with the time since the last update, up to one update interval,
            // so a stalled stream leaves the target where the next update was expected.
            float timeSinceUpdate = Mathf.Min(Time.time - lastNetworkUpdate, lastUpdateInterval);
            targetPosition += velocity * timeSinceUpdate * predictionFactor;
        }

        // If we're not using rigidbodies, directly set the position
        if (!useRigidbody)
        {
            // Moves a fixed fraction of the remaining gap each frame: at 60 fps and 0.1 s that is
            // about 0.0167 / 0.1 ≈ 17%. Lerp clamps the fraction to 1, so a frame longer than
            // positionLerpTime lands exactly on the target.
            transform.position = Vector3.Lerp(transform.position, 
                                             targetPosition, 
                                             Time.deltaTime / positionLerpTime);
            return;
        }
        
        // For rigidbody objects, use the appropriate MovePosition method
        Vector3 lerpedPosition = Vector3.Lerp(transform.position,
                                             targetPosition,
                                             Time.deltaTime / positionLerpTime);
        
        if (rb2d != null)
        {
            // MovePosition is used on rigidbodies so physics moves the body toward the point
            // instead of being overridden by a direct transform write.
            rb2d.MovePosition(lerpedPosition);
        }
        else if (rb3d != null)
        {
            rb3d.MovePosition(lerpedPosition);
        }
    }

    private void InterpolateRotation()
    {
        // If we're not using rigidbodies, directly set the rotation
        if (!useRigidbody)
        {
            // Same per-frame fraction as position, using rotationLerpTime; rotation is never
            // extrapolated.
            transform.rotation = Quaternion.Slerp(transform.rotation,
                                                targetNetworkRotation,
                                                Time.deltaTime / rotationLerpTime);
            return;
        }
        
        Quaternion lerpedRotation = Quaternion.Slerp(transform.rotation,
                                                   targetNetworkRotation,
                                                   Time.deltaTime / rotationLerpTime);
        
        if (rb2d != null)
        {
            rb2d.MoveRotation(lerpedRotation);
        }
        else if (rb3d != null)
        {
            rb3d.MoveRotation(lerpedRotation);
        }
    }
}
