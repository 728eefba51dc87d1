using Unity.Netcode;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Server-authoritative shot: only the server applies damage and despawns, while clients rebuild
/// velocity from the synced direction and speed.
/// </summary>
[RequireComponent(typeof(NetworkObject))]
public class EnemyProjectile : NetworkBehaviour
{
    // Network variables
    private NetworkVariable<Vector3> networkDirection = new NetworkVariable<Vector3>(Vector3.zero);
    /// <summary>
    /// Written only on the server; clients read it when rebuilding velocity each frame.
    /// </summary>
    private NetworkVariable<float> networkSpeed = new NetworkVariable<float>(10f);
    
    // Movement properties set by server
    private float damage = 10f;
    private float lifetime = 3f;
    /// <summary>
    /// Set in OnNetworkSpawn, so lifetime counts from network spawn, not from instantiation.
    /// </summary>
    private float spawnTime;
    private GameObject owner;
    /// <summary>
    /// Once true, movement enforcement stops and further trigger hits are ignored, so a shot deals
    /// damage at most once.
    /// </summary>
    private bool hasHitSomething = false;
    
    // Adaptive targeting properties
    private Dictionary<GameObject, float> playerThreatTable = new Dictionary<GameObject, float>();
    private float lastTargetUpdateTime = 0f;
    private float targetUpdateInterval = 0.5f;
    private GameObject previousTarget;
    private float lastTargetSwitchTime = 0f;
    private float targetSwitchCooldown = 3f;
    
    // Component references
    private Rigidbody2D rb;
    [SerializeField] private SpriteRenderer spriteRenderer;
    // The generated sprite is made once and shared, so shots leave no textures behind
    private static Sprite generatedSprite;
    
    // Visual customization
    [SerializeField] private Color projectileColor = Color.yellow;
    [SerializeField] private float visualScale = 0.3f;
    [Tooltip("Optional visual prefab to replace the default bullet")]
    [SerializeField] private GameObject customVisualPrefab;
    
    // Called immediately after instantiation, BEFORE NetworkSpawn
    public void PreInitialize(Vector3 direction)
    {
        // Set up complete state before network spawn
        SetupRigidbody();
        
        // Get normalized direction
        Vector3 normalizedDir = direction.normalized;
        
        // Calculate and set initial rotation to face direction
        float angle = Mathf.Atan2(normalizedDir.y, normalizedDir.x) * Mathf.Rad2Deg - 90f;
        // The minus 90 degrees turns the sprite's up axis toward travel; for direction (1,0) atan2
        // gives 0, so the rotation is -90.
        transform.rotation = Quaternion.Euler(0, 0, angle);
        
        // Before spawn IsServer may not be true yet, so this write can be skipped; Initialize
        // writes the direction again.
        if (IsServer)
        {
            networkDirection.Value = normalizedDir;
        }
        
        // Debug output
        Debug.Log($"PreInitialize: Direction={normalizedDir}, Rotation={angle}");
    }
    
    // Called after network has initialized this object
    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        
        Debug.Log("Projectile spawned on network");
        
        // Rigidbody setup runs again here because clients never call PreInitialize.
        SetupRigidbody();
        SetupCollider();
        spawnTime = Time.time;
        SetupVisuals();
        
        // Apply movement immediately on network spawn
        if (rb != null && !hasHitSomething)
        {
            // Use values from the instantiation process or from network variables
            Vector3 direction = networkDirection.Value.sqrMagnitude > 0.01f ? 
                networkDirection.Value : Vector3.up; // Default up if nothing set
                
            // A non-positive synced speed falls back to 10 so the shot never spawns stationary.
            float speed = networkSpeed.Value > 0f ? 
                networkSpeed.Value : 10f; // Default speed if nothing set
            
            // Apply velocity directly
            rb.velocity = direction * speed;
            
            // Set rotation
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90f;
            transform.rotation = Quaternion.Euler(0, 0, angle);
            
            Debug.Log($"OnNetworkSpawn: Applied velocity {rb.velocity} and rotation {angle}");
        }
        
        // Subscribe to changes
        networkDirection.OnValueChanged += OnDirectionChanged;
        
        // If network variables are already set (which happens with pre-spawn values)
        if (networkDirection.Value.sqrMagnitude > 0.01f)
        {
            // This reapplies the velocity set above and also nudges the position one fixed step
            // forward.
            ApplyMovement(networkDirection.Value, networkSpeed.Value);
        }
        
