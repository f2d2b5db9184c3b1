// Stands in for the app-store billing (Google Play / Amazon in-app purchase) behind the game's
// InAppPurchaseManager: the product list comes from the local file Resources/XML/StoreProducts.xml,
// and the store ANSWERS UNPAID: every purchase reports failure on a later frame. Only a test's own
// call to InAppPurchaseManager.TestApprovePurchases(true) makes purchases succeed.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

public class IAPItem
{
	public string title;
	public string price;
	public string description;
}

public static class InAppPurchaseManager
{
	public enum AndroidStore { Google, Amazon }

	public static event Action productsLoadFinishedEvent;
	public static event Action<string> productsLoadFailedEvent;
	public static event Action productPurchaseSucceededEvent;
	public static event Action<string> productPurchaseFailedEvent;
	public static event Action<string> billingIsNotSupportedEvent;

	private static List<IAPItem> items = new List<IAPItem>();
	private static bool approvePurchases;

	/// <summary>For tests only: from now on purchases succeed (true) or fail unpaid (false).</summary>
	public static void TestApprovePurchases(bool approve)
	{
		approvePurchases = approve;
	}

	public static void LoadStoreProducts()
	{
		NativeCallbacks.Later(() =>
		{
			TextAsset file = Resources.Load("XML/StoreProducts") as TextAsset;
			if (file == null)
			{
				if (productsLoadFailedEvent != null) productsLoadFailedEvent("The store has no products");
				return;
			}
			List<IAPItem> loaded = new List<IAPItem>();
			foreach (XElement p in XElement.Parse(file.text).Elements("Product"))
				loaded.Add(new IAPItem { title = (string)p.Attribute("title"), price = (string)p.Attribute("price"), description = (string)p.Attribute("description") });
			items = loaded;
			if (productsLoadFinishedEvent != null) productsLoadFinishedEvent();
		});
	}

	public static List<IAPItem> GetItems()
	{
		return items;
	}

	public static void PurchaseItem(IAPItem item)
	{
		bool paid = approvePurchases;
		NativeCallbacks.Later(() =>
		{
			if (paid) { if (productPurchaseSucceededEvent != null) productPurchaseSucceededEvent(); }
			else if (productPurchaseFailedEvent != null) productPurchaseFailedEvent("Purchase of " + item.title + " was not completed: payment was not made.");
		});
	}

	/// <summary>Pumped every frame by the store screen; the store's replies come through NativeCallbacks.</summary>
	public static void Update()
	{
	}
}
