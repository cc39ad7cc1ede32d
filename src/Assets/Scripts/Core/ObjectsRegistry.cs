/*
 * Wraps Unity's scene-wide type searches in Try-pattern calls that search active objects on every
 * call. Results that are not MonoBehaviours are dropped, so such a type gives false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Finds the live objects of a type.
public static class ObjectsRegistry
{
    public static bool TryGetObjectOfType(Type type, out MonoBehaviour result)
    {
        result = UnityEngine.Object.FindObjectOfType(type) as MonoBehaviour;
        return result != null;
    }

    public static bool TryGetObjectsOfType(Type type, out List<MonoBehaviour> results)
    {
        results = UnityEngine.Object.FindObjectsOfType(type).OfType<MonoBehaviour>().ToList();
        return results.Count > 0;
    }
}
