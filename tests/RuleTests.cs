/*
 * The rules the features rest on: how many purchases are active, how purchases and limit changes move
 * the applied effect, whose limit applies and when it is sent, the stats list's rewrite and the
 * check that a patched game method still has the reads the mod expects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Photon.Pun;
using TMPro;
using UnityEngine;
using Xunit;

namespace UpgradeDowngrade
{
	/// <summary>
	/// Checks the mod's rules by calling Effects, LimitSync, the stats-list postfix, ReadReplacer
	/// and InitialisePatch directly and asserting on component fields, Photon properties or
	/// captured log text. Each test gets players through Join, so stored purchase counts are in the
	/// stats before their components start. A few tests also move the shared unscaled clock or
	/// change the start-up read counts, and they rely on GameTest to reset limits and room state
	/// afterwards.
	/// </summary>
	public class RuleTests : GameTest
	{
		/// <summary>
		/// Key under which the tests plant and read each player's limit array in Photon custom
		/// properties.
		/// </summary>
		private const string Property = "UpgradeDowngrade.Limits";

		[Fact]
		public void ActiveCountsNoMoreThanTheLimit()
		{
			Join("p1", true);
			var health = Index("Health");
			// No limit, which is -1 after every reset, leaves the count alone. A limit at or above
			// it also keeps 5, only 3 trims it, and counts of 0 or -1 pass through as they are.
			Assert.Equal(5, Effects.Active(health, "p1", 5));
			Limit("Health", 7);
			Assert.Equal(5, Effects.Active(health, "p1", 5));
			Limit("Health", 5);
			Assert.Equal(5, Effects.Active(health, "p1", 5));
			Limit("Health", 3);
			Assert.Equal(3, Effects.Active(health, "p1", 5));
			Assert.Equal(0, Effects.Active(health, "p1", 0));
			Assert.Equal(-1, Effects.Active(health, "p1", -1));
		}

		[Fact]
		public void MultiLevelPurchaseIsTrimmedAndMovesTheStoredOffset()
		{
			Limit("Strength", 3);
			var grabber = Join("p1", true, ("Strength", 2)).GetComponent<PhysGrabber>();
			StatsManager.instance.playerUpgradeStrength["p1"] = 5;
			// The stat jumps from 2 to 5 in one call, but with a limit of 3 only one of the three
			// new levels takes effect. Grab strength ends at base 1 plus 3.
			PunManager.instance.UpgradePlayerStrength("p1", 3);
			Assert.Equal(1 + 3, grabber.grabStrength);

			// Reconcile adds back only the two levels that were left out.
			Limit("Strength", -1);
			Effects.Reconcile();
			Assert.Equal(1 + 5, grabber.grabStrength);
			// With no limit, a change reported for a steam ID that never joined comes back whole.
			Assert.Equal(2, Effects.PurchaseChanged(Index("Strength"), "nobody", 2));
		}

		[Fact]
		public void ReconcileFollowsLowerLimitsAndTheSwitch()
		{
			var health = Join("p1", true, ("Health", 5)).GetComponent<PlayerHealth>();
			Join("r1", false, ("Stamina", 3));
			Limit("Health", 2);
			Effects.Reconcile();
			// 5 purchases give 200 and a limit of 2 gives 140, which fits 20 per level on 100.
			Assert.Equal(140, health.maxHealth);
			// Switching off restores every purchase, and switching back on reapplies the limit.
			Plugin.Enabled.Value = false;
			Effects.Reconcile();
			Assert.Equal(200, health.maxHealth);
			Plugin.Enabled.Value = true;
			Effects.Reconcile();
			Assert.Equal(140, health.maxHealth);
		}

		[Fact]
		public void LimitOfReadsTheConfigOrTheRoom()
		{
			Limit("Health", 2);
			var local = Join("p1", true);
			var remote = Join("r1", false);
			var unpublished = Join("r2", false);
			var other = Join("r3", false);
			remote.photonView.Owner.CustomProperties[Property] = new[] { 1 };
			other.photonView.Owner.CustomProperties[Property] = "1";

			Assert.Equal(2, LimitSync.LimitOf(local, 0));
			// Outside a room, remote limits are ignored.
			Assert.Equal(-1, LimitSync.LimitOf(remote, 0)); // single-player
			PhotonNetwork.InRoom = true;
			Assert.Equal(1, LimitSync.LimitOf(remote, 0));
			// An index past the end of the array, a missing property, a non-array value and a null
			// avatar all read as no limit.
			Assert.Equal(-1, LimitSync.LimitOf(remote, 1));
			Assert.Equal(-1, LimitSync.LimitOf(unpublished, 0));
			Assert.Equal(-1, LimitSync.LimitOf(other, 0));
			Assert.Equal(-1, LimitSync.LimitOf(null, 0));
		}

		[Fact]
		public void PublishSendsOnlyChangedLimitsAndResendsAfterThreeSeconds()
		{
			PhotonNetwork.InRoom = true;
			Time.unscaledTime += 10;
			var properties = PhotonNetwork.LocalPlayer.CustomProperties;
			LimitSync.Publish();
			// Every limit is still -1, so there is nothing to send.
			Assert.Empty(properties);

			Limit("Range", 2);
			LimitSync.Publish();
			Assert.Equal(2, ((int[]) properties[Property])[Index("Range")]);
			// not yet back from the server: the same array waits 3 s
			properties.Remove(Property);
			Time.unscaledTime += 2;
			LimitSync.Publish();
			// Only 2 s have passed since the last send, so the property is not restored.
			Assert.Empty(properties);
			Time.unscaledTime += 1.5f;
			LimitSync.Publish();
			var sent = properties[Property];

			Time.unscaledTime += 5;
			LimitSync.Publish();
			// The properties already hold the current limits, so no new array replaces them.
			Assert.Same(sent, properties[Property]);
		}

		[Fact]
		public void StatsListRewritesOnlyLimitedCounts()
		{
			var postfix = AccessTools.Method(typeof(StatsUIPatch), "Postfix");
			var numbers = new TextMeshProUGUI { text = "<b>5</b>\n<b>5</b>" };
			Limit("Health", 3);
			// Stamina's zero count has no line of its own. Wings has no limit and keeps its text,
			// and Health becomes limit/count.
			postfix.Invoke(null, new object[] { new Dictionary<string, int> { { "Wings", 5 }, { "Stamina", 0 }, { "Health", 5 } }, numbers });
			Assert.Equal("<b>5</b>\n<b>3/5</b>", numbers.text);

			numbers = new TextMeshProUGUI { text = "<b>2</b>" };
			postfix.Invoke(null, new object[] { new Dictionary<string, int> { { "Health", 2 } }, numbers });
			// A count under the limit keeps its text, though wrapping is still set to normal.
			Assert.Equal("<b>2</b>", numbers.text);
			Assert.Equal(TextWrappingModes.Normal, numbers.textWrappingMode);

			Plugin.ShowInStats.Value = false;
			numbers = new TextMeshProUGUI { text = "<b>5</b>" };
			postfix.Invoke(null, new object[] { new Dictionary<string, int> { { "Health", 5 } }, numbers });
			Assert.Equal("<b>5</b>", numbers.text);
		}

		[Fact]
		public void ChangedReadCountFailsThePatchAndDisablesTheMod()
		{
			var update = AccessTools.DeclaredMethod(typeof(CameraBob), "Update");
			// An expected count of 0 that differs from the reads in the method makes Replace
			// throw.
			Assert.Throws<InvalidOperationException>(() => ReadReplacer.Replace(PatchProcessor.GetOriginalInstructions(update), update, 0, null));

			// A start-up method with one read less than expected: the whole mod unpatches itself.
			new Harmony(Plugin.Guid).UnpatchAll(Plugin.Guid);
			var tumble = InitialisePatch.Targets.Keys.Single(method => method.DeclaringType.DeclaringType == typeof(PlayerTumble));
			// One read more than PlayerTumble's start-up code has, so the load reports 2 expected
			// and 1 found. The finally block puts the count back for later tests.
			InitialisePatch.Targets[tumble]++;
			BepInEx.BaseUnityPlugin broken = null;
			string log;
			try { log = Capture(() => broken = Host.Load()); }
			finally { InitialisePatch.Targets[tumble]--; }

			Assert.False(broken.enabled);
			Assert.Contains("Patching failed", log);
			Assert.Contains("expected 2 upgrade reads, found 1", log);
			Assert.False(Harmony.HasAnyPatches(Plugin.Guid));

			// the next start loads it whole again
			Loaded.enabled = false;
			// The shared Loaded is replaced, so later tests work with a fully patched mod.
			Assert.Contains("loaded.", Capture(() => Loaded = Host.Load()));
		}
	}
}