        // Make sure we don't collide with our owner
        if (owner != null)
        {
            // SetOwner covers the case where the owner is assigned after spawn.
            DisableCollisionsWithOwner();
        }
    }
    
    // Set up the rigidbody component
    private void SetupRigidbody()
    {
        rb = GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody2D>();
        }
        
        // Configure the rigidbody for proper movement
        rb.gravityScale = 0;
        // With zero gravity and drag the speed stays at direction times speed unless a contact
        // changes it.
        rb.drag = 0;
        rb.angularDrag = 0;
        rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        rb.interpolation = RigidbodyInterpolation2D.Interpolate;
        // Rotation is set from code, so physics must not spin the body.
        rb.freezeRotation = true;
    }
    
    // Set up the collider component
    private void SetupCollider()
    {
        // Make sure we have a collider
        CircleCollider2D collider = GetComponent<CircleCollider2D>();
        if (collider == null)
        {
            collider = gameObject.AddComponent<CircleCollider2D>();
        }
        
        // Configure collider as trigger for better collision detection
        collider.radius = 0.15f;
        // As a trigger the shot passes through bodies, so hits arrive in OnTriggerEnter2D instead
        // of causing bounces.
        collider.isTrigger = true;
        
        // Disable child colliders
        foreach (Transform child in transform)
        {
            // Only the root circle collider should raise triggers; colliders on visual children
            // would fire extra hits.
            Collider2D[] childColliders = child.GetComponentsInChildren<Collider2D>();
            foreach (Collider2D col in childColliders)
            {
                col.enabled = false;
            }
        }
        
        // Set proper collision layers if available
        int projectileLayer = LayerMask.NameToLayer("Projectile");
        // NameToLayer returns -1 when the layer does not exist, and the current layer is then
        // kept.
        if (projectileLayer != -1)
        {
            gameObject.layer = projectileLayer;
        }
    }
    
    // Set up visual appearance
    private void SetupVisuals()
    {
        // Remove existing non-essential children
        if (customVisualPrefab != null)
        {
            if (spriteRenderer != null)
            {
                // The serialized default visual is removed so it is not drawn under the custom
                // prefab.
                Destroy(spriteRenderer.gameObject);
                spriteRenderer = null;
            }
            
            GameObject visualInstance = Instantiate(customVisualPrefab, transform);
            visualInstance.transform.localPosition = Vector3.zero;
            visualInstance.transform.localRotation = Quaternion.identity;
            visualInstance.transform.localScale = Vector3.one * visualScale;
            
            spriteRenderer = visualInstance.GetComponentInChildren<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                spriteRenderer.color = projectileColor;
            }
            
            Debug.Log("Using custom visual prefab for projectile");
            // This returns early, so the root scale below is not applied; the prefab instance
            // alone carries visualScale.
            return;
        }
        
        if (spriteRenderer != null)
        {
            spriteRenderer.color = projectileColor;
        }
        else
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
            if (spriteRenderer == null)
            {
                spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
                
                // Try to use a resource if available
                Sprite defaultSprite = Resources.Load<Sprite>("DefaultProjectileSprite");
                if (defaultSprite != null)
                {
                    spriteRenderer.sprite = defaultSprite;
                }
                else
                {
                    // Create a simple circular sprite
                    if (generatedSprite == null)
                    {
                        generatedSprite = CreateDefaultProjectileSprite();
                    }
                    spriteRenderer.sprite = generatedSprite;
                }
            }
            
            spriteRenderer.color = projectileColor;
        }
        
        // Root scale also shrinks the 0.15 collider radius; at scale 0.3 the world radius is
        // 0.045.
        transform.localScale = new Vector3(visualScale, visualScale, visualScale);
    }
    
    // Create a simple sprite if no other is available
    private Sprite CreateDefaultProjectileSprite()
    {
        // This creates a simple round sprite texture
        Texture2D texture = new Texture2D(64, 64);
        Color[] colors = new Color[64 * 64];
        
        for (int i = 0; i < colors.Length; i++)
        {
            int x = i % 64 - 32;
            int y = i / 64 - 32;
            // This is the squared distance from the centre pixel and is compared against 32
            // squared.
            float distance = x*x + y*y;
            
            if (distance <= 32*32) // Circular shape
            {
                // Alpha fades from 1 at the centre to 0 at the edge; at distance squared 512 it is
                // 1 - 512/1024 = 0.5.
                float gradient = 1.0f - (distance / (32*32));
                colors[i] = new Color(1, 1, 1, gradient);
            }
            else
            {
                colors[i] = Color.clear;
            }
        }
        
        texture.SetPixels(colors);
        texture.Apply();
        // 64 pixels per unit makes the sprite exactly one world unit wide before scaling.
        return Sprite.Create(texture, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f), 64);
    }
    
    // Make sure we don't collide with the enemy that fired us
    private void DisableCollisionsWithOwner()
    {
        if (owner == null) return;
        
        // Get all colliders
        Collider2D[] ownerColliders = owner.GetComponentsInChildren<Collider2D>();
        Collider2D[] projectileColliders = GetComponentsInChildren<Collider2D>();
        
        // Ignore collisions between them
        foreach (Collider2D projCol in projectileColliders)
        {
            foreach (Collider2D ownerCol in ownerColliders)
            {
                // The ignore pairs are set per collider, so colliders added to either object later
                // are not covered.
                Physics2D.IgnoreCollision(projCol, ownerCol, true);
            }
        }
    }
    
    private void Update()
    {
        // Check lifetime
        if (Time.time - spawnTime >= lifetime)
        {
            // On clients this returns without doing anything, and the server despawn removes the
            // object.
            DestroyProjectile();
            return;
        }
        
        // Only update movement on clients if not already handled by rigidbody
        if (!IsServer && rb != null && !hasHitSomething)
        {
            if (networkDirection.Value.sqrMagnitude > 0.01f)
            {
                // The product is zero if the speed has not synced yet, even though the direction
                // has.
                rb.velocity = networkDirection.Value * networkSpeed.Value;
            }
        }
        
        // Debug.DrawRay helps verify velocity direction
        Debug.DrawRay(transform.position, rb.velocity.normalized * 2f, Color.red);
    }
    
    private void FixedUpdate()
    {
        // Ensure continuous movement after physics updates
        if (rb != null && !hasHitSomething)
        {
            // Direct velocity assignment ensures movement isn't lost
            Vector2 velocity = networkDirection.Value * networkSpeed.Value;
            // The threshold skips the zero-vector start before direction and speed sync.
            if (velocity.sqrMagnitude > 0.01f)
            {
                // Force direct velocity assignment every frame
                rb.velocity = velocity;
                
                // Keep consistent rotation (face travel direction)
                transform.up = velocity.normalized;
                
                // Debug output for tracking
                if (Time.frameCount % 30 == 0) // Limit logging
                {
                    // This is throttled to frames divisible by 30, because FixedUpdate can run
                    // several times a frame.
                    Debug.Log($"Maintaining projectile velocity: {rb.velocity}, Direction: {networkDirection.Value}");
                }
            }
        }
    }
    
    // Called from server to initialize the projectile
    public void Initialize(Vector3 direction, float speed, float damageAmount, float projectileLifetime)
    {
        Debug.Log($"Initializing projectile: Direction={direction}, Speed={speed}, Damage={damageAmount}, Lifetime={projectileLifetime}");
        
        damage = damageAmount;
        lifetime = projectileLifetime;
        
        // Normalize the direction
        Vector3 normalizedDirection = direction.normalized;
        
        // Set velocity immediately
        if (rb != null)
        {
            // Force a direct velocity
            rb.velocity = normalizedDirection * speed;
            
            // Apply a physical push by also adding force (helps with physics engine)
            rb.AddForce(normalizedDirection * speed * 10f, ForceMode2D.Impulse);
            
            Debug.Log($"FORCED velocity to {rb.velocity}");
        }
        
        // Set rotation to face movement direction
        transform.up = normalizedDirection;
        
        // Update network variables
        if (IsServer)
        {
            // These writes trigger OnDirectionChanged on clients, and the handler reapplies
            // movement there.
            networkDirection.Value = normalizedDirection;
            networkSpeed.Value = speed;
            Debug.Log($"Server set network variables: Dir={networkDirection.Value}, Speed={networkSpeed.Value}");
        }
    }
    
    // Set the owner of this projectile to avoid self-collisions
    public void SetOwner(GameObject ownerObject)
    {
        owner = ownerObject;
        
        // If already spawned, update collision ignore
        if (IsSpawned && owner != null)
        {
            DisableCollisionsWithOwner();
        }
    }
    
    private void OnTriggerEnter2D(Collider2D other)
    {
        // Clients return here, so damage and despawn are decided only on the server.
        if (!IsServer || hasHitSomething)
            return;
        
        // Ignore collisions with everything that isn't a player or environment
        string[] visualsToIgnore = new string[] { "SimpleVisual", "Enemy Spawn Area", "EnemyVisual", "HealthBar", "Visual", "HP" };
        // The match is by substring, so any object whose name contains one of these words is
        // skipped, including players with such names.
        foreach (var visualName in visualsToIgnore)
        {
            if (other.gameObject.name.Contains(visualName))
            {
                Debug.Log($"Ignoring collision with: {other.gameObject.name}");
                return;
            }
        }
        
        // Don't hit our owner
        if (owner != null && (other.gameObject == owner || other.transform.IsChildOf(owner.transform)))
        {
            Debug.Log($"Ignoring collision with owner or owner's child: {other.gameObject.name}");
            return;
        }
        
        Debug.Log($"Projectile collided with: {other.gameObject.name} (Tag: {other.gameObject.tag}, Layer: {LayerMask.LayerToName(other.gameObject.layer)})");
        
        // Only hit players
        if (other.CompareTag("Player"))
        {
            Debug.Log("Hit player!");
            
            // Try to find the PlayerHealth component on player
            PlayerHealth playerHealth = other.GetComponent<PlayerHealth>();
            if (playerHealth != null)
            {
                Debug.Log($"Dealing {damage} damage to player");
                playerHealth.TakeDamage(damage);
                // The flag is set only when damage is actually applied; a Player without
                // PlayerHealth lets the shot fly on.
                hasHitSomething = true;
                
                // Client visual feedback before destroying
                HitEffectClientRpc();
                
                // Mark as network destroyed
                StartCoroutine(DelayedDestroy(0.1f));
            }
            else
            {
                Debug.Log("Player doesn't have PlayerHealth component");
            }
        }
        else if (other.gameObject.layer == LayerMask.NameToLayer("Obstacle") || other.gameObject.layer == LayerMask.NameToLayer("Ground"))
        {
            Debug.Log($"Hit environment on layer: {LayerMask.LayerToName(other.gameObject.layer)}");
            // Hit environment
            hasHitSomething = true;
            HitEffectClientRpc();
            // The 0.1 second delay gives the hit-effect RPC time to reach clients before the
            // despawn.
            StartCoroutine(DelayedDestroy(0.1f));
        }
    }
    
    private System.Collections.IEnumerator DelayedDestroy(float delay)
    {
        // Wait for specified time
        yield return new WaitForSeconds(delay);
        
        // Destroy the projectile
        DestroyProjectile();
    }
    
    // Visual feedback on hit
    [ClientRpc]
    private void HitEffectClientRpc()
    {
        // The RPC can run during shutdown, so it does nothing once the network has stopped
        // listening.
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;
            
        // Clients learn of the hit here, so Update and FixedUpdate stop restoring the velocity
        hasHitSomething = true;
        
        // Flash white briefly
        if (rb != null)
        {
            // Stop movement immediately
            rb.velocity = Vector2.zero;
        }
            
        if (spriteRenderer != null)
        {
            spriteRenderer.color = Color.white;
        }
    }
    
    // Handle network variable changes
    private void OnDirectionChanged(Vector3 oldValue, Vector3 newValue)
    {
        if (newValue.sqrMagnitude > 0.01f)
        {
            ApplyMovement(newValue, networkSpeed.Value);
        }
    }
    
    // Apply movement based on direction and speed
    private void ApplyMovement(Vector3 direction, float speed)
    {
        // Apply velocity to rigidbody with stronger enforcement
        if (rb != null && !hasHitSomething)
        {
            Vector2 velocity = direction * speed;
            rb.velocity = velocity;
            
            Debug.Log($"Setting projectile velocity to: {velocity} (magnitude: {velocity.magnitude})");
            
            // Apply a direct position correction as fallback
            rb.MovePosition(rb.position + velocity * Time.fixedDeltaTime);
        }
        
        // Set rotation to face movement direction
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90f;
        transform.rotation = Quaternion.Euler(0, 0, angle);
    }
    
    // Clean up on destroy
    private void DestroyProjectile()
    {
        if (!IsServer)
            return;
        
        // Make sure we dispose network resources properly
        NetworkObject netObj = GetComponent<NetworkObject>();
        // A spawned object must be despawned through the network so clients remove it too;
        // otherwise it is destroyed only locally.
        if (netObj != null && netObj.IsSpawned)
        {
            netObj.Despawn();
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    private void OnDestroy()
    {
        // Unsubscribe to avoid memory leaks
        if (IsSpawned)
        {
            // The subscription is made only in OnNetworkSpawn, so the handler is removed only when
            // the object is spawned.
            networkDirection.OnValueChanged -= OnDirectionChanged;
        }
    }
}
