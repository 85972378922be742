/*
 * Shows a modal window that spends gold to refill hearts, and opens the shop when gold falls
 * short. Create makes one shared GameObject. Start loads the LWF, and LwfInitCallback writes the
 * cost, adds the buttons and starts the opening state on the fiber. Input is acted on only in
 * Wait. Each accepted path ends in ExecClose, which plays the exit and destroys the object.
 * OnDestroy then undoes the button sleep pushed in Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIWindow71 : UIHasBack
{
	/// <summary>
	/// Only handle to the open window. Nothing here resets it, but Unity's overloaded equality
	/// treats a destroyed GameObject as null, so IsExec and Instance turn false once ExecClose's
	/// destroy takes effect.
	/// </summary>
	private static GameObject sGameObject = null;
	
	private LWFObjectWrap mLwf;
	
	private void OnDestroy()
	{
		LWFObjectWrap.PopButtonSleepAllLWF ();
		LWFObjectWrap.Remove(mLwf);
	}
	
	private void Start()
	{
		UIHasBackList.Add (this);
		LWFObjectWrap.PushButtonSleepAllLWF ();
		mLwf = LWFObjectWrap.AddGUI(
			"UI/window_7_1/window_7_1"
			, String.Empty
			, "UI/Font/"
			, 0.0F
			, 1.0F
			, 0
			, null
			, null
			, null
			, new Action<int>(LwfInitCallback)
			, true
			);
		mLwf.SetLayerId(Const.cGUIUpperLayer);
	}
	
	private enum State
	{
		Start,
		Wait,
		BuyGold,
		Close,
	}
	
	/// <summary>
	/// Picks the movie group whose slot count matches the digit count of num and writes the value
	/// through a counter over those slots. For example, 45 is not under 10 but is under 100, so
	/// only the second group shows and its two slots get 45. A value of 1000 or more only asserts
	/// and changes no visibility.
	/// </summary>
	private static void InitGoldNum(
		LWFObjectWrap lwf
		, int num)
	{
		if (num < 10)
		{
			lwf.SetVisibleMovie("ins_value_gold_1keta", true, false);
			lwf.SetVisibleMovie("ins_value_gold_2keta", false, false);
			lwf.SetVisibleMovie("ins_value_gold_3keta", false, false);
			new UICounter(lwf, new string[] { "position_gold_point_1keta_01" }, 10).SetNum(num, true);
		}
		else if (num < 100)
		{
			lwf.SetVisibleMovie("ins_value_gold_1keta", false, false);
			lwf.SetVisibleMovie("ins_value_gold_2keta", true, false);
			lwf.SetVisibleMovie("ins_value_gold_3keta", false, false);
			new UICounter(lwf, new string[] { "position_gold_point_2keta_01", "position_gold_point_2keta_02" }, 10).SetNum(num, true);
		}
		else if (num < 1000)
		{
			lwf.SetVisibleMovie("ins_value_gold_1keta", false, false);
			lwf.SetVisibleMovie("ins_value_gold_2keta", false, false);
			lwf.SetVisibleMovie("ins_value_gold_3keta", true, false);
			new UICounter(lwf, new string[] { "position_gold_point_3keta_01", "position_gold_point_3keta_02", "position_gold_point_3keta_03" }, 10).SetNum(num, true);
		}
		else
		{
			D.Assert(false, "Gold(" + num + ") is over\n");
		}
	}
	
	private System.Collections.IEnumerator ExecBuyGold()
	{
		// 購入処理
		UIShop.Create ();
		// Holds BuyGold until the shop closes, then retries the purchase once with the updated
		// gold. Still too little gold returns to Wait, where the player can press again or close.
		while (UIShop.IsExec ()) {
			yield return null;
		}
		if (PrefsMan.gold >= DataMan.GetI(EId.HeartRecoverMaxGold)) {
			PrefsMan.gold -= DataMan.GetI(EId.HeartRecoverMaxGold);
			PrefsMan.heartNum = DataMan.GetI(EId.HeartAddTimeMaxNum);
			PrefsMan.SyncHeartNum();
			PrefsMan.AddHeartBuyData();
			SetExec((int)State.Close, ExecClose());
		}
		else {
			SetExec((int)State.Wait, ExecWait());
		}
	}
	
	private void ButtonCallback(
		string instanceName
		, LWFObjectWrap.ButtonCallbackType type
		)
	{
		// RELEASE only plays a sound; the action runs on RELEASE_PLAYEND. Both require Wait, so
		// taps during the opening, the shop or the close are ignored.
		if (type == LWFObjectWrap.ButtonCallbackType.RELEASE && GetStateId() == (int)State.Wait)
		{
			switch (instanceName)
			{
			case "ins_btn_close":
				SoundMan.Play(SndId.SE_cancel);
				break;
			case "ins_btn_life_recovery":
				SoundMan.Play(SndId.SE_decision);
				break;
			}
		}
		if (type == LWFObjectWrap.ButtonCallbackType.RELEASE_PLAYEND && GetStateId() == (int)State.Wait)
		{
			switch (instanceName)
			{
			case "ins_btn_close":
				SetExec((int)State.Close, ExecClose());
				break;
			case "ins_btn_life_recovery":
				// With enough gold the cost is deducted and hearts are set to the configured
				// maximum; e.g. gold 12 at cost 10 leaves 2. Otherwise the shop opens instead.
				if (PrefsMan.gold >= DataMan.GetI(EId.HeartRecoverMaxGold)) {
					PrefsMan.gold -= DataMan.GetI(EId.HeartRecoverMaxGold);
					PrefsMan.heartNum = DataMan.GetI(EId.HeartAddTimeMaxNum);
					PrefsMan.SyncHeartNum();
					PrefsMan.AddHeartBuyData();
					SetExec((int)State.Close, ExecClose());
				}
				else {
					SetExec((int)State.BuyGold, ExecBuyGold());
				}
				break;
			}
		}
	}
	
	public override void CallBack()
	{
		if (GetStateId() == (int)State.Wait)
		{
			SetExec((int)State.Close, ExecClose());
		}
	}
	
	private void LwfInitCallback(int id)
	{
		if (id == mLwf.LwfId)
		{
			InitGoldNum(mLwf, DataMan.GetI(EId.HeartRecoverMaxGold));
			mLwf.AddButton("ins_btn_life_recovery", "ins_btn_life_recovery_rect", new Action<string, LWFObjectWrap.ButtonCallbackType>(ButtonCallback));
			mLwf.AddButton("ins_btn_close", "ins_btn_close_rect", new Action<string, LWFObjectWrap.ButtonCallbackType>(ButtonCallback));
			SetExec((int)State.Start, ExecStart());
		}
	}
	
	private System.Collections.IEnumerator ExecStart()
	{
		for (var wait = UIUtil.WaitPlaying(mLwf, "center_middle"); wait.MoveNext(); )
		{
			yield return null;
		}
		SetExec((int)State.Wait, ExecWait());
	}
	
	private System.Collections.IEnumerator ExecWait()
	{
		yield return null;
	}
	
	private System.Collections.IEnumerator ExecClose()
	{
		mLwf.GotoAndPlayMovie("center_middle", "close", false);
		yield return null;
		for (var wait = UIUtil.WaitPlaying(mLwf, "center_middle"); wait.MoveNext(); )
		{
			yield return null;
		}
		DestroyAll();
		SetExec((int)State.Wait, ExecWait());
	}
	
	private void Update()
	{
		UpdateFiber();
	}
	
	public static bool IsExec()
	{
		return sGameObject != null;
	}
	
	public static UIWindow71 Instance
	{ 
		get
		{
			return sGameObject != null ? sGameObject.GetComponent<UIWindow71>(): null;
		}
	}
	
	public static void Create()
	{
		// Repeat calls while the window exists do nothing, so at most one shared window is open.
		if (sGameObject == null)
		{
			sGameObject = new GameObject("UIWindow71");
			sGameObject.AddComponent<UIWindow71>();
		}
	}
	
	public static void DestroyAll()
	{
		GameObject.Destroy(sGameObject);
	}
}
