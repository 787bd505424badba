/*
 * One test for each feature of the mod, run as the game runs it: players start through the game
 * stand-in, purchases go through its shop, and time passes in the host's frames.
 */
using System.Linq;
using HarmonyLib;
using Photon.Pun;
using TMPro;
using Xunit;

namespace UpgradeDowngrade
{
	public class FeatureTests : GameTest
	{
		[Fact]
		public void LoadBindsTheConfigAndPatchesTheReads()
		{
			Assert.Contains("Upgrade/Downgrade 1.0.1 loaded.", LoadLog);
			Assert.DoesNotContain("Patching failed", LoadLog);
			Assert.Equal(new[] { "Enabled", "Show Active In Upgrade List" }.Concat(Upgrades.All.Select(upgrade => "Active Upgrades/" + upgrade.Label)),
				Loaded.Config.Entries.Select(entry => entry.Section == "General" ? entry.Key : entry.Section + "/" + entry.Key));
			// Every entry after the two General ones is a per-upgrade limit, and each one is
			// expected to start at -1.
			Assert.All(Loaded.Config.Entries.Skip(2), entry => Assert.Equal(-1, entry.BoxedValue));
			Assert.True(Harmony.HasAnyPatches(Plugin.Guid));

			Limit("Stamina", 2);
			// Four Stamina levels are bought but the limit is 2, so the controller's start-up read
			// is expected to see 2: 40 + 10 * 2 = 60, not 80.
			Assert.Equal(40 + 10 * 2, Join("p1", true, ("Stamina", 4)).GetComponent<PlayerController>().EnergyStart);
		}

		[Fact]
		public void LimitEntryClampsAndItsSliderGrows()
		{
			var entry = Plugin.Limits[Index("Health")];
			var range = (LimitRange) entry.Description.AcceptableValues;
			// The entry's setter clamps through its acceptable values, so -5 comes back as -1.
			entry.Value = -5;
			Assert.Equal(-1, entry.Value);
			Assert.Equal("# -1 or higher, no maximum", range.ToDescriptionString());
			// The slider's maximum is expected to grow with the set value and with a joined
			// player's purchase count, and to reach int.MaxValue without overflowing.
			Assert.Equal(50, range.MaxValue);
			entry.Value = 30;
			Assert.Equal(60, range.MaxValue);
			Join("p1", true, ("Health", 70));
			Assert.Equal(70, range.MaxValue);
			entry.Value = int.MaxValue;
			Assert.Equal(int.MaxValue, range.MaxValue);
		}

		[Fact]
		public void StartUpReadsGiveActiveCounts()
		{
			Limit("Health", 3);
			Limit("Stamina", 1);
			Limit("Strength", 0);
			Limit("Launch", 1);
			Limit("CrouchRest", 2);
			// Range has no limit set here, so its two purchases all count (grabRange 4 + 2), while
			// a limit of 0 leaves grabStrength at its base of 1.
			var avatar = Join("p1", true, ("Health", 5), ("Stamina", 4), ("Strength", 3), ("Launch", 2), ("CrouchRest", 4), ("Range", 2));

			Assert.Equal(100 + 20 * 3, avatar.GetComponent<PlayerHealth>().maxHealth);
			Assert.Equal(40 + 10 * 1, avatar.GetComponent<PlayerController>().EnergyStart);
			Assert.Equal(1, avatar.GetComponent<PhysGrabber>().grabStrength);
			Assert.Equal(4 + 2, avatar.GetComponent<PhysGrabber>().grabRange);
			Assert.Equal(1, avatar.GetComponent<PlayerTumble>().tumbleLaunch);
			Assert.Equal(2, avatar.upgradeCrouchRest);
		}

		[Fact]
		public void VisualsReadActiveCounts()
		{
			Limit("Speed", 2);
			Limit("TumbleWings", 1);
			var avatar = Join("p1", true, ("Speed", 4), ("TumbleWings", 3));
			// One frame runs each enabled behaviour's Update, which is where the wings and camera
			// parts read the stats.
			Host.Frames(1);

			Assert.Equal(1, avatar.GetComponent<PlayerAvatarVisuals>().wingLevel);
			Assert.Equal(2, avatar.GetComponent<CameraBob>().sprintBob);
			Assert.Equal(2 * 2, avatar.GetComponent<CameraZoom>().sprintZoom);
		}

		[Fact]
		public void PurchaseBeyondTheLimitAppliesNothing()
		{
			Limit("Health", 3);
			var health = Join("p1", true, ("Health", 2)).GetComponent<PlayerHealth>();
			// Two levels bought under a limit of 3 give 140, and this third purchase applies,
			// giving 160. The fourth is still counted in the stats, reaching 4, but adds no
			// health.
			StatsManager.instance.Buy("p1", "Health");
			Assert.Equal(160, health.maxHealth);
			StatsManager.instance.Buy("p1", "Health");
			Assert.Equal(160, health.maxHealth);
			Assert.Equal(4, StatsManager.instance.playerUpgradeHealth["p1"]);
		}

		[Fact]
		public void LimitChangedWhilePlayingIsAppliedOnTheNextTick()
		{
			Limit("Health", 3);
			var health = Join("p1", true, ("Health", 5)).GetComponent<PlayerHealth>();
			Limit("Health", 4);
			// Six frames are 0.3 seconds of unscaled time. The raised limit is then expected to
			// give 100 + 20 * 4 = 180.
			Host.Frames(6);
			Assert.Equal(180, health.maxHealth);
		}

		[Fact]
		public void LimitsArePublishedAndARemotePlayersLimitsApplyToIt()
		{
			// This makes GameManager.Multiplayer return true.
			PhotonNetwork.InRoom = true;
			Limit("Health", 2);
			var remote = Join("r1", false, ("Strength", 4));
			// The remote player publishes -1 for every upgrade except Strength, which gets 1. Of
			// its four purchases, only one is then expected to add to the base of 1.
			remote.photonView.Owner.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "UpgradeDowngrade.Limits", Upgrades.All.Select(upgrade => upgrade.Key == "Strength" ? 1 : -1).ToArray() } });
			Host.Frames(6);

			Assert.Equal(Plugin.Limits.Select(limit => limit.Value), (int[]) PhotonNetwork.LocalPlayer.CustomProperties["UpgradeDowngrade.Limits"]);
			Assert.Equal(1 + 1, remote.GetComponent<PhysGrabber>().grabStrength);
		}

		[Fact]
		public void StatsListShowsActiveOverPurchased()
		{
			Limit("Health", 3);
			Limit("Stamina", 3);
			Join("p1", true, ("Health", 5), ("Stamina", 2));
			Host.StatsList.Fetch();

			var numbers = (TextMeshProUGUI) AccessTools.Field(typeof(StatsUI), "textNumbers").GetValue(Host.StatsList);
			// Health is limited from 5 to 3, so it shows both numbers. Stamina's 2 is under its
			// limit of 3, so it shows the count alone.
			Assert.Equal("<b>3/5</b>\n<b>2</b>", numbers.text);
			Assert.Equal(TextWrappingModes.NoWrap, numbers.textWrappingMode);
		}
	}
}
