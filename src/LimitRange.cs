/*
 * A config value range for one upgrade's limit. Any value from -1 up is valid, and the top of the
 * slider grows with the entry's value and with the local purchases.
 */
using System;
using BepInEx.Configuration;

namespace UpgradeDowngrade
{
	// Acceptable-values range without a fixed top. The slider covers up to 50, twice the
	// value or the local purchases, whichever is biggest.
	internal sealed class LimitRange : AcceptableValueRange<int>
	{
		private const int MinSliderEnd = 50;

		private readonly int upgrade;

		/// <summary>
		/// This is set after the entry is bound. Until then MaxValue treats the value as 0.
		/// </summary>
		internal ConfigEntry<int> Entry;

		public LimitRange(int upgrade) : base(-1, MinSliderEnd) => this.upgrade = upgrade;

		public override int MaxValue
		{
			get
			{
				var current = Entry?.Value ?? 0;
				// Doubling is capped at int.MaxValue so it cannot overflow. For example, a value
				// of 30 with 70 purchases gives a top of 70.
				var doubled = current > int.MaxValue / 2 ? int.MaxValue : current * 2;
				return Math.Max(MinSliderEnd, Math.Max(doubled, Upgrades.LocalPurchases(upgrade)));
			}
		}

		public override object Clamp(object value) => Math.Max(MinValue, (int) value);

		public override bool IsValid(object value) => (int) value >= MinValue;

		public override string ToDescriptionString() => $"# {MinValue} or higher, no maximum";
	}
}
