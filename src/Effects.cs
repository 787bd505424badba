/*
 * Computes how many of a player's purchases of an upgrade take effect under that player's limit,
 * and keeps the applied effect in step when limits or purchases change. Offset gives the negative
 * excess beyond the limit. Active adds that excess to the count, and Initialise also stores it per
 * owner object. PurchaseChanged trims a right-away purchase and moves the stored offset with it.
 * Reconcile runs each tick and applies the gap between the wanted offset and the stored one
 * through the upgrade's Apply. Only owners that went through Initialise are ever reconciled.
 */
using System.Runtime.CompilerServices;

namespace UpgradeDowngrade
{
	// Remembers, per upgrade owner object, the offset between the purchase count and the
	// effect that has been applied to it, so that Reconcile can follow later limit changes.
	internal static class Effects
	{
		/// <summary>
		/// ConditionalWeakTable keys by reference and does not keep owners alive, so an owner's
		/// entry goes away with the owner.
		/// </summary>
		private static readonly ConditionalWeakTable<object, Offsets> Applied = new ConditionalWeakTable<object, Offsets>();

		private sealed class Offsets
		{
			/// <summary>
			/// There is one slot per index into Upgrades.All. Null means Initialise never ran for
			/// that upgrade on this owner, so PurchaseChanged and Reconcile leave that slot alone.
			/// </summary>
			public readonly int?[] Values = new int?[Upgrades.All.Length]; // negative, null = none recorded
		}

		// how many purchases lie beyond the limit, as a negative number
		private static int Offset(int purchased, int limit) => limit < 0 || purchased <= limit ? 0 : limit - purchased;

		/// <summary>
		/// With 5 purchased and limit 3, this returns 5 + (3 - 5) = 3. With limit -1 it returns 5.
		/// Zero or negative counts come back unchanged.
		/// </summary>
		public static int Active(int upgrade, string steamID, int purchased)
		{
			if (purchased <= 0) return purchased;
			return purchased + Offset(purchased, LimitSync.LimitOf(SemiFunc.PlayerAvatarGetFromSteamID(steamID), upgrade));
		}

		// Returns the active count and records its offset for the owner.
		// Later limit changes are applied by Reconcile.
		public static int Initialise(object owner, int upgrade, string steamID, int purchased)
		{
			var active = Active(upgrade, steamID, purchased);
			// The stored value equals Offset(purchased, limit), for example -2 for 5 purchased
			// under limit 3.
			Applied.GetOrCreateValue(owner).Values[upgrade] = active - purchased;
			return active;
		}

		public static int PurchaseChanged(int upgrade, string steamID, int change)
		{
			var stats = StatsManager.instance;
			var avatar = SemiFunc.PlayerAvatarGetFromSteamID(steamID);
			if (!stats || !avatar) return change;

			Upgrades.All[upgrade].Purchases(stats).TryGetValue(steamID, out var purchased);
			var limit = LimitSync.LimitOf(avatar, upgrade);
			// The stored count is taken to already include the change. With limit 3, 5 purchased
			// and a change of +1, the shift is -2 - (-1) = -1, so this returns 0.
			var shift = Offset(purchased, limit) - Offset(purchased - change, limit);
			if (shift == 0) return change; // everything inside the limit

			var owner = Upgrades.All[upgrade].Owner(avatar);
			// Moving the stored offset by the same shift keeps it equal to what is really applied,
			// so Reconcile does not apply it a second time.
			if (owner && Applied.TryGetValue(owner, out var offsets) && offsets.Values[upgrade].HasValue) offsets.Values[upgrade] += shift;
			return change + shift;
		}

		public static void Reconcile()
		{
			var stats = StatsManager.instance;
			if (!stats || !GameDirector.instance) return;
			
			foreach (var avatar in GameDirector.instance.PlayerList)
			{
				if (!avatar) continue;
				var steamID = Upgrades.SteamID(avatar);
				if (string.IsNullOrEmpty(steamID)) continue;
				
				for (var upgrade = 0; upgrade < Upgrades.All.Length; upgrade++)
				{
					var type = Upgrades.All[upgrade];
					var owner = type.Owner(avatar);
					if (!owner || !Applied.TryGetValue(owner, out var offsets) || !offsets.Values[upgrade].HasValue) continue;
					
					type.Purchases(stats).TryGetValue(steamID, out var purchased);
					var wanted = Offset(purchased, LimitSync.LimitOf(avatar, upgrade));
					// Suppose the stored offset is -2 and the limit is raised to 4 with 5
					// purchased. Then wanted is -1 and delta is +1, so one level is added back.
					var delta = wanted - offsets.Values[upgrade].Value;
					if (delta == 0) continue;
					
					offsets.Values[upgrade] = wanted;
					type.Apply(owner, delta);
				}
			}
		}
	}
}
