/*
 * Shows a paid recovery offer in one of three layouts, restoring unit limits, move limits or both,
 * and reports success through the static isRecover flag. A Create4x method builds the single
 * window and picks the mode, LWF file and init callback; the callback shows the HP and cost, wires
 * the buttons and starts the opening routine. Routines are swapped with SetExec under State ids:
 * Start plays the opening, Wait accepts buttons, Recover charges gold or sends the player to the
 * shop, and Close plays the closing movie and destroys the object.
 */
using UnityEngine;
using System.Collections;

public class UIWindow4 : HasFiber
{
	// 状態
	private GameEngine.Actor mAct = null;

	private LWFObjectWrap mLwf = null;
	
	private UICounter mMaxHP = null;

	// ゴールド表示用
	UICounter mGoldNum = null;

	/// <summary>
	/// 窓の種類
	/// </summary>
	private enum Mode
	{
		Win41,	// 信徒回復
		Win42,	// 移動回復
		Win43,	// 信徒＆移動回復
	}

	/// <summary>
	/// 窓の現在ステート
	/// </summary>
	private enum State
	{
		Start = 0,		// 開始時演出
		Wait,			// 実行
		Close,			// 終了
		Recover,		// コンティニュー
	}
	/// <summary>
	/// Chosen by whichever Create4x built the window; ButtonCallback uses it, not the pressed
	/// button's name, to pick the recovery routine and its price.
	/// </summary>
	private Mode mMode;
	
	private static GameObject sGameObject;
	
// ---------------------------------

	public static bool isRecover = false;

// ---------------------------------

	void OnDestroy()
	{
		LWFObjectWrap.Remove(mLwf);
	}

	/// <summary>
	/// 信徒制限回復
	/// </summary>
	/// <param name="act"></param>
	private void Start41(GameEngine.Actor act)
	{
		mMode = Mode.Win41;
		isRecover = false;
		mAct = act;
		
		// Each mode loads its own LWF file with a matching init callback; the callback, not this
		// method, wires buttons and starts ExecStart.
		mLwf = LWFObjectWrap.AddGUI("UI/window_4_1/window_4_1", string.Empty, "UI/Font/", 0f, 1f, 0, null, null, null, LwfInitCallback41, true);
		mLwf.SetLayerId(Const.cGUIUpperLayer);
	}

	/// <summary>
	/// 移動制限回復
	/// </summary>
	/// <param name="act"></param>
	private void Start42(GameEngine.Actor act)
	{
		mMode = Mode.Win42;
		isRecover = false;
		mAct = act;
		
		mLwf = LWFObjectWrap.AddGUI("UI/window_4_2/window_4_2", string.Empty, "UI/Font/", 0f, 1f, 0, null, null, null, LwfInitCallback42, true);
		mLwf.SetLayerId(Const.cGUIUpperLayer);
	}

	/// <summary>
	/// 信徒、移動制限回復
	/// </summary>
	/// <param name="act"></param>
	private void Start43(GameEngine.Actor act)
	{
		mMode = Mode.Win43;
		isRecover = false;
		mAct = act;
		
		mLwf = LWFObjectWrap.AddGUI("UI/window_4_3/window_4_3", string.Empty, "UI/Font/", 0f, 1f, 0, null, null, null, LwfInitCallback43, true);
		mLwf.SetLayerId(Const.cGUIUpperLayer);
	}

 	void Start()
 	{
 	}

	//--------------------------------------------

