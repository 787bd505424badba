/*
 * What every test shares: the mod loaded once per run as the loader loads it, a fresh game for each
 * test, and the config and room state that tests change put back afterwards. Patches are global, so
 * the tests run one at a time.
 */
using System;
using System.IO;
using BepInEx;
using Photon.Pun;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UpgradeDowngrade
{
	public abstract class GameTest : IDisposable
	{
		internal static BaseUnityPlugin Loaded;
		internal static readonly string LoadLog;

		// a static constructor, so that the load runs before the first test and not at first use
		static GameTest() => LoadLog = Capture(() => Loaded = Host.Load());

		protected GameTest()
		{
			Host.NewGame();
			PhotonNetwork.InRoom = false;
			PhotonNetwork.LocalPlayer.CustomProperties.Clear();
		}

		public void Dispose()
		{
			Plugin.Enabled.Value = true;
			Plugin.ShowInStats.Value = true;
			foreach (var limit in Plugin.Limits) limit.Value = -1;
		}

		// what the plug-in logs to the console while the action runs
		internal static string Capture(Action action)
		{
			var console = Console.Out;
			var log = new StringWriter();
			Console.SetOut(log);
			try { action(); }
			finally { Console.SetOut(console); }
			return log.ToString();
		}

		internal static int Index(string key) => Array.FindIndex(Upgrades.All, upgrade => upgrade.Key == key);

		internal static void Limit(string key, int value) => Plugin.Limits[Index(key)].Value = value;

		// the stats hold the purchase counts, then the player joins and its parts start up
		internal static PlayerAvatar Join(string steamID, bool local, params (string Key, int Count)[] counts)
		{
			foreach (var (key, count) in counts) StatsManager.instance.Purchases(key)[steamID] = count;
			return GameDirector.instance.Spawn(steamID, local);
		}
	}
}
