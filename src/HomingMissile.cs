using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Homing missile that selects a target and steers toward it
/// </summary>
public class HomingMissile : NetworkBehaviour
{
    [Header("Missile Settings")]
    [Tooltip("Initial speed of the missile")]
    public float initialSpeed = 10f;
    [Tooltip("Maximum speed the missile can reach")]
    public float maxSpeed = 20f;
    [Tooltip("How quickly the missile accelerates")]
    public float acceleration = 5f;
    [Tooltip("How quickly the missile can turn to track target")]
    public float rotationSpeed = 180f;
    [Tooltip("Detection radius for finding targets")]
    public float detectionRadius = 50f;
    [Tooltip("Layer mask for target detection")]
    public LayerMask targetLayerMask;
    [Tooltip("How much damage this missile deals")]
    public float damage = 35f;
    [Tooltip("Maximum lifetime in seconds")]
    public float lifetime = 8f;
    [Tooltip("Should missile prefer closest target or initial target?")]
    public bool trackClosestTarget = false;
    
    [Header("Visual Effects")]
    public GameObject explosionPrefab;
    public ParticleSystem thrusterParticles;
    public TrailRenderer missileTrail;
    
    // Network variables
    private NetworkVariable<Vector3> networkTargetPosition = new NetworkVariable<Vector3>(
        Vector3.zero,
        NetworkVariableReadPermission.Everyone,
        NetworkVariableWritePermission.Server
    );
    
    private NetworkVariable<bool> networkHasTarget = new NetworkVariable<bool>(
        false,
        NetworkVariableReadPermission.Everyone,
        NetworkVariableWritePermission.Server
    );
    
    // Runtime variables
    private Transform currentTarget;
    private float currentSpeed;
    private float timer;
    private ulong ownerClientId;
    private bool isInitialized = false;
    private Rigidbody2D rb;
    
