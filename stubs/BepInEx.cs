// Stand-in for BepInEx, the mod loader that loads the plug-in in the game; it is not served by
// any registry. Only the members that the plug-in and the host example call.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var metadata = GetType().GetCustomAttribute<BepInPlugin>()
                ?? throw new InvalidOperationException($"{GetType()} has no BepInPlugin attribute.");
            Logger = new ManualLogSource(metadata.Name);
        }

        protected ManualLogSource Logger { get; }

        /// <summary>
        /// This stub's Config lives only in memory and is never read from or saved to a file.
        /// BepInEx instead binds it to the file named after the plug-in's GUID under
        /// Paths.ConfigPath.
        /// </summary>
        public ConfigFile Config { get; } = new ConfigFile();
    }

    public static class Paths
    {
        /// <summary>Set by the host to the folder that holds the plug-ins' config files.</summary>
        public static string ConfigPath { get; set; } = "";
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void LogInfo(object data) => Log("Info", data);

        public void LogWarning(object data) => Log("Warning", data);

        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level}:{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    /// <summary>Holds the bound entries in memory, looked up by section and key.</summary>
    public sealed class ConfigFile
    {
        private readonly Dictionary<(string, string), ConfigEntryBase> _entries = new();

        public ConfigEntryBase this[string section, string key] => _entries[(section, key)];

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            // Only an entry bound earlier on this same object is reused here. BepInEx also gives a
            // newly bound entry the value already read from its file.
            if (!_entries.TryGetValue((section, key), out var entry))
            {
                entry = new ConfigEntry<T>(defaultValue, configDescription);
                _entries[(section, key)] = entry;
            }

            return (ConfigEntry<T>)entry;
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigDescription description) => Description = description;

        public ConfigDescription Description { get; }

        public abstract object? BoxedValue { get; set; }

        public event EventHandler? SettingChanged;

        /// <summary>Parses the text as the entry's type, as the config file and the Configuration Manager do.</summary>
        public abstract void SetSerializedValue(string value);

        protected void OnSettingChanged() => SettingChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        public ConfigEntry(T defaultValue, ConfigDescription description)
            : base(description) => _value = defaultValue;

        public T Value
        {
            get => _value;
            set
            {
                var clamped = Description.AcceptableValues is null ? value : (T)Description.AcceptableValues.Clamp(value!);
                if (EqualityComparer<T>.Default.Equals(_value, clamped)) return;
                _value = clamped;
                OnSettingChanged();
            }
        }

        public override object? BoxedValue
        {
            get => Value;
            set => Value = (T)value!;
        }

        /// <summary>
        /// Text that does not parse throws an exception here. BepInEx instead logs a warning and
        /// keeps the old value.
        /// </summary>
        public override void SetSerializedValue(string value) =>
            BoxedValue = TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, CultureInfo.InvariantCulture, value);
    }

    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase? acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags;
        }

        public string Description { get; }
        public AcceptableValueBase? AcceptableValues { get; }
        public object[] Tags { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// There is no check that the minimum is below the maximum. BepInEx's range constructor
        /// rejects such a pair.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    }
}
