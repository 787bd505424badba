/*
 * Finds the limit that applies to any avatar and publishes the local limits to the room. The local
 * player's limits come straight from the config, or -1 for every upgrade when the mod is switched
 * off. Other players' limits come from an int array in their Photon custom properties, stored
 * under one key. Whenever nothing can be read, -1 is used, which means no cap.
 */
using System;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace UpgradeDowngrade
{
	// Shares the local limits with the other players as Photon player properties.
	internal static class LimitSync
	{
		private const string PropertyKey = "UpgradeDowngrade.Limits";
		private const float ResendDelay = 3f;

		private static int[] lastSent;
		private static float lastSentTime;

		public static int LocalLimit(int upgrade) => Plugin.Enabled.Value ? Plugin.Limits[upgrade].Value : -1;

		public static int LimitOf(PlayerAvatar avatar, int upgrade)
		{
			if (!avatar) return -1;
			if (Upgrades.IsLocal(avatar)) return LocalLimit(upgrade);
			if (!GameManager.Multiplayer() || !avatar.photonView) return -1;
			var limits = Read(avatar.photonView.Owner);
			// If a player's array is shorter than Upgrades.All, the indices it lacks read as -1.
			return limits == null || upgrade >= limits.Length ? -1 : limits[upgrade];
		}

		public static void Publish()
		{
			if (!PhotonNetwork.InRoom) return;
			var limits = new int[Upgrades.All.Length];
			for (var upgrade = 0; upgrade < limits.Length; upgrade++) limits[upgrade] = LocalLimit(upgrade);

			var current = Read(PhotonNetwork.LocalPlayer);
			// nothing to send: unchanged, or no property yet and no limit set
			if (current == null ? limits.All(limit => limit == -1) : current.SequenceEqual(limits)) return;
			// the same limits are sent again only after ResendDelay
			if (lastSent != null && lastSent.SequenceEqual(limits) && Time.unscaledTime - lastSentTime < ResendDelay) return;

			// Plugin.Update calls Publish every 0.25 seconds. Without this record, the same array
			// could be set again on each tick until Read returns it.
			lastSent = limits;
			lastSentTime = Time.unscaledTime;
			PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable { { PropertyKey, limits } });
		}

		/// <summary>
		/// Anything stored under the key that is not an int[] reads as null.
		/// </summary>
		private static int[] Read(Player player) => player != null && player.CustomProperties.TryGetValue(PropertyKey, out var limits) ? limits as int[] : null;
	}
}