	// ボタンコールバック
	void ButtonCallback(string instanceName, LWFObjectWrap.ButtonCallbackType type)
	{
		if(type == LWFObjectWrap.ButtonCallbackType.RELEASE)
		{
			// The sound plays on any release, even outside Wait, but only presses made in the Wait
			// state trigger actions.
			SoundMan.Play(SndId.SE_decision);
		}
		
		// The state check keeps buttons inert while the Start, Recover or Close routine is the one
		// set.
		if(GetStateId() == (int)State.Wait && type == LWFObjectWrap.ButtonCallbackType.RELEASE_PLAYEND)
		{
			switch(instanceName)
			{
			case "ins_btn_recovery":	// 回復(信徒のみを回復)
			case "ins_btn_move_plus":	// 回復(移動だけを回復)
			case "ins_btn_recovery_move":	// 回復(信徒だけと移動を回復)
				switch(mMode)
				{
				case Mode.Win41:
					SetExec((int)State.Recover, ExecRecoverChara());
					break;
				case Mode.Win42:
					SetExec((int)State.Recover, ExecRecoverStamina());
					break;
				case Mode.Win43:
					SetExec((int)State.Recover, ExecRecoverCharaStamina());
					break;
				}
				break;
			case "ins_btn_giveup":		// 諦める
				SetExec((int)State.Close, ExecClose());
				break;
			}
		}
	}
	
	//--------------------------------------------

	/// <summary>
	/// 信徒制限を回復(信徒のみを回復)
	/// </summary>
	/// <returns></returns>
	IEnumerator ExecRecoverChara()
	{
		// Cost is read from DataMan for both the check and the deduction; e.g. with 12 gold and a
		// cost of 10, gold becomes 2 and the unit data is restored.
		if(PrefsMan.gold >= DataMan.GetI(EId.ContinueRecoverCharacterCoin))
		{
			PrefsMan.gold -= DataMan.GetI(EId.ContinueRecoverCharacterCoin);
			PrefsMan.AddStageUnitData();
			
            // Set before closing so a caller watching IsExec already sees isRecover true by the
            // time the window is gone.
            isRecover = true;
            yield return null;
			SetExec((int)State.Close, ExecClose());
		}
		else
		{
			// お金が足りない場合は操作を無効にして、コインショップへ
			UIShop.Create();
			// After the shop closes, control returns to Wait without rechecking gold; the player
			// must press recover again.
			while(UIShop.IsExec())
			{
				yield return null;
			}

			SetExec((int)State.Wait, ExecWait());
		}
	}

	/// <summary>
	/// 移動制限を回復(移動だけを回復)
	/// </summary>
	/// <returns></returns>
	IEnumerator ExecRecoverStamina()
	{
		// Same flow as ExecRecoverChara, using the stamina cost and restoring move data.
		if(PrefsMan.gold >= DataMan.GetI(EId.ContinueRecoverStaminaCoin))
		{
			PrefsMan.gold -= DataMan.GetI(EId.ContinueRecoverStaminaCoin);
			PrefsMan.AddStageMoveData();

            isRecover = true;
            yield return null;
			SetExec((int)State.Close, ExecClose());
		}
		else
		{
			// お金が足りない場合は操作を無効にして、コインショップへ
			UIShop.Create();
			while(UIShop.IsExec())
			{
				yield return null;
			}
			
			SetExec((int)State.Wait, ExecWait());
		}
	}
	/// <summary>
	/// 信徒と移動制限を回復(信徒だけと移動を回復)
	/// </summary>
	/// <returns></returns>
	IEnumerator ExecRecoverCharaStamina()
	{
		// Same flow again, with the combined cost, restoring both unit and move data.
		if(PrefsMan.gold >= DataMan.GetI(EId.ContinueRecoverCharaAndStaminaCoin))
		{
			PrefsMan.gold -= DataMan.GetI(EId.ContinueRecoverCharaAndStaminaCoin);
			PrefsMan.AddStageStaminaUnitData();

            isRecover = true;
            yield return null;
			SetExec((int)State.Close, ExecClose());
		}
		else
		{
			// お金が足りない場合は操作を無効にして、コインショップへ
			UIShop.Create();
			while(UIShop.IsExec())
			{
				yield return null;
			}
			
			SetExec((int)State.Wait, ExecWait());
		}
	}

