/*
 * The upgrades the mod limits, in config order. Each names its config label, its key in the stats
 * list and its right-away PunManager method, and says where its count is stored, which component
 * of the player holds its effect and how one level of that effect is applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UpgradeDowngrade
{
	internal static class Upgrades
	{
		public static readonly Upgrade[] All =
		{
			Make("Health", "Health", stats => stats.playerUpgradeHealth, avatar => avatar.GetComponent<PlayerHealth>(), (owner, delta) => ((PlayerHealth) owner).maxHealth += 20 * delta),
			Make("Stamina", "Stamina", stats => stats.playerUpgradeStamina, avatar => avatar.GetComponent<PlayerController>(), (owner, delta) => ((PlayerController) owner).EnergyStart += 10 * delta),
			Make("Extra Jump", "ExtraJump", stats => stats.playerUpgradeExtraJump, avatar => avatar.GetComponent<PlayerController>(), (owner, delta) => ((PlayerController) owner).JumpExtra += delta),
			Make("Sprint Speed", "Speed", stats => stats.playerUpgradeSpeed, avatar => avatar.GetComponent<PlayerController>(), (owner, delta) => ((PlayerController) owner).SprintSpeed += delta),
			Make("Grab Strength", "Strength", stats => stats.playerUpgradeStrength, avatar => avatar.GetComponent<PhysGrabber>(), (owner, delta) => ((PhysGrabber) owner).grabStrength += delta),
			Make("Grab Range", "Range", stats => stats.playerUpgradeRange, avatar => avatar.GetComponent<PhysGrabber>(), (owner, delta) => ((PhysGrabber) owner).grabRange += delta),
			Make("Grab Throw", "Throw", stats => stats.playerUpgradeThrow, avatar => avatar.GetComponent<PhysGrabber>(), (owner, delta) => ((PhysGrabber) owner).throwStrength += delta),
			Make("Tumble Launch", "Launch", stats => stats.playerUpgradeLaunch, avatar => avatar.GetComponent<PlayerTumble>(), (owner, delta) => ((PlayerTumble) owner).tumbleLaunch += delta),
			// the avatar's own coroutine reads these, so the avatar is their owner
			Make("Map Player Count", "MapPlayerCount", stats => stats.playerUpgradeMapPlayerCount, avatar => avatar, (owner, delta) => ((PlayerAvatar) owner).upgradeMapPlayerCount += delta),
			Make("Tumble Wings", "TumbleWings", stats => stats.playerUpgradeTumbleWings, avatar => avatar, (owner, delta) => ((PlayerAvatar) owner).upgradeTumbleWings += delta),
			Make("Crouch Rest", "CrouchRest", stats => stats.playerUpgradeCrouchRest, avatar => avatar, (owner, delta) => ((PlayerAvatar) owner).upgradeCrouchRest += delta),
			Make("Tumble Climb", "TumbleClimb", stats => stats.playerUpgradeTumbleClimb, avatar => avatar, (owner, delta) => ((PlayerAvatar) owner).upgradeTumbleClimb += delta),
			Make("Death Head Battery", "DeathHeadBattery", stats => stats.playerUpgradeDeathHeadBattery, avatar => avatar, (owner, delta) => ((PlayerAvatar) owner).upgradeDeathHeadBattery += delta)
		};

		// The right-away method's name is the stats key after "UpgradePlayer".
		private static Upgrade Make(string label, string key, Func<StatsManager, Dictionary<string, int>> purchases, Func<PlayerAvatar, Component> owner, Action<Component, int> apply) =>
			new Upgrade { Label = label, Key = key, RightAwayMethod = "UpgradePlayer" + key, Purchases = purchases, Owner = owner, Apply = apply };

		public static string SteamID(PlayerAvatar avatar) => avatar.steamID;

		public static bool IsLocal(PlayerAvatar avatar) => avatar.isLocal;

		// Matched by reference: only the very dictionary the stats keep for an upgrade counts.
		public static int IndexOf(IReadOnlyDictionary<string, int> purchases)
		{
			var stats = StatsManager.instance;
			return stats ? Array.FindIndex(All, upgrade => ReferenceEquals(upgrade.Purchases(stats), purchases)) : -1;
		}

		// the local player's purchases of an upgrade, 0 outside a game
		public static int LocalPurchases(int upgrade)
		{
			var stats = StatsManager.instance;
			var local = GameDirector.instance ? GameDirector.instance.PlayerList.FirstOrDefault(avatar => avatar && IsLocal(avatar)) : null;
			return stats && local ? All[upgrade].Purchases(stats).GetValueOrDefault(SteamID(local)) : 0;
		}
	}
}
