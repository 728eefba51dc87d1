using UnityEngine;
using Unity.Netcode;

[RequireComponent(typeof(NetworkObject))]
public class Projectile : NetworkBehaviour
{
    [SerializeField] private TrailRenderer trailRenderer;
    [SerializeField] private GameObject impactEffectPrefab;
    
    private NetworkVariable<Vector3> initialDirection = new NetworkVariable<Vector3>();
    private NetworkVariable<float> projectileSpeed = new NetworkVariable<float>();
    private NetworkVariable<float> projectileDamage = new NetworkVariable<float>();
    private NetworkVariable<ulong> ownerClientId = new NetworkVariable<ulong>();
    
    private Rigidbody2D rb;
    private float lifetime;
    private float spawnTime;

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        
        rb = GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            // The fallback body gets zero gravity so shots fly straight in the top-down plane.
            rb = gameObject.AddComponent<Rigidbody2D>();
            rb.gravityScale = 0f;
        }
        
        spawnTime = Time.time;
        
        // Velocity is set only on the server, from values Initialize wrote before Spawn; clients
        // receive motion through synced state.
        if (IsServer)
        {
            // Set velocity based on networked values
            rb.velocity = initialDirection.Value * projectileSpeed.Value;
        }
    }

    public void Initialize(Vector3 direction, float speed, float damage, float lifetime, ulong ownerId)
    {
        // Normalizing makes speed alone set the magnitude: direction (3,4,0) at speed 20 gives
        // velocity (12,16,0).
        initialDirection.Value = direction.normalized;
        projectileSpeed.Value = speed;
        projectileDamage.Value = damage;
        ownerClientId.Value = ownerId;
        this.lifetime = lifetime;
        
        // Turns the object's right axis to face along the flight path.
        transform.right = direction;
    }

    private void Update()
    {
        if (!IsServer) return;
        
        // Check lifetime
        if (Time.time > spawnTime + lifetime)
        {
            NetworkObject.Despawn();
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // A shot that already hit in this physics step is no longer spawned
        if (!IsServer || !IsSpawned) return;

        // Don't hit the owner
        if (other.gameObject.TryGetComponent<NetworkObject>(out NetworkObject netObj))
        {
            // Skips the firing client's own player. Server-owned objects such as enemies share the
            // host's client id, so ownership alone would skip every enemy on a host.
            if (netObj.IsPlayerObject && netObj.OwnerClientId == ownerClientId.Value)
                return;
        }

        // Try to damage enemies
        EnemyController enemy = other.GetComponent<EnemyController>();
        if (enemy != null)
        {
            enemy.TakeDamage(projectileDamage.Value);
            // The effect RPC is sent before Despawn, while the object is still spawned.
            SpawnImpactEffectClientRpc(transform.position);
            NetworkObject.Despawn();
            return;
        }

        // Handle collision with other objects
        if (other.CompareTag("Obstacle") || other.CompareTag("Wall"))
        {
            SpawnImpactEffectClientRpc(transform.position);
            NetworkObject.Despawn();
        }
    }

    [ClientRpc]
    private void SpawnImpactEffectClientRpc(Vector3 position)
    {
        if (impactEffectPrefab != null)
        {
            Instantiate(impactEffectPrefab, position, Quaternion.identity);
        }
    }
}
