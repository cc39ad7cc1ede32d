using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The engine is static: each test starts from an empty world and leaves one behind.
public abstract class SceneTest : System.IDisposable
{
    protected readonly List<string> Logs = new List<string>();

    protected SceneTest() => Application.logMessageReceived += OnLog;

    public void Dispose()
    {
        Engine.Quit();
        Application.logMessageReceived -= OnLog;
        // Saved settings would otherwise carry into the next test, for example a voice input
        // device.
        PlayerPrefs.DeleteAll();
    }

    private void OnLog(string message, string stackTrace, LogType type) => Logs.Add($"{type}: {message}");

    protected static void Frames(int count, float deltaTime = 1f)
    {
        // Each frame advances game time by deltaTime, so Frames(3) moves timers on by three
        // seconds.
        for (int i = 0; i < count; i++) Engine.Frame(deltaTime);
    }
}
