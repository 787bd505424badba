/*
 * Stand-in for the game the mod runs in: its stats, players and their start-up coroutines, the
 * right-away purchase methods, three visual methods and the upgrade list. Each upgrade's effect is a
 * plain number on the part of the player it belongs to. Besides what the mod calls, only what the
 * example needs to act as the game is here: GameDirector.Spawn (a player joins), StatsManager.Buy
 * (a purchase) and StatsManager.Purchases (an upgrade's counts by its name in the list).
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;

public class StatsManager : MonoBehaviour
{
	private const string Prefix = "playerUpgrade";

	public static StatsManager instance;

	// purchase counts per steam ID; the name after the prefix is the upgrade's name in the list
	public Dictionary<string, int> playerUpgradeHealth = new(), playerUpgradeStamina = new(), playerUpgradeExtraJump = new(),
		playerUpgradeSpeed = new(), playerUpgradeStrength = new(), playerUpgradeRange = new(), playerUpgradeThrow = new(),
		playerUpgradeLaunch = new(), playerUpgradeMapPlayerCount = new(), playerUpgradeTumbleWings = new(),
		playerUpgradeCrouchRest = new(), playerUpgradeTumbleClimb = new(), playerUpgradeDeathHeadBattery = new();

	private void Awake() => instance = this;

	public int GetPlayerMaxHealth(string steamID) => 100 + 20 * playerUpgradeHealth.GetValueOrDefault(steamID);

	public static IEnumerable<string> Names => typeof(StatsManager).GetFields().Where(member => member.Name.StartsWith(Prefix)).Select(member => member.Name.Substring(Prefix.Length));

	public Dictionary<string, int> Purchases(string name) => (Dictionary<string, int>) GetType().GetField(Prefix + name)?.GetValue(this);

	// A purchase in the shop: the count goes up first, then the right-away method runs, called by
	// name as its RPC calls it.
	public void Buy(string steamID, string name)
	{
		var counts = Purchases(name);
		counts[steamID] = counts.GetValueOrDefault(steamID) + 1;
		typeof(PunManager).GetMethod("UpgradePlayer" + name).Invoke(PunManager.instance, new object[] { steamID, 1 });
	}
}

public class GameDirector : MonoBehaviour
{
	public static GameDirector instance;

	public List<PlayerAvatar> PlayerList = new();

	private void Awake() => instance = this;

	// A player joins: it enters the player list, then its parts run their start-up coroutines. Only
	// the local player has a controller and the cameras.
	public PlayerAvatar Spawn(string steamID, bool local)
	{
		var body = new GameObject();
		var avatar = body.AddComponent<PlayerAvatar>();
		avatar.steamID = steamID;
		avatar.isLocal = local;
		avatar.photonView = body.AddComponent<PhotonView>();
		avatar.photonView.Owner = local ? PhotonNetwork.LocalPlayer : new Player();
		body.AddComponent<PlayerAvatarVisuals>();
		PlayerList.Add(avatar);
		if (local)
		{
			body.AddComponent<CameraBob>();
			body.AddComponent<CameraZoom>();
			var controller = body.AddComponent<PlayerController>();
			controller.StartCoroutine(controller.LateStart());
		}
		var grabber = body.AddComponent<PhysGrabber>();
		grabber.StartCoroutine(grabber.LateStart());
		var tumble = body.AddComponent<PlayerTumble>();
		tumble.StartCoroutine(tumble.TumbleLaunchFetch());
		var health = body.AddComponent<PlayerHealth>();
		health.StartCoroutine(health.Fetch());
		avatar.StartCoroutine(avatar.LateStart());
		return avatar;
	}
}

public class GameManager : MonoBehaviour
{
	public static bool Multiplayer() => PhotonNetwork.InRoom;
}

public static class SemiFunc
{
	public static PlayerAvatar PlayerAvatarGetFromSteamID(string steamID) => GameDirector.instance.PlayerList.Find(avatar => avatar.steamID == steamID);
}

public class PlayerAvatar : MonoBehaviour
{
	public string steamID;
	public bool isLocal;
	public PhotonView photonView;
	public int upgradeMapPlayerCount, upgradeTumbleWings, upgradeCrouchRest, upgradeTumbleClimb, upgradeDeathHeadBattery;

	internal IEnumerator LateStart()
	{
		yield return null;
		var stats = StatsManager.instance;
		upgradeMapPlayerCount = stats.playerUpgradeMapPlayerCount.GetValueOrDefault(steamID, 0);
		stats.playerUpgradeTumbleWings.TryGetValue(steamID, out upgradeTumbleWings);
		stats.playerUpgradeCrouchRest.TryGetValue(steamID, out upgradeCrouchRest);
		stats.playerUpgradeTumbleClimb.TryGetValue(steamID, out upgradeTumbleClimb);
		upgradeDeathHeadBattery = stats.playerUpgradeDeathHeadBattery.GetValueOrDefault(steamID, 0);
	}
}

public class PlayerController : MonoBehaviour
{
	public int EnergyStart, JumpExtra, SprintSpeed;

	internal IEnumerator LateStart()
	{
		yield return null;
		var stats = StatsManager.instance;
		var steamID = GetComponent<PlayerAvatar>().steamID;
		EnergyStart = 40 + 10 * stats.playerUpgradeStamina.GetValueOrDefault(steamID, 0);
		stats.playerUpgradeExtraJump.TryGetValue(steamID, out JumpExtra);
		SprintSpeed = 5 + stats.playerUpgradeSpeed.GetValueOrDefault(steamID, 0);
	}
}

public class PhysGrabber : MonoBehaviour
{
	public int grabStrength, grabRange, throwStrength;

	internal IEnumerator LateStart()
	{
		yield return null;
		var stats = StatsManager.instance;
		var steamID = GetComponent<PlayerAvatar>().steamID;
		grabStrength = 1 + stats.playerUpgradeStrength.GetValueOrDefault(steamID, 0);
		grabRange = 4 + stats.playerUpgradeRange.GetValueOrDefault(steamID, 0);
		stats.playerUpgradeThrow.TryGetValue(steamID, out throwStrength);
	}
}

public class PlayerTumble : MonoBehaviour
{
	public int tumbleLaunch;

	internal IEnumerator TumbleLaunchFetch()
	{
		yield return null;
		StatsManager.instance.playerUpgradeLaunch.TryGetValue(GetComponent<PlayerAvatar>().steamID, out tumbleLaunch);
	}
}

public class PlayerHealth : MonoBehaviour
{
	public int maxHealth;

	internal IEnumerator Fetch()
	{
		yield return null;
		maxHealth = StatsManager.instance.GetPlayerMaxHealth(GetComponent<PlayerAvatar>().steamID);
	}
}

public class PlayerAvatarVisuals : MonoBehaviour
{
	public int wingLevel;

	private void Update() => AnimationLogic();

	private void AnimationLogic() => wingLevel = StatsManager.instance.playerUpgradeTumbleWings.GetValueOrDefault(GetComponent<PlayerAvatar>().steamID, 0);
}

public class CameraBob : MonoBehaviour
{
	public int sprintBob;

	private void Update() => StatsManager.instance.playerUpgradeSpeed.TryGetValue(GetComponent<PlayerAvatar>().steamID, out sprintBob);
}

public class CameraZoom : MonoBehaviour
{
	public int sprintZoom;

	private void Update() => sprintZoom = 2 * StatsManager.instance.playerUpgradeSpeed.GetValueOrDefault(GetComponent<PlayerAvatar>().steamID, 0);
}

// The right-away methods apply value levels of an upgrade to the player with that steam ID.
public class PunManager : MonoBehaviour
{
	public static PunManager instance;

	private void Awake() => instance = this;

	private static T Part<T>(string steamID) => SemiFunc.PlayerAvatarGetFromSteamID(steamID).GetComponent<T>();

	public void UpgradePlayerHealth(string _steamID, int value) => Part<PlayerHealth>(_steamID).maxHealth += 20 * value;

	// a remote player has no controller
	public void UpgradePlayerStamina(string _steamID, int value) { if (Part<PlayerController>(_steamID) is { } controller) controller.EnergyStart += 10 * value; }

	public void UpgradePlayerExtraJump(string _steamID, int value) { if (Part<PlayerController>(_steamID) is { } controller) controller.JumpExtra += value; }

	public void UpgradePlayerSpeed(string _steamID, int value) { if (Part<PlayerController>(_steamID) is { } controller) controller.SprintSpeed += value; }

	public void UpgradePlayerStrength(string _steamID, int value) => Part<PhysGrabber>(_steamID).grabStrength += value;

	public void UpgradePlayerRange(string _steamID, int value) => Part<PhysGrabber>(_steamID).grabRange += value;

	public void UpgradePlayerThrow(string _steamID, int value) => Part<PhysGrabber>(_steamID).throwStrength += value;

	public void UpgradePlayerLaunch(string _steamID, int value) => Part<PlayerTumble>(_steamID).tumbleLaunch += value;

	public void UpgradePlayerMapPlayerCount(string _steamID, int value) => Part<PlayerAvatar>(_steamID).upgradeMapPlayerCount += value;

	public void UpgradePlayerTumbleWings(string _steamID, int value) => Part<PlayerAvatar>(_steamID).upgradeTumbleWings += value;

	public void UpgradePlayerCrouchRest(string _steamID, int value) => Part<PlayerAvatar>(_steamID).upgradeCrouchRest += value;

	public void UpgradePlayerTumbleClimb(string _steamID, int value) => Part<PlayerAvatar>(_steamID).upgradeTumbleClimb += value;

	public void UpgradePlayerDeathHeadBattery(string _steamID, int value) => Part<PlayerAvatar>(_steamID).upgradeDeathHeadBattery += value;
}

// The upgrade list: one name and one bold count per line, for each upgrade the local player has.
public class StatsUI : MonoBehaviour
{
	public TextMeshProUGUI Text = new();
	private TextMeshProUGUI textNumbers = new();
	private Dictionary<string, int> playerUpgrades = new();

	public void Fetch()
	{
		var local = GameDirector.instance.PlayerList.Find(avatar => avatar.isLocal);
		playerUpgrades.Clear();
		foreach (var name in StatsManager.Names) playerUpgrades[name] = StatsManager.instance.Purchases(name).GetValueOrDefault(local ? local.steamID : "");
		var shown = playerUpgrades.Where(entry => entry.Value > 0).ToList();
		Text.text = string.Join("\n", shown.Select(entry => entry.Key));
		textNumbers.text = string.Join("\n", shown.Select(entry => $"<b>{entry.Value}</b>"));
	}
}
