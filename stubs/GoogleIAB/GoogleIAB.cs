// Stand-in for the Google Play in-app billing plug-in (GoogleIAB, GoogleIABManager): nothing is
// bought. Billing is supported; the inventory lists the products asked for, each priced in yen by
// the number at the end of its id ("..._0330" is ¥330); every purchase is answered unpaid (the
// user cancelled), unless a test has set paidForTest. Answers come on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GooglePurchase
{
	public string productId;
	public int purchaseState;
}

public class GoogleSkuInfo
{
	public string productId;
	public string price;
	public string title;
	public string description;
}

public static class GoogleIABManager
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string, int> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	internal static void BillingSupported() { if (billingSupportedEvent != null) { billingSupportedEvent(); } }
	internal static void InventorySucceeded(List<GooglePurchase> p, List<GoogleSkuInfo> s) { if (queryInventorySucceededEvent != null) { queryInventorySucceededEvent(p, s); } }
	internal static void PurchaseSucceeded(GooglePurchase p) { if (purchaseSucceededEvent != null) { purchaseSucceededEvent(p); } }
	internal static void PurchaseFailed(string error, int response) { if (purchaseFailedEvent != null) { purchaseFailedEvent(error, response); } }
	internal static void ConsumeSucceeded(GooglePurchase p) { if (consumePurchaseSucceededEvent != null) { consumePurchaseSucceededEvent(p); } }
}

public static class GoogleIAB
{
	// Only a test may set this: purchases are then answered paid.
	public static bool paidForTest;

	public static void init(string publicKey) { EngineRunner.Post(GoogleIABManager.BillingSupported); }
	public static void setAutoVerifySignatures(bool shouldVerify) { }

	public static void queryInventory(string[] skus)
	{
		List<GoogleSkuInfo> info = new List<GoogleSkuInfo>();
		foreach (string sku in skus)
		{
			int yen = int.Parse(sku.Substring(sku.LastIndexOf('_') + 1));
			info.Add(new GoogleSkuInfo { productId = sku, price = "¥" + yen.ToString("N0", System.Globalization.CultureInfo.InvariantCulture), title = sku, description = string.Empty });
		}
		EngineRunner.Post(() => GoogleIABManager.InventorySucceeded(new List<GooglePurchase>(), info));
	}

	public static void purchaseProduct(string sku)
	{
		Debug.Log("GoogleIAB: purchase " + sku + (paidForTest ? " paid" : " not paid"));
		if (paidForTest)
		{
			EngineRunner.Post(() => GoogleIABManager.PurchaseSucceeded(new GooglePurchase { productId = sku, purchaseState = 0 }));
		}
		else
		{
			// 1: BILLING_RESPONSE_RESULT_USER_CANCELED
			EngineRunner.Post(() => GoogleIABManager.PurchaseFailed("User canceled", 1));
		}
	}

	public static void consumeProduct(string sku)
	{
		EngineRunner.Post(() => GoogleIABManager.ConsumeSucceeded(new GooglePurchase { productId = sku, purchaseState = 0 }));
	}
}
