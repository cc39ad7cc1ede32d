/*
 * A ScriptableObject asset used as a broadcast channel: code subscribes listeners, and Raise calls
 * them in the order they were added.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[CreateAssetMenu(fileName = "NewGameEvent", menuName = "SO/GameEvent", order = 51)]
public class GameEvent : ScriptableObject
{
    private readonly List<UnityAction> _listeners = new List<UnityAction>();

    public void AddListener(UnityAction listener)
    {
        _listeners.Add(listener);
    }

    public void RemoveListener(UnityAction listener)
    {
        _listeners.Remove(listener);
    }

    public void Raise(bool log)
    {
        if (log) Logger.Log($"[GameEvent] {name} raised");

        // Iterating a copy lets a listener add or remove listeners during Raise; such changes take
        // effect from the next Raise.
        foreach (var listener in _listeners.ToArray())
        {
            listener.Invoke();
        }
    }
}
