using UnityEngine;

/// <summary>
/// Fills a width by height rectangle centred on this object with starCount sprite stars, optionally
/// animated.
/// </summary>
public class StarfieldGenerator : MonoBehaviour
{
    [Header("Star Sprites")]
    [Tooltip("Add your star sprite textures here. If multiple sprites, they'll be used for animation frames")]
    public Sprite[] starSprites;
    
    [Header("Starfield Settings")]
    public int starCount = 500;
    public float minStarSize = 0.1f;
    public float maxStarSize = 0.5f;
    /// <summary>
    /// One colour is picked uniformly for each star. The array needs at least one entry.
    /// </summary>
    public Color[] starColors = new Color[] { 
        new Color(0.5f, 0.5f, 1f),     // Blue
        new Color(1f, 1f, 1f),         // White
        new Color(1f, 0.8f, 0.8f),     // Red
        new Color(0.8f, 0.8f, 1f)      // Light Blue
    };

    [Header("Star Animation")]
    [Tooltip("If true and you have multiple sprites, stars will animate through them as frames")]
    public bool animateStars = true;
    
    [Tooltip("Seconds between animation frames")]
    public float minAnimationSpeed = 0.2f;
    public float maxAnimationSpeed = 0.5f;

    [Header("Space Dimensions")]
    public float width = 100f;
    public float height = 100f;
    
    [Header("Z-Depth Settings")]
    [Tooltip("Keep stars between 0-1 on Z axis")]
    public float minZDepth = 0f;
    public float maxZDepth = 1f;
    
    private void Start()
    {
        if (starSprites == null || starSprites.Length == 0)
        {
            Debug.LogError("No star sprites assigned! Please add your sprites in the inspector.");
            return;
        }
        
        Debug.Log($"Generating starfield with {starCount} stars around position {transform.position}");
        GenerateStars();
    }
    
    private void GenerateStars()
    {
        // Place stars adjacent to the parent object
        Transform starsParent = new GameObject("Stars").transform;
        starsParent.SetParent(transform);
        // A zero offset keeps the field centred on this object.
        starsParent.localPosition = Vector3.zero;
        
        for (int i = 0; i < starCount; i++)
        {
            GameObject star = new GameObject($"Star_{i}");
            star.transform.SetParent(starsParent);
            
            // Add sprite renderer
            SpriteRenderer renderer = star.AddComponent<SpriteRenderer>();
            
            // Position with z-depth in the valid range
            PositionStar(star, renderer);
            
            // Add animation if multiple sprites AND animateStars is enabled
            if (animateStars && starSprites.Length > 1)
            {
                SimpleStarAnimator starAnimator = star.AddComponent<SimpleStarAnimator>();
                // Each star gets its own array, so later changes to starSprites do not reach
                // animators that are already running.
                starAnimator.sprites = new Sprite[starSprites.Length];
                System.Array.Copy(starSprites, starAnimator.sprites, starSprites.Length);
                // Seconds per frame. SimpleStarAnimator lowers any value above 0.1 to 0.1 in its
                // Start.
                starAnimator.animationSpeed = Random.Range(minAnimationSpeed, maxAnimationSpeed);
            }
        }
        
        Debug.Log($"Generated {starCount} stars around {transform.position}");
    }
    
    /// <summary>
    /// Picks the sprite, colour, position, size and sort order. For animated stars, the animator
    /// later replaces this sprite with its own random start frame.
    /// </summary>
    private void PositionStar(GameObject star, SpriteRenderer renderer)
    {
        // Set sprite
        renderer.sprite = starSprites[Random.Range(0, starSprites.Length)];
        
        // Set color with slight variation
        renderer.color = starColors[Random.Range(0, starColors.Length)];
        
        // Random position in the plane (x,y) within the specified dimensions
        float x = Random.Range(-width/2, width/2);
        // The range is centred on zero. For example, a width of 100 gives -50 to 50.
        float y = Random.Range(-height/2, height/2);
        
        // Ensure z stays between 0-1 for the star wars effect
        float z = Random.Range(minZDepth, maxZDepth);
        
        // Set position with valid z value
        star.transform.localPosition = new Vector3(x, y, z);
        
        // Random size
        float size = Random.Range(minStarSize, maxStarSize);
        // With z in 0 to 1, the sortingOrder below runs from 0 to -100. The factor of 100 spreads
        // that small depth range across distinct sort orders.
        star.transform.localScale = new Vector3(size, size, 1f);
        
        // Set sorting layer based on distance (closer stars in front)
        renderer.sortingOrder = Mathf.RoundToInt(-z * 100);
    }
}
