/*
 * The host's part, and no more: the mod loader creates the plug-in's GameObject and component, a
 * scene brings the game's managers, and each frame advances the unscaled time and calls Update on
 * every enabled behaviour, as Unity does.
 */
using System.Reflection;
using BepInEx;
using UnityEngine;

namespace UpgradeDowngrade
{
	public static class Host
	{
		public const float FrameTime = 0.05f;

		public static StatsUI StatsList { get; private set; }

		// as the loader does: a GameObject, then AddComponent, which runs Awake
		public static BaseUnityPlugin Load() => new GameObject().AddComponent<Plugin>();

		// A new scene: what was not kept with DontSave goes, and the game's managers start.
		public static void NewGame()
		{
			foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>())
				if (behaviour.gameObject.hideFlags != HideFlags.HideAndDontSave) behaviour.enabled = false;
			var game = new GameObject();
			game.AddComponent<StatsManager>();
			game.AddComponent<GameDirector>();
			game.AddComponent<PunManager>();
			StatsList = game.AddComponent<StatsUI>();
		}

		public static void Frames(int count)
		{
			for (var frame = 0; frame < count; frame++)
			{
				Time.unscaledTime += FrameTime;
				foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>())
					if (behaviour.enabled) behaviour.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null)?.Invoke(behaviour, null);
			}
		}
	}
}
