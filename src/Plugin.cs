/*
 * The BepInEx entry point binds the switch, the display option and one limit per upgrade, then
 * applies every Harmony patch. Every quarter second of unscaled time it publishes the local limits
 * and reconciles the applied effects. If patching throws, all patches are removed and the
 * component is disabled, which stops Update.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace UpgradeDowngrade
{
	[BepInPlugin(Guid, Name, Version)]
	public class Plugin : BaseUnityPlugin
	{
		public const string Guid = "upgradedowngrade.repo";
		public const string Name = "Upgrade/Downgrade";
		public const string Version = "1.0.1";

		private const float TickInterval = 0.25f;

		internal static ManualLogSource Log;

		internal static ConfigEntry<bool> Enabled;
		internal static ConfigEntry<bool> ShowInStats;
		internal static ConfigEntry<int>[] Limits;

		private float nextTick;

		private void Awake()
		{
			// With no parent and DontSave flags, Unity does not destroy the object when a new
			// scene loads.
			transform.parent = null;
			gameObject.hideFlags = HideFlags.HideAndDontSave;

			Log = Logger;
			
			// The Enabled value feeds LimitSync.LocalLimit, so turning it off makes every local
			// limit -1 without touching the stored entries.
			Enabled = Config.Bind("General", "Enabled", true, "Master switch. Off = all purchased upgrades are active, your limits stay saved.");
			ShowInStats = Config.Bind("General", "Show Active In Upgrade List", true, "Shows limited upgrades as active/purchased (e.g. 3/5) in the in-game upgrade list.");
			Limits = BindLimits(Config);

			var harmony = new Harmony(Guid);
			try
			{
				harmony.PatchAll(typeof(Plugin).Assembly);
				Log.LogInfo($"{Name} {Version} loaded.");
			}
			catch (Exception exception)
			{
				// the game must still start when a patch no longer fits
				harmony.UnpatchAll(Guid); // only this mod's patches
				enabled = false;
				Log.LogError($"Patching failed, the mod is inactive (game update?): {exception}");
			}
		}

		internal static ConfigEntry<int>[] BindLimits(ConfigFile config)
		{
			var limits = new ConfigEntry<int>[Upgrades.All.Length];
			for (var i = 0; i < limits.Length; i++)
			{
				var range = new LimitRange(i);
				limits[i] = config.Bind("Active Upgrades", Upgrades.All[i].Label, -1,
					new ConfigDescription("How many of your purchased upgrades are active at most. -1 = all, 0 = none.", range));
				// The range reads this entry for the top of its slider, so it can only be given
				// the entry after Bind has created it.
				range.Entry = limits[i];
			}
			return limits;
		}

		private void Update()
		{
			// Unscaled time keeps the tick running even when the game's time scale is zero.
			if (Time.unscaledTime < nextTick) return;
			nextTick = Time.unscaledTime + TickInterval;

			LimitSync.Publish();
			Effects.Reconcile();
		}
	}
}
