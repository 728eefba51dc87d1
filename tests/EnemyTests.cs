/*
 * Enemies are tested against a hosted ship: the state cycle from roaming to death, melee hits, the
 * distance rules behind each state change, target choice, enemy shots and facing. Several tests
 * disable the EnemyController and then call its members directly. Some members are reached through
 * strings passed to SetField, Field and Invoke, so renaming those fields or methods breaks the
 * tests only at run time.
 */
using Unity.Netcode;
using UnityEngine;
using Xunit;

public class EnemyTests : SceneTest
{
    /// <summary>
    /// Turns off the ship's missile auto-fire so that no missile changes enemy health or the count
    /// of projectiles.
    /// </summary>
    private GameObject HostWithoutMissiles()
    {
        GameObject ship = Host();
        SetField(ship.GetComponent<MissileWeapon>(), "autoFireWhenTargetAvailable", false);
        return ship;
    }

    [Fact]
    public void EnemyChasesAttacksReturnsHomeAndDies()
    {
        GameObject ship = HostWithoutMissiles();
        EnemyController enemy = SpawnEnemy(new Vector3(0f, 12f, 1f)).GetComponent<EnemyController>();

        Assert.True(RunUntil(() => Spawned<EnemyProjectile>().Count > 0, 10f));
        string log = string.Join("\n", Logs);
        Assert.Contains("Enemy state changed from Roaming to Alert", log);
        Assert.Contains("Enemy state changed from Alert to Chase", log);
        Assert.Contains("to Attack", log);
        Assert.True(Vector3.Distance(enemy.transform.position, ship.transform.position) < 8f);

        ship.transform.position = new Vector3(300f, 0f, 0f);
        Run(1f);
        Assert.Contains("Enemy state changed from Attack to Return", string.Join("\n", Logs));
        Assert.True(RunUntil(() => Logs.Contains("Enemy state changed from Return to Roaming"), 20f));

        // 50 damage leaves the health bar fill at half, so full health is 100; the further 60
        // kills, and the 10 after death must not bring a second "Enemy destroyed" log or a despawn
        // error.
        enemy.TakeDamage(50f);
        Transform fill = enemy.transform.Find("EnemyVisual/HealthBar/HealthFill");
        Assert.Equal(0.5f, fill.localScale.x, 3);
        enemy.TakeDamage(60f);
        Assert.Contains(Logs, line => line.StartsWith("Enemy state changed") && line.EndsWith("to Dead"));
        enemy.TakeDamage(10f);
        Run(2.1f);
        Assert.True(enemy == null);
        Assert.Single(Logs, line => line.StartsWith("Enemy destroyed"));
        Assert.DoesNotContain(Logs, line => line.Contains("is not spawned"));
    }

    [Fact]
    public void MeleeEnemyHitsTheShipDirectly()
    {
        GameObject ship = HostWithoutMissiles();
        GameObject enemy = SpawnEnemy(new Vector3(0f, 5f, 1f));
        EnemyController controller = enemy.GetComponent<EnemyController>();
        SetField(controller, "useProjectileAttacks", false);
        controller.SetDifficulty(2f);
        PlayerHealth health = ship.GetComponent<PlayerHealth>();

        // The ship is put 1.5 below the enemy on every step so the melee attack can reach it; at
        // difficulty 2 the first hit must take exactly 20 from 100, with no projectile spawned.
        Assert.True(RunUntil(() =>
        {
            ship.transform.position = enemy.transform.position + new Vector3(0f, -1.5f, -1f);
            return health.Health < 100f;
        }, 5f));
        Assert.Equal(80f, health.Health);
        Assert.Empty(Spawned<EnemyProjectile>());
    }

