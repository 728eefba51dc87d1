using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;

[RequireComponent(typeof(NetworkObject))]
public class EnemyController : NetworkBehaviour, IDamageable
{
    public enum EnemyState
    {
        Idle,
        Roaming,
        Alert,      // Just detected a player
        Chase,
        Attack,
        Return,
        Dead
    }

    public enum TargetingMode
    {
        Closest,        // Always target the closest player
        FirstSeen,      // Target the first player that entered detection range (with memory)
        MostRecent,     // Target the most recently seen player
        HighestThreat,  // Target the player who did the most damage
        Random          // Randomly select a target occasionally
    }

    [Header("Enemy Settings")]
    [SerializeField] private string enemyType = "Basic";
    [SerializeField] private float maxHealth = 100f;
    [SerializeField] private float moveSpeed = 2f;
    [SerializeField] private float attackDamage = 10f;
    [SerializeField] private float attackRange = 3f;
    [SerializeField] private float attackCooldown = 1.5f;
    
    [Header("Visual Settings")]
    [SerializeField] private GameObject visualPrefab;
    [SerializeField] private Color enemyColor = Color.red;
    [SerializeField] private bool showHealthBar = true;

    [Header("Territory Settings")]
    [SerializeField] private float roamingRadius = 10f;
    [SerializeField] private float detectionRadius = 15f;
    [SerializeField] private float maxChaseDistance = 25f;
    [SerializeField] private float roamingWaitTime = 3f;
    [SerializeField] private float roamingSpeed = 1f;
    [SerializeField] private float chaseSpeed = 2.5f;
    
    [Header("Attack Settings")]
    [SerializeField] private float attackDistanceMin = 3f;
    [SerializeField] private float attackDistanceMax = 7f;
    [SerializeField] private float accuracyVariance = 0.2f;
    [SerializeField] private GameObject projectilePrefab;
    [SerializeField] private Transform projectileSpawnPoint;
    [SerializeField] private float projectileSpeed = 10f;
    [SerializeField] private float projectileLifetime = 3f;
    [SerializeField] private bool useProjectileAttacks = true;
    
    [Header("Movement Patterns")]
    [SerializeField] private bool useBurstMovement = true;
    [SerializeField] private float burstSpeedMultiplier = 1.8f;
    [SerializeField] private float burstDuration = 0.8f;
    [SerializeField] private float burstCooldown = 4f;
    [Tooltip("How quickly ships accelerate/decelerate")]
    [SerializeField] private float accelerationRate = 5f;
    [Tooltip("How quickly ships turn to match their movement direction")]
    [SerializeField] private float turnRate = 3f;
    
    [Header("Collision Avoidance")]
    [Tooltip("Should enemies try to avoid each other?")]
    [SerializeField] private bool useCollisionAvoidance = true;
    [Tooltip("Distance at which enemies start avoiding each other")]
    [SerializeField] private float avoidanceRadius = 3.5f;
    [Tooltip("How strongly enemies push away from each other")]
    [SerializeField] private float avoidanceForce = 3f;
    [Tooltip("Layer mask for other enemies to avoid")]
    [SerializeField] private LayerMask enemyLayerMask;

    [Header("Orientation Settings")]
    [Tooltip("How quickly the enemy rotates to face a new direction (0 = instant)")]
    [Range(0f, 1f)]
    [SerializeField] private float rotationSmoothTime = 0.2f;
    [Tooltip("Show debug arrows for orientation")]
    [SerializeField] private bool showOrientationDebug = true;
    
    // Targeting settings
    [Header("Targeting Settings")]
    [Tooltip("How to choose which player to target")]
    [SerializeField] private TargetingMode targetingMode;
    [Tooltip("How much damage increases threat (for threat-based targeting)")]
    [SerializeField] private float damageToThreatMultiplier = 10f;
    [Tooltip("How quickly threat decays over time")]
    [SerializeField] private float threatDecayRate = 2f;
    [Tooltip("Minimum time to stick with current target")]
    [SerializeField] private float minTargetStickTime = 2.5f;
    
    // Networked state, written by the server
    private NetworkVariable<float> networkHealth = new NetworkVariable<float>();
    private NetworkVariable<Vector3> targetPosition = new NetworkVariable<Vector3>();
    private NetworkVariable<EnemyState> currentState = new NetworkVariable<EnemyState>(EnemyState.Idle);
    // Store the complete rotation as network variable for more reliable syncing
    private NetworkVariable<float> networkRotationZ = new NetworkVariable<float>();
    
    // Components
    private Rigidbody2D rb;
    
    // State tracking
    private GameObject targetPlayer;
    private float currentDifficulty = 1f;
    private float lastAttackTime;
    private GameObject visualObject;
    private Vector3 homePosition;
    private Vector3 currentRoamTarget;
    private float nextRoamTime;
    private bool isWaitingAtRoamPoint;
    private float nextBurstTime;
    private bool inBurst;
    private float burstEndTime;
    private float rotationVelocity;
    private Vector2 targetVelocity;
    private Vector2 currentVelocity;
    private float strafeTimer;
    private float strafeDirection = 1f;
    private Vector2 lastMovementDirection = Vector2.up;
    
    // Targeting tracking
    private Dictionary<GameObject, float> playerThreatTable = new Dictionary<GameObject, float>();
    private float lastTargetUpdateTime = 0f;
    private float targetUpdateInterval = 0.5f;
    private GameObject previousTarget = null;
    private float lastTargetSwitchTime = 0f;

    public string EnemyType => enemyType;
    public float Health => networkHealth.Value;
    public float MaxHealth => maxHealth;

    // Tracks whether orientation has been initialized
    private bool initialOrientationSet = false;

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        
        InitializeComponents();
        
        // Set home position
        homePosition = transform.position;
        
        // Create visual representation
        CreateVisuals();
        
        // Only initialize on server
        if (IsServer)
        {
            // Initialize network variables
            networkHealth.Value = maxHealth;
            // The server starts ships in Roaming rather than the Idle default, which lets them
            // move right away.
            currentState.Value = EnemyState.Roaming; // Start in roaming state
            SetNewRoamTarget();
        }
        
        // Subscribe to state changes to update visuals
        currentState.OnValueChanged += OnStateChanged;
        networkHealth.OnValueChanged += OnHealthChanged;
        networkRotationZ.OnValueChanged += OnRotationChanged;
        
