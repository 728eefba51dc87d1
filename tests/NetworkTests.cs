/*
 * Tests networked play across processes and within one scene: joining a host, a remote join seen
 * from the host, failed joins, LAN discovery and timeout, remote ship smoothing and rotation, and
 * debug labels facing the camera. Tests with a second program start it through GameProcess, drive
 * it with stdin commands and read its stdout. Waits on such a peer use RunUntil in real time,
 * because the other process runs on the wall clock and not on stepped frames. The remaining tests
 * step the local engine only.
 */
using System;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class NetworkTests : SceneTest
{
    [Fact]
    public void JoiningAHostInAnotherProcessSpawnsAndFollowsTheOwnShip()
    {
        using GameProcess host = new GameProcess(Port);
        host.Send("call GameNetworkManager.StartHost");
        // The host's own client gets id 0, so this line shows the other process is hosting before
        // the join starts.
        Assert.True(host.WaitFor("Client connected: 0", 30f));
        Scene.MenuManager.ShowJoinServerPanel();
        Engine.Step(Frame);
        Transform panel = Scene.MenuManager.joinServerPanel.transform;
        TMP_InputField address = panel.Find("IPAddressInput").GetComponent<TMP_InputField>();
        TMP_InputField port = panel.Find("PortInput").GetComponent<TMP_InputField>();
        Button connect = panel.Find("ConnectButton").GetComponent<Button>();
        TextMeshProUGUI status = panel.Find("StatusText").GetComponent<TextMeshProUGUI>();

        // An address of only whitespace is expected to be rejected before the port is checked.
        address.text = " ";
        connect.onClick.Invoke();
        Assert.Equal("Please enter a valid IP address", status.text);
        address.text = "127.0.0.1";
        // 70000 is above 65535, the largest port a ushort can hold, so it must be refused.
        port.text = "70000";
        connect.onClick.Invoke();
        Assert.Equal("Please enter a valid port number", status.text);
        port.text = Port.ToString();
        connect.onClick.Invoke();
        Assert.Equal("Connecting...", status.text);

        // The null-conditional covers the frames before LocalClient exists; the join only finishes
        // after network round trips.
        Assert.True(RunUntil(() => NetworkManager.Singleton.LocalClient?.PlayerObject != null, 10f, realTime: true));
        NetworkObject ship = NetworkManager.Singleton.LocalClient.PlayerObject;
        // The remote host holds id 0, so this process, as the first joining client, is given id 1.
        Assert.Equal(1ul, NetworkManager.Singleton.LocalClientId);
        Assert.True(ship.IsOwner && !NetworkManager.Singleton.IsServer);
        Assert.Same(ship.transform, Scene.GameplayCamera.GetComponent<CameraFollow>().target);
        Assert.True(panel.parent.Find("NetworkGamePanel").gameObject.activeSelf);
        Assert.True(host.WaitFor("Client connected: 1", 5f));

        Scene.GameNetworkManager.Disconnect();
        Assert.True(host.WaitFor("Client disconnected: 1", 5f));
    }

    [Fact]
    public void ARemoteJoinLeavesTheHostsGameAsItIs()
    {
        Host();
        // The log counts are taken after hosting, so the later comparisons only see lines the
        // remote join would add.
        Predicate<string> start = line => line == "GameManager: Starting networked game...";
        Predicate<string> marker = line => line.StartsWith("Created debug visual");
        int starts = Logs.FindAll(start).Count;
        int markers = Logs.FindAll(marker).Count;

        using GameProcess client = new GameProcess(Port);
        client.Send("call MenuManager.JoinServer");
        Assert.True(RunUntil(() => Logs.Exists(line => line.StartsWith("Client connected: 1")), 30f, realTime: true));
        // Half a second of extra frames gives any late reaction to the join time to be logged
        // before the counts are compared.
        Run(0.5f);

        Assert.Equal(starts, Logs.FindAll(start).Count);
        Assert.Equal(markers, Logs.FindAll(marker).Count);
        Assert.True(Scene.MenuManager.joinServerPanel.transform.parent.Find("NetworkGamePanel").gameObject.activeSelf);
    }

    [Fact]
    public void JoiningWhereNoHostAnswersEndsInTheMainMenu()
    {
        // Nothing hosts on this test's Port, so the join is expected to fail and return to the
        // main menu.
        Scene.MenuManager.JoinServer();
        Assert.False(Scene.MenuManager.mainMenuPanel.activeSelf);

        Assert.True(RunUntil(() => Scene.MenuManager.mainMenuPanel.activeSelf, 10f, realTime: true));
        Assert.False(NetworkManager.Singleton.IsListening);
        Assert.False(Scene.GameManager.gameActive);

        Scene.MenuManager.ShowJoinServerPanel();
        Engine.Step(Frame);
        Transform panel = Scene.MenuManager.joinServerPanel.transform;
        // FreePort releases the port before returning, so nothing listens there and the connection
        // attempt has no host to answer.
        ushort closed = FreePort();
        panel.Find("PortInput").GetComponent<TMP_InputField>().text = closed.ToString();
        panel.Find("ConnectButton").GetComponent<Button>().onClick.Invoke();
        // The port typed into the panel is expected to reach the transport's connection data as
        // soon as Connect is clicked.
        Assert.Equal(closed, Scene.Transport.ConnectionData.Port);
        Assert.True(RunUntil(() => Scene.MenuManager.mainMenuPanel.activeSelf, 10f, realTime: true));
        Assert.False(NetworkManager.Singleton.IsListening);
    }

    [Fact]
    public void DiscoveryFindsTheAdvertisingHostAndConnectsToIt()
    {
        using GameProcess host = new GameProcess(Port);
        host.Send("call GameNetworkManager.StartHost");
        host.Send("call NetworkDiscovery.StartAdvertising");
        Assert.True(host.WaitFor("Started server advertising", 30f));

        Scene.Discovery.StartDiscovery();
        Assert.True(RunUntil(() => Scene.Discovery.DiscoveredServers.Count > 0, 10f, realTime: true));
        NetworkDiscovery.DiscoveredServer server = Scene.Discovery.DiscoveredServers[0];
        // Both processes run on one machine, so the host is found on the loopback address.
        Assert.Equal("127.0.0.1", server.ipAddress);
        Assert.Equal(Port, server.port);
        // The only player is the host's own client.
        Assert.Equal(1, server.playerCount);
        Assert.Equal(Environment.MachineName, server.serverName);

        Scene.Discovery.ConnectToDiscoveredServer(server);
        Assert.True(RunUntil(() => NetworkManager.Singleton.LocalClient?.PlayerObject != null, 10f, realTime: true));
        Assert.Equal(1ul, NetworkManager.Singleton.LocalClientId);
    }

    [Fact]
    public void DiscoveredServerIsDroppedFiveSecondsAfterItStopsAnswering()
    {
        Host();
        // A fresh broadcast port keeps this advertiser and finder apart from any other discovery
        // traffic.
        int broadcastPort = FreePort();
        SetField(Scene.Discovery, "m_broadcastPort", broadcastPort);
        Scene.Discovery.StartAdvertising();
        NetworkDiscovery finder = new GameObject("Finder").AddComponent<NetworkDiscovery>();
        // The finder is a second NetworkDiscovery in the same scene, aimed at loopback, so it can
        // hear the scene's own advertiser.
        SetField(finder, "m_broadcastAddress", "127.0.0.1");
        SetField(finder, "m_broadcastPort", broadcastPort);
        finder.StartDiscovery();
        Assert.True(RunUntil(() => finder.DiscoveredServers.Count == 1, 10f, realTime: true));

        Scene.Discovery.StopAdvertising();
        // Stepped time is measured from the end of advertising: the entry must still be listed
        // after 4.5 seconds and gone by 5.5.
        Run(4.5f);
        Assert.Single(finder.DiscoveredServers);
        Run(1f);
        Assert.Empty(finder.DiscoveredServers);
    }

    [Fact]
    public void RemoteCopyEasesTowardUpdatesExtrapolatesAndJumpsWhenFar()
    {
        GameObject copy = new GameObject("RemoteShip");
        NetworkPositionInterpolator interpolator = copy.AddComponent<NetworkPositionInterpolator>();
        // Prediction is off at first, so only easing toward the update is checked.
        interpolator.usePrediction = false;
        Engine.Step(Frame);

        interpolator.OnNetworkUpdate(new Vector3(2f, 0f, 0f), Quaternion.Euler(0f, 0f, 90f));
        Engine.Step(Frame);
        // From x = 0 toward 2, one frame must move the copy partway, between 0.2 and 0.5, and not
        // all the way.
        Assert.InRange(copy.transform.position.x, 0.2f, 0.5f);
        Run(1f);
        // After a second of frames the copy has settled at x = 2 to two decimals and turned to 90
        // degrees about z.
        Assert.Equal(2f, copy.transform.position.x, 2);
        Assert.Equal(90f, copy.transform.eulerAngles.z, 0);

        interpolator.usePrediction = true;
        interpolator.OnNetworkUpdate(new Vector3(2f, 0f, 0f), Quaternion.identity);
        Run(0.5f);
        // Two updates half a second apart advance x by one unit, from 2 to 3.
        interpolator.OnNetworkUpdate(new Vector3(3f, 0f, 0f), Quaternion.identity);
        Run(0.5f);
        // With prediction on, half a second after the update at x = 3 the copy is expected past
        // 3.5, beyond the last reported point.
        Assert.True(copy.transform.position.x > 3.5f);
        Run(2f);
        // Two more seconds later it is expected to have settled near x = 4, within 0.1.
        Assert.InRange(copy.transform.position.x, 3.9f, 4.1f);

        interpolator.OnNetworkUpdate(new Vector3(20f, 5f, 0f), Quaternion.identity);
        // No frame is stepped, so a far update, here about 17 units away, must move the transform
        // immediately.
        Assert.Equal(new Vector3(20f, 5f, 0f), copy.transform.position);
    }

    [Fact]
    public void RemoteShipTurnsAllTheWayToTheReceivedRotation()
    {
        GameObject copy = UnityEngine.Object.Instantiate(Scene.PlayerShipPrefab);
        PlayerController controller = copy.GetComponent<PlayerController>();
        // Both private methods are called by reflection; the rigidbody is set up first, before any
        // rotation is received.
        Invoke(controller, "InitializeRigidbody");
        Engine.Step(Frame);

        // The old value is identity and the new one is 90 degrees about z; after one second of
        // frames the ship must face the full 90.
        Invoke(controller, "OnRotationChanged", Quaternion.identity, Quaternion.Euler(0f, 0f, 90f));
        Run(1f);

        Assert.Equal(90f, copy.transform.eulerAngles.z, 0);
    }

    [Fact]
    public void DebugLabelsFaceTheMainCamera()
    {
        Host();
        // A tenth of a second of frames lets each label orient itself after the host session
        // starts.
        Run(0.1f);

        Billboard[] labels = UnityEngine.Object.FindObjectsOfType<Billboard>();
        Assert.NotEmpty(labels);
        foreach (Billboard label in labels)
        {
            Vector3 toCamera = Camera.main.transform.position - label.transform.position;
            // Each label's forward axis must point within half a degree of the direction to the
            // main camera.
            Assert.True(Vector3.Angle(label.transform.forward, toCamera) < 0.5f);
        }
    }
}