	//--------------------------------------------
	/// <summary>
	/// ゴールドの数を初期化
	/// </summary>
	void InitGoldNum(int num)
	{
		// UIプリセットも使用しないでLWFをダイレクトにいじってみる試験
		if(num < 10)
		{
			// Each branch shows the LWF movie laid out for the digit count and builds a fresh
			// counter over its slots: 7 uses one slot, 45 two, 350 three.
			mLwf.SetVisibleMovie("ins_value_gold_1keta", true);
			mLwf.SetVisibleMovie("ins_value_gold_2keta", false);
			mLwf.SetVisibleMovie("ins_value_gold_3keta", false);
			// ゴールド数字のインスタンス収得
			string[] inst3 = new string[]{
				"position_gold_point_1keta_01"
			};
			mGoldNum = new UICounter(
				mLwf, inst3, 10);
			mGoldNum.SetNum(num, true);
		}
		else if (num < 100)
		{
			mLwf.SetVisibleMovie("ins_value_gold_1keta", false);
			mLwf.SetVisibleMovie("ins_value_gold_2keta", true);
			mLwf.SetVisibleMovie("ins_value_gold_3keta", false);
			string[] inst2 = new string[]{
				"position_gold_point_2keta_01",
				"position_gold_point_2keta_02"
			};
			mGoldNum = new UICounter(
				mLwf, inst2, 10);
			mGoldNum.SetNum(num, true);
		}
		else if (num < 1000)
		{
			mLwf.SetVisibleMovie("ins_value_gold_1keta", false);
			mLwf.SetVisibleMovie("ins_value_gold_2keta", false);
			mLwf.SetVisibleMovie("ins_value_gold_3keta", true);
			string[] inst1 = new string[]{
				"position_gold_point_3keta_01",
				"position_gold_point_3keta_02",
				"position_gold_point_3keta_03",
			};
			mGoldNum = new UICounter(
				mLwf, inst1, 10);
			mGoldNum.SetNum(num, true);
		}
		else
		{
			// A cost of 1000 or more has no layout; the assert fires and mGoldNum is left as it
			// was.
			D.Assert(false,
				"Gold(" + num + ") is over\n");
		}
	}

	//--------------------------------------------

	/// <summary>
	/// 信徒制限回復
	/// </summary>
	/// <param name="id"></param>
	void LwfInitCallback41(int id)
	{
		if(id == mLwf.LwfId)
		{
			{
				// HP数字のインスタンス収得
				string[] insts = new string[]{
					"position_hp_point_01",
				};
				mMaxHP = new UICounter(
					mLwf, insts, 10);
				// mAct comes from Create41 or Create43 and is set before the LWF is created; the
				// HP counter has a single slot.
				mMaxHP.SetNum(mAct.maxHp, true);
			}
			
			int gold = DataMan.GetI(EId.ContinueRecoverCharacterCoin);
			InitGoldNum(gold);

			// ボタンコールバック設定
			mLwf.AddButton("ins_btn_recovery", "ins_btn_recovery_rect", ButtonCallback);
			mLwf.AddButton("ins_btn_giveup", "ins_btn_giveup_rect", ButtonCallback);
			
			// Starting the open sequence only once the LWF is ready means buttons and counters
			// exist before any routine or callback uses them.
			SetExec((int)State.Start, ExecStart());
		}
	}

	/// <summary>
	/// 移動制限回復
	/// </summary>
	/// <param name="id"></param>
	void LwfInitCallback42(int id)
	{
		if(id == mLwf.LwfId)
		{
			int gold = DataMan.GetI(EId.ContinueRecoverStaminaCoin);
			InitGoldNum(gold);
			
			// ボタンコールバック設定
			mLwf.AddButton("ins_btn_move_plus", "ins_btn_move_plus_rect", ButtonCallback);
			mLwf.AddButton("ins_btn_giveup", "ins_btn_giveup_rect", ButtonCallback);
			
			SetExec((int)State.Start, ExecStart());
		}
	}

