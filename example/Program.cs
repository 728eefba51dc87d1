using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does the engine's part: builds the scene, steps about 60 frames a second until Application.Quit
/// or the end of input, and turns each typed line into what a player does (a UI call, a click, a
/// key press), one a frame. Usage: dotnet run --project example -- [port]
/// </summary>
public static class Program
{
    private const float k_FrameTime = 1f / 60f;

    private static readonly List<(KeyCode key, float releaseTime)> s_HeldKeys = new List<(KeyCode, float)>();
    private static float s_WaitUntil;

    public static int Main(string[] args)
    {
        ushort port = args.Length > 0 ? ushort.Parse(args[0], CultureInfo.InvariantCulture) : (ushort)7777;
        GameScene.Build(port);

        BlockingCollection<string> commands = new BlockingCollection<string>();
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                commands.Add(line);
            }
            commands.CompleteAdding();
        });
        reader.IsBackground = true;
        reader.Start();

        Stopwatch clock = Stopwatch.StartNew();
        long frame = 0;
        while (!Engine.QuitRequested)
        {
            if (Time.time >= s_WaitUntil && commands.TryTake(out string command))
            {
                Execute(command.Trim());
            }
            if (commands.IsCompleted && Time.time >= s_WaitUntil)
            {
                break;
            }
            Engine.Step(k_FrameTime);
            ReleaseKeys();
            frame++;
            int ahead = (int)(frame * k_FrameTime * 1000 - clock.ElapsedMilliseconds);
            if (ahead > 0)
            {
                Thread.Sleep(ahead);
            }
        }
        Engine.Shutdown();
        return 0;
    }

    private static void Execute(string line)
    {
        string[] parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0)
        {
            return;
        }
        string argument = parts.Length > 1 ? line.Substring(line.IndexOf(parts[1], parts[0].Length, StringComparison.Ordinal)) : "";
        try
        {
            switch (parts[0])
            {
                case "call":
                    Call(parts[1], parts.Length > 2 ? parts[2] : null);
                    break;
                case "click":
                    Find<Button>(parts[1]).onClick.Invoke();
                    break;
                case "set":
                    Set(parts[1], parts[2]);
                    break;
                case "type":
                    Find<TMP_InputField>(parts[1]).text = parts.Length > 2 ? parts[2] : "";
                    break;
                case "key":
                    Press(parts[1], 0f);
                    break;
                case "hold":
                    Press(parts[1], Number(parts[2]));
                    break;
                case "wait":
                    s_WaitUntil = Time.time + Number(argument);
                    break;
                case "show":
                    Show(argument);
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    Console.WriteLine($"> unknown command '{parts[0]}': call, click, set, type, key, hold, wait, show, quit");
                    break;
            }
        }
        catch (Exception e) when (!(e is TargetInvocationException))
        {
            Console.WriteLine($"> {line}: {e.Message}");
        }
    }

    /// <summary>
    /// Calls a public method of an active scene component, as a UI event wired in the Inspector
    /// would, with the value converted to its parameter.
    /// </summary>
    private static void Call(string target, string value)
    {
        string[] names = target.Split('.');
        MonoBehaviour component = null;
        foreach (MonoBehaviour candidate in Object.FindObjectsOfType<MonoBehaviour>())
        {
            if (candidate.GetType().Name == names[0])
            {
                component = candidate;
                break;
            }
        }
        if (component == null)
        {
            throw new ArgumentException($"no active {names[0]} in the scene");
        }
        MethodInfo method = component.GetType().GetMethod(names[1], BindingFlags.Instance | BindingFlags.Public)
            ?? throw new ArgumentException($"{names[0]} has no public method {names[1]}");
        ParameterInfo[] parameters = method.GetParameters();
        object[] arguments = new object[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            arguments[i] = i == 0 && value != null ? Convert(component, parameters[0].ParameterType, value)
                : parameters[i].HasDefaultValue ? parameters[i].DefaultValue : null;
        }
        try
        {
            method.Invoke(component, arguments);
        }
        catch (TargetInvocationException e)
        {
            Debug.LogException(e.InnerException ?? e);
        }
    }

    /// <summary>
    /// A discovered server is picked by its index in the list, as a server list button would; an
    /// enum by its name, a vector as x,y or x,y,z, and a GameObject or component by the name of an
    /// active scene object, as an event wired in the Inspector passes one.
    /// </summary>
    private static object Convert(MonoBehaviour component, Type type, string value)
    {
        if (type == typeof(NetworkDiscovery.DiscoveredServer))
        {
            return ((NetworkDiscovery)component).DiscoveredServers[int.Parse(value, CultureInfo.InvariantCulture)];
        }
        if (type == typeof(float))
        {
            return Number(value);
        }
        if (type.IsEnum)
        {
            return Enum.Parse(type, value, true);
        }
        if (type == typeof(Vector2) || type == typeof(Vector3))
        {
            float[] axes = Array.ConvertAll(value.Split(','), Number);
            Vector3 vector = new Vector3(axes[0], axes[1], axes.Length > 2 ? axes[2] : 0f);
            return type == typeof(Vector2) ? (Vector2)vector : vector;
        }
        if (type == typeof(GameObject))
        {
            return FindObject(value);
        }
        if (typeof(Component).IsAssignableFrom(type))
        {
            return Array.Find(FindObject(value).GetComponents<Component>(), type.IsInstanceOfType)
                ?? throw new ArgumentException($"{value} has no {type.Name}");
        }
        return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    private static void Set(string control, string value)
    {
        GameObject target = FindObject(control);
        if (target.TryGetComponent(out Toggle toggle))
        {
            toggle.isOn = bool.Parse(value);
        }
        else if (target.TryGetComponent(out Slider slider))
        {
            slider.value = Number(value);
        }
        else if (target.TryGetComponent(out TMP_Dropdown dropdown))
        {
            dropdown.value = int.Parse(value, CultureInfo.InvariantCulture);
        }
        else
        {
            throw new ArgumentException($"{control} is not a toggle, slider or dropdown");
        }
    }

    private static void Press(string keyName, float seconds)
    {
        KeyCode key = Enum.Parse<KeyCode>(keyName, true);
        Input.SetKey(key, true);
        s_HeldKeys.Add((key, Time.time + seconds));
    }

    private static void ReleaseKeys()
    {
        foreach ((KeyCode key, float releaseTime) held in s_HeldKeys.ToArray())
        {
            if (Time.time >= held.releaseTime)
            {
                Input.SetKey(held.key, false);
                s_HeldKeys.Remove(held);
            }
        }
    }

    /// <summary>
    /// The active objects whose name contains the text, with their position and any text they show,
    /// then the GUI labels of the last frame.
    /// </summary>
    private static void Show(string filter)
    {
        foreach (GameObject gameObject in Engine.SceneObjects())
        {
            if (!gameObject.activeInHierarchy || !gameObject.name.Contains(filter, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            string text = gameObject.GetComponent<TMP_Text>()?.text
                ?? gameObject.GetComponent<TMP_InputField>()?.text
                ?? gameObject.GetComponent<TextMesh>()?.text;
            Console.WriteLine($"> {gameObject.name} {gameObject.transform.position}{(text != null ? ": " + text.Replace("\n", " | ") : "")}");
        }
        foreach (string label in Engine.GuiLabels)
        {
            Console.WriteLine("> GUI: " + label.Replace("\n", " | "));
        }
    }

    private static T Find<T>(string name)
    {
        return FindObject(name).GetComponent<T>() ?? throw new ArgumentException($"{name} has no {typeof(T).Name}");
    }

    private static GameObject FindObject(string name)
    {
        foreach (GameObject gameObject in Engine.SceneObjects())
        {
            if (gameObject.activeInHierarchy && gameObject.name == name)
            {
                return gameObject;
            }
        }
        throw new ArgumentException($"no active object named {name}");
    }

    private static float Number(string value)
    {
        return float.Parse(value, CultureInfo.InvariantCulture);
    }
}