        Debug.Log($"Enemy {enemyType} spawned at {homePosition} - Health: {networkHealth.Value}");
    }
    
    private void InitializeComponents()
    {
        // Get or add Rigidbody2D
        rb = GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody2D>();
            // A newly added body gets zero gravity so the ship floats in 2D space.
            rb.gravityScale = 0;
            rb.drag = 0.5f;
            rb.angularDrag = 0.5f;
            rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        }
        
        // Set up the enemy to be on a specific layer to avoid self-collision detection
        gameObject.layer = LayerMask.NameToLayer("Enemy");
        
        // Setup colliders
        SetupColliders();
        
        // Set layer mask for enemy avoidance to exclude self
        if (enemyLayerMask == 0)
        {
            // The mask is built here only when the inspector left it empty.
            enemyLayerMask = (1 << LayerMask.NameToLayer("Enemy"));
        }
    }
    
    private void SetupColliders()
    {
        // Ensure there's a collider for attack detection
        if (GetComponent<Collider2D>() == null)
        {
            CircleCollider2D bodyCollider = gameObject.AddComponent<CircleCollider2D>();
            bodyCollider.radius = 0.75f;
            // The collider is a trigger, so other bodies pass through it while hits can still be
            // detected.
            bodyCollider.isTrigger = true; // Use non-physics collider for attack detection
        }
    }
    
    public override void OnNetworkDespawn()
    {
        currentState.OnValueChanged -= OnStateChanged;
        networkHealth.OnValueChanged -= OnHealthChanged;
        networkRotationZ.OnValueChanged -= OnRotationChanged;
        
        // Unsubscribing before the base call keeps callbacks from firing on a despawned object.
        base.OnNetworkDespawn();
    }
    
    private void Update()
    {
        // Get initial orientation from server and rotate appropriately
        if (!initialOrientationSet)
        {
            if (IsServer)
            {
                // For server, initialize based on roam target direction
                Vector2 initialDirection = (currentRoamTarget != Vector3.zero) ? 
                    ((Vector2)(currentRoamTarget - transform.position)).normalized : 
                    Vector2.up;
                ApplyRotation(initialDirection);
            }
            else
            {
                // For clients, set initial rotation from network variable
                transform.rotation = Quaternion.Euler(0f, 0f, networkRotationZ.Value);
            }
            
            initialOrientationSet = true;
        }
        
        if (!IsServer) 
        {
            return; // Server handles AI logic
        }
        
        // A dead ship skips all AI. Despawn is handled by the coroutine started in Die.
        if (currentState.Value == EnemyState.Dead) return;
        
        // Update targeting
        UpdateTargetSelection();
        
        // Update movement patterns
        UpdateBurstMovement();
        
        // Check for state transitions based on player proximity
        UpdateAIState();
        
        // Handle current state behavior
        HandleCurrentState();
    }
    
    private void FixedUpdate()
    {
        // Velocity is written in FixedUpdate so it stays in step with the physics timestep. Dead
        // ships keep the velocity they had when they died.
        if (!IsServer || currentState.Value == EnemyState.Dead) return;
        
        // Apply physics-based movement
        ApplyPhysicsMovement();
    }

    private void HandleCurrentState()
    {
        switch (currentState.Value)
        {
            case EnemyState.Idle:
                HandleIdleState();
                break;
                
            case EnemyState.Roaming:
                HandleRoamingState();
                break;
                
            case EnemyState.Alert:
                HandleAlertState();
                break;
                
            case EnemyState.Chase:
                HandleChaseState();
                break;
                
            case EnemyState.Attack:
                HandleAttackState();
                break;
                
            case EnemyState.Return:
                HandleReturnState();
                break;
        }
    }

    private void UpdateAIState()
    {
        // Find closest player only if we don't already have a target
        if (targetPlayer == null || !targetPlayer.activeInHierarchy)
        {
            FindClosestPlayer();
        }
        
        // If no target, go to roaming
        if (targetPlayer == null)
        {
            if (currentState.Value != EnemyState.Roaming && 
                currentState.Value != EnemyState.Return && 
                currentState.Value != EnemyState.Idle)
            {
                currentState.Value = EnemyState.Roaming;
            }
            return;
        }
        
        // Calculate distances
        float distanceToPlayer = Vector3.Distance(transform.position, targetPlayer.transform.position);
        float distanceToHome = Vector3.Distance(transform.position, homePosition);
        float playerDistanceToHome = Vector3.Distance(targetPlayer.transform.position, homePosition);
        
        // State transitions based on the distances
        UpdateStateBasedOnDistances(distanceToPlayer, distanceToHome, playerDistanceToHome);
        
        // Update network variables for target position (for debugging)
        if (targetPlayer != null)
        {
            targetPosition.Value = targetPlayer.transform.position;
        }
    }
    
    private void UpdateStateBasedOnDistances(float distanceToPlayer, float distanceToHome, float playerDistanceToHome)
    {
        switch (currentState.Value)
        {
            case EnemyState.Idle:
            case EnemyState.Roaming:
                // Detect player and become alert
                if (distanceToPlayer <= detectionRadius && playerDistanceToHome <= maxChaseDistance * 1.2f)
                {
                    currentState.Value = EnemyState.Alert;
                }
                break;
                
            case EnemyState.Alert:
                // Transition to chase or attack
                if (distanceToPlayer <= attackDistanceMax)
                {
                    currentState.Value = EnemyState.Attack;
                }
                else if (distanceToPlayer <= detectionRadius)
                {
                    currentState.Value = EnemyState.Chase;
                }
                else
                {
                    // Lost player, return to roaming
                    currentState.Value = EnemyState.Roaming;
                }
                break;
                
            case EnemyState.Chase:
                // Attack if close enough
                if (distanceToPlayer <= attackDistanceMax)
                {
                    currentState.Value = EnemyState.Attack;
                }
                // Return home if player is too far or we're too far from home
                else if (distanceToHome > maxChaseDistance || playerDistanceToHome > maxChaseDistance * 1.5f)
                {
                    currentState.Value = EnemyState.Return;
                }
                break;
                
            case EnemyState.Attack:
                // Chase if player moves out of attack range but still detected
                if (distanceToPlayer > attackDistanceMax && distanceToPlayer <= detectionRadius && 
                    distanceToHome <= maxChaseDistance)
                {
                    currentState.Value = EnemyState.Chase;
                }
                // Return if player is too far or we're too far from home
                else if (distanceToPlayer > detectionRadius || distanceToHome > maxChaseDistance)
                {
                    currentState.Value = EnemyState.Return;
                }
                break;
                
            case EnemyState.Return:
                // Return to roaming when we reach home area
                if (distanceToHome <= roamingRadius * 0.5f)
                {
                    currentState.Value = EnemyState.Roaming;
                    SetNewRoamTarget();
                }
                // Resume chase if player comes back into range while returning
                else if (distanceToPlayer <= detectionRadius / 2f && distanceToHome <= maxChaseDistance)
                {
                    currentState.Value = EnemyState.Chase;
                }
                break;
        }
    }

    private void UpdateTargetSelection()
    {
        // Only server should handle target selection
        if (!IsServer) return;
        
        // Only update targeting periodically to avoid frequent switching
        if (Time.time - lastTargetUpdateTime < targetUpdateInterval) return;
        lastTargetUpdateTime = Time.time;
        
        // Remove destroyed players from threat table
        List<GameObject> keysToRemove = new List<GameObject>();
        Dictionary<GameObject, float> updatedThreats = new Dictionary<GameObject, float>();
        
        // Dictionary entries cannot be changed or removed while its keys are being enumerated, so
        // new values and removals are collected first and applied after the loop.
        foreach (var player in playerThreatTable.Keys)
        {
            // A destroyed GameObject compares equal to null through Unity's equality operator even
            // though the key reference still exists.
            if (player == null)
            {
                keysToRemove.Add(player);
            }
            else
            {
                // Apply threat decay
                float updatedThreat = playerThreatTable[player] - (threatDecayRate * targetUpdateInterval);
                updatedThreats[player] = Mathf.Max(0, updatedThreat);
            }
        }
        
        // Update the dictionary with decayed values
        foreach (var entry in updatedThreats)
        {
            playerThreatTable[entry.Key] = entry.Value;
        }
        
        // Remove null players
        foreach (var key in keysToRemove)
        {
            playerThreatTable.Remove(key);
        }
        
        // Stay with current target for at least minTargetStickTime
        if (Time.time - lastTargetSwitchTime < minTargetStickTime && targetPlayer != null)
        {
            return; // Keep current target
        }
        
        // Get all players within detection range
        Collider2D[] players = Physics2D.OverlapCircleAll(transform.position, detectionRadius, LayerMask.GetMask("Player"));
        List<GameObject> validTargets = new List<GameObject>();
        
        foreach (Collider2D col in players)
        {
            if (col.CompareTag("Player") && IsPlayerVisible(col.gameObject))
            {
                validTargets.Add(col.gameObject);
                
                // Initialize threat if this is a new player
                if (!playerThreatTable.ContainsKey(col.gameObject))
                {
                    // New players start with a threat of 1, so in HighestThreat mode they outrank
                    // players whose threat has decayed to 0.
                    playerThreatTable.Add(col.gameObject, 1.0f); // Base threat
                }
            }
        }
        
        // If no valid targets, keep the current target or go to roaming
        if (validTargets.Count == 0)
        {
            // When no visible player is in range, the current target is kept rather than cleared.
            // UpdateAIState handles the lost target through distance checks.
            return;
        }
        
        // Save previous target to detect switching
        previousTarget = targetPlayer;
        
        // Apply targeting logic based on selected mode
        switch (targetingMode)
        {
            case TargetingMode.Closest:
                targetPlayer = GetClosestPlayer(validTargets);
                break;
                
            case TargetingMode.FirstSeen:
                // First time seeing a player or chooser is empty
                if (targetPlayer == null)
                {
                    targetPlayer = GetClosestPlayer(validTargets);
                }
                // Otherwise stick with current target (no changes)
                break;
                
            case TargetingMode.MostRecent:
                // Target the player who most recently entered detection
                targetPlayer = validTargets[0]; // Simplistic version
                break;
                
            case TargetingMode.HighestThreat:
                targetPlayer = GetHighestThreatPlayer(validTargets);
                break;
                
            case TargetingMode.Random:
                // Randomly select a target (but stay with it for min time)
                targetPlayer = validTargets[Random.Range(0, validTargets.Count)];
                break;
        }
        
        // Log if we switched targets
        if (previousTarget != targetPlayer)
        {
            lastTargetSwitchTime = Time.time;
            if (previousTarget != null && targetPlayer != null)
            {
                Debug.Log($"Enemy switching target from {previousTarget.name} to {targetPlayer.name} using {targetingMode} targeting");
            }
            else if (targetPlayer != null)
            {
                Debug.Log($"Enemy acquiring new target: {targetPlayer.name}");
            }
        }
    }
    
    // Get closest player
    private GameObject GetClosestPlayer(List<GameObject> players)
    {
        GameObject closest = null;
        float closestDistance = float.MaxValue;
        
        foreach (GameObject player in players)
        {
            float distance = Vector2.Distance(transform.position, player.transform.position);
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closest = player;
            }
        }
        
        return closest;
    }
    
    // Get player with highest threat
    private GameObject GetHighestThreatPlayer(List<GameObject> players)
    {
        GameObject highestThreat = null;
        // Starting at 0 means players with zero threat are never picked here. When all candidates
        // have zero threat, the closest one is used instead.
        float highestValue = 0;
        
        foreach (GameObject player in players)
        {
            if (playerThreatTable.ContainsKey(player) && playerThreatTable[player] > highestValue)
            {
                highestValue = playerThreatTable[player];
                highestThreat = player;
            }
        }
        
        // If we didn't find a high threat player, fall back to closest
        if (highestThreat == null && players.Count > 0)
        {
            highestThreat = GetClosestPlayer(players);
        }
        
        return highestThreat;
    }
    
    // Check if a player is visible (not blocked by obstacles)
    private bool IsPlayerVisible(GameObject player)
    {
        if (player == null) return false;
        
        Vector2 directionToTarget = player.transform.position - transform.position;
        float distanceToTarget = directionToTarget.magnitude;
        
        // Raycast to check for obstacles
        RaycastHit2D hit = Physics2D.Raycast(transform.position, directionToTarget, distanceToTarget, LayerMask.GetMask("Obstacle"));
        
        // If nothing was hit or we hit the player, they are visible
        return hit.collider == null || hit.collider.gameObject == player;
    }
    
    // Method to record damage done by a player (called from PlayerWeapon or other damage sources)
    public void RecordPlayerDamage(GameObject player, float damageAmount)
    {
        if (!IsServer) return;
        
        // Threat grows with damage. 5 damage at multiplier 10 adds 50, which takes 25 seconds to
        // decay at a rate of 2.
        float threatAmount = damageAmount * damageToThreatMultiplier;
        
        if (!playerThreatTable.ContainsKey(player))
        {
            playerThreatTable.Add(player, threatAmount);
        }
        else
        {
            playerThreatTable[player] += threatAmount;
        }
        
        Debug.Log($"Player {player.name} did {damageAmount} damage to enemy, threat now {playerThreatTable[player]}");
        
        // If in highest threat mode and immediately after record high damage, consider immediate target update
        if (targetingMode == TargetingMode.HighestThreat && 
            Time.time - lastTargetSwitchTime >= minTargetStickTime)
        {
            // This re-selection is still subject to the half-second throttle inside
            // UpdateTargetSelection, so it may return without changing the target.
            UpdateTargetSelection();
        }
    }

    private void HandleIdleState()
    {
        // Just stand still
        targetVelocity = Vector2.zero;
        
        // Occasionally transition to roaming
        if (Time.time > nextRoamTime)
        {
            currentState.Value = EnemyState.Roaming;
            SetNewRoamTarget();
        }
    }

    private void HandleRoamingState()
    {
        // Roam around home position
        if (Vector3.Distance(transform.position, currentRoamTarget) < 0.5f)
        {
            if (!isWaitingAtRoamPoint)
            {
                // Just reached the roam point
                targetVelocity = Vector2.zero;
                isWaitingAtRoamPoint = true;
                nextRoamTime = Time.time + roamingWaitTime;
            }
            else if (Time.time > nextRoamTime)
            {
                // Done waiting, find a new point
                SetNewRoamTarget();
                isWaitingAtRoamPoint = false;
            }
        }
        else
        {
            // Set target velocity toward roam point
            Vector2 direction = ((Vector2)(currentRoamTarget - transform.position)).normalized;
            SetTargetVelocity(direction, roamingSpeed);
            
            // Update orientation based on movement
            ApplyRotation(direction);
        }
    }

    private void HandleAlertState()
    {
        // Just detected player - show awareness
        targetVelocity = Vector2.zero;
        
        // Rotate to face player
        if (targetPlayer != null)
        {
            Vector2 directionToPlayer = ((Vector2)(targetPlayer.transform.position - transform.position)).normalized;
            ApplyRotation(directionToPlayer);
            
            // After being alert, move to chase
            currentState.Value = EnemyState.Chase;
        }
    }

    private void HandleChaseState()
    {
        if (targetPlayer == null)
        {
            currentState.Value = EnemyState.Return;
            return;
        }
        
        // Move toward player
        Vector2 directionToPlayer = ((Vector2)(targetPlayer.transform.position - transform.position)).normalized;
        
        // Apply burst movement if enabled and in a burst (using difficulty-adjusted speed)
        float currentSpeed = chaseSpeed * currentDifficulty;
        if (inBurst)
        {
            // A burst multiplies the chase speed. For example, 2.5 × 1.8 gives 4.5 at difficulty
            // 1.
            currentSpeed *= burstSpeedMultiplier;
        }
        
        // Set target velocity toward player
        SetTargetVelocity(directionToPlayer, currentSpeed);
        
        // Update orientation based on movement direction
        ApplyRotation(directionToPlayer);
    }

    private void HandleAttackState()
    {
        if (targetPlayer == null)
        {
            currentState.Value = EnemyState.Return;
            return;
        }
        
        Vector2 directionToPlayer = ((Vector2)(targetPlayer.transform.position - transform.position)).normalized;
        float distanceToPlayer = Vector3.Distance(transform.position, targetPlayer.transform.position);
        
        // Maintain attack distance with strafing
        strafeTimer -= Time.deltaTime;
        if (strafeTimer <= 0)
        {
            // Strafing keeps one side for a random 1.5 to 3 seconds before picking a side again.
            strafeTimer = Random.Range(1.5f, 3f);
            strafeDirection = Random.value > 0.5f ? 1f : -1f;
        }
        
        // Direction perpendicular to player direction
        Vector2 perpendicularDir = new Vector2(-directionToPlayer.y, directionToPlayer.x) * strafeDirection;
        
        // Determine if we should move toward, away, or strafe
        Vector2 moveDirection;
        float adjustedMoveSpeed;
        
        if (distanceToPlayer < attackDistanceMin)
        {
            // Too close - back up with strafing
            moveDirection = (-directionToPlayer * 0.85f + perpendicularDir * 0.15f).normalized;
            adjustedMoveSpeed = moveSpeed * 0.7f;
        }
        else if (distanceToPlayer > attackDistanceMax * 0.9f)
        {
            // A bit too far - move closer
            moveDirection = (directionToPlayer * 0.85f + perpendicularDir * 0.15f).normalized;
            adjustedMoveSpeed = moveSpeed * 0.8f;
        }
        else
        {
            // Good distance - primarily strafe
            float distanceFactor = Mathf.Lerp(-0.2f, 0.2f, (distanceToPlayer - attackDistanceMin) / (attackDistanceMax - attackDistanceMin));
            moveDirection = (perpendicularDir * 0.8f + directionToPlayer * distanceFactor).normalized;
            adjustedMoveSpeed = moveSpeed * 0.5f;
        }
        
        // Set target velocity for attack pattern movement
        SetTargetVelocity(moveDirection, adjustedMoveSpeed);
        
        // Update orientation to face player
        ApplyRotation(directionToPlayer);
        
        // Attack at a consistent but somewhat inaccurate intervals
        if (Time.time > lastAttackTime + (attackCooldown / currentDifficulty))
        {
            // Determine attack type
            if (useProjectileAttacks && projectilePrefab != null)
            {
                Debug.Log($"Attempting to fire projectile. useProjectileAttacks={useProjectileAttacks}, projectilePrefab={projectilePrefab != null}");
                
                // Server always fires directly
                if (IsServer)
                {
                    FireProjectile();
                }
                else
                {
                    FireProjectileServerRpc();
                }
            }
            else if (distanceToPlayer <= attackRange)
            {
                // Melee attack with small delay to look more natural
                NetworkObject playerNetObj = targetPlayer.GetComponent<NetworkObject>();
                if (playerNetObj != null)
                {
                    AttackPlayerServerRpc(playerNetObj.NetworkObjectId);
                }
            }
            
            lastAttackTime = Time.time;
        }
    }
    
    private void HandleReturnState()
    {
        // Return to home position
        Vector2 directionToHome = ((Vector2)(homePosition - transform.position)).normalized;
        
        // Set target velocity toward home
        SetTargetVelocity(directionToHome, moveSpeed * 1.2f);
        
        // Update orientation based on movement direction
        ApplyRotation(directionToHome);
    }
    
    private void SetTargetVelocity(Vector2 direction, float speed)
    {
        // A direction shorter than 0.1 stops the ship rather than being normalized into an
        // arbitrary heading.
        if (direction.sqrMagnitude < 0.01f)
        {
            targetVelocity = Vector2.zero;
            return;
        }
        
        // Store the last significant movement direction for orientation
        lastMovementDirection = direction.normalized;
        
        // Set velocity based on direction and speed
        targetVelocity = lastMovementDirection * speed;
    }
    
    private void ApplyPhysicsMovement()
    {
        // Base on target velocity
        Vector2 desiredVelocity = targetVelocity;
        
        // Apply collision avoidance if enabled and moving
        if (useCollisionAvoidance && targetVelocity.sqrMagnitude > 0.01f)
        {
            Vector2 avoidance = CalculateAvoidanceVector();
            
            // Modify the desired velocity with collision avoidance
            if (avoidance.sqrMagnitude > 0.01f)
            {
                // Avoidance changes only the direction. The result is rescaled to the original
                // target speed, so crowding never speeds a ship up. If the avoidance exactly
                // cancels the target velocity, the normalized sum is zero and the ship stops.
                desiredVelocity = (targetVelocity + avoidance).normalized * targetVelocity.magnitude;
                
                // Debug visualization
                if (showOrientationDebug)
                {
                    Debug.DrawRay(transform.position, avoidance, Color.yellow, 0.1f);
                    Debug.DrawRay(transform.position, desiredVelocity, Color.green, 0.1f);
                }
                
                // Update orientation if avoidance is significant
                if (avoidance.magnitude > 1.0f)
                {
                    ApplyRotation(desiredVelocity);
                }
            }
        }
        
        // Freelancer-style inertia physics:
        // 1. Ship accelerates toward desired velocity rather than instantly changing
        // 2. Ship orientation follows velocity direction with a delay
        // 3. Turn rate is limited based on current speed
        
        // Calculate angle between current velocity and desired velocity
        float angleDifference = 0f;
        // The angle is measured only when both velocities are clearly nonzero. Normalizing a
        // near-zero vector gives a meaningless direction, so slow or stopped ships skip the turn
        // penalty.
        if (rb.velocity.magnitude > 0.1f && desiredVelocity.magnitude > 0.1f)
        {
            Vector2 currentDir = rb.velocity.normalized;
            Vector2 desiredDir = desiredVelocity.normalized;
            // The dot product of two unit vectors can drift a little past ±1 through rounding, and
            // Acos returns NaN outside that range, so it is clamped first.
            angleDifference = Mathf.Acos(Mathf.Clamp(Vector2.Dot(currentDir, desiredDir), -1f, 1f)) * Mathf.Rad2Deg;
        }
        
        // Apply realistic turning constraints - can't turn quickly at high speeds
        float turnSpeedPenalty = 1.0f;
        if (angleDifference > 45f) // Sharp turn
        {
            // A sharp turn slows the ship before it steers. Above 45 degrees the desired speed
            // shrinks linearly toward 40 percent at a full reversal. For example, 90 degrees gives
            // t = 45/135 ≈ 0.33 and a penalty of about 0.8, and 180 degrees gives 0.4.
            turnSpeedPenalty = Mathf.Lerp(1.0f, 0.4f, (angleDifference - 45f) / 135f);
            desiredVelocity *= turnSpeedPenalty;
        }
        
        // Apply forces for acceleration and deceleration - more reactive
        rb.velocity = Vector2.Lerp(rb.velocity, desiredVelocity, Time.fixedDeltaTime * accelerationRate);
    }
    
    // Helper method to get the target player from other components
    public GameObject GetTargetPlayer()
    {
        return targetPlayer;
    }
    
    
    // Calculate avoidance vector to steer away from other enemies
    private Vector2 CalculateAvoidanceVector()
    {
        // Make sure we're not detecting ourselves
        if (enemyLayerMask == 0)
        {
            // This repeats the fallback mask in case the field was cleared after spawn.
            enemyLayerMask = LayerMask.GetMask("Enemy");
        }
        
        // Find nearby enemies
        Collider2D[] nearbyEnemies = Physics2D.OverlapCircleAll(transform.position, avoidanceRadius, enemyLayerMask);
        
        Vector2 avoidanceVector = Vector2.zero;
        int neighborCount = 0;
        
        foreach (Collider2D col in nearbyEnemies)
        {
            // Skip self
            if (col.gameObject == gameObject) continue;
            
            neighborCount++;
            Vector2 directionToNeighbor = transform.position - col.transform.position;
            float distance = directionToNeighbor.magnitude;
            
            // Skip if too close to avoid divide by zero
            if (distance > avoidanceRadius || distance < 0.01f) continue;
            
            // Apply stronger avoidance at closer distances
            // Use a factor to make enemies more conscious of closely overlapping - boosted ship avoidance
            float closenessFactor = distance < 1.0f ? 4.0f : 1.0f;
            // Avoidance strength falls off with the square of the remaining distance and is four
            // times stronger inside one unit. With radius 3.5 and force 3, a neighbour at 1.75
            // pushes with 3 × 0.25 = 0.75, and one at 0.5 pushes with about 12 × 0.73 ≈ 8.8 before
            // the cap.
            float avoidanceStrength = avoidanceForce * closenessFactor * Mathf.Pow(1.0f - (distance / avoidanceRadius), 2);
            avoidanceVector += directionToNeighbor.normalized * avoidanceStrength;
        }
        
        // If we found enemies and have avoidance vector, ensure it's not too strong
        if (neighborCount > 0 && avoidanceVector.sqrMagnitude > 0.01f)
        {
            // Normalize and scale by force
            if (avoidanceVector.magnitude > avoidanceForce * 2)
            {
                // The summed push is capped at twice avoidanceForce (6 with the defaults), so
                // several very close neighbours cannot overwhelm the steering.
                avoidanceVector = avoidanceVector.normalized * (avoidanceForce * 2);
            }
        }
        
        return avoidanceVector;
    }
    
    // Apply rotation with smoothing
    private void ApplyRotation(Vector2 direction)
    {
        if (direction.sqrMagnitude < 0.01f) return;
        
        // Calculate target angle (face the direction)
        float targetAngle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        
        // Adjust by -90 to account for sprite facing up by default
        targetAngle -= 90f;
        
        // Apply rotation more smoothly
        if (rotationSmoothTime > 0)
        {
            // Use SmoothDampAngle for smooth rotation
            float currentAngle = Mathf.SmoothDampAngle(
                transform.eulerAngles.z, 
                targetAngle, 
                ref rotationVelocity, 
                rotationSmoothTime);
            
            transform.rotation = Quaternion.Euler(0f, 0f, currentAngle);
        }
        else
        {
            // Instant rotation
            transform.rotation = Quaternion.Euler(0f, 0f, targetAngle);
        }
        
        // Update the network rotation variable
        // This ensures all clients have the current rotation
        networkRotationZ.Value = transform.eulerAngles.z;
    }
    
    // Update burst movement patterns
    private void UpdateBurstMovement()
    {
        if (!useBurstMovement) return;
        
        // Determine if we should be bursting
        if (currentState.Value == EnemyState.Chase || currentState.Value == EnemyState.Attack)
        {
            // Start a burst if available
            if (!inBurst && Time.time > nextBurstTime)
            {
                inBurst = true;
                burstEndTime = Time.time + burstDuration;
            }
        }
        else
        {
            // Stop burst in other states
            inBurst = false;
        }
        
        // End current burst if time is up
        if (inBurst && Time.time > burstEndTime)
        {
            inBurst = false;
            // The cooldown is counted from the end of the burst, so bursts recur every
            // burstDuration + burstCooldown (4.8 seconds with the defaults).
            nextBurstTime = Time.time + burstCooldown;
        }
    }

    private void SetNewRoamTarget()
    {
        // Set a random point within roaming radius of home
        Vector2 randomOffset = Random.insideUnitCircle * roamingRadius;
        // The roam point keeps the z value of home, so it stays on the ship's plane.
        currentRoamTarget = homePosition + new Vector3(randomOffset.x, randomOffset.y, 0);
        nextRoamTime = Time.time + roamingWaitTime;
        isWaitingAtRoamPoint = false;
        
        // Pre-orient the ship toward its roam target
        Vector2 directionToTarget = ((Vector2)(currentRoamTarget - transform.position)).normalized;
        lastMovementDirection = directionToTarget;
        ApplyRotation(directionToTarget);
    }

    private void FindClosestPlayer()
    {
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        float closestDistance = float.MaxValue;
        GameObject closest = null;
        
        foreach (GameObject player in players)
        {
            // activeSelf ignores inactive parents, unlike the activeInHierarchy check in
            // UpdateAIState.
            if (player.activeSelf)
            {
                float distance = Vector3.Distance(transform.position, player.transform.position);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closest = player;
                }
            }
        }
        
        // This is null when no active object tagged "Player" exists.
        targetPlayer = closest;
    }

    [ServerRpc]
    private void AttackPlayerServerRpc(ulong playerNetId)
    {
        // Find target player and apply damage
        foreach (NetworkObject netObj in FindObjectsOfType<NetworkObject>())
        {
            if (netObj.NetworkObjectId == playerNetId)
            {
                PlayerHealth playerHealth = netObj.GetComponent<PlayerHealth>();
                if (playerHealth != null)
                {
                    // Apply damage directly on server
                    playerHealth.TakeDamage(attackDamage * currentDifficulty);
                    Debug.Log($"Enemy attacked player {playerNetId} for {attackDamage * currentDifficulty} damage");
                }
                break;
            }
        }
        
        // Play attack effect on all clients
        AttackEffectClientRpc(playerNetId);
    }
    
    private void FireProjectile()
    {
        Debug.Log("FireProjectile implementation called");
        
        if (targetPlayer == null)
        {
            Debug.Log("No target player found");
            return;
        }
        if (projectilePrefab == null)
        {
            Debug.Log("No projectile prefab assigned");
            return;
        }
        
        Vector3 spawnPosition = transform.position;
        if (projectileSpawnPoint != null)
        {
            spawnPosition = projectileSpawnPoint.position;
        }
        
        // Calculate direction to player with some inaccuracy
        Vector3 direction = (targetPlayer.transform.position - spawnPosition).normalized;
        Debug.Log($"Raw direction to player: {direction}");
        
        if (accuracyVariance > 0f)
        {
            // Add some randomness to the shot
            float randomAngle = Random.Range(-accuracyVariance, accuracyVariance);
            // accuracyVariance is in radians. The default 0.2 spreads shots by about ±11.5
            // degrees.
            float targetAngle = Mathf.Atan2(direction.y, direction.x) + randomAngle;
            direction = new Vector3(Mathf.Cos(targetAngle), Mathf.Sin(targetAngle), 0);
            direction = direction.normalized; // Re-normalize after applying random angle
        }
        
        // Calculate projectile rotation to match direction
        float projectileAngle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90f;
        
        // Create initial projectile with correct rotation
        GameObject projectile = Instantiate(projectilePrefab, spawnPosition, Quaternion.Euler(0f, 0f, projectileAngle));
        
        // Ensure the projectile transform's up vector matches our direction
        projectile.transform.up = direction;
        
        // Get reference to network component
        NetworkObject projNetObj = projectile.GetComponent<NetworkObject>();
        if (projNetObj != null)
        {
            // Configure the projectile BEFORE spawning it on the network
            EnemyProjectile projectileComponent = projectile.GetComponent<EnemyProjectile>();
            // The projectile is given its direction before Spawn so that the spawn message carries
            // the correct orientation. Speed, damage and owner are set after spawning.
            if (projectileComponent != null)
            {
                // First, initialize with correct orientation
                projectileComponent.PreInitialize(direction);
                
                // Spawn the network object with proper orientation
                projNetObj.Spawn();
                
                // Once spawned, complete the full initialization
                projectileComponent.Initialize(
                    direction,
                    projectileSpeed,
                    attackDamage * currentDifficulty,
                    projectileLifetime);
                
                // Set the owner to prevent self-destruction
                projectileComponent.SetOwner(gameObject);
            }
            else
            {
                // No custom projectile component, just spawn it
                projNetObj.Spawn();
            }
            
            // Tell clients to play effects
            AttackEffectClientRpc(0);
        }
        else
        {
            // No network component - invalid prefab
            Destroy(projectile);
            Debug.LogError("Projectile prefab must have a NetworkObject component!");
            return;
        }
        
        Debug.Log($"Spawned projectile with direction {direction} and speed {projectileSpeed}");
    }
    
    [ServerRpc]
    private void FireProjectileServerRpc()
    {
        Debug.Log("FireProjectileServerRpc called");
        
        if (targetPlayer == null)
        {
            Debug.Log("No target player found");
            return;
        }
        if (projectilePrefab == null)
        {
            Debug.Log("No projectile prefab assigned");
            return;
        }
        
        Vector3 spawnPosition = transform.position;
        if (projectileSpawnPoint != null)
        {
            spawnPosition = projectileSpawnPoint.position;
        }
        
        // Calculate direction to player with some inaccuracy
        Vector3 direction = (targetPlayer.transform.position - spawnPosition).normalized;
        
        // Add inaccuracy based on accuracyVariance
        if (accuracyVariance > 0)
        {
            float accuracyAngle = Random.Range(-accuracyVariance, accuracyVariance);
            // Use the existing direction and add the angle instead of Quaternion.Euler
            float angle = Mathf.Atan2(direction.y, direction.x) + accuracyAngle;
            direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0);
            direction = direction.normalized;
        }
        
        // Instantiate projectile
        GameObject projectile = Instantiate(projectilePrefab, spawnPosition, Quaternion.identity);
        NetworkObject netObj = projectile.GetComponent<NetworkObject>();
        
        if (netObj != null)
        {
            // Get and initialize projectile component
            EnemyProjectile projectileComponent = projectile.GetComponent<EnemyProjectile>();
            if (projectileComponent != null)
            {
                projectileComponent.Initialize(
                    direction, 
                    projectileSpeed, 
                    attackDamage * currentDifficulty, 
                    projectileLifetime);
                
                // Set the owner to prevent self-destruction
                projectileComponent.SetOwner(gameObject);
            }
            
            // Passing true to Spawn destroys the projectile together with its scene.
            netObj.Spawn(true);
            
            // Tell clients to play effects
            AttackEffectClientRpc(0);
        }
        else
        {
            // No network component - invalid prefab
            Destroy(projectile);
            Debug.LogError("Projectile prefab must have a NetworkObject component!");
        }
        
        Debug.Log($"Spawned projectile with direction {direction} and speed {projectileSpeed}");
    }

    [ClientRpc]
    private void AttackEffectClientRpc(ulong targetId)
    {
        // Play attack animation/effect
        PlayAttackEffect();
    }

    private void PlayAttackEffect()
    {
    }

    // Set difficulty level (higher for higher levels)
    public void SetDifficulty(float difficulty)
    {
        if (!IsServer) return;
        
        // Store the difficulty - but don't directly modify base stats
        // Using the difficulty multipliers in attack functions instead
        currentDifficulty = difficulty;
        
        // Only increase movement speed with difficulty
        moveSpeed *= Mathf.Sqrt(difficulty); // Square root to make scaling gentler
    }
    
    public void TakeDamage(float damage)
    {
        if (!IsServer) return;
        
        // Health is not clamped and can go below zero. OnHealthChanged clamps the value for
        // display.
        networkHealth.Value -= damage;
        
        // Become alert when damaged
        if (currentState.Value == EnemyState.Idle || currentState.Value == EnemyState.Roaming)
        {
            if (targetPlayer != null)
            {
                currentState.Value = EnemyState.Alert;
            }
        }
        
        // Check for death
        if (networkHealth.Value <= 0)
        {
            Die();
        }
    }
    
    private void Die()
    {
        // An enemy already dead ignores further hits during its despawn delay
        if (!IsServer || currentState.Value == EnemyState.Dead) return;
        
        // Setting Dead stops both Update and FixedUpdate AI on the server before the despawn.
        currentState.Value = EnemyState.Dead;
        
        // Notify enemy manager if we have one
        EnemyManager enemyManager = FindObjectOfType<EnemyManager>();
        if (enemyManager != null)
        {
            enemyManager.RegisterEnemyDeath(gameObject);
        }
        
        // Play death effects
        DeathEffectClientRpc();
        
        // Destroy after a delay to allow death animation
        StartCoroutine(DespawnAfterDelay(2.0f));
    }
    
    private IEnumerator DespawnAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        
        NetworkObject netObj = GetComponent<NetworkObject>();
        netObj.Despawn();
    }
    
    [ClientRpc]
    private void DeathEffectClientRpc()
    {
        PlayDeathEffect();
    }
    
    private void PlayDeathEffect()
    {
        // Instead of destroying the object, just disable colliders and fade out
        foreach (Collider2D col in GetComponents<Collider2D>())
        {
            col.enabled = false;
        }
        
        // Fade out sprite
        if (visualObject != null)
        {
            foreach (Renderer renderer in visualObject.GetComponentsInChildren<Renderer>())
            {
                StartCoroutine(FadeOutRenderer(renderer, 1f));
            }
        }
    }
    
    private IEnumerator FadeOutRenderer(Renderer renderer, float duration)
    {
        if (renderer == null) yield break;
        
        // Accessing renderer.material gives this renderer its own material instance, so fading one
        // ship does not fade others that share the asset.
        Color startColor = renderer.material.color;
        Color endColor = new Color(startColor.r, startColor.g, startColor.b, 0f);
        
        float elapsed = 0f;
        while (elapsed < duration)
        {
            // With duration 1 and 60 frames per second, alpha steps down by about 1/60 each frame.
            // The final assignment guarantees the color ends fully transparent.
            renderer.material.color = Color.Lerp(startColor, endColor, elapsed / duration);
            elapsed += Time.deltaTime;
            yield return null;
        }
        
        renderer.material.color = endColor;
    }
    
    private void CreateVisuals()
    {
        // Clean up old visuals if they exist
        if (visualObject != null)
        {
            // A previous visual is removed so that a second spawn does not stack duplicates.
            Destroy(visualObject);
        }
        
        // Create a container for the visual object
        visualObject = new GameObject("EnemyVisual");
        visualObject.transform.SetParent(transform, false);
        visualObject.transform.localPosition = Vector3.zero;
        // Initialize with neutral up-facing rotation, will be updated in Update()
        visualObject.transform.localRotation = Quaternion.identity;
        
        // Create the visual based on prefab or create a simple one
        if (visualPrefab != null)
        {
            GameObject visual = Instantiate(visualPrefab, visualObject.transform);
            visual.transform.localPosition = Vector3.zero;
            visual.transform.localRotation = Quaternion.identity;
        }
        else
        {
            // Create simple visual representation
            CreateSimpleVisual();
        }
        
        // Create health bar
        if (showHealthBar)
        {
            CreateHealthBar();
        }
    }
    
    private void CreateSimpleVisual()
    {
        // For a simple visual without prefab, create a basic sprite representation
        GameObject simple = new GameObject("SimpleVisual");
        simple.transform.SetParent(visualObject.transform, false);
        
        // Add a temp sprite renderer
        SpriteRenderer spriteRenderer = simple.AddComponent<SpriteRenderer>();
        spriteRenderer.color = enemyColor;
        
        // Load the default enemy sprite
        spriteRenderer.sprite = Resources.Load<Sprite>("DefaultEnemySprite");
        
        // If no sprite found, fall back to a collider and sliced draw mode
        if (spriteRenderer.sprite == null)
        {
            simple.AddComponent<CircleCollider2D>();
            
            // Sliced draw mode is only set when no sprite was found.
            spriteRenderer.drawMode = SpriteDrawMode.Sliced;
        }
    }
    
    private void CreateHealthBar()
    {
        GameObject healthBar = new GameObject("HealthBar");
        healthBar.transform.SetParent(visualObject.transform, false);
        healthBar.transform.localPosition = new Vector3(0f, 1.2f, 0f); // Position above enemy
        
        // Basic health bar background (black)
        GameObject bgObj = GameObject.CreatePrimitive(PrimitiveType.Cube);
        bgObj.transform.SetParent(healthBar.transform, false);
        bgObj.transform.localScale = new Vector3(1.2f, 0.2f, 0.1f);
        
        // Set as black
        Renderer bgRenderer = bgObj.GetComponent<Renderer>();
        if (bgRenderer != null)
        {
            bgRenderer.material.color = Color.black;
        }
        
        // Basic health fill (green)
        GameObject fillObj = GameObject.CreatePrimitive(PrimitiveType.Cube);
        fillObj.name = "HealthFill";
        fillObj.transform.SetParent(healthBar.transform, false);
        // The small negative z places the fill just in front of the black background so it is
        // drawn on top.
        fillObj.transform.localPosition = new Vector3(0f, 0f, -0.01f); // Slightly in front
        fillObj.transform.localScale = new Vector3(1f, 0.15f, 0.05f);
        
        // Set as green
        Renderer fillRenderer = fillObj.GetComponent<Renderer>();
        if (fillRenderer != null)
        {
            fillRenderer.material.color = Color.green;
        }
    }
    
    private void OnStateChanged(EnemyState previousState, EnemyState newState)
    {
        // Update visual representation based on state
        Debug.Log($"Enemy state changed from {previousState} to {newState}");
    }
    
    private void OnHealthChanged(float oldHealth, float newHealth)
    {
        // Update health bar visual
        float healthPercent = Mathf.Clamp01(newHealth / maxHealth);
        UpdateHealthBar(healthPercent);
    }
    
    private void OnRotationChanged(float oldRotation, float newRotation)
    {
        // Apply rotation for clients when the network variable changes
        if (!IsServer)
        {
            transform.rotation = Quaternion.Euler(0f, 0f, newRotation);
        }
    }
    
    private void UpdateHealthBar(float healthPercent)
    {
        // Find the health fill object
        Transform fillTransform = visualObject?.transform.Find("HealthBar/HealthFill");
        if (fillTransform != null)
        {
            // Update fill scale
            fillTransform.localScale = new Vector3(healthPercent, 0.15f, 0.05f);
            // Update position to keep left-aligned
            fillTransform.localPosition = new Vector3((healthPercent - 1f) * 0.5f, 0f, -0.01f);
            
            // Update color
            Renderer renderer = fillTransform.GetComponent<Renderer>();
            if (renderer != null)
            {
                // Shift color from green to red as health decreases
                if (healthPercent > 0.5f)
                {
                    // Above half health the color blends from yellow to green, and below half it
                    // blends from red to yellow. At 75 percent the color is halfway between yellow
                    // and green.
                    renderer.material.color = Color.Lerp(Color.yellow, Color.green, (healthPercent - 0.5f) * 2f);
                }
                else
                {
                    renderer.material.color = Color.Lerp(Color.red, Color.yellow, healthPercent * 2f);
                }
            }
        }
    }
    
    // For debugging
    private void OnDrawGizmosSelected()
    {
        // Only show attack range
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, attackRange);
        
        // Show direction vectors for debugging orientation
        if (Application.isPlaying && showOrientationDebug)
        {
            // Draw physics velocity
            Gizmos.color = Color.cyan;
            if (rb != null)
            {
                if (rb.velocity.magnitude > 0.1f)
                {
                    Gizmos.DrawRay(transform.position, rb.velocity.normalized * 2f);
                }
            }
            
            // Draw target velocity 
            Gizmos.color = Color.green;
            Gizmos.DrawRay(transform.position, targetVelocity.normalized * 1.5f);
            
            // Draw ship forward direction 
            Gizmos.color = Color.red;
            // The ship's nose is its local up, which matches the -90 degree offset used in
            // ApplyRotation.
            Vector3 forward = transform.up; // Assumes up is forward
            Gizmos.DrawLine(transform.position, transform.position + forward * 2f);
        }
        else
        {
            // Draw roam radius in editor only
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireSphere(transform.position, roamingRadius);
            
            // Draw detection radius
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(transform.position, detectionRadius);
            
            // Draw max chase radius
            Gizmos.color = new Color(0.3f, 0.3f, 1f, 0.3f);
            Gizmos.DrawWireSphere(transform.position, maxChaseDistance);
        }
    }
}
