/*
 * Checks how CameraFollow places the camera. Smooth mode moves part of the way each frame and
 * snaps when the gap is large; direct modes copy the target, and boundaries clamp it. Look-ahead
 * shifts it by velocity, and a camera without a target picks up the local player ship again after
 * a respawn.
 */
using UnityEngine;
using Xunit;

public class CameraTests : SceneTest
{
    [Fact]
    public void CameraFollowsSmoothlyOrDirectlySnapsAndStaysInBounds()
    {
        Scene.MenuManager.EnterLocalSpace();
        Engine.Step(Frame);
        CameraFollow follow = Scene.GameplayCamera.GetComponent<CameraFollow>();
        Transform ship = follow.target;
        Transform camera = follow.transform;
        Run(1f);
        Assert.Equal(new Vector3(0f, 0f, -9f), camera.position, new Vector3Comparer(0.001f));

        ship.position = new Vector3(2f, 0f, 1f);
        // From x 0 to a ship at x 2, one frame moves the camera only 0.5, a quarter of the gap;
        // the 20-unit gap below lands exactly instead.
        Engine.Step(Frame);
        Assert.Equal(0.5f, camera.position.x, 3);

        ship.position = new Vector3(20f, 0f, 1f);
        Engine.Step(Frame);
        Assert.Equal(20f, camera.position.x, 3);

        follow.SetFollowMode(CameraFollow.FollowMode.DirectWithZ);
        ship.position = new Vector3(21f, 4f, 1f);
        Engine.Step(Frame);
        // Camera z stays 10 behind the target: ship z 1 gives -9, and the marker at z 0 gives -10
        // below.
        Assert.Equal(new Vector3(21f, 4f, -9f), camera.position);

        follow.SetFollowMode(CameraFollow.FollowMode.Direct);
        Assert.Equal(ship.position, camera.position);

        follow.useBoundaries = true;
        Engine.Step(Frame);
        // With boundaries on, the ship at x 21 leaves the camera clamped at x 10.
        Assert.Equal(new Vector3(10f, 4f, 1f), camera.position);

        follow.useBoundaries = false;
        follow.followMode = CameraFollow.FollowMode.Smooth;
        follow.keepPlayerCentered = false;
        ship.GetComponent<Rigidbody2D>().velocity = new Vector2(10f, 0f);
        follow.ResetToTarget();
        // Smooth mode without centring leads a ship moving at 10 on x by about 1.5.
        Assert.Equal(ship.position.x + 1.5f, camera.position.x, 1);

        Transform other = new GameObject("Marker").transform;
        follow.SetTarget(other);
        follow.ResetToTarget();
        Assert.Equal(new Vector3(0f, 0f, -10f), camera.position);
    }

    [Fact]
    public void CameraWithoutATargetFindsTheLocalPlayer()
    {
        GameObject ship = Host();
        Object.Destroy(Scene.GameplayCamera.GetComponent<CameraFollow>());
        Engine.Step(Frame);
        CameraFollow follow = Scene.GameplayCamera.gameObject.AddComponent<CameraFollow>();

        Engine.Step(Frame);

        Assert.Same(ship.transform, follow.target);
        Assert.Contains("Camera found local player: " + ship.name, Logs);

        Scene.GameManager.gameplayCamera = null;
        Scene.MenuManager.ReturnToMainMenu();
        Engine.Step(Frame);
        GameObject respawned = Host();
        Run(0.5f);
        // The new component must move to the ship hosted after the return to the menu within half
        // a second.
        Assert.Same(respawned.transform, follow.target);
    }
}
