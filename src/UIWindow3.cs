/*
 * Shows a single item dialog that either lets the player use an owned item or buy one with gold,
 * and reports the choice through static polling methods. Create builds the only window, Set looks
 * up the item's data and loads its LWF, and LwfInitCallback fills in the price, text, icon and
 * buttons once that LWF is ready. Button releases, after their animation ends, set mState to Ok or
 * Cancel or queue ExecBuyGold, which checks the price against the player's gold and opens the shop
 * when it falls short. Callers poll IsRunning, IsOk and IsCancel, then call StartClose, which
 * plays the close movie and destroys the object.
 */
using UnityEngine;
using System.Collections;

public class UIWindow3 : UIHasBack
{
	//ふきだし番号
	private const int cBuyGold = 0;			// 金を買う

	/// <summary>
	/// Looked up from UIWindow2 by item id in Set; it supplies the LWF path, price, icon frame,
	/// name and info text, so it must be filled before SetupLwf runs.
	/// </summary>
	private UIWindow2.ItemData	mItemData = null;
	private Item mItemId;		// 選択したアイテム
	private int mUseNum;		// アイテムの所持数
	/// <summary>
	/// A negative value (Create's default of -1) means the item's own goldNum is the price; zero or
	/// more overrides it both on screen and in the purchase check.
	/// </summary>
	private int mExternGold;	//必要なお金
	
	private State mState = State.Running;

	//--------------------------------------------

	private LWFObjectWrap		mLwf = null;

	//--------------------------------------------

	// ゴールド表示用
	UICounter			mUseGold1 = null;
	UICounter			mUseGold2 = null;
	UICounter			mUseGold3 = null;

	//--------------------------------------------

	private static GameObject sGameObject = null;

	//--------------------------------------------

	enum State
	{
		Running = 0,	// 実行中
		BuyGold,	// 金を買う
		Cancel,		// キャンセルされた
		Ok,			// OK(決定された)

	}

	//--------------------------------------------
	
	void Set(Item item_id, int use_num, int extern_gold)
	{
		mItemId = item_id;
		mUseNum = use_num;
		mItemData = UIWindow2.GetItemData(mItemId);
		mExternGold = extern_gold;
		
		SetupLwf(mItemData.windowPath);
		
		sGameObject = gameObject;

		// Parks an idle loop under the cBuyGold id; the buy button later queues ExecBuyGold with
		// AddSequence under the same id.
		SetExec(cBuyGold, Exec());
	}

	//--------------------------------------------

	static public void StartClose()
	{
		if(Instance != null)
		{
			//開いている窓を閉じる
			Instance.SetExec(cBuyGold, Instance.ExecClose());
		}
	}
	
	//--------------------------------------------》ここから

	static public bool IsRunning()
	{
		if(Instance != null)
		{
			// BuyGold also counts as running, so callers polling this keep waiting through a
			// purchase.
			return Instance.mState == State.Running || Instance.mState == State.BuyGold;
		}
		return false;
	}

	//キャンセルを返す
	static public bool IsCancel()
	{
		if(Instance != null)
		{
			return Instance.mState == State.Cancel;
		}
		// With no window left, a caller polling after destruction reads cancel, while IsOk and
		// IsRunning both read false.
		return true;
	}

	//OKを返す
	static public bool IsOk()
	{
		if(Instance != null)
		{
			return Instance.mState == State.Ok;
		}
		return false;
	}
    
	IEnumerator ExecClose()
	{
		UIPartsGold.SetVisible(false, true, Const.cGUITopLayer);
		mLwf.GotoAndPlayMovie("center_bottom", "close", false);
		LWF.Movie m = mLwf.SearchMovieInstance("center_bottom");
		yield return null;
		while(m.playing)
		{
			yield return null;
		}
		// Destroy leads to OnDestroy, which releases the LWF and clears sGameObject so a new
		// window can be created.
		Destroy(gameObject);
	}
	//--------------------------------------------

	void SetupLwf(string path)
	{
		mLwf = LWFObjectWrap.AddGUI(path, string.Empty, "UI/Font/", 0f, 1f, 0, null, null, null, LwfInitCallback, false);
		mLwf.SetLayerId(Const.cGUITopLayer);
	}
	
	IEnumerator ExecBuyGold()
	{
		// Price rule: Create(item, 0) passes -1, so an item with goldNum 30 costs 30; Create(item,
		// 0, 50) costs 50.
		int gold = mExternGold;
		if(gold < 0)
		{
			gold = mItemData.goldNum;
		}
		
		// Short on gold: open the shop and wait, leaving mState unchanged so the window stays open
		// and buy can be pressed again. No gold is deducted here; having enough only marks the
		// window Ok for the caller to act on.
		if(PrefsMan.gold < gold)
		{
			UIShop.Create();
			while(UIShop.IsExec())
			{
				yield return null;
			}
		}
		else
		{
			//お金が足りている場合は終了
			mState = State.Ok;
		}
		
		yield return null;
	}
	
	//========================================

	public override void CallBack()
	{
		// Back handling is ignored while a purchase sequence is active.
		if(!IsExecSequence(cBuyGold))
		{
			mState = State.Cancel;
		}
	}
	
	//========================================

