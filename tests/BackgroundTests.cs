/*
 * Entering local space must fill the environment with stars, asteroids and celestial objects that
 * match their generators' settings and that animate and turn over time. A bare
 * SpaceEnvironmentManager with no sprites must log one error for each of its three generators and
 * still end up with three children.
 */
using UnityEngine;
using Xunit;

public class BackgroundTests : SceneTest
{
    [Fact]
    public void WorldGeneratesStarsAsteroidsAndCelestialObjectsThatMove()
    {
        Scene.MenuManager.EnterLocalSpace();
        Engine.Step(Frame);

        StarfieldGenerator generator = Scene.Environment.starfieldGenerator;
        Transform stars = generator.transform.Find("Stars");
        Assert.Equal(generator.starCount, stars.childCount);
        SpriteRenderer star = stars.GetChild(0).GetComponent<SpriteRenderer>();
        Assert.Contains(star.color, generator.starColors);
        Assert.InRange(star.transform.localScale.x, generator.minStarSize, generator.maxStarSize);
        // The star's order comes from its local depth scaled by 100, so a star at local z -0.37
        // needs sortingOrder 37; the asteroid check below uses world z unscaled, so z -4.6 gives
        // 5.
        Assert.Equal(Mathf.RoundToInt(-star.transform.localPosition.z * 100), star.sortingOrder);

        Transform asteroids = Scene.Environment.asteroidGenerator.transform.Find("Asteroid Field");
        Assert.Equal(12, asteroids.childCount);
        Transform asteroid = asteroids.GetChild(0);
        Assert.Equal(Mathf.RoundToInt(-asteroid.position.z), asteroid.GetComponent<SpriteRenderer>().sortingOrder);
        Assert.Equal(5, Scene.Environment.celestialPlacer.transform.Find("Celestial Objects").childCount);

        // Half a second later the star must show another sprite and the asteroid another z angle.
        Sprite frame = star.sprite;
        float angle = asteroid.eulerAngles.z;
        Run(0.5f);
        Assert.NotEqual(frame, star.sprite);
        Assert.NotEqual(angle, asteroid.eulerAngles.z);
    }

    [Fact]
    public void GeneratorsWithoutSpritesLogTheirErrors()
    {
        GameObject empty = new GameObject("EmptySpace");
        empty.AddComponent<SpaceEnvironmentManager>();
        Engine.Step(Frame);

        Assert.Contains("No star sprites assigned! Please add your sprites in the inspector.", Logs);
        Assert.Contains("No asteroid sprites assigned!", Logs);
        Assert.Contains("No celestial objects assigned!", Logs);
        Assert.Equal(3, empty.transform.childCount);
    }
}
