using System;
using Evrerel.Interface;

namespace Evrerel.Sky
{
	/// <summary>
	/// The premium gate. PremiumAccessEnabled asks the store whether the subscription is paid;
	/// BaseAccessEnabled is for a build whose base version is sold too (null: the base is free).
	/// A null check counts as access granted.
	/// </summary>
	public static class Unlocker
	{
		public static Func<bool> PremiumAccessEnabled = () => StoreManager.Instance.HasSubscription;

		public static Func<bool> BaseAccessEnabled;
	}
}
