// Stand-in for BepInEx: the plugin attributes, BaseUnityPlugin with its config and log, and the chainloader's plugin list.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    /// <summary>
    /// Ignores section and key and returns a new entry holding the default on every call, unlike
    /// BepInEx, which binds the value to the plugin's config file and returns the same entry for
    /// the same section and key.
    /// </summary>
    public class BepInPlugin : Attribute
    {
        public readonly string GUID, Name;

        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
        }
    }

    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { SoftDependency }

        public BepInDependency(string guid, DependencyFlags flags) { }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected Configuration.ConfigFile Config { get; } = new();
        protected LogSource Logger { get; }

        protected BaseUnityPlugin() => Logger = new LogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
    }

    public class LogSource
    {
        readonly string name;

        public LogSource(string name) => this.name = name;

        public void LogInfo(object data) => Console.WriteLine($"[Info   : {name}] {data}");
        public void LogWarning(object data) => Console.WriteLine($"[Warning: {name}] {data}");
    }

    public class PluginInfo
    {
        public BaseUnityPlugin Instance;
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description) =>
            new() { Value = defaultValue };

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueRange<int> acceptableValues = null) { }
    }

    public class AcceptableValueRange<T>
    {
        public AcceptableValueRange(T minValue, T maxValue) { }
    }

    public struct KeyboardShortcut
    {
        readonly KeyCode key;

        public KeyboardShortcut(KeyCode key) => this.key = key;

        public bool IsDown() => Input.GetKeyDown(key);
    }
}
