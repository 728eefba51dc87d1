/*
 * Scatters asteroid sprites in clustered groups around the world origin once at startup and gives
 * each one a slow spin. Start checks that sprites exist, then GenerateAsteroidField places cluster
 * centers in a ring and assigns each asteroid to a random center. It passes each asteroid's
 * position to CreateAsteroid, which sets rotation, scale, sprite, tint and sorting order and
 * attaches an AsteroidRotator. Every CreateAsteroid call reads the sprite array, so it must be
 * non-empty before generation.
 */
using UnityEngine;

public class AsteroidFieldGenerator : MonoBehaviour
{
    [Header("Asteroid Settings")]
    public Sprite[] asteroidSprites;
    public int asteroidCount = 30;
    /// <summary>
    /// x is the smallest and y the largest uniform scale; both x and y get the same value while z
    /// scale stays 1.
    /// </summary>
    public Vector2 sizeRange = new Vector2(0.5f, 3f);
    public float fieldRadius = 50f;
    
    [Header("Cluster Settings")]
    public int clusterCount = 3;
    public float clusterRadius = 15f;
    
    private void Start()
    {
        // Returning here skips generation entirely, since CreateAsteroid indexes this array.
        if (asteroidSprites == null || asteroidSprites.Length == 0)
        {
            Debug.LogError("No asteroid sprites assigned!");
            return;
        }
        
        GenerateAsteroidField();
    }
    
    private void GenerateAsteroidField()
    {
        // Create asteroid parent
        Transform asteroids = new GameObject("Asteroid Field").transform;
        asteroids.SetParent(transform);
        
        // Generate cluster centers first
        Vector2[] clusterCenters = new Vector2[clusterCount];
        for (int i = 0; i < clusterCount; i++)
        {
            // Centers lie in a ring between 30% and 80% of fieldRadius from the world origin; with
            // the default 50 that is 15 to 40 units.
            float distance = Random.Range(fieldRadius * 0.3f, fieldRadius * 0.8f);
            float angle = Random.Range(0f, 360f) * Mathf.Deg2Rad;
            
            float x = distance * Mathf.Cos(angle);
            float y = distance * Mathf.Sin(angle);
            
            clusterCenters[i] = new Vector2(x, y);
        }
        
        // Generate asteroids
        for (int i = 0; i < asteroidCount; i++)
        {
            // Pick a random cluster for this asteroid
            int clusterIndex = Random.Range(0, clusterCount);
            Vector2 clusterCenter = clusterCenters[clusterIndex];
            
            // Generate position within the cluster
            float distance = Random.Range(0f, clusterRadius);
            float angle = Random.Range(0f, 360f) * Mathf.Deg2Rad;
            
            float x = clusterCenter.x + distance * Mathf.Cos(angle);
            float y = clusterCenter.y + distance * Mathf.Sin(angle);
            
            // Add simple z-depth for layering
            float z = Random.Range(2f, 8f); // Keep close to player for visibility
            
            // Create the asteroid
            CreateAsteroid(asteroids, new Vector3(x, y, z));
        }
    }
    
    private void CreateAsteroid(Transform parent, Vector3 position)
    {
        GameObject asteroid = new GameObject("Asteroid");
        asteroid.transform.SetParent(parent);
        // This sets the world position, so the parent's transform does not offset the computed
        // point.
        asteroid.transform.position = position;
        
        // Random rotation
        asteroid.transform.rotation = Quaternion.Euler(0f, 0f, Random.Range(0f, 360f));
        
        // Random size
        float size = Random.Range(sizeRange.x, sizeRange.y);
        asteroid.transform.localScale = new Vector3(size, size, 1f);
        
        // Add sprite renderer
        SpriteRenderer renderer = asteroid.AddComponent<SpriteRenderer>();
        renderer.sprite = asteroidSprites[Random.Range(0, asteroidSprites.Length)];
        
        // Slightly different tint for depth effect
        float grayValue = Random.Range(0.8f, 1f);
        renderer.color = new Color(grayValue, grayValue, grayValue);
        
        // Sort based on z-position for proper layering
        renderer.sortingOrder = Mathf.RoundToInt(-position.z);
        
        // Add slow rotation
        AsteroidRotator rotator = asteroid.AddComponent<AsteroidRotator>();
        // The speed is in degrees per second, applied by AsteroidRotator.
        rotator.rotationSpeed = Random.Range(1f, 5f);
    }
}

/// <summary>
/// Spins its object about the z axis each frame at rotationSpeed degrees per second, scaled by
/// frame time so the spin does not depend on frame rate.
/// </summary>
public class AsteroidRotator : MonoBehaviour
{
    public float rotationSpeed = 1f;
    
    private void Update()
    {
        transform.Rotate(0, 0, rotationSpeed * Time.deltaTime);
    }
}
