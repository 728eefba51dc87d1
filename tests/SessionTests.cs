/*
 * Tests session start-up and the server-side systems that run while hosting. It covers the host's
 * player and camera, hosting after a local game, a dedicated server, start failures, enemy waves
 * and group choice by weight and area, and the monitoring logs and GUI labels. Tests start through
 * Host or GameNetworkManager. Private state is reached through the base class's reflection
 * helpers, and spawned objects are counted with Spawned.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Unity.Netcode;
using UnityEngine;
using Xunit;

public class SessionTests : SceneTest
{
    [Fact]
    public void HostingSpawnsTheOwnedPlayerAndTheSceneEnemyManager()
    {
        GameObject ship = Host();

        NetworkManager manager = NetworkManager.Singleton;
        Assert.True(manager.IsHost && manager.IsListening);
        Assert.Equal("PlayerShip(Clone)", ship.name);
        NetworkObject player = ship.GetComponent<NetworkObject>();
        Assert.True(player.IsOwner && player.IsPlayerObject);
        // The private playerShip field must hold the same object as the session's player object.
        Assert.Same(ship, Field<GameObject>(Scene.GameManager, "playerShip"));
        Assert.Same(ship.transform, Scene.GameplayCamera.GetComponent<CameraFollow>().target);
        // A hosted game expects a camera size of 15, against 5 for the local game in MenuTests.
        Assert.Equal(15f, Scene.GameplayCamera.orthographicSize);
        Assert.True(Scene.MenuManager.mainMenuPanel.transform.parent.Find("NetworkGamePanel").gameObject.activeSelf);
        Assert.Contains(Engine.SceneObjects(), o => o.name == "DebugVisual_Game Origin");
        Assert.True(Scene.EnemyManager.IsSpawned);
    }

    [Fact]
    public void HostingAfterALocalGameSpawnsOnlyTheHostShip()
    {
        // The local ship is read while the local game runs, before returning to the menu and
        // hosting.
        Scene.MenuManager.EnterLocalSpace();
        Engine.Step(Frame);
        GameObject localShip = Field<GameObject>(Scene.GameManager, "playerShip");
        Scene.MenuManager.ReturnToMainMenu();

        GameObject ship = Host();

        // Only one spawned PlayerController may exist, so the local ship must not be carried into
        // the session.
        Assert.Single(Spawned<PlayerController>());
        Assert.True(ship.GetComponent<NetworkObject>().IsOwner);
        Assert.Same(ship.transform, Scene.GameplayCamera.GetComponent<CameraFollow>().target);
        // Unity's overloaded equality makes the destroyed local ship compare equal to null.
        Assert.True(localShip == null);
    }

    [Fact]
    public void DedicatedServerListensWithoutALocalPlayer()
    {
        Scene.GameNetworkManager.StartServer();
        Engine.Step(Frame);

        NetworkManager manager = NetworkManager.Singleton;
        Assert.True(manager.IsServer && manager.IsListening);
        Assert.False(manager.IsClient);
        // A server without a client has no player object, so no ship is spawned.
        Assert.Empty(Spawned<PlayerController>());
        // Both the main menu and the server setup panel are expected to be hidden once the server
        // runs.
        Assert.False(Scene.MenuManager.mainMenuPanel.activeSelf);
        Assert.False(Scene.MenuManager.serverSetupPanel.activeSelf);
    }

    [Fact]
    public void StartingFailsWhenThePortIsTakenOrASessionRuns()
    {
        // A TCP listener holds the test's port, and the host start is then expected to fail and
        // log a transport failure.
        TcpListener taken = new TcpListener(IPAddress.Loopback, Port);
        taken.Start();
        try
        {
            Scene.GameNetworkManager.StartHost();
            Assert.False(NetworkManager.Singleton.IsListening);
            Assert.Contains("Network transport failure!", Logs);
            Assert.True(Scene.MenuManager.mainMenuPanel.activeSelf);
        }
        finally
        {
            taken.Stop();
        }

        // With the port freed, hosting succeeds, and a client start on top of it must return false
        // and leave the host running.
        Scene.GameNetworkManager.StartHost();
        Assert.False(NetworkManager.Singleton.StartClient());
        Assert.True(NetworkManager.Singleton.IsHost);
    }

    [Fact]
    public void EnemyWavesSpawnInTheAreaAwayFromPlayersUpToTheCapAndCountDeaths()
    {
        GameObject ship = Host(withEnemies: true);
        // Automatic missile fire is turned off so the host's ship cannot destroy the enemies being
        // counted.
        SetField(ship.GetComponent<MissileWeapon>(), "autoFireWhenTargetAvailable", false);
        // Host sets the cap to 10; it is lowered to 2 here, so twelve seconds of waves must stop
        // at 2.
        Scene.EnemyManager.MaxEnemies = 2;

        Run(12f);

        List<EnemyController> enemies = Spawned<EnemyController>();
        Assert.Equal(2, enemies.Count);
        Assert.Equal(2, Scene.EnemyManager.GetActiveEnemyCount());
        Assert.Contains("Spawned Basic from group 'Raiders'", string.Join("\n", Logs));
        foreach (EnemyController enemy in enemies)
        {
            Assert.Equal(1f, enemy.transform.position.z);
            // Each enemy must spawn at z = 1 and at least 15 units from the origin, where the
            // host's ship is checked against.
            Assert.True(Vector3.Distance(enemy.transform.position, Vector3.zero) >= 15f);
        }

        enemies[0].TakeDamage(1000f);
        // The active count must drop in the same call as the fatal damage, while the object itself
        // is only expected to be destroyed within 2.5 seconds.
        Assert.Equal(1, Scene.EnemyManager.GetActiveEnemyCount());
        Run(2.5f);
        Assert.True(enemies[0] == null);
    }

    [Fact]
    public void EnemyGroupsArePickedByWeightAndOnlyWhereAnAreaAllowsThem()
    {
        Host();
        // A weight of zero and a disabled group must never be picked, even though the disabled
        // group has the largest weight.
        EnemyGroup never = new EnemyGroup { groupName = "Never", spawnWeight = 0f, enemyPrefabs = new[] { Scene.EnemyPrefab } };
        EnemyGroup off = new EnemyGroup { groupName = "Off", enabled = false, spawnWeight = 10f, enemyPrefabs = new[] { Scene.EnemyPrefab } };
        EnemyGroup always = new EnemyGroup { groupName = "Always", spawnWeight = 1f, enemyPrefabs = new[] { Scene.EnemyPrefab } };
        SetField(Scene.EnemyManager, "enemyGroups", new List<EnemyGroup> { never, off, always });
        // Fifty draws must all return the only eligible group.
        for (int i = 0; i < 50; i++)
        {
            Assert.Same(always, Invoke(Scene.EnemyManager, "GetRandomEnemyGroup"));
        }

        SetField(Scene.EnemyManager, "enemyGroups", new List<EnemyGroup> { never, off });
        // With no eligible group left, the method returns null and logs why.
        Assert.Null(Invoke(Scene.EnemyManager, "GetRandomEnemyGroup"));
        Assert.Contains("No enabled enemy groups with positive weights!", Logs);

        SpawnArea area = Object.FindObjectOfType<SpawnArea>();
        // The scene's area now admits only a group named Others, so Always has nowhere to spawn.
        area.allowAllGroups = false;
        area.allowedGroupNames.Add("Others");
        SetField(Scene.EnemyManager, "enemyGroups", new List<EnemyGroup> { always });
        Invoke(Scene.EnemyManager, "SpawnEnemy");
        Assert.Contains("No valid spawn areas found for group 'Always'", Logs);
        Assert.Empty(Spawned<EnemyController>());

        // A new 2 × 2 area centred at y = 5 covers y from 4 to 6.
        GameObject near = new GameObject("Near Area");
        near.transform.position = new Vector3(0f, 5f, 0f);
        SpawnArea allowing = near.AddComponent<SpawnArea>();
        near.GetComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
        // The area is added straight to the manager's private list, so the spawn can pick it.
        Field<List<SpawnArea>>(Scene.EnemyManager, "spawnAreas").Add(allowing);
        Invoke(Scene.EnemyManager, "SpawnEnemy");
        Vector3 spawned = Assert.Single(Spawned<EnemyController>()).transform.position;
        // The enemy must land inside the new area, with y between 4 and 6.
        Assert.InRange(spawned.y, 4f, 6f);
    }

    [Fact]
    public void MonitorsLogTheWorldAndPlayersAndHandTheLocalPlayerOn()
    {
        // One frame before hosting draws the disconnected status label.
        Engine.Step(Frame);
        Assert.Contains("Network: Disconnected", Engine.GuiLabels);
        GameObject ship = Host();
        // Two and a half seconds of frames give the periodic world and player logs time to appear.
        Run(2.5f);

        Assert.Contains(Logs, line => line.StartsWith("GameWorldContainer has "));
        Assert.Contains(Logs, line => line.StartsWith($"Player {ship.GetComponent<NetworkObject>().NetworkObjectId} position:"));
        Assert.Contains("Network: Host", Engine.GuiLabels);
        Assert.Contains(Engine.GuiLabels, label => label.StartsWith("Player "));
        Assert.Contains($"PlayerFinder: Notifying GameManager about player {ship.name}", Logs);
    }
}
