/*
 * Stand-in for BepInEx 5, the mod loader: the plug-in attribute, the plug-in base class with its log
 * and config, and a config that keeps its entries in memory instead of a .cfg file. Only what the
 * mod and the example call is here.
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
	public sealed class BepInPlugin : Attribute
	{
		public readonly string GUID, Name, Version;

		public BepInPlugin(string guid, string name, string version) => (GUID, Name, Version) = (guid, name, version);
	}

	public abstract class BaseUnityPlugin : MonoBehaviour
	{
		protected BaseUnityPlugin() => Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);

		protected ManualLogSource Logger { get; }

		public ConfigFile Config { get; } = new();
	}
}

namespace BepInEx.Logging
{
	// Writes each message to the console, as the loader's console log shows it.
	public sealed class ManualLogSource
	{
		private readonly string source;

		public ManualLogSource(string source) => this.source = source;

		public void LogInfo(object data) => Console.WriteLine($"[Info   :{source}] {data}");

		public void LogError(object data) => Console.WriteLine($"[Error  :{source}] {data}");
	}
}

namespace BepInEx.Configuration
{
	public sealed class ConfigFile
	{
		public readonly List<ConfigEntryBase> Entries = new();

		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
			Bind(section, key, defaultValue, new ConfigDescription(description));

		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
		{
			var entry = new ConfigEntry<T>(section, key, description) { Value = defaultValue };
			Entries.Add(entry);
			return entry;
		}
	}

	public abstract class ConfigEntryBase
	{
		public readonly string Section, Key;
		public readonly ConfigDescription Description;

		protected ConfigEntryBase(string section, string key, ConfigDescription description) => (Section, Key, Description) = (section, key, description);

		// what a config manager reads and sets, whatever the entry's type
		public abstract object BoxedValue { get; set; }
	}

	public sealed class ConfigEntry<T> : ConfigEntryBase
	{
		private T value;

		public ConfigEntry(string section, string key, ConfigDescription description) : base(section, key, description) { }

		public T Value
		{
			get => value;
			// a value outside the acceptable values is clamped as it is set
			set => this.value = Description.AcceptableValues == null ? value : (T) Description.AcceptableValues.Clamp(value);
		}

		public override object BoxedValue { get => Value; set => Value = (T) value; }
	}

	public sealed class ConfigDescription
	{
		public readonly string Description;
		public readonly AcceptableValueBase AcceptableValues;

		public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) => (Description, AcceptableValues) = (description, acceptableValues);
	}

	public abstract class AcceptableValueBase
	{
		public abstract object Clamp(object value);

		public abstract bool IsValid(object value);

		// the line written above the entry in the config file
		public abstract string ToDescriptionString();
	}

	// Only the range that the mod derives from: its bounds, which a config manager's slider shows.
	public abstract class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
	{
		protected AcceptableValueRange(T minValue, T maxValue) => (MinValue, MaxValue) = (minValue, maxValue);

		public virtual T MinValue { get; }

		public virtual T MaxValue { get; }
	}
}
