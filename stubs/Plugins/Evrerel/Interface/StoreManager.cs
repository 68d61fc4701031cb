// Stands in for the app-store billing plug-in: no store is reachable here, so nothing is paid and no product has a title or price.
using System;
using UnityEngine;

namespace Evrerel.Interface
{
	public class StoreManager
	{
		static StoreManager instance;

		public static StoreManager Instance
		{
			get
			{
				if (instance == null)
					instance = new StoreManager();
				return instance;
			}
		}

		public event Action OnSubscriptionChanged;

		/// <summary>
		/// Whether the premium subscription is paid. The store never sets it.
		/// </summary>
		public bool HasSubscription { get; private set; }

		/// <summary>
		/// Stand-in only, for tests: marks the subscription paid or unpaid, as a finished purchase would.
		/// </summary>
		public void SetPaidForTests(bool paid)
		{
			HasSubscription = paid;
			if (OnSubscriptionChanged != null)
				OnSubscriptionChanged();
		}

		/// <summary>
		/// Null: the store lists no products.
		/// </summary>
		public string PriceForProduct(string productId)
		{
			return null;
		}

		/// <summary>
		/// Null: the store lists no products.
		/// </summary>
		public string GetTitle(string productId)
		{
			return null;
		}

		public void BuyProduct(string productId)
		{
			Debug.Log("StoreManager: no store here, " + productId + " is not bought");
		}
	}
}
