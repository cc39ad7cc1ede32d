/*
 * Forwards messages to Unity's Debug log at the matching level; the context argument is not passed
 * on.
 */
using UnityEngine;

public static class Logger
{
    public static void Log(string message, Object context = null)
    {
        Debug.Log(message);
    }

    public static void LogWarning(string message)
    {
        Debug.LogWarning(message);
    }

    public static void LogError(string message, Object context = null)
    {
        Debug.LogError(message);
    }
}
