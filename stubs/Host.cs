// Stand-in for the host's part: BepInEx's loader loading a plugin, and Unity's frame loop.
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

public static class Host
{
    // Registers the plugin under its GUID in Chainloader.PluginInfos, then calls its Awake.
    public static T Load<T>() where T : BaseUnityPlugin, new()
    {
        var plugin = new T();
        Chainloader.PluginInfos[typeof(T).GetCustomAttribute<BepInPlugin>().GUID] = new PluginInfo { Instance = plugin };
        Call(plugin, "Awake");
        return plugin;
    }

    // One frame with these keys held: Update, then the game's tick moves on.
    public static void Frame(MonoBehaviour behaviour, params KeyCode[] keys)
    {
        Input.SetHeld(keys);
        Call(behaviour, "Update");
        GameMain.gameTick++;
    }

    static void Call(object target, string method) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.Invoke(target, null);
}
