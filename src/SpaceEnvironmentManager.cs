/*
 * Makes sure a starfield, a celestial placer and an asteroid generator exist under this object,
 * creating a named child with each missing component in Awake. The created components run their
 * own Start-time generation afterwards. Freshly added ones have no sprites assigned, so they log
 * an error and generate nothing.
 */
using UnityEngine;

public class SpaceEnvironmentManager : MonoBehaviour
{
    [Header("Background Color")]
    public Color spaceColor = new Color(0.02f, 0.02f, 0.05f);
    public bool useSpaceColorForCamera = true;
    
    [Header("Components")]
    public StarfieldGenerator starfieldGenerator;
    public CelestialObjectPlacer celestialPlacer;
    public AsteroidFieldGenerator asteroidGenerator;
    
    private void Awake()
    {
        // Make sure we have components on start
        if (starfieldGenerator == null)
        {
            GameObject starfield = new GameObject("Starfield");
            starfield.transform.SetParent(transform);
            starfieldGenerator = starfield.AddComponent<StarfieldGenerator>();
        }
        
        if (celestialPlacer == null)
        {
            GameObject planets = new GameObject("Planets");
            planets.transform.SetParent(transform);
            celestialPlacer = planets.AddComponent<CelestialObjectPlacer>();
        }
        
        if (asteroidGenerator == null)
        {
            GameObject asteroids = new GameObject("Asteroids");
            asteroids.transform.SetParent(transform);
            asteroidGenerator = asteroids.AddComponent<AsteroidFieldGenerator>();
        }
    }
}
