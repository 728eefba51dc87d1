/*
 * Turns a 2D enemy toward the way it moves on each physics step. FixedUpdate uses the Rigidbody2D
 * velocity when one was found on the object, a parent or a child, and otherwise uses the change in
 * position since the previous step. Either source must pass the minimum speed before
 * ApplyOrientation runs, which then either smoothly rotates around z or mirrors the x scale.
 * SetOrientation sends a given direction through the same path. When both options are on, rotation
 * wins and flipping never happens.
 */
using UnityEngine;

/// <summary>
/// Handles orientation of enemies based on their movement direction
/// </summary>
[AddComponentMenu("Enemy/Enemy Orientation")]
public class EnemyOrientation : MonoBehaviour
{
    [Header("Orientation Settings")]
    [Tooltip("Should the enemy rotate to face movement direction?")]
    [SerializeField] private bool rotateToFaceDirection = false;
    
    [Tooltip("Should the enemy flip horizontally based on movement?")]
    [SerializeField] private bool flipBasedOnDirection = true;
    
    [Tooltip("Use this if your sprite faces up by default")]
    [SerializeField] private bool spriteDefaultsUp = false;
    
    [Tooltip("Smoothing time for rotation changes")]
    [SerializeField] private float rotationSmoothing = 0.1f;
    
    [Tooltip("Minimum movement speed required before changing orientation")]
    [SerializeField] private float minSpeedToOrient = 0.1f;
    
    private Rigidbody2D rb;
    private Vector2 lastPosition;
    private Vector2 movementDirection;
    /// <summary>
    /// Holds SmoothDampAngle's running angular velocity between calls, passed by ref so the
    /// smoothing continues across steps.
    /// </summary>
    private float currentRotationVelocity;
    
    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        // Seeding this in Awake makes the first position-delta step measure from the spawn point
        // instead of from the world origin.
        lastPosition = transform.position;
    }
    
    private void Start()
    {
        if (rb == null)
        {
            rb = GetComponentInParent<Rigidbody2D>();
            if (rb == null)
            {
                rb = GetComponentInChildren<Rigidbody2D>();
            }
        }
        
        if (rb == null)
        {
            Debug.LogWarning($"EnemyOrientation on {gameObject.name} couldn't find a Rigidbody2D component", this);
        }
    }
    
    private void FixedUpdate()
    {
        // If we have a Rigidbody2D, use the velocity to determine orientation
        if (rb != null)
        {
            UpdateOrientationFromVelocity(rb.velocity);
        }
        else
        {
            // Otherwise, use position delta
            UpdateOrientationFromPositionDelta();
        }
    }
    
    private void UpdateOrientationFromVelocity(Vector2 velocity)
    {
        // Compares squared lengths to avoid a square root. With the default 0.1 the bar is 0.01,
        // so a velocity of (0.05, 0.05), with a squared length of 0.005, keeps the previous
        // orientation.
        if (velocity.sqrMagnitude >= minSpeedToOrient * minSpeedToOrient)
        {
            movementDirection = velocity.normalized;
            ApplyOrientation();
        }
    }
    
    private void UpdateOrientationFromPositionDelta()
    {
        Vector2 currentPosition = transform.position;
        // The threshold is scaled by the squared step time to turn speed into distance per step:
        // at speed 0.1 with a 0.02 s step, the enemy must move 0.002 units.
        Vector2 delta = currentPosition - lastPosition;
        
        // Only update orientation if the enemy has moved significantly
        if (delta.sqrMagnitude >= minSpeedToOrient * minSpeedToOrient * Time.fixedDeltaTime * Time.fixedDeltaTime)
        {
            movementDirection = delta.normalized;
            ApplyOrientation();
        }
        
        // This updates even below the threshold, so each step compares only against the previous
        // one.
        lastPosition = currentPosition;
    }
    
    private void ApplyOrientation()
    {
        if (rotateToFaceDirection)
        {
            // Calculate target angle based on movement direction
            float targetAngle = Mathf.Atan2(movementDirection.y, movementDirection.x) * Mathf.Rad2Deg;
            
            // Adjust if sprite faces up by default
            if (spriteDefaultsUp)
            {
                // Atan2 gives 0 for +x, so an upward-drawn sprite moving right ends at -90
                // degrees.
                targetAngle -= 90;
            }
            
            // Smoothly rotate to target angle
            float smoothedAngle = Mathf.SmoothDampAngle(
                transform.eulerAngles.z,
                targetAngle,
                ref currentRotationVelocity,
                rotationSmoothing);
            
            transform.rotation = Quaternion.Euler(0, 0, smoothedAngle);
        }
        else if (flipBasedOnDirection)
        {
            // Flip horizontally based on movement direction
            if (Mathf.Abs(movementDirection.x) > 0.1f)
            {
                // The 0.1 dead zone stops mostly vertical movement from flipping the sprite. The
                // sign check below flips only on a mismatch, so the scale's size is kept and
                // repeated calls do not toggle it.
                Vector3 currentScale = transform.localScale;
                
                // Check current orientation and flip if needed
                if ((movementDirection.x > 0 && currentScale.x < 0) || 
                    (movementDirection.x < 0 && currentScale.x > 0))
                {
                    currentScale.x *= -1;
                    transform.localScale = currentScale;
                }
            }
        }
    }
    
    /// <summary>
    /// Manually set the orientation of this enemy
    /// </summary>
    public void SetOrientation(Vector2 direction)
    {
        // This compares the squared length with 0.1 directly, so the direction needs a length of
        // about 0.32 or more.
        if (direction.sqrMagnitude >= 0.1f)
        {
            movementDirection = direction.normalized;
            ApplyOrientation();
        }
    }
}
