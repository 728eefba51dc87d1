/*
 * Lets the owning player fire projectiles: while Space or the left mouse button is held, the owner
 * asks the server to fire at most once per fireRate seconds. The server checks its own cooldown,
 * creates the prefab at the fire point, initializes it, and spawns it over the network.
 */
using UnityEngine;
using Unity.Netcode;

public class PlayerWeapon : NetworkBehaviour
{
    [Header("Weapon Settings")]
    [SerializeField] private float fireRate = 0.25f;
    [SerializeField] private float projectileSpeed = 20f;
    [SerializeField] private float damage = 20f;
    [SerializeField] private float projectileLifetime = 2f;
    
    [SerializeField] private GameObject projectilePrefab;
    [SerializeField] private Transform firePoint;
    
    private float lastFireTime;
    /// <summary>
    /// Negative infinity lets the server accept the first request immediately.
    /// </summary>
    private float lastServerFireTime = float.NegativeInfinity;

    private void Update()
    {
        if (!IsOwner) return;
        
        // Check for firing input
        if (Input.GetKey(KeyCode.Space) || Input.GetMouseButton(0))
        {
            // With fireRate 0.25 and a shot at 10.0, the next fires once time passes 10.25.
            if (Time.time > lastFireTime + fireRate)
            {
                FireWeapon();
                lastFireTime = Time.time;
            }
        }
    }

    private void FireWeapon()
    {
        Vector3 fireDirection = transform.up; // Player is top-down, so use "up" direction
        FireProjectileServerRpc(fireDirection);
    }

    [ServerRpc]
    private void FireProjectileServerRpc(Vector3 direction)
    {
        // Enforce the fire rate on the server as well
        if (Time.time < lastServerFireTime + fireRate)
        {
            return;
        }
        lastServerFireTime = Time.time;

        // Spawn position is at the fire point
        Vector3 spawnPosition = firePoint != null ? firePoint.position : transform.position;
        
        // Create the projectile
        GameObject projectileObj = Instantiate(projectilePrefab, spawnPosition, Quaternion.identity);
        Projectile projectile = projectileObj.GetComponent<Projectile>();
        
        // Initialize the projectile
        if (projectile != null)
        {
            // Initialize runs before Spawn so OnNetworkSpawn already has the networked direction
            // and speed for the velocity.
            projectile.Initialize(direction, projectileSpeed, damage, projectileLifetime, OwnerClientId);
        }
        
        // Spawn over network
        NetworkObject networkObject = projectileObj.GetComponent<NetworkObject>();
        if (networkObject != null)
        {
            networkObject.Spawn();
        }
        else
        {
            Debug.LogError("Projectile prefab missing NetworkObject component!");
            // Destroyed so an unspawned copy does not linger on the server.
            Destroy(projectileObj);
        }
    }
}
