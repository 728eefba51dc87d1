/*
 * Tests that drive a hosted player ship with scripted key input and simulated time, then check its
 * physics, networked position, gun and missile projectiles, enemy damage, and player death and
 * respawn. Each test first calls Host(), then alternates key toggles with Run, Hold or Engine.Step
 * before asserting. Vector3Comparer lets position checks pass within a distance.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using Xunit;

public class ShipTests : SceneTest
{
    [Fact]
    public void ShipTurnsThrustsUpToMaxSpeedAndDriftsToAStop()
    {
        GameObject ship = Host();
        PlayerController controller = ship.GetComponent<PlayerController>();
        Rigidbody2D body = ship.GetComponent<Rigidbody2D>();

        Hold(KeyCode.D, 0.25f);
        float heading = ship.transform.eulerAngles.z;
        // Euler angles wrap into 0 to 360, so this range means a clockwise turn of 40 to 60
        // degrees.
        Assert.InRange(heading, 300f, 320f);

        Input.SetKey(KeyCode.W, true);
        Run(1f);
        Assert.True(ship.GetComponentInChildren<ParticleSystem>().isPlaying);
        Assert.True(Vector3.Angle(body.velocity, ship.transform.up) < 1f);
        Run(20f);
        Input.SetKey(KeyCode.W, false);
        // The upper bound adds 0.01 so a speed sitting exactly at maxSpeed still passes despite
        // float error.
        Assert.InRange(body.velocity.magnitude, controller.maxSpeed * 0.5f, controller.maxSpeed + 0.01f);
        Assert.Equal(ship.transform.position, Field<NetworkVariable<Vector3>>(controller, "networkPosition").Value, new Vector3Comparer(1f));

        float cruising = body.velocity.magnitude;
        Run(1f);
        Assert.False(ship.GetComponentInChildren<ParticleSystem>().isPlaying);
        // Speed must fall by more than 5% in one coasting second; a cruising speed of 10 must drop
        // below 9.5.
        Assert.True(body.velocity.magnitude < cruising * 0.95f);
    }

    [Fact]
    public void GunShotsFlyUpFromTheFirePointDamageAnEnemyAndExpire()
    {
        GameObject ship = Host();
        // Turns automatic missile fire off so the spawn counts below come only from pressed keys.
        SetField(ship.GetComponent<MissileWeapon>(), "autoFireWhenTargetAvailable", false);
        GameObject enemy = SpawnEnemy(new Vector3(0f, 6f, 0f));
        enemy.GetComponent<EnemyController>().enabled = false;
        // Both enemies share one spot, and the health check adds both, so it holds whichever one
        // the shot hits.
        EnemyController twin = SpawnEnemy(new Vector3(0f, 6f, 0f)).GetComponent<EnemyController>();
        twin.enabled = false;
        Run(0.3f);

        Input.SetKey(KeyCode.Space, true);
        Engine.Step(Frame);
        Input.SetKey(KeyCode.Space, false);
        // A single-frame press must produce exactly one shot.
        Projectile shot = Assert.Single(Spawned<Projectile>());
        Assert.Equal(new Vector3(0f, 1f, 0f), shot.transform.position, new Vector3Comparer(0.05f));
        Run(0.1f);
        Assert.True(shot.GetComponent<Rigidbody2D>().velocity.y > 19f);

        Run(0.5f);
        Assert.Equal(180f, enemy.GetComponent<EnemyController>().Health + twin.Health);
        // Unity's overloaded == reports a destroyed object as null, so this checks the shot was
        // removed after the hit.
        Assert.True(shot == null);
        Assert.DoesNotContain(Logs, line => line.Contains("is not spawned"));

        Object.Destroy(enemy);
        Object.Destroy(twin.gameObject);
        Input.SetKey(KeyCode.Space, true);
        Run(1f);
        Input.SetKey(KeyCode.Space, false);
        // With no targets left, one second of held fire yields four shots.
        Assert.Equal(4, Spawned<Projectile>().Count);
        Run(2.5f);
        // By now every shot has expired without hitting anything.
        Assert.Empty(Spawned<Projectile>());
    }

    [Fact]
    public void MissileHomesOnTheNearestEnemyOnePerFireRate()
    {
        GameObject ship = Host();
        SetField(ship.GetComponent<MissileWeapon>(), "autoFireWhenTargetAvailable", false);
        EnemyController enemy = SpawnEnemy(new Vector3(6f, 8f, 0f)).GetComponent<EnemyController>();
        enemy.enabled = false;
        EnemyController twin = SpawnEnemy(new Vector3(6f, 8f, 0f)).GetComponent<EnemyController>();
        twin.enabled = false;
        // Seen from the origin, this enemy is about 42.4 units away against 10 for the pair, so it
        // is not the nearest.
        SpawnEnemy(new Vector3(-30f, 30f, 0f)).GetComponent<EnemyController>().enabled = false;
        Run(1.5f);

        Hold(KeyCode.M, Frame);
        // A second press one frame later must not add a missile, because the fire rate has not
        // elapsed.
        Hold(KeyCode.M, Frame);
        HomingMissile missile = Assert.Single(Spawned<HomingMissile>());

        Run(3f);
        Assert.Equal(165f, enemy.Health + twin.Health);
        Assert.True(missile == null);
        Assert.DoesNotContain(Logs, line => line.Contains("is not spawned"));
    }

    [Fact]
    public void MissilesAutoFireAtAnEnemyInRangeUpToTheLiveLimit()
    {
        GameObject ship = Host();
        // At this fire rate, far more than three missiles could launch in three seconds, so the
        // count of three shows the live limit.
        SetField(ship.GetComponent<MissileWeapon>(), "fireRate", 0.1f);
        SpawnEnemy(new Vector3(0f, 45f, 0f)).GetComponent<EnemyController>().enabled = false;

        Run(0.6f);
        Assert.Single(Spawned<HomingMissile>());
        Run(2.4f);
        Assert.Equal(3, Spawned<HomingMissile>().Count);
    }

    [Fact]
    public void EnemyShotHurtsTheShipWhichDiesAndRespawnsAtASpawnPoint()
    {
        GameObject ship = Host();
        PlayerHealth health = ship.GetComponent<PlayerHealth>();
        List<float> reported = new List<float>();
        health.OnHealthChanged += (value, max) => reported.Add(value);

        GameObject shot = Object.Instantiate(Scene.EnemyShotPrefab, new Vector3(0f, 4f, 0f), Quaternion.identity);
        EnemyProjectile projectile = shot.GetComponent<EnemyProjectile>();
        // PreInitialize runs before Spawn and Initialize after it, so the shot is set up on both
        // sides of spawning.
        projectile.PreInitialize(Vector3.down);
        shot.GetComponent<NetworkObject>().Spawn();
        projectile.Initialize(Vector3.down, 10f, 30f, 3f);
        Run(1f);
        Assert.Equal(70f, health.Health);
        Assert.Equal(new List<float> { 70f }, reported);

        ((IDamageable)health).TakeDamage(80f);
        health.TakeDamage(10f);
        health.Heal(50f);
        Assert.False(health.IsAlive);
        Assert.Equal(0f, health.Health);
        Assert.False(ship.transform.Find("PlayerVisual").gameObject.activeSelf);
        Assert.False(ship.GetComponent<PlayerController>().enabled);
        Assert.False(ship.GetComponent<Collider2D>().enabled);

        Run(3.1f);
        Assert.True(health.IsAlive);
        Assert.Equal(100f, health.Health);
        // After respawn the ship must sit 4 units to either side of the vertical axis.
        Assert.Equal(4f, Mathf.Abs(ship.transform.position.x));
        Assert.True(ship.transform.Find("PlayerVisual").gameObject.activeSelf);
        Assert.True(ship.GetComponent<PlayerController>().enabled);
        Assert.True(ship.GetComponent<Collider2D>().enabled);
        health.TakeDamage(30f);
        health.Heal(50f);
        // A heal is capped at the maximum: 100 - 30 + 50 gives 100, not 120.
        Assert.Equal(100f, health.Health);
    }
}

/// <summary>
/// Vectors equal within a distance.
/// </summary>
public class Vector3Comparer : IEqualityComparer<Vector3>
{
    private readonly float m_Tolerance;

    public Vector3Comparer(float tolerance)
    {
        m_Tolerance = tolerance;
    }

    public bool Equals(Vector3 a, Vector3 b)
    {
        // The bound is inclusive, so vectors exactly the tolerance apart count as equal.
        return Vector3.Distance(a, b) <= m_Tolerance;
    }

    public int GetHashCode(Vector3 v)
    {
        // A constant hash means vectors that compare equal never get different hashes.
        return 0;
    }
}
