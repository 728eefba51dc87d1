using Unity.Netcode;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Missile weapon with auto-tracking
/// </summary>
public class MissileWeapon : NetworkBehaviour
{
    [Header("Weapon Settings")]
    [SerializeField] private GameObject missilePrefab;
    [SerializeField] private Transform firePoint;
    [SerializeField] private float fireRate = 1.5f;
    [SerializeField] private float missileDetectionRange = 50f;
    [SerializeField] private LayerMask targetLayerMask;
    [Tooltip("How many missiles can be active at once")]
    [SerializeField] private int maxActiveMissiles = 3;
    
    [Header("Auto-fire Settings")]
    [SerializeField] private bool autoFireWhenTargetAvailable = true;
    [SerializeField] private float autoFireCheckInterval = 0.5f;
    [SerializeField] private KeyCode manualFireKey = KeyCode.M;
    
    private float lastFireTime;
    private float lastTargetCheckTime;
    private List<GameObject> activeMissiles = new List<GameObject>();
    
    // Server-side fire tracking
    private float lastServerFireTime = float.NegativeInfinity;
    private List<NetworkObject> serverActiveMissiles = new List<NetworkObject>();
    
    /// <summary>
    /// Only the owning client decides when to fire; the server repeats the rate and count checks in
    /// FireMissileServerRpc.
    /// </summary>
    private void Update()
    {
        if (!IsOwner)
            return;
            
        // Clean up destroyed missiles from our tracking list
        CleanupMissileList();
        
        // Check for targets regularly if autofire is enabled
        if (Time.time > lastTargetCheckTime + autoFireCheckInterval)
        {
            lastTargetCheckTime = Time.time;
            
            if (autoFireWhenTargetAvailable && CanFireMissile() && HasTargetsInRange())
            {
                FireMissile();
            }
        }
        
        // Manual fire with keypress (can be used alongside auto-fire)
        if (Input.GetKeyDown(manualFireKey))
        {
            if (CanFireMissile())
            {
                FireMissile();
            }
        }
    }
    
    /// <summary>
    /// Local pre-check only; with defaults, at most one shot per 1.5 seconds and three live
    /// missiles.
    /// </summary>
    private bool CanFireMissile()
    {
        return Time.time > lastFireTime + fireRate && activeMissiles.Count < maxActiveMissiles;
    }
    
    // Check if there are any valid targets in detection range
    private bool HasTargetsInRange()
    {
        Collider2D[] hits = Physics2D.OverlapCircleAll(transform.position, missileDetectionRange, targetLayerMask);
        
        foreach (Collider2D hit in hits)
        {
            // Don't target self
            NetworkObject hitNetObj = hit.GetComponent<NetworkObject>();
            // Any networked collider in the mask other than this client's own player counts,
            // including objects that are not players.
            if (hitNetObj != null && !(hitNetObj.IsPlayerObject && hitNetObj.OwnerClientId == OwnerClientId))
            {
                return true;
            }
        }
        
        return false;
    }
    
    private void FireMissile()
    {
        // Find the best target before firing
        Transform target = FindBestTarget();
        
        // Pass target server-side to spawn the missile with initial target already assigned
        FireMissileServerRpc(target != null ? target.GetComponent<NetworkObject>().NetworkObjectId : 0);
        // Set even if the server rejects the shot, so a rejected request still starts the local
        // cooldown.
        lastFireTime = Time.time;
    }
    
    // Find the best target within range
    private Transform FindBestTarget()
    {
        Collider2D[] hits = Physics2D.OverlapCircleAll(transform.position, missileDetectionRange, targetLayerMask);
        
        float closestDistance = float.MaxValue;
        Transform closestTarget = null;
        
        foreach (Collider2D hit in hits)
        {
            // Don't target self
            NetworkObject hitNetObj = hit.GetComponent<NetworkObject>();
            if (hitNetObj == null || (hitNetObj.IsPlayerObject && hitNetObj.OwnerClientId == OwnerClientId))
                continue;
                
            float dist = Vector3.Distance(transform.position, hit.transform.position);
            if (dist < closestDistance)
            {
                closestDistance = dist;
                closestTarget = hit.transform;
            }
        }
        
        return closestTarget;
    }
    
    [ServerRpc]
    private void FireMissileServerRpc(ulong targetNetObjId)
    {
        // Apply fire rate and active missile limit on the server
        serverActiveMissiles.RemoveAll(m => m == null || !m.IsSpawned);
        if (Time.time <= lastServerFireTime + fireRate || serverActiveMissiles.Count >= maxActiveMissiles)
            return;
        
        // Calculate fire position
        Vector3 firePosition = firePoint != null ? firePoint.position : transform.position;
        
        // Spawn the missile on the server
        GameObject missile = Instantiate(
            missilePrefab, 
            firePosition, 
            transform.rotation 
        );
        
        // Configure the missile before spawning
        HomingMissile homingMissile = missile.GetComponent<HomingMissile>();
        if (homingMissile != null)
        {
            // Find the target object if it exists
            Transform targetTransform = null;
            if (targetNetObjId != 0)
            {
                if (NetworkManager.Singleton.SpawnManager.SpawnedObjects.TryGetValue(targetNetObjId, out NetworkObject targetNetObj))
                {
                    targetTransform = targetNetObj.transform;
                }
            }
            
            // Initialize with owner and target
            homingMissile.Initialize(OwnerClientId, targetTransform);
        }
        
        // Now spawn it on the network
        NetworkObject missileNetObj = missile.GetComponent<NetworkObject>();
        if (missileNetObj != null)
        {
            missileNetObj.Spawn();
            lastServerFireTime = Time.time;
            serverActiveMissiles.Add(missileNetObj);
            
            // Track active missiles - send to all clients so they can track this missile
            TrackMissileClientRpc(missileNetObj.NetworkObjectId);
        }
        else
        {
            Debug.LogError("Missile prefab missing NetworkObject component!");
            Destroy(missile);
        }
    }
    
    /// <summary>
    /// Sent to all clients, but only the owner records the missile, since only the owner's count
    /// gates firing.
    /// </summary>
    [ClientRpc]
    private void TrackMissileClientRpc(ulong missileNetId)
    {
        if (NetworkManager.Singleton.SpawnManager.SpawnedObjects.TryGetValue(missileNetId, out NetworkObject missileNetObj))
        {
            if (IsOwner)
            {
                activeMissiles.Add(missileNetObj.gameObject);
            }
        }
    }
    
    // Remove null references from our tracked missiles list
    private void CleanupMissileList()
    {
        // A despawned missile's GameObject compares equal to null in Unity, which frees a slot for
        // the owner's next shot.
        activeMissiles.RemoveAll(missile => missile == null);
    }
    
    private void OnDrawGizmosSelected()
    {
        // Draw detection radius
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, missileDetectionRange);
    }
}
