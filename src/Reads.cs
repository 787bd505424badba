/*
 * Replacement reads with the same stack shape as the game calls they replace, so a transpiler can
 * swap the call in place. Each one looks up the raw count and finds which upgrade the dictionary
 * belongs to. It then returns the active count through Effects. The Init variants take the
 * coroutine's instance as an extra last argument and record its offset.
 */
using System.Collections.Generic;
using HarmonyLib;

namespace UpgradeDowngrade
{
	// Replacements for the game's purchase-count reads, inserted by ReadReplacer.
	// The purchase count itself stays the game's.
	internal static class Reads
	{
		public static int GetValue(IReadOnlyDictionary<string, int> purchases, string steamID, int defaultValue)
		{
			var purchased = purchases.TryGetValue(steamID, out var purchasedValue) ? purchasedValue : defaultValue;
			var upgrade = Upgrades.IndexOf(purchases);
			// A negative index means the dictionary is not an upgrade count, so the raw value
			// passes through.
			return upgrade < 0 ? purchased : Effects.Active(upgrade, steamID, purchased);
		}

		public static bool TryGetValue(Dictionary<string, int> purchases, string steamID, out int value)
		{
			var found = purchases.TryGetValue(steamID, out value);
			var upgrade = Upgrades.IndexOf(purchases);
			// A missing key leaves value at 0, which Active returns unchanged. The found flag
			// keeps its original result.
			if (upgrade >= 0) value = Effects.Active(upgrade, steamID, value);
			return found;
		}

		// The initial reads also record the offset, so that Reconcile can follow later
		// limit changes.
		public static int InitGetValue(IReadOnlyDictionary<string, int> purchases, string steamID, int defaultValue, object owner)
		{
			var purchased = purchases.TryGetValue(steamID, out var purchasedValue) ? purchasedValue : defaultValue;
			var upgrade = Upgrades.IndexOf(purchases);
			return upgrade < 0 ? purchased : Effects.Initialise(owner, upgrade, steamID, purchased);
		}

		public static bool InitTryGetValue(Dictionary<string, int> purchases, string steamID, out int value, object owner)
		{
			var found = purchases.TryGetValue(steamID, out value);
			var upgrade = Upgrades.IndexOf(purchases);
			if (upgrade >= 0) value = Effects.Initialise(owner, upgrade, steamID, value);
			return found;
		}

		public static int InitMaxHealth(StatsManager stats, string steamID, object owner)
		{
			var baseHealth = stats.GetPlayerMaxHealth(steamID);
			stats.playerUpgradeHealth.TryGetValue(steamID, out var purchased);
			var active = Effects.Initialise(owner, Upgrades.IndexOf(stats.playerUpgradeHealth), steamID, purchased);
			// Each inactive level takes 20 off the game's value. With 5 purchased and 3 active,
			// that is 40 less.
			return baseHealth + 20 * (active - purchased);
		}
	}
}
