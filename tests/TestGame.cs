// Starts the game as the host does, in a fresh save folder, and drives it with the host's commands.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class TestGame
{
    public static string SaveFolder;
    static StreamWriter log; // the game's Debug.Log, in log.txt of the save folder

    // A fresh engine, fresh game singletons and an empty save folder, then the host's first scene,
    // run until the map is up.
    public static void Start(bool toMap = true)
    {
        SaveFolder = Path.Combine(Path.GetTempPath(), "bj-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(SaveFolder);
        Restart(toMap);
    }

    // The game started again, as a new process, on the save folder of the last Start.
    public static void Restart(bool toMap = true)
    {
        EngineHost.Reset(); // the last game ends (and may save) in its own folder
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", SaveFolder);
        SerializableSingletonManager.managers.Clear();
        ResetStatics(typeof(SaveSystem).Assembly);
        ResetStatics(typeof(EngineHost).Assembly);
        log?.Dispose();
        Console.SetError(log = new StreamWriter(Path.Combine(SaveFolder, "log.txt"), true) { AutoFlush = true });
        Host.Program.Boot();
        // AzureAndroidManager's static constructor made the receiver of the native replies once per
        // process; the engine's reset took it away.
        GameObject azure = new GameObject("AzureAndroidManager");
        azure.AddComponent<AzureAndroidManager>();
        UnityEngine.Object.DontDestroyOnLoad(azure);
        if (toMap) RunUntil(() => Application.loadedLevelName == "unityMap" && Shows("MapOptionsButton"), 600);
        if (toMap) EngineHost.Frames(120); // the HUD slides in and the map settles
    }

    // Game singletons and static events start empty, and static values as they were first, as in
    // a new process.
    static readonly System.Collections.Generic.Dictionary<FieldInfo, object> firstValues = new System.Collections.Generic.Dictionary<FieldInfo, object>();
    static void ResetStatics(Assembly a)
    {
        foreach (Type t in a.GetTypes().Where(t => !t.ContainsGenericParameters && t.Namespace != "UnityEngine"))
            foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (f.IsLiteral || f.IsInitOnly) continue;
                if (f.FieldType == t || typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(null, null);
                else if (f.FieldType.IsValueType || f.FieldType == typeof(string))
                {
                    if (!firstValues.ContainsKey(f)) firstValues[f] = f.GetValue(null);
                    f.SetValue(null, firstValues[f]);
                }
            }
    }

    public static void Run(params string[] commands)
    {
        foreach (string c in commands) Host.Program.Run(c);
    }

    public static void RunUntil(Func<bool> done, int maxFrames)
    {
        for (int i = 0; i < maxFrames && !done(); i++) EngineHost.Frame();
        Assert.True(done(), "not reached within " + maxFrames + " frames; scene " + Application.loadedLevelName + "\n" + Screen());
    }

    public static string Screen() { return Host.Program.ScreenText(); }

    public static bool Shows(string controlName) { return EngineHost.LastGui.Any(g => g.Name == controlName); }

    // The text of the control as last drawn.
    public static string Text(string controlName) { return EngineHost.LastGui.Last(g => g.Name == controlName).Text; }

    // Presses a control that is on screen now, then runs the frames.
    public static void Press(string controlName, int frames)
    {
        Assert.True(Shows(controlName), controlName + " is not on screen\n" + Screen());
        Run("press " + controlName, "frames " + frames);
    }

    // Presses a control once it has come on screen (within 300 frames), then runs the frames.
    public static void PressWhenShown(string controlName, int frames = 10)
    {
        RunUntil(() => Shows(controlName), 300);
        Run("press " + controlName, "frames " + frames);
    }

    public static string SaveText() { return File.ReadAllText(Path.Combine(SaveFolder, "Save.xml")); }
}
