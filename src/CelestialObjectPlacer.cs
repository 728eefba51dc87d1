/*
 * Places large decorative sprites in a ring around the world origin once at startup, each drawn at
 * random from a list of templates. For each placement it picks a template and creates a child with
 * a tinted SpriteRenderer, then positions and scales it. It adds a CelestialRotator with a
 * randomized speed when the template asks for rotation. CelestialRotator then picks its spin
 * direction once in its own Start.
 */
using UnityEngine;

public class CelestialObjectPlacer : MonoBehaviour
{
    [System.Serializable]
    public class CelestialObject
    {
        public string name;
        public Sprite sprite;
        public Vector2 sizeRange = new Vector2(5f, 10f);
        public Color tint = Color.white;
        public bool rotate = true;
        public float rotationSpeed = 1f;
    }
    
    public CelestialObject[] celestialObjects;
    public int objectCount = 5;
    public float minDistance = 20f;
    public float maxDistance = 100f;
    
    private void Start()
    {
        PlaceObjects();
    }
    
    private void PlaceObjects()
    {
        if (celestialObjects == null || celestialObjects.Length == 0)
        {
            Debug.LogError("No celestial objects assigned!");
            return;
        }
        
        // Create a parent for all objects
        Transform celestialParent = new GameObject("Celestial Objects").transform;
        celestialParent.SetParent(transform);
        
        // Place the objects
        for (int i = 0; i < objectCount; i++)
        {
            // Templates are drawn with replacement, so one can appear several times and another
            // not at all.
            CelestialObject celestial = celestialObjects[Random.Range(0, celestialObjects.Length)];
            
            // A template without a sprite uses up the iteration, so fewer than objectCount objects
            // may be created.
            if (celestial.sprite == null) continue;
            
            // The loop index keeps names distinct when the same template repeats.
            GameObject obj = new GameObject(celestial.name + "_" + i);
            obj.transform.SetParent(celestialParent);
            
            // Create sprite renderer
            SpriteRenderer renderer = obj.AddComponent<SpriteRenderer>();
            renderer.sprite = celestial.sprite;
            renderer.color = celestial.tint;
            
            // Random placement
            float distance = Random.Range(minDistance, maxDistance);
            float angle = Random.Range(0f, 360f) * Mathf.Deg2Rad;
            
            float x = distance * Mathf.Cos(angle);
            float y = distance * Mathf.Sin(angle);
            float z = Random.Range(5f, 20f); // Keep them in lower depth range for visibility
            
            obj.transform.position = new Vector3(x, y, z);
            
            // Set size
            float size = Random.Range(celestial.sizeRange.x, celestial.sizeRange.y);
            obj.transform.localScale = new Vector3(size, size, 1f);
            
            // Add rotation if needed
            if (celestial.rotate)
            {
                CelestialRotator rotator = obj.AddComponent<CelestialRotator>();
                // A template speed of 2 yields 1 to 3 degrees per second.
                rotator.rotationSpeed = celestial.rotationSpeed * Random.Range(0.5f, 1.5f);
                // Start has not run yet when AddComponent returns, so this flag is in place before
                // the rotator picks its direction.
                rotator.randomDirection = true;
            }
            
            // Set sorting layer based on depth
            renderer.sortingOrder = Mathf.RoundToInt(-z);
        }
    }
}

public class CelestialRotator : MonoBehaviour
{
    public float rotationSpeed = 1f;
    public bool randomDirection = true;
    
    private float direction;
    
    private void Start()
    {
        // The sign is picked once, positive or negative with about even odds, and kept for the
        // object's lifetime; with randomDirection false the spin is always positive.
        direction = randomDirection ? (Random.value > 0.5f ? 1f : -1f) : 1f;
    }
    
    private void Update()
    {
        transform.Rotate(0, 0, rotationSpeed * direction * Time.deltaTime);
    }
}