    [Theory]
    [InlineData(EnemyController.EnemyState.Roaming, 10f, 0f, 10f, EnemyController.EnemyState.Alert)]
    [InlineData(EnemyController.EnemyState.Roaming, 20f, 0f, 20f, EnemyController.EnemyState.Roaming)]
    [InlineData(EnemyController.EnemyState.Alert, 5f, 0f, 5f, EnemyController.EnemyState.Attack)]
    [InlineData(EnemyController.EnemyState.Alert, 10f, 0f, 10f, EnemyController.EnemyState.Chase)]
    [InlineData(EnemyController.EnemyState.Alert, 20f, 0f, 20f, EnemyController.EnemyState.Roaming)]
    [InlineData(EnemyController.EnemyState.Chase, 10f, 30f, 10f, EnemyController.EnemyState.Return)]
    [InlineData(EnemyController.EnemyState.Chase, 10f, 10f, 40f, EnemyController.EnemyState.Return)]
    [InlineData(EnemyController.EnemyState.Attack, 10f, 5f, 10f, EnemyController.EnemyState.Chase)]
    [InlineData(EnemyController.EnemyState.Attack, 20f, 5f, 20f, EnemyController.EnemyState.Return)]
    [InlineData(EnemyController.EnemyState.Return, 30f, 4f, 30f, EnemyController.EnemyState.Roaming)]
    [InlineData(EnemyController.EnemyState.Return, 6f, 10f, 6f, EnemyController.EnemyState.Chase)]
    [InlineData(EnemyController.EnemyState.Return, 10f, 10f, 10f, EnemyController.EnemyState.Return)]
    public void StateFollowsTheDistances(EnemyController.EnemyState from, float toPlayer, float toHome, float playerToHome, EnemyController.EnemyState expected)
    {
        HostWithoutMissiles();
        EnemyController enemy = SpawnEnemy(new Vector3(0f, 40f, 1f)).GetComponent<EnemyController>();
        // Each row sets the starting state, then passes the three distances straight to the state
        // rule. For example, Roaming turns Alert with the player at 10 but not at 20, and Alert
        // jumps to Attack at 5. Chase gives up when the enemy is 30 from home or the player is 40
        // from home. Return goes back to Chase at 6, stays at 10, and roams again at 4 from home.
        NetworkVariable<EnemyController.EnemyState> state = Field<NetworkVariable<EnemyController.EnemyState>>(enemy, "currentState");
        state.Value = from;

        Invoke(enemy, "UpdateStateBasedOnDistances", toPlayer, toHome, playerToHome);

        Assert.Equal(expected, state.Value);
    }

    [Fact]
    public void TargetingPicksTheClosestPlayerOrTheHighestThreat()
    {
        GameObject ship = HostWithoutMissiles();
        GameObject decoy = new GameObject("Decoy");
        decoy.tag = "Player";
        decoy.layer = LayerMask.NameToLayer("Player");
        decoy.AddComponent<CircleCollider2D>();
        decoy.transform.position = new Vector3(0f, 14f, 0f);
        EnemyController enemy = SpawnEnemy(new Vector3(0f, 10f, 1f)).GetComponent<EnemyController>();
        // With the controller disabled, target selection runs only when invoked here; the decoy is
        // 4 units from the enemy, so closest mode must pick it.
        enemy.enabled = false;
        Run(0.6f);

        Invoke(enemy, "UpdateTargetSelection");
        Assert.Same(decoy, enemy.GetTargetPlayer());

        SetField(enemy, "targetingMode", EnemyController.TargetingMode.HighestThreat);
        Run(3f);
        // In highest-threat mode, 5 recorded damage from the ship makes the ship the target
        // instead of the nearer decoy.
        enemy.RecordPlayerDamage(ship, 5f);
        Assert.Same(ship, enemy.GetTargetPlayer());
    }

