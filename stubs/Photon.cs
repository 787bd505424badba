/*
 * Stand-in for Photon PUN as the mod sees it: a room flag, players whose custom properties are
 * stored at once (there is no server and no other client) and a view that names its owner.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace ExitGames.Client.Photon
{
	public class Hashtable : Dictionary<object, object> { }
}

namespace Photon.Realtime
{
	public class Player
	{
		public Hashtable CustomProperties { get; } = new();

		public void SetCustomProperties(Hashtable propertiesToSet)
		{
			foreach (var property in propertiesToSet) CustomProperties[property.Key] = property.Value;
		}
	}
}

namespace Photon.Pun
{
	public static class PhotonNetwork
	{
		// set by the host when the player joins a room
		public static bool InRoom;
		public static readonly Player LocalPlayer = new();
	}

	public class PhotonView : MonoBehaviour
	{
		public Player Owner;
	}
}
