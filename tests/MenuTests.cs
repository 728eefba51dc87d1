/*
 * Tests the main menu's local game and its routes back to the menu, each on a freshly built scene.
 * The first test enters a local game and checks that the world and panels switch over, and that
 * the ship is spawned and followed by the gameplay camera with no network session. The second test
 * leaves a hosted session, a local game and a direct host-then-disconnect, and checks that each
 * lands back in the main menu. It ends by checking that exit requests quit.
 */
using Unity.Netcode;
using UnityEngine;
using Xunit;

public class MenuTests : SceneTest
{
    [Fact]
    public void LocalGameSpawnsTheShipAtTheSpawnPointAndFollowsIt()
    {
        // The spawn point's z of 7 is expected to be replaced by 1 on the ship, while x and y are
        // kept.
        Scene.GameManager.spawnPoint.position = new Vector3(2f, 3f, 7f);

        Scene.MenuManager.EnterLocalSpace();
        // One stepped frame lets the spawned ship and the camera settle before the checks.
        Engine.Step(Frame);

        Assert.True(Scene.WorldContainer.activeSelf);
        Assert.False(Scene.MenuManager.mainMenuPanel.activeSelf);
        Assert.True(Scene.MenuManager.localGamePanel.activeSelf);
        GameObject ship = GameObject.FindWithTag("Player");
        Assert.Equal("PlayerShip(Clone)", ship.name);
        Assert.Equal(new Vector3(2f, 3f, 1f), ship.transform.position);
        Assert.False(Scene.MenuCamera.gameObject.activeSelf);
        Assert.True(Scene.GameplayCamera.gameObject.activeSelf);
        // A local game expects a camera size of 5, while a hosted game in SessionTests expects 15.
        Assert.Equal(5f, Scene.GameplayCamera.orthographicSize);
        Assert.Same(ship.transform, Scene.GameplayCamera.GetComponent<CameraFollow>().target);
        Assert.False(NetworkManager.Singleton.IsListening);
    }

    [Fact]
    public void ReturningToTheMenuEndsTheSessionOrLocalGameAndExitQuits()
    {
        GameObject ship = Host();

        Scene.MenuManager.ReturnToMainMenu();
        Engine.Step(Frame);
        Assert.False(NetworkManager.Singleton.IsListening);
        Assert.False(Scene.GameManager.gameActive);
        Assert.False(Scene.WorldContainer.activeSelf);
        Assert.True(Scene.MenuManager.mainMenuPanel.activeSelf);
        Assert.False(Scene.MenuManager.serverSetupPanel.activeSelf);
        // Unity's overloaded equality makes a destroyed object compare equal to null, so this
        // passes once the host's ship has been destroyed.
        Assert.True(ship == null);

        Scene.MenuManager.EnterLocalSpace();
        // The return comes right after entering, with no frame stepped between the two calls.
        Scene.MenuManager.ReturnToMainMenu();
        Assert.False(Scene.GameManager.gameActive);
        Assert.False(Scene.MenuManager.localGamePanel.activeSelf);

        Scene.GameNetworkManager.StartHost();
        // Disconnecting alone, without the menu's return call, is expected to bring back the main
        // menu.
        Scene.GameNetworkManager.Disconnect();
        Assert.False(NetworkManager.Singleton.IsListening);
        Assert.True(Scene.MenuManager.mainMenuPanel.activeSelf);

        Scene.MenuManager.ExitGame();
        Assert.True(Engine.QuitRequested);
    }
}