    [Fact]
    public void EnemyShotFliesAtItsTargetIgnoresOwnerAndVisualsAndHitsOnce()
    {
        GameObject ship = HostWithoutMissiles();
        GameObject owner = SpawnEnemy(new Vector3(3f, 0f, 0f));
        owner.GetComponent<EnemyController>().enabled = false;
        GameObject visual = new GameObject("EnemyVisual");
        visual.AddComponent<CircleCollider2D>();
        // A collider named EnemyVisual sits in the shot's path and must not stop it, just as the
        // owner it starts inside must not be hurt.
        visual.transform.position = new Vector3(1.5f, 0f, 0f);

        EnemyProjectile shot = Shoot(new Vector3(3f, 0f, 0f), Vector3.left, 3f);
        shot.SetOwner(owner);
        Run(0.1f);
        Assert.True(shot.transform.position.x < 3f);
        Assert.Equal(0f, shot.transform.position.y, 3);
        Run(0.3f);
        // After 0.4 seconds the ship must have lost 10 exactly once; by 0.9 seconds the shot is
        // gone and the owner still has all 100 health.
        Assert.Equal(90f, ship.GetComponent<PlayerHealth>().Health);
        Run(0.5f);
        Assert.True(shot == null);
        Assert.Equal(100f, owner.GetComponent<EnemyController>().Health);
    }

    [Fact]
    public void EnemyShotStopsOnObstaclesAndEndsAfterItsLifetime()
    {
        HostWithoutMissiles();
        GameObject rock = new GameObject("Rock");
        rock.layer = LayerMask.NameToLayer("Obstacle");
        // A 1-by-4 box on the Obstacle layer at x 10 lies in the path of the shot fired right from
        // x 8.
        rock.AddComponent<BoxCollider2D>().size = new Vector2(1f, 4f);
        rock.transform.position = new Vector3(10f, 5f, 0f);

        EnemyProjectile blocked = Shoot(new Vector3(8f, 5f, 0f), Vector3.right, 3f);
        Run(0.2f);
        Assert.Equal(Vector2.zero, blocked.GetComponent<Rigidbody2D>().velocity);
        EnemyProjectile spent = Shoot(new Vector3(-8f, 5f, 0f), Vector3.left, 0.5f);
        Run(0.2f);
        Assert.True(blocked == null);
        Assert.True(spent != null);
        // The spent shot is 0.2 seconds old at the previous check, under its 0.5 lifetime, and 0.6
        // seconds old here, so it must be gone.
        Run(0.4f);
        Assert.True(spent == null);
    }

    [Fact]
    public void OrientationFlipsWithTheDirectionOrTurnsToFaceIt()
    {
        HostWithoutMissiles();
        GameObject enemy = SpawnEnemy(new Vector3(0f, 30f, 1f));
        enemy.GetComponent<EnemyController>().enabled = false;
        EnemyOrientation orientation = enemy.AddComponent<EnemyOrientation>();
        Rigidbody2D body = enemy.GetComponent<Rigidbody2D>();

        body.velocity = new Vector2(-2f, 0f);
        Run(0.1f);
        // Moving left flips the sprite by making localScale.x negative, and moving right turns it
        // back.
        Assert.True(enemy.transform.localScale.x < 0f);
        body.velocity = new Vector2(2f, 0.5f);
        Run(0.1f);
        Assert.True(enemy.transform.localScale.x > 0f);

        body.velocity = Vector2.zero;
        orientation.SetOrientation(Vector2.left);
        Assert.True(enemy.transform.localScale.x < 0f);

        SetField(orientation, "rotateToFaceDirection", true);
        enemy.transform.rotation = Quaternion.identity;
        // With turning on, each call turns only partway toward the direction; 60 calls reach 90
        // degrees on z, rounded to whole degrees.
        for (int i = 0; i < 60; i++)
        {
            orientation.SetOrientation(Vector2.up);
        }
        Assert.Equal(90f, enemy.transform.eulerAngles.z, 0);
    }

    private EnemyProjectile Shoot(Vector3 from, Vector3 direction, float lifetime)
    {
        GameObject shot = Object.Instantiate(Scene.EnemyShotPrefab, from, Quaternion.identity);
        EnemyProjectile projectile = shot.GetComponent<EnemyProjectile>();
        // The direction is given before the network object is spawned, and again after it together
        // with the two values of 10 and the lifetime.
        projectile.PreInitialize(direction);
        shot.GetComponent<NetworkObject>().Spawn();
        projectile.Initialize(direction, 10f, 10f, lifetime);
        return projectile;
    }
}
