/*
 * Describes one upgrade: its config label, its stats key and its right-away PunManager method,
 * plus delegates that read purchases, find the owner component and apply a change in level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UpgradeDowngrade
{
	internal sealed class Upgrade
	{
		public string Label;
		public string Key;
		public string RightAwayMethod;
		public Func<StatsManager, Dictionary<string, int>> Purchases;
		public Func<PlayerAvatar, Component> Owner;
		public Action<Component, int> Apply;
	}
}
