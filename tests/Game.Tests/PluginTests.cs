/*
 * Runs purchases and ads through the store and ad plugins, with GoogleIAB.paidForTest and
 * Advertisement.nextResultForTest choosing the outcomes. The constructor brings up cameras, data,
 * the UI back list and the purchase and server managers. Dispose resets the paid flag so one
 * test's purchase does not carry into the next. An unpaid purchase ends cancelled with a dialog
 * and no gold. A paid one adds the product's gold once and logs it. The ad manager's Unity Ads
 * status follows each video's result.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

public class PluginTests : EngineTest
{
	public PluginTests()
	{
		CreateCameras();
		LoadData();
		LWFObjectWrap.Initialize();
		UIHasBackList.Create();
		PurchaseManager.CreateInstance();
		ServerManager.CreateInstance();
	}

	public override void Dispose()
	{
		GoogleIAB.paidForTest = false;
		base.Dispose();
	}

	static void Press(string lwf, string button)
	{
		// Fails the test if the button takes no press within 30 frames.
		Assert.True(EngineRunner.RunUntil(() => LWFObject.PressButton(lwf, button), 30));
	}

	// Opens the shop, buys product no and waits for the purchase to end.
	static void Buy(int no)
	{
		UIShop.Create();
		EngineRunner.Run(30);
		// Shop buttons are numbered from 1, so product 0 is ins_btn_item_1.
		Press("UI/shop/shop", "ins_btn_item_" + (no + 1) + "_rect");
		// Waits until no purchase request is busy and either a dialog shows or gold has arrived.
		Assert.True(EngineRunner.RunUntil(() => !PurchaseManager.Instance.PurchaseRequestIsBusy && (UIWindowDialog.IsExec() || PrefsMan.gold > 0), 60));
	}

	[Fact]
	public void AnUnpaidPurchaseIsCancelledAndGivesNoGold()
	{
		Buy(0);
		Assert.Equal("PURCHASE_CANCEL", PurchaseManager.Instance.PurchaseErrorString);
		Assert.True(UIWindowDialog.IsExec());
		Assert.Equal(0, PrefsMan.gold);
		Assert.Equal(string.Empty, PrefsMan.purchaseData);
		Assert.Equal(5, PurchaseManager.Instance.ProductList.Count);
		// Five products load, and the fourth costs 1300.
		Assert.Equal(1300, PurchaseManager.Instance.ProductList[3].price);

		EngineRunner.Run(10);
		Press("UI/window_1_1/window_1_1", "ins_btn_close_rect");
		Assert.True(EngineRunner.RunUntil(() => !UIWindowDialog.IsExec(), 60));
		Press("UI/shop/shop", "ins_btn_close_rect");
		Assert.True(EngineRunner.RunUntil(() => !UIShop.IsExec(), 60));
	}

	[Fact]
	public void APaidPurchaseAddsTheProductsGoldOnceAndIsLoggedForTheServer()
	{
		GoogleIAB.paidForTest = true;
		Buy(1);
		Assert.Equal(string.Empty, PurchaseManager.Instance.PurchaseErrorString);
		EngineRunner.Run(10);
		Assert.Equal(3300, PrefsMan.gold);
		Assert.Equal("3300:330", PrefsMan.purchaseData);
		// purchaseGold is back at -1 once the gold is applied.
		Assert.Equal(-1, PrefsMan.purchaseGold);
		Assert.False(UIWindowDialog.IsExec());
	}

	[Fact]
	public void UnityAdsStatusFollowsTheVideosEnd()
	{
		GameObject obj = new GameObject("AdManager");
		AdManager ads = obj.AddComponent<AdManager>();
		ads.UnityAdsRetryInterval = 0.1f;
		// SetSettingParam is a coroutine stepped by hand, one frame per step.
		System.Collections.IEnumerator setting = ads.SetSettingParam();
		while (setting.MoveNext())
		{
			EngineRunner.Frame();
		}
		Assert.Equal(5, obj.transform.childCount);
		// Retries every 0.1 seconds until a video is ready.
		Assert.True(EngineRunner.RunUntil(() => Advertisement.isReady(), 60));

		AdManager.Instance.ShowWallSequential();
		// Showing sets OPEN at once, and the result arrives on the next frame.
		Assert.Equal(orca_ad_manager.Status.OPEN, AdManager.Instance.UnityAdsStatus);
		EngineRunner.Frame();
		Assert.Equal(orca_ad_manager.Status.SUCCESS, AdManager.Instance.UnityAdsStatus);

		Advertisement.nextResultForTest = ShowResult.Failed;
		AdManager.Instance.ShowWallSequential();
		EngineRunner.Frame();
		Assert.Equal(orca_ad_manager.Status.FAIL, AdManager.Instance.UnityAdsStatus);

		// The AdMob interstitial shows, closes on a later frame and loads again.
		AdManager.Instance.ShowPopupSequential();
		EngineRunner.Run(3);
		Assert.True(AdManager.Instance.isAdMobWallReady());
	}
}
