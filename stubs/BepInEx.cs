/*
 * Stand-in for the BepInEx mod loader: the plug-in attributes, the base plug-in class with its log
 * source and config file, the config entries (kept in memory, never saved) and the MessageCenter
 * plug-in's setting. The loader itself, which finds and starts plug-ins, is not rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The GUID and version are dropped here, whereas BepInEx's attribute keeps all three as
        /// GUID, Name and Version.
        /// </summary>
        public BepInPlugin(string guid, string name, string version)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        /// <summary>
        /// The GUID is ignored here, whereas BepInEx keeps it as DependencyGUID.
        /// </summary>
        public BepInDependency(string dependencyGuid)
        {
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
            Config = new ConfigFile();
        }

        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; }
    }

    /// <summary>The loader's message plug-in; its setting is left unset here.</summary>
    public static class MessageCenter
    {
        public static ConfigEntry<bool> Enabled;
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName)
        {
            _sourceName = sourceName;
        }

        public void LogInfo(object data) => Log("Info", data);
        public void LogMessage(object data) => Log("Message", data);
        public void LogDebug(object data) => Log("Debug", data);
        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data)
        {
            Console.WriteLine($"[{level,-7}:{_sourceName}] {data}");
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        /// <summary>
        /// The text is dropped here, whereas BepInEx keeps it as Description.
        /// </summary>
        public ConfigDescription(string description)
        {
        }
    }

    public class ConfigEntry<T>
    {
        private T _value;

        internal ConfigEntry(T defaultValue)
        {
            _value = defaultValue;
        }

        public event EventHandler SettingChanged;

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value))
                    return;
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class ConfigFile
    {
        private readonly Dictionary<(string, string), object> _entries = new Dictionary<(string, string), object>();

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            if (!_entries.TryGetValue((section, key), out var entry))
            {
                entry = new ConfigEntry<T>(defaultValue);
                _entries[(section, key)] = entry;
            }
            return (ConfigEntry<T>)entry;
        }
    }
}
