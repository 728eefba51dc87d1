using Unity.Netcode;
using UnityEngine;
using Xunit;

public class MenuTests : SceneTest
{
    [Fact]
    public void LocalGameSpawnsTheShipAtTheSpawnPointAndFollowsIt()
    {
        Scene.GameManager.spawnPoint.position = new Vector3(2f, 3f, 7f);

        Scene.MenuManager.EnterLocalSpace();
        Engine.Step(Frame);

        Assert.True(Scene.WorldContainer.activeSelf);
        Assert.False(Scene.MenuManager.mainMenuPanel.activeSelf);
        Assert.True(Scene.MenuManager.localGamePanel.activeSelf);
        GameObject ship = GameObject.FindWithTag("Player");
        Assert.Equal("PlayerShip(Clone)", ship.name);
        Assert.Equal(new Vector3(2f, 3f, 1f), ship.transform.position);
        Assert.False(Scene.MenuCamera.gameObject.activeSelf);
        Assert.True(Scene.GameplayCamera.gameObject.activeSelf);
        Assert.Equal(5f, Scene.GameplayCamera.orthographicSize);
        Assert.Same(ship.transform, Scene.GameplayCamera.GetComponent<CameraFollow>().target);
        Assert.False(NetworkManager.Singleton.IsListening);
    }
}
