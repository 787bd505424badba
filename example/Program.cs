/*
 * The start: loads the mod as the loader does, starts a game, then reads one command a line from
 * standard input for what a player does, until the input ends. Every value shown is read off the
 * game stand-in, the config or the Photon properties, as the mod's own code left them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using ExitGames.Client.Photon;
using Photon.Pun;
using TMPro;
using UnityEngine;

namespace UpgradeDowngrade
{
	public static class Program
	{
		private const string LimitsProperty = "UpgradeDowngrade.Limits";

		private static ConfigFile config;

		public static void Main()
		{
			config = Host.Load().Config;
			Host.NewGame();
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0) continue;
				if (Console.IsInputRedirected) Console.WriteLine("> " + line);
				try
				{
					Run(words);
				}
				catch (Exception error) when (error is ArgumentException || error is FormatException || error is OverflowException || error is InvalidCastException)
				{
					Console.WriteLine("error: " + error.Message);
				}
			}
		}

		private static void Run(string[] words)
		{
			switch (words[0])
			{
				case "start": // start local|remote <steam id> [Key=count ...]
					var local = Word(words, 1) == "local" ? true : Word(words, 1) == "remote" ? false : throw new ArgumentException("start local or start remote");
					var steamID = Word(words, 2);
					foreach (var count in words.Skip(3).Select(word => word.Split('=')))
						Purchases(count[0])[steamID] = int.Parse(Word(count, 1), CultureInfo.InvariantCulture);
					GameDirector.instance.Spawn(steamID, local);
					break;
				case "buy": // buy <steam id> <Key>
					Purchases(Word(words, 2));
					StatsManager.instance.Buy(Avatar(Word(words, 1)).steamID, words[2]);
					break;
				case "set": // set <config key> <value>, the key's spaces written as '_'
					var entry = Entry(Word(words, 1));
					entry.BoxedValue = Convert.ChangeType(Word(words, 2), entry.BoxedValue.GetType(), CultureInfo.InvariantCulture);
					Console.WriteLine($"{entry.Key} = {entry.BoxedValue}");
					break;
				case "frames":
					Host.Frames(int.Parse(Word(words, 1), CultureInfo.InvariantCulture));
					break;
				case "wait": // seconds of frames
					Host.Frames((int) Math.Round(double.Parse(Word(words, 1), CultureInfo.InvariantCulture) / Host.FrameTime));
					break;
				case "join":
					PhotonNetwork.InRoom = true;
					break;
				case "limits": // limits <steam id> <limit per upgrade ...>: what a remote player published
					var limits = words.Skip(2).Select(word => int.Parse(word, CultureInfo.InvariantCulture)).ToArray();
					Avatar(Word(words, 1)).photonView.Owner.SetCustomProperties(new Hashtable { { LimitsProperty, limits } });
					break;
				case "show":
					Show(Avatar(Word(words, 1)));
					break;
				case "stats":
					ShowStats();
					break;
				case "config":
					ShowConfig();
					break;
				default:
					throw new ArgumentException("unknown command " + words[0]);
			}
		}

		private static string Word(string[] words, int index) => index < words.Length ? words[index] : throw new ArgumentException($"'{words[0]}' needs more words");

		private static Dictionary<string, int> Purchases(string key) => StatsManager.instance.Purchases(key) ?? throw new ArgumentException("unknown upgrade " + key);

		private static PlayerAvatar Avatar(string steamID) => SemiFunc.PlayerAvatarGetFromSteamID(steamID) ?? throw new ArgumentException("no player " + steamID);

		private static ConfigEntryBase Entry(string key) => config.Entries.FirstOrDefault(entry => entry.Key == key.Replace('_', ' ')) ?? throw new ArgumentException("unknown config key " + key);

		// every number the player's parts hold, then the player's published limits
		private static void Show(PlayerAvatar avatar)
		{
			foreach (var part in UnityEngine.Object.FindObjectsOfType<Component>().Where(part => part.gameObject == avatar.gameObject))
				foreach (var field in part.GetType().GetFields().Where(field => field.FieldType == typeof(int)))
					Console.WriteLine($"{part.GetType().Name}.{field.Name} = {field.GetValue(part)}");
			var published = avatar.photonView.Owner.CustomProperties.TryGetValue(LimitsProperty, out var value) ? string.Join(" ", (int[]) value) : "none";
			Console.WriteLine($"{LimitsProperty}: {published}");
		}

		// the names column beside the numbers column, line by line
		private static void ShowStats()
		{
			Host.StatsList.Fetch();
			var numbers = (TextMeshProUGUI) typeof(StatsUI).GetField("textNumbers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Host.StatsList);
			var names = Host.StatsList.Text.text.Split('\n');
			var counts = numbers.text.Split('\n');
			for (var line = 0; line < names.Length; line++)
				Console.WriteLine($"{names[line],-18} {(line < counts.Length ? counts[line] : "")}");
			Console.WriteLine($"(wrapping {numbers.textWrappingMode})");
		}

		private static void ShowConfig()
		{
			foreach (var entry in config.Entries)
			{
				Console.WriteLine($"[{entry.Section}] {entry.Key} = {entry.BoxedValue}");
				Console.WriteLine($"  {entry.Description.Description}");
				if (entry.Description.AcceptableValues is AcceptableValueRange<int> range)
					Console.WriteLine($"  {range.ToDescriptionString()}, slider {range.MinValue} to {range.MaxValue}");
			}
		}
	}
}
