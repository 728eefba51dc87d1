using UnityEngine;

/// <summary>
/// Loops a SpriteRenderer on the same object through sprites, starting from a random frame.
/// </summary>
public class SimpleStarAnimator : MonoBehaviour
{
    // Sprites array is public so StarfieldGenerator can see it
    public Sprite[] sprites;
    public float animationSpeed = 0.2f;
    
    private SpriteRenderer spriteRenderer;
    private int currentIndex = 0;
    private float timer = 0f;
    private bool hasLoggedDebug;
    
    void Awake()
    {
        // Fetched in Awake, so the reference exists before Start and before any Invoke runs.
        spriteRenderer = GetComponent<SpriteRenderer>();
    }
    
    void Start()
    {
        // Debug to see if this component is working
        if (spriteRenderer == null) 
        {
            Debug.LogError("No SpriteRenderer found on " + gameObject.name);
            return;
        }
        
        // Check if sprites array is valid
        if (sprites == null || sprites.Length <= 1)
        {
            Debug.LogWarning($"Star animator on {gameObject.name} has insufficient sprites: {(sprites != null ? sprites.Length : 0)}");
            return;
        }
        
        // Set initial sprite
        currentIndex = Random.Range(0, sprites.Length);
        // A random start frame keeps stars from twinkling in step.
        spriteRenderer.sprite = sprites[currentIndex];
        
        // Make animation faster for debugging
        animationSpeed = Mathf.Min(animationSpeed, 0.1f);
        
        // animationSpeed is capped at 0.1 seconds just above. This overrides any larger value the
        // generator assigned.
        Debug.Log($"Star animator initialized on {gameObject.name} with {sprites.Length} sprites. First sprite: {sprites[0].name}");
        
        // Schedule a forced frame change after 0.1 seconds to make sure it's working
        Invoke("ForceFrameChange", 0.1f);
    }
    
    /// <summary>
    /// Makes a single frame step 0.1 seconds after Start. Invoke finds this method by its name
    /// string, so renaming the method silently stops the call.
    /// </summary>
    void ForceFrameChange()
    {
        if (sprites != null && sprites.Length > 1 && spriteRenderer != null)
        {
            currentIndex = (currentIndex + 1) % sprites.Length;
            spriteRenderer.sprite = sprites[currentIndex];
            Debug.Log($"Forced frame change on {gameObject.name} to sprite {currentIndex}: {sprites[currentIndex].name}");
        }
    }
    
    void Update()
    {
        if (sprites == null || sprites.Length <= 1 || spriteRenderer == null)
            return;
            
        // Force a visible change for debugging to see if Update is running
        if (!hasLoggedDebug && Time.time > 2f)
        {
            // Time.time counts from application start, so each star logs this line once, on its
            // first Update after 2 seconds.
            hasLoggedDebug = true;
            Debug.Log($"Animation check at 2s: Star {gameObject.name}, Current sprite: {spriteRenderer.sprite.name}, Index: {currentIndex}, Timer: {timer}");
        }
        
        // Update timer
        timer += Time.deltaTime;
        
        if (timer >= animationSpeed)
        {
            // Resetting to zero drops leftover time, so each frame lasts at least animationSpeed.
            timer = 0;
            
            // Simple frame change
            currentIndex = (currentIndex + 1) % sprites.Length;
            spriteRenderer.sprite = sprites[currentIndex];
        }
    }
}
