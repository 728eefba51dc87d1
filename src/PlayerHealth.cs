using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Handles player health and damage with network synchronization
/// </summary>
public class PlayerHealth : NetworkBehaviour, IDamageable
{
    [Header("Health Settings")]
    [SerializeField] private float maxHealth = 100f;
    [SerializeField] private float respawnTime = 3f;
    [SerializeField] private GameObject deathEffect;
    
    // Network variables - these automatically sync to all clients
    private NetworkVariable<float> networkHealth = new NetworkVariable<float>(
        100f,
        NetworkVariableReadPermission.Everyone,
        NetworkVariableWritePermission.Server
    );
    
    /// <summary>
    /// Starts true so a player counts as alive before the server's first write arrives; the server
    /// sets it true again on spawn.
    /// </summary>
    private NetworkVariable<bool> isAlive = new NetworkVariable<bool>(
        true,
        NetworkVariableReadPermission.Everyone,
        NetworkVariableWritePermission.Server
    );
    
    // References
    private PlayerController playerController;
    
    // Public properties
    public float Health => networkHealth.Value;
    public float MaxHealth => maxHealth;
    public bool IsAlive => isAlive.Value;
    
    // Events
    public event HealthChangeHandler OnHealthChanged;
    public event PlayerDeathHandler OnPlayerDeath;
    public event PlayerRespawnHandler OnPlayerRespawn;
    
    /// <summary>
    /// Runs on server and clients alike: only the server writes the variables, while every peer
    /// subscribes so the health and death events fire locally.
    /// </summary>
    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        playerController = GetComponent<PlayerController>();
        
        // Writing from a client would violate the server-only write permission, so initialisation
        // is gated here.
        if (IsServer)
        {
            // Initialize health on the server
            networkHealth.Value = maxHealth;
            isAlive.Value = true;
        }
        
        // Subscribe to changes
        networkHealth.OnValueChanged += OnHealthValueChanged;
        isAlive.OnValueChanged += OnAliveStatusChanged;
    }
    
    /// <summary>
    /// Unsubscribing on despawn keeps a pooled or respawned object from receiving callbacks twice.
    /// </summary>
    public override void OnNetworkDespawn()
    {
        networkHealth.OnValueChanged -= OnHealthValueChanged;
        isAlive.OnValueChanged -= OnAliveStatusChanged;
        base.OnNetworkDespawn();
    }
    
    // Take damage - can only be called on server
    public void TakeDamage(float damage)
    {
        if (!IsServer)
            return;
            
        // Dead players ignore further hits, so several missiles landing in the same frame trigger
        // Die only once.
        if (!isAlive.Value)
            return;
            
        // Update health
        networkHealth.Value = Mathf.Max(0, networkHealth.Value - damage);
        
        // Check for death
        if (networkHealth.Value <= 0)
        {
            Die();
        }
    }
    
    // Heal - can only be called on server
    public void Heal(float amount)
    {
        if (!IsServer)
            return;
            
        // Healing a dead player is refused; health is refilled only by the respawn coroutine.
        if (!isAlive.Value)
            return;
            
        networkHealth.Value = Mathf.Min(maxHealth, networkHealth.Value + amount);
    }
    
    /// <summary>
    /// Server only. Dead state, death effect, disabled movement and colliders, then the respawn
    /// timer, in that order.
    /// </summary>
    private void Die()
    {
        if (!IsServer)
            return;
            
        // A second guard so Die stays idempotent if it is reached by another path after the first
        // death.
        if (!isAlive.Value)
            return;
            
        // Mark as dead
        isAlive.Value = false;
        
        // Notify clients
        DeathEffectClientRpc();
        
        // Disable player movement
        if (playerController != null)
        {
            playerController.enabled = false;
        }
        
        // Disable collider
        Collider2D[] colliders = GetComponents<Collider2D>();
        // With colliders off, the corpse neither blocks movement nor triggers missiles until
        // respawn.
        foreach (Collider2D collider in colliders)
        {
            collider.enabled = false;
        }
        
        // Respawn after delay
        StartCoroutine(RespawnAfterDelay());
    }
    
    private void OnHealthValueChanged(float previousValue, float newValue)
    {
        // This is a client-safe method that responds to network variable changes
        OnHealthChanged?.Invoke(newValue, maxHealth);
        
        Debug.Log($"Player health changed: {previousValue} -> {newValue}");
    }
    
    /// <summary>
    /// Fires on every peer when the synced flag flips, so death and respawn listeners run on
    /// clients too, not just the server.
    /// </summary>
    private void OnAliveStatusChanged(bool previousValue, bool newValue)
    {
        if (previousValue && !newValue)
        {
            // Player died
            OnPlayerDeath?.Invoke();
        }
        else if (!previousValue && newValue)
        {
            // Player respawned
            OnPlayerRespawn?.Invoke();
        }
    }
    
    [ClientRpc]
    private void DeathEffectClientRpc()
    {
        // Play death effect on all clients
        PlayDeathEffect();
    }
    
    /// <summary>
    /// Runs on each client; the visual child is looked up by the name "PlayerVisual", so renaming
    /// it in the prefab silently disables hiding.
    /// </summary>
    private void PlayDeathEffect()
    {
        // Spawn death effect
        if (deathEffect != null)
        {
            Instantiate(deathEffect, transform.position, Quaternion.identity);
        }
        
        // Hide player visual
        Transform visual = transform.Find("PlayerVisual");
        if (visual != null)
        {
            visual.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// The coroutine is started only by Die on the server, so the IsServer check after the wait
    /// guards against a lost server role mid-delay.
    /// </summary>
    private System.Collections.IEnumerator RespawnAfterDelay()
    {
        yield return new WaitForSeconds(respawnTime);
        
        if (!IsServer)
            yield break;
            
        // Reset health
        networkHealth.Value = maxHealth;
        
        // Respawn at a random point
        Vector3 respawnPosition = GetRespawnPosition();
        
        // Move player first
        transform.position = respawnPosition;
        
        // Then mark as alive
        isAlive.Value = true;
        
        // Update visuals on all clients
        RespawnPlayerClientRpc();
        
        // Re-enable movement
        if (playerController != null)
        {
            playerController.enabled = true;
        }
        
        // Re-enable collider
        Collider2D[] colliders = GetComponents<Collider2D>();
        foreach (Collider2D collider in colliders)
        {
            collider.enabled = true;
        }
    }
    
    /// <summary>
    /// With no SpawnPoint in the scene, the player lands at a random point in a 10 by 10 square
    /// around the origin, e.g. (3.2, -1.7, 0).
    /// </summary>
    private Vector3 GetRespawnPosition()
    {
        // Just find a random spawn point
        SpawnPoint[] spawnPoints = FindObjectsOfType<SpawnPoint>();
        
        if (spawnPoints.Length > 0)
        {
            return spawnPoints[Random.Range(0, spawnPoints.Length)].transform.position;
        }
        else
        {
            // Fallback position
            return new Vector3(
                Random.Range(-5f, 5f),
                Random.Range(-5f, 5f),
                0
            );
        }
    }
    
    [ClientRpc]
    private void RespawnPlayerClientRpc()
    {
        // Restore visuals
        Transform visual = transform.Find("PlayerVisual");
        if (visual != null)
        {
            visual.gameObject.SetActive(true);
        }
    }
    
    // Events for health changes
    public delegate void HealthChangeHandler(float newHealth, float maxHealth);
    public delegate void PlayerDeathHandler();
    public delegate void PlayerRespawnHandler();
}