	void ButtonCallback(string instanceName, LWFObjectWrap.ButtonCallbackType type)
	{
		// RELEASE only plays feedback sound; state changes wait for RELEASE_PLAYEND, after the
		// button animation finishes.
		if(type == LWFObjectWrap.ButtonCallbackType.RELEASE)
		{
			switch(instanceName)
			{
			case "ins_btn_close"://閉じる
				if(!IsExecSequence(cBuyGold))
				{
					SoundMan.Play(SndId.SE_cancel);
				}
				break;
			case "ins_btn_item_use":	// アイテムを使用
				if(!IsExecSequence(cBuyGold))
				{
					SoundMan.Play(SndId.SE_decision);
				}
				break;
			case "ins_btn_item_buy":	// アイテムを買う
				if(!IsExecSequence(cBuyGold))
				{
					SoundMan.Play(SndId.SE_decision);
				}
				break;
			}
		}
		
		if(type == LWFObjectWrap.ButtonCallbackType.RELEASE_PLAYEND)
		{
			switch(instanceName)
			{
			case "ins_btn_close"://閉じる
				if(!IsExecSequence(cBuyGold))
				{
					mState = State.Cancel;
				}
				break;
			case "ins_btn_item_use":	// アイテムを使用
				if(!IsExecSequence(cBuyGold))
				{
					mState = State.Ok;
				}
				break;
			case "ins_btn_item_buy":	// アイテムを買う
				if(!IsExecSequence(cBuyGold))
				{
					AddSequence(cBuyGold, ExecBuyGold());
				}
				break;
			}
		}
	}

	//--------------------------------------------

	void SetGold(int num)
	{
		// Shows only the counter whose slot count fits the digits: 7 uses the one-slot counter, 42
		// the two-slot one, and anything of 100 or more the three-slot one.
		if(num < 10)
		{
			mUseGold1.SetNum(num, true);
			mUseGold2.SetVisible(false);
			mUseGold3.SetVisible(false);
		}
		else if (num < 100)
		{
			mUseGold1.SetVisible(false);
			mUseGold2.SetNum(num, true);
			mUseGold3.SetVisible(false);
		}
		else
		{
			mUseGold1.SetVisible(false);
			mUseGold2.SetVisible(false);
			mUseGold3.SetNum(num, true);
		}
	}

   	//--------------------------------------------

	void LwfInitCallback(int id)
	{
		if(id == mLwf.LwfId)
		{
			{
				// ゴールド数字のインスタンス収得
				string[] inst = new string[]{
					"position_gold_point_3keta_01",
					"position_gold_point_3keta_02",
					"position_gold_point_3keta_03"
				};
				mUseGold3 = new UICounter(mLwf,
					inst, 10);
				
				string[] inst2 = new string[]{
					"position_gold_point_2keta_01",
					"position_gold_point_2keta_02"
				};
				mUseGold2 = new UICounter(mLwf,
					inst2, 10);
				
				string[] inst3 = new string[]{
					"position_gold_point_1keta_01"
				};
				mUseGold1 = new UICounter(mLwf,
					inst3, 10);
				
				// Same price rule as ExecBuyGold, so the displayed figure matches the one checked
				// on purchase.
				if(mExternGold >= 0)
				{
				    SetGold(mExternGold);
				}
				else
				{
				    SetGold(mItemData.goldNum);
				}
			}

			// ボタン設定
			mLwf.AddButton("ins_btn_close", "ins_btn_close_rect", ButtonCallback);
			mLwf.AddButton("ins_btn_item_use", "ins_btn_item_use_rect", ButtonCallback);
			mLwf.AddButton("ins_btn_item_buy", "ins_btn_item_buy_rect", ButtonCallback);
			
			mLwf.GotoAndStopMovie("position_item_icon", mItemData.frameId, false);
			mLwf.SetText("txt_item_name", mItemData.name);
			mLwf.SetText("txt_item_info", mItemData.info);
			// An owned item (count above zero) offers only Use; otherwise only Buy is shown, along
			// with the player's gold bar.
			if(mUseNum > 0)
			{
				mLwf.SetVisibleMovie("ins_btn_item_buy", false, false);
			}
			else
			{
				mLwf.SetVisibleMovie("ins_btn_item_use", false, false);
				UIPartsGold.SetVisible(true, true, Const.cGUITopLayer);
			}
		}
	}

   	//--------------------------------------------

   	//--------------------------------------------
	
	void Awake()
	{
	}
	//--------------------------------------------

	void OnDestroy()
	{
		LWFObjectWrap.Remove(mLwf);
		sGameObject = null;
	}

	//--------------------------------------------

	IEnumerator Exec()
	{
		while(true)
		{
			
			yield return null;
		}
	}
	
	void Start()
 	{
 		UIHasBackList.Add(this);
 	}
 	
	void Update()
	{
		UpdateFiber();
	}

	//========================================

	public static bool IsExec()
	{
		return (sGameObject);
	}

	public static UIWindow3 Instance
	{
		get
		{
			return sGameObject ? sGameObject.GetComponent<UIWindow3>() : null;
		}
	}

	//--------------------------------------------

	public static void Create(Item item_id, int use_num, int extern_gold = -1)
	{
		if(sGameObject == null)
		{
			sGameObject = new GameObject("UIWindow3");
			sGameObject.AddComponent<UIWindow3>().Set(item_id, use_num, extern_gold);
		}
	}

	public static void DestroyAll()
	{
		Destroy(sGameObject);
	}

	//--------------------------------------------

} // UIWindow3
