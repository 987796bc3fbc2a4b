using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game's build scenes on the engine stand-in as a fresh install would, and reads what the game holds.
/// </summary>
static class Game
{
    public static readonly List<string> Log = new List<string>();

    /// <summary>A fresh run of the game from that build scene, with empty PlayerPrefs, settled for a second and a half.</summary>
    public static void Start(int buildIndex)
    {
        Engine.Reset();
        PlayerPrefs.DeleteAll();
        Log.Clear();
        Engine.Log = Log.Add;
        foreach (var field in typeof(Dependency).GetFields(BindingFlags.Static | BindingFlags.NonPublic)) field.SetValue(null, null);
        ((HashSet<string>)typeof(SessionPlayerPrefs).GetField("keys", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        Billing.BillingService.paid = false;
        StagesMenu.initialPage = -1;
        Random.InitState(1);
        Scenes.BuildScenes.Register();
        Engine.Boot(buildIndex);
        Engine.Wait(1.5f);
    }

    public static Inventory Inventory => Dependency.GetInventory();
    public static T Find<T>() where T : Object => Object.FindObjectOfType<T>();
    public static T Find<T>(string name) where T : Component => Device.Find(name).GetComponent<T>();
    public static bool IsOpen<T>() where T : Menu<T> => Menu<T>.instance != null && Menu<T>.instance.gameObject.activeInHierarchy;
    public static int Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex;
    public static string Text(string name) => Device.Find(name).GetComponents<Component>().Select(c => c.GetType().GetProperty("text")?.GetValue(c) ?? c.GetType().GetField("text")?.GetValue(c)).OfType<string>().First();

    /// <summary>Drags over the tiles (x, z) and waits for the turn to play out.</summary>
    public static void Drag(params (int x, int z)[] tiles)
    {
        Device.Drag(tiles.Select(t => new Vector3(t.x, 0, t.z)).ToArray());
        Engine.Wait(4);
    }

    public static Vector3 Position(string name) => Device.Find(name).transform.position;
    public static (int x, int z) Tile(string name) => (Mathf.RoundToInt(Position(name).x), Mathf.RoundToInt(Position(name).z));
}
