using System.Collections.Generic;

/// <summary>
/// Keys that last for this run of the game only, never saved.
/// </summary>
public static class SessionPlayerPrefs
{
    private static readonly HashSet<string> keys = new HashSet<string>();

    public static bool HasKey(string key)
    {
        return keys.Contains(key);
    }

    public static void SetKey(string key)
    {
        keys.Add(key);
    }
}
