/*
 * Shared base for the scene tests. Each test instance gets its own PlayerPrefs file and a free
 * port, then builds the scene in a reset engine with a fixed random seed. While the scene is
 * built, every log message is collected into Logs. Helpers step frames for a fixed time or until a
 * condition holds. Others start a hosted session, spawn network objects and reach private fields
 * and methods by reflection. GameProcess runs the same program as a separate dotnet process for
 * peer tests. Dispose resets the engine and deletes the prefs file; xunit's parallelization is
 * disabled, so only one test uses the engine at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Unity.Netcode;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the example program's scene in a fresh engine, with its own PlayerPrefs file and a free
/// port, and steps its frames.
/// </summary>
public abstract class SceneTest : IDisposable
{
    /// <summary>
    /// One step is a sixtieth of a second, so a second of Run is about 60 frames.
    /// </summary>
    protected const float Frame = 1f / 60f;

    /// <summary>
    /// The log handler in Build appends to this list, and tests search it for expected messages.
    /// </summary>
    protected readonly List<string> Logs = new List<string>();
    /// <summary>
    /// A unique temp file per test keeps saved settings from leaking between tests; Dispose deletes
    /// it.
    /// </summary>
    protected readonly string PrefsPath = Path.Combine(Path.GetTempPath(), $"prefs-{Guid.NewGuid():N}.txt");
    /// <summary>
    /// Field initializers run before the constructor body, so the port exists when Build needs it.
    /// </summary>
    protected readonly ushort Port = FreePort();
    protected GameScene Scene;

    protected SceneTest()
    {
        // The path is set before Build so that the scene reads and saves settings in this test's
        // own file.
        PlayerPrefs.FilePath = PrefsPath;
        Scene = Build(Port);
    }

    public void Dispose()
    {
        Engine.Reset();
        File.Delete(PrefsPath);
    }

    protected GameScene Build(ushort port)
    {
        // The engine is reset first, so a second Build, as in SettingsTests, starts from an empty
        // scene that keeps only the prefs file.
        Engine.Reset();
        // A fixed seed makes random choices repeat from run to run.
        UnityEngine.Random.InitState(7);
        // A handler is added on each call to Build, and it keeps only the message text.
        Application.logMessageReceived += (message, stackTrace, type) => Logs.Add(message);
        return GameScene.Build(port);
    }

    protected static void Run(float seconds)
    {
        // Time adds up in float steps, so the number of frames is about seconds × 60: about 30 for
        // 0.5 seconds.
        for (float t = 0f; t < seconds; t += Frame)
        {
            Engine.Step(Frame);
        }
    }

    /// <summary>
    /// Steps frames until the condition holds; in real time, for a peer in another process.
    /// </summary>
    protected static bool RunUntil(Func<bool> condition, float seconds, bool realTime = false)
    {
        Stopwatch clock = Stopwatch.StartNew();
        float start = Time.time;
        // The condition is checked before every step, so a condition that already holds returns
        // true without stepping any frame.
        while (!condition())
        {
            // In real time the limit is measured on the wall clock; otherwise it is measured on
            // engine time, which advances one Frame per step.
            if ((realTime ? clock.Elapsed.TotalSeconds : Time.time - start) > seconds)
            {
                return false;
            }
            Engine.Step(Frame);
            if (realTime)
            {
                // The short sleep gives the other process time to run between local frames.
                Thread.Sleep(10);
            }
        }
        return true;
    }

    protected static void Hold(KeyCode key, float seconds)
    {
        Input.SetKey(key, true);
        Run(seconds);
        Input.SetKey(key, false);
    }

    /// <summary>
    /// Starts a hosted session from the main menu and returns the host's ship.
    /// </summary>
    protected GameObject Host(bool withEnemies = false)
    {
        // Enemies are off unless asked for, with a cap of 0, so they cannot disturb the host's
        // checks.
        Scene.EnemyManager.MaxEnemies = withEnemies ? 10 : 0;
        Scene.MenuManager.CreateLocalServer();
        // One frame is stepped so the local client's player object exists before it is read.
        Engine.Step(Frame);
        return NetworkManager.Singleton.LocalClient.PlayerObject.gameObject;
    }

    protected GameObject SpawnEnemy(Vector3 position)
    {
        GameObject enemy = Object.Instantiate(Scene.EnemyPrefab, position, Quaternion.identity);
        // Spawn registers the instance with the running session, so it must be called while
        // hosting.
        enemy.GetComponent<NetworkObject>().Spawn();
        return enemy;
    }

    protected static List<T> Spawned<T>()
    {
        List<T> found = new List<T>();
        // Only objects spawned in the session are searched; components on plain scene objects are
        // not found.
        foreach (NetworkObject networkObject in NetworkManager.Singleton.SpawnManager.SpawnedObjectsList)
        {
            if (networkObject.TryGetComponent(out T component))
            {
                found.Add(component);
            }
        }
        return found;
    }

    protected static T Field<T>(object target, string name)
    {
        return (T)FindField(target.GetType(), name).GetValue(target);
    }

    protected static void SetField(object target, string name, object value)
    {
        FindField(target.GetType(), name).SetValue(target, value);
    }

    protected static object Invoke(object target, string method, params object[] args)
    {
        // GetMethod looks up by name alone, so an overloaded name throws AmbiguousMatchException,
        // and args must match the parameters.
        return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
    }

    private static FieldInfo FindField(Type type, string name)
    {
        // Private fields of a base class are not returned for a derived type, so each base type is
        // searched in turn.
        for (; type != null; type = type.BaseType)
        {
            FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (field != null)
            {
                return field;
            }
        }
        // A missing name throws rather than returning null, so a renamed field fails the test at
        // once.
        throw new MissingFieldException(name);
    }

    protected static ushort FreePort()
    {
        // Port 0 lets the operating system pick an unused loopback port; the listener is stopped
        // so that the port is free for the caller.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        ushort port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// The example program in another process, fed commands on its standard input.
    /// </summary>
    protected sealed class GameProcess : IDisposable
    {
        private readonly Process m_Process;
        private readonly List<string> m_Lines = new List<string>();

        public GameProcess(ushort port)
        {
            // Standard input and output are redirected, which needs UseShellExecute off.
            ProcessStartInfo start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            // The program is started from the test's output folder, with the port given as its
            // argument.
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "SpaceShooter.dll"));
            start.ArgumentList.Add(port.ToString());
            m_Process = Process.Start(start);
            // Output arrives on another thread, so the list is locked both here and in Said; a
            // null line at the end of the stream is kept as empty.
            m_Process.OutputDataReceived += (sender, e) =>
            {
                lock (m_Lines)
                {
                    m_Lines.Add(e.Data ?? "");
                }
            };
            // Asynchronous reading begins only now, after the handler is attached.
            m_Process.BeginOutputReadLine();
        }

        public void Send(string command)
        {
            m_Process.StandardInput.WriteLine(command);
            // The flush sends the command to the child process at once instead of leaving it
            // buffered.
            m_Process.StandardInput.Flush();
        }

        public bool Said(string text)
        {
            lock (m_Lines)
            {
                // Every line read so far is searched by substring, so a match on an earlier line
                // also counts.
                return m_Lines.Exists(line => line.Contains(text));
            }
        }

        public bool WaitFor(string text, float seconds)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!Said(text))
            {
                if (clock.Elapsed.TotalSeconds > seconds)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }

        public void Dispose()
        {
            try
            {
                // The program is asked to quit first; an IOException from a pipe that is already
                // closed is ignored.
                Send("quit");
                m_Process.WaitForExit(5000);
            }
            catch (IOException)
            {
            }
            // A process still running after five seconds is killed, so no child outlives the test.
            if (!m_Process.HasExited)
            {
                m_Process.Kill();
            }
            m_Process.Dispose();
        }
    }
}
