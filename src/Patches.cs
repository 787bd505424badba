/*
 * Rewrites the game's reads of upgrade counts so they return active counts. ReadReplacer
 * transpiles the start-up coroutines and three per-frame visual methods. It swaps each matching
 * call for a Reads method and checks how many calls it swapped. Start-up sites also pass the
 * coroutine's captured instance, so Effects can reconcile it later. A prefix trims right-away
 * purchase calls, and a postfix on the stats list rewrites bold numbers as active/purchased.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.RegularExpressions;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace UpgradeDowngrade
{
	// Where purchase counts turn into gameplay at start-up. The reads are rewritten to the
	// active purchases, while the counts in 'playerUpgrades' stay as they are.
	[HarmonyPatch]
	internal static class InitialisePatch
	{
		/// <summary>
		/// An iterator's body runs in its enumerator's MoveNext, so that is the method patched. A
		/// missing method throws while the class initialises, and Plugin's catch handles it.
		/// </summary>
		private static MethodBase Coroutine(Type type, string name) =>
			AccessTools.EnumeratorMoveNext(AccessTools.DeclaredMethod(type, name)) ?? throw new MissingMethodException(type.Name, name);

		private static IEnumerable<MethodBase> TargetMethods() => Targets.Keys;

		// coroutine body -> expected number of upgrade reads
		internal static readonly Dictionary<MethodBase, int> Targets = new Dictionary<MethodBase, int>
		{
			{ Coroutine(typeof(PlayerController), "LateStart"), 3 },
			{ Coroutine(typeof(PlayerAvatar), "LateStart"), 5 },
			{ Coroutine(typeof(PhysGrabber), "LateStart"), 3 },
			{ Coroutine(typeof(PlayerTumble), "TumbleLaunchFetch"), 1 },
			{ Coroutine(typeof(PlayerHealth), "Fetch"), 1 }
		};

		/// <summary>
		/// The counts in Targets must match exactly or Replace throws. This way a changed game
		/// method fails the whole patch instead of leaving a read unchanged.
		/// </summary>
		internal static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, MethodBase original)
		{
			// The enumerator keeps its outer instance in a field whose name ends in "__this".
			// Single throws if there is no such field or more than one.
			var thisField = AccessTools.GetDeclaredFields(original.DeclaringType).Single(field => field.Name.EndsWith("__this"));
			return ReadReplacer.Replace(instructions, original, Targets[original], thisField);
		}
	}

	// Visual uses of the purchase counts, which read the active ones instead.
	[HarmonyPatch]
	internal static class VisualsPatch
	{
		internal static IEnumerable<MethodBase> TargetMethods()
		{
			yield return AccessTools.DeclaredMethod(typeof(PlayerAvatarVisuals), "AnimationLogic", Type.EmptyTypes);
			yield return AccessTools.DeclaredMethod(typeof(CameraBob), "Update", Type.EmptyTypes);
			yield return AccessTools.DeclaredMethod(typeof(CameraZoom), "Update", Type.EmptyTypes);
		}

		/// <summary>
		/// There is no owner field here, so the plain reads are used, and each method must contain
		/// exactly one.
		/// </summary>
		internal static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, MethodBase original) => ReadReplacer.Replace(instructions, original, 1, null);
	}

	internal static class ReadReplacer
	{
		private static readonly MethodInfo TryGetValue = AccessTools.Method(typeof(Dictionary<string, int>), nameof(Dictionary<string, int>.TryGetValue));
		private static readonly MethodInfo GetPlayerMaxHealth = AccessTools.Method(typeof(StatsManager), nameof(StatsManager.GetPlayerMaxHealth));

		// 'self' is the coroutine's captured instance; when given, the initial reads are used
		// and receive it as the owner.
		public static List<CodeInstruction> Replace(IEnumerable<CodeInstruction> instructions, MethodBase original, int expected, FieldInfo self)
		{
			var output = new List<CodeInstruction>();
			var replaced = 0;

			foreach (var instruction in instructions)
			{
				// Instructions whose operand is not a method yield null and are copied as they
				// are.
				var replacement = ReplacementFor(instruction.operand as MethodInfo, self != null);
				if (replacement == null)
				{
					output.Add(instruction);
					continue;
				}

				var call = new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(Reads), replacement));
				if (self != null)
				{
					// The original instruction object is reused as ldarg.0, so any labels or
					// blocks on it stay in place. Together with the ldfld it pushes the captured
					// instance as the owner argument, after the call's own arguments.
					instruction.opcode = OpCodes.Ldarg_0;
					instruction.operand = null;
					output.Add(instruction);
					output.Add(new CodeInstruction(OpCodes.Ldfld, self));
					output.Add(call);
				}
				else
				{
					// The Reads methods are static and take the receiver as their first parameter,
					// so the stack already matches and only the call target changes.
					instruction.opcode = call.opcode;
					instruction.operand = call.operand;
					output.Add(instruction);
				}
				replaced++;
			}

			// A wrong count means the game method changed shape. Throwing aborts PatchAll, which
			// Plugin catches.
			if (replaced != expected)
				throw new InvalidOperationException($"{original.DeclaringType?.FullName}.{original.Name}: expected {expected} upgrade reads, found {replaced}");
			return output;
		}

		// A count counts as read when it goes into
		//  - Dictionary.TryGetValue,
		//  - GetValueOrDefault<string, int>, or
		//  - StatsManager.GetPlayerMaxHealth (initial reads only)
		private static string ReplacementFor(MethodInfo method, bool initialise)
		{
			if (method == null) return null;
			if (method == TryGetValue) return initialise ? nameof(Reads.InitTryGetValue) : nameof(Reads.TryGetValue);
			// GetPlayerMaxHealth is replaced only in start-up targets. InitMaxHealth takes the
			// stats instance and steamID the game call already pushed, plus the owner.
			if (method == GetPlayerMaxHealth && initialise) return nameof(Reads.InitMaxHealth);
			// This matches the three-parameter GetValueOrDefault with string keys and int values,
			// whose third argument is the default.
			if (method.Name == "GetValueOrDefault"
				&& method.IsGenericMethod && method.GetParameters().Length == 3
				&& method.GetGenericArguments().SequenceEqual(new[] { typeof(string), typeof(int) }))
				return initialise ? nameof(Reads.InitGetValue) : nameof(Reads.GetValue);
			return null;
		}
	}

	// Purchases applied right away: the change is reduced by what falls beyond the limit,
	// and the original is skipped when nothing is left.
	[HarmonyPatch]
	internal static class RightAwayPatch
	{
		internal static IEnumerable<MethodBase> TargetMethods() =>
			Upgrades.All.Select(upgrade => AccessTools.DeclaredMethod(typeof(PunManager), upgrade.RightAwayMethod, new[] { typeof(string), typeof(int) })
				?? throw new MissingMethodException("PunManager", upgrade.RightAwayMethod));

		/// <summary>
		/// Harmony injects __originalMethod and binds _steamID and value by name to the target's
		/// parameters.
		/// </summary>
		internal static bool Prefix(MethodBase __originalMethod, string _steamID, ref int value)
		{
			// The index is found by method name, the same RightAwayMethod that TargetMethods used
			// to select this target.
			var index = Array.FindIndex(Upgrades.All, upgrade => upgrade.RightAwayMethod == __originalMethod.Name);
			value = Effects.PurchaseChanged(index, _steamID, value);
			// Returning false skips the game's method. This happens when the whole change lies
			// beyond the limit, for example a fourth purchase under limit 3.
			return value != 0;
		}
	}

	[HarmonyPatch(typeof(StatsUI), "Fetch")]
	internal static class StatsUIPatch
	{
		/// <summary>
		/// Each match is a bold integer in the stats text.
		/// </summary>
		private static readonly Regex Number = new Regex(@"<b>(\d+)</b>");

		private static void Postfix(Dictionary<string, int> ___playerUpgrades, TextMeshProUGUI ___textNumbers)
		{
			if (!Plugin.ShowInStats.Value) return;

			var lines = new List<string>();
			var anyShown = false;
			foreach (var entry in ___playerUpgrades)
			{
				// The lines list gets one slot per positive count, in dictionary order, and the
				// replacement pairs those slots with the bold numbers in that order.
				if (entry.Value <= 0) continue;

				var upgrade = Array.FindIndex(Upgrades.All, type => type.Key == entry.Key);
				// Only the local limit is shown, and keys with no matching upgrade are never
				// limited.
				var limit = upgrade < 0 ? -1 : LimitSync.LocalLimit(upgrade);
				// With limit 3 and 5 purchased, the text becomes "3/5". A limit of 5 or -1 leaves
				// the number as it is.
				var limited = limit >= 0 && limit < entry.Value;
				anyShown |= limited;

				lines.Add(limited ? $"<b>{limit}/{entry.Value}</b>" : null); // null = unchanged
			}
			if (!anyShown) return; // nothing limited: text stays

			var index = 0;
			// NoWrap keeps the wider "3/5" text on one line.
			___textNumbers.textWrappingMode = TextWrappingModes.NoWrap; 
			// A bold number past the end of the list, or one whose slot is null, keeps its
			// original text.
			___textNumbers.text = Number.Replace(___textNumbers.text, match =>
				index < lines.Count ? lines[index++] ?? match.Value : match.Value);
		}
	}
}