    /// <summary>
    /// The missile works even without a Rigidbody2D in the prefab; gravity is cleared so it flies
    /// straight in 2D.
    /// </summary>
    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody2D>();
        }
        
        rb.gravityScale = 0;
        rb.drag = 0.5f;
        
        currentSpeed = initialSpeed;
    }
    
    /// <summary>
    /// Missiles fired through MissileWeapon are initialised before Spawn, so only ones spawned some
    /// other way search for their own target here.
    /// </summary>
    public override void OnNetworkSpawn()
    {
        if (!isInitialized && IsServer)
        {
            // Find initial target if not set externally
            FindTarget();
        }
    }
    
    // Called by MissileWeapon to initialize the missile
    public void Initialize(ulong owner, Transform initialTarget = null)
    {
        ownerClientId = owner;
        isInitialized = true;
        
        if (initialTarget != null)
        {
            SetTarget(initialTarget);
        }
        else
        {
            // Try to find a target on init
            FindTarget();
        }
        
        // Set initial velocity in the forward direction
        rb.velocity = transform.up * initialSpeed;
    }
    
    /// <summary>
    /// Runs on every peer; the server chooses targets and detonates, while clients only steer
    /// locally from the synced target position.
    /// </summary>
    private void Update()
    {
        timer += Time.deltaTime;
        
        // Check for lifetime expiry
        if (timer >= lifetime)
        {
            if (IsServer)
            {
                DetonateMissile();
            }
            return;
        }
        
        // Server-side logic for target tracking
        if (IsServer)
        {
            // If we want to always find closest target
            if (trackClosestTarget || currentTarget == null)
            {
                FindTarget();
            }
            
            // Update network variables based on current target
            if (currentTarget != null)
            {
                networkTargetPosition.Value = currentTarget.position;
                networkHasTarget.Value = true;
            }
            else
            {
                networkHasTarget.Value = false;
            }
        }
        
        // Movement logic for all clients (for smoother visuals)
        UpdateMissileMovement();
    }
    
    /// <summary>
    /// Clients have no currentTarget, so they fall back to the synced position; the server always
    /// steers by the live transform.
    /// </summary>
    private void UpdateMissileMovement()
    {
        Vector3 targetPos = currentTarget != null ? currentTarget.position : networkTargetPosition.Value;
        bool hasValidTarget = currentTarget != null || networkHasTarget.Value;
        
        if (hasValidTarget)
        {
            // Calculate direction to target
            Vector3 direction = (targetPos - transform.position).normalized;
            
            // Calculate rotation to face target
            float targetAngle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90f;
            
            // Rotate towards target
            Quaternion targetRotation = Quaternion.Euler(0, 0, targetAngle);
            transform.rotation = Quaternion.RotateTowards(
                transform.rotation, 
                targetRotation, 
                rotationSpeed * Time.deltaTime);
            
            // Increase speed over time
            currentSpeed = Mathf.Min(currentSpeed + acceleration * Time.deltaTime, maxSpeed);
            
            // Move in the forward direction
            rb.velocity = transform.up * currentSpeed;
            
            // Update thruster particles if available
            if (thrusterParticles != null)
            {
                var emission = thrusterParticles.emission;
                emission.rateOverTime = currentSpeed * 2;
            }
        }
        else
        {
            // No target, just continue forward
            rb.velocity = transform.up * currentSpeed;
        }
    }
    
    // Server-only: find the best target within detection radius
    private void FindTarget()
    {
        if (!IsServer)
            return;
            
        Collider2D[] hits = Physics2D.OverlapCircleAll(transform.position, detectionRadius, targetLayerMask);
        
        float closestDistance = float.MaxValue;
        Transform closestTarget = null;
        
        foreach (Collider2D hit in hits)
        {
            // Don't target the owner of the missile
            NetworkObject hitNetObj = hit.GetComponent<NetworkObject>();
            if (hitNetObj != null && hitNetObj.IsPlayerObject && hitNetObj.OwnerClientId == ownerClientId)
                continue;
                
            float dist = Vector3.Distance(transform.position, hit.transform.position);
            if (dist < closestDistance && hitNetObj != null && hitNetObj.IsSpawned)
            {
                closestDistance = dist;
                closestTarget = hit.transform;
            }
        }
        
        if (closestTarget != null)
        {
            SetTarget(closestTarget);
        }
    }
    
    private void SetTarget(Transform target)
    {
        currentTarget = target;
        
        if (IsServer)
        {
            networkTargetPosition.Value = target.position;
            networkHasTarget.Value = true;
        }
    }
    
    /// <summary>
    /// Any networked object other than the shooter's own player detonates the missile, even if it
    /// has no IDamageable, so that damage is then skipped.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        // A missile that already detonated in this physics step is no longer spawned
        if (!IsServer || !IsSpawned)
            return;
            
        // Check if hit a player
        NetworkObject hitNetObj = other.GetComponent<NetworkObject>();
        if (hitNetObj != null && !(hitNetObj.IsPlayerObject && hitNetObj.OwnerClientId == ownerClientId))
        {
            // Hit another player
            IDamageable damageable = other.GetComponent<IDamageable>();
            if (damageable != null)
            {
                damageable.TakeDamage(damage);
            }
            
            // Destroy missile
            DetonateMissile();
        }
    }
    
    /// <summary>
    /// Despawning the missile removes it on all clients; a networked explosion is also spawned and
    /// destroyed 2 seconds later.
    /// </summary>
    private void DetonateMissile()
    {
        if (!IsServer)
            return;
            
        // Spawn explosion effect
        if (explosionPrefab != null)
        {
            GameObject explosion = Instantiate(explosionPrefab, transform.position, Quaternion.identity);
            NetworkObject explosionNetObj = explosion.GetComponent<NetworkObject>();
            if (explosionNetObj != null)
            {
                explosionNetObj.Spawn();
                // Auto-destroy explosion after a delay
                Destroy(explosion, 2f);
            }
        }
        
        // Destroy the missile
        NetworkObject.Despawn();
    }
    
    private void OnDrawGizmosSelected()
    {
        // Draw detection radius
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, detectionRadius);
    }
}
