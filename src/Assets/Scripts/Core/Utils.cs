/*
 * Static helpers for network status and delayed actions. Delayed actions run as coroutines on one
 * hidden runner object, which is made on first use and kept across scene loads.
 */
using System;
using System.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Utils
{
    // Runs the coroutines of the static helpers below.
    private class Runner : MonoBehaviour { }

    private static Runner _runner;

    public static bool NetworkManagerExists => NetworkManager.Singleton != null;
    /// <summary>
    /// This is true once the singleton runs as a server, a client or a host.
    /// </summary>
    public static bool IsOnline => NetworkManagerExists && NetworkManager.Singleton.IsListening;
    public static bool IsOffline => !IsOnline;
    // The dedicated server: a server that is no client.
    public static bool IsServer => IsOnline && NetworkManager.Singleton.IsServer && !NetworkManager.Singleton.IsClient;
    public static bool IsNotServer => !IsServer;
    /// <summary>
    /// It gives 0 when no NetworkManager exists.
    /// </summary>
    public static ulong LocalClientId => NetworkManagerExists ? NetworkManager.Singleton.LocalClientId : 0;

    public static object WaitForSeconds(float seconds)
    {
        return new WaitForSeconds(seconds);
    }

    // Runs the action on the next frame.
    public static void WaitFrameAndPerform(Action action)
    {
        Run(Perform(null, action));
    }

    public static void WaitAndPerform(float seconds, Action action, bool log)
    {
        if (log) Logger.Log($"[Utils] Performing in {seconds} seconds");
        Run(Perform(WaitForSeconds(seconds), action));
    }

    public static IEnumerator WaitUntilSceneIsActiveRoutine(string sceneName, Action onActive)
    {
        // This is checked once per frame. If the scene never becomes active, onActive never runs.
        while (SceneManager.GetActiveScene().name != sceneName)
        {
            yield return null;
        }

        onActive?.Invoke();
    }

    private static IEnumerator Perform(object wait, Action action)
    {
        // A null wait skips one frame, while a WaitForSeconds waits that long in scaled time.
        yield return wait;
        action?.Invoke();
    }

    private static void Run(IEnumerator routine)
    {
        // Unity's null check also treats a destroyed runner as null, so a new one is made.
        if (_runner == null)
        {
            _runner = new GameObject(nameof(Utils)).AddComponent<Runner>();
            UnityEngine.Object.DontDestroyOnLoad(_runner.gameObject);
        }

        _runner.StartCoroutine(routine);
    }
}
