/*
 * Stores each setting in PlayerPrefs as an invariant-culture string under the enum member's name,
 * and parses it back into the requested type, so 0.5 reads back as 0.5 whatever the device locale.
 */
using System;
using System.Globalization;
using UnityEngine;

public enum GeneralSettings
{
    VCInputDevice,
    VCOutputDevice,
    Fidelity,
    FFR,
    FPS,
    Sharpen
}

// Saves settings by key and loads them back.
public static class DataSerializer
{
    public static void Save<T>(GeneralSettings key, T value)
    {
        PlayerPrefs.SetString(key.ToString(), Convert.ToString(value, CultureInfo.InvariantCulture));
    }

    public static bool TryLoadValue<T>(GeneralSettings key, out T value)
    {
        value = default;
        if (!PlayerPrefs.HasKey(key.ToString())) return false;

        // A stored string that does not parse as T throws here rather than returning false, e.g.
        // "abc" read as float.
        value = (T)Convert.ChangeType(PlayerPrefs.GetString(key.ToString()), typeof(T), CultureInfo.InvariantCulture);
        return true;
    }
}