	/// <summary>
	/// 信徒、移動制限回復
	/// </summary>
	/// <param name="id"></param>
	void LwfInitCallback43(int id)
	{
		if(id == mLwf.LwfId)
		{
			{
				// HP数字のインスタンス収得
				string[] insts = new string[]{
					"position_hp_point_01",
				};
				mMaxHP = new UICounter(
					mLwf, insts, 10);
				mMaxHP.SetNum(mAct.maxHp, true);
			}

			int gold = DataMan.GetI(EId.ContinueRecoverCharaAndStaminaCoin);
			InitGoldNum(gold);
			
			// ボタンコールバック設定
			mLwf.AddButton("ins_btn_recovery_move", "ins_btn_recovery_move_rect", ButtonCallback);
			mLwf.AddButton("ins_btn_giveup", "ins_btn_giveup_rect", ButtonCallback);
			
			SetExec((int)State.Start, ExecStart());
		}
	}
	
	//--------------------------------------------

	IEnumerator ExecStart()
	{
		// Shows the player's gold bar on the upper layer while the window is up; ExecClose hides
		// it again.
		UIPartsGold.SetVisible(true, true, Const.cGUIUpperLayer);

		//-- 開く
		var wait = UIUtil.WaitPlaying(mLwf, "center_middle");
		// Steps UIUtil.WaitPlaying once per frame until the center_middle opening movie finishes.
		while(wait.MoveNext())
		{
			yield return null;
		}
		
		SetExec((int)State.Wait, ExecWait());
	}
	
	IEnumerator ExecWait()
	{
		
		// Does nothing but yield; the Wait state id is what ButtonCallback tests.
		yield return null;
	}
	
	IEnumerator ExecClose()
	{
		UIPartsGold.SetVisible(false, true, Const.cGUIUpperLayer);

		mLwf.GotoAndPlayMovie("center_middle", "close", false);
		
		yield return null;

		var wait = UIUtil.WaitPlaying(mLwf, "center_middle");
		while(wait.MoveNext())
		{
			yield return null;
		}
		
		//--------
		
		DestroyAll();
		
		// Unity's Destroy takes effect at the end of the frame, so the routine switches to the
		// idle Wait routine for the remaining time.
		SetExec((int)State.Wait, ExecWait());
	}
	
	//--------------------------------------------
	
	
   	//--------------------------------------------

	void Update()
	{
		UpdateFiber();
	}

	//========================================

	public static bool IsExec() { return (sGameObject); }
	
	/// <summary>
	/// Unity's implicit bool makes a destroyed sGameObject read as false, so this returns null and
	/// IsExec false once DestroyAll's destruction has taken effect, though sGameObject itself is
	/// not cleared.
	/// </summary>
	public static UIWindow4 Instance
	{
		get
		{
			return sGameObject ? sGameObject.GetComponent<UIWindow4>() : null;
		}
	}

	//--------------------------------------------

	/// <summary>
	/// 信徒制限を回復を生成
	/// </summary>
	/// <returns></returns>
	public static void Create41(GameEngine.Actor act)
	{
		// The == null test uses Unity's overloaded equality, so a destroyed window counts as
		// absent and a new one may be created.
		if(sGameObject == null)
		{
			sGameObject = new GameObject("UIWindow41");
			sGameObject.AddComponent<UIWindow4>().Start41(act);
		}
	}
	
	/// <summary>
	/// 移動制限回復を生成
	/// </summary>
	/// <returns></returns>
	public static void Create42(GameEngine.Actor act)
	{
		if(sGameObject == null)
		{
			sGameObject = new GameObject("UIWindow42");
			sGameObject.AddComponent<UIWindow4>().Start42(act);
		}
	}

	/// <summary>
	/// 信徒、移動制限回復を生成
	/// </summary>
	/// <returns></returns>
	public static void Create43(GameEngine.Actor act)
	{
		if(sGameObject == null)
		{
			sGameObject = new GameObject("UIWindow43");
			sGameObject.AddComponent<UIWindow4>().Start43(act);
		}
	}

	/// <summary>
	/// 全て破棄
	/// </summary>
	public static void DestroyAll()
	{
		Destroy(sGameObject);
	}
} // UIWindow4
