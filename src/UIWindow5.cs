/*
 * Asks whether to retry the current stage and leaves the answer in the static isRetry flag. Create
 * stores the round number, Start loads the LWF, and its init callback sets up the buttons, message
 * and number before starting the opening routine. In the Wait state, retry closes the window when
 * a heart can be used or detours through the shop and heart dialogs otherwise, while close and
 * back set isRetry false and close.
 */
using UnityEngine;
using System.Collections;

public class UIWindow5 : UIHasBack
{
	//--------------------------------------------
	
	private LWFObjectWrap		mLwf = null;
	
	UICounter mStageNum = null;
	
	/// <summary>
	/// Round number of the current stage, set by Create before Start runs and shown through a
	/// three-slot counter.
	/// </summary>
	private int stageNum = 0;
	
	//--------------------------------------------
	
	private static GameObject sGameObject = null;

	/// <summary>
	/// Static answer read after the window closes: true for retry, false for close or back; Start
	/// resets it.
	/// </summary>
	public static bool isRetry = false;
	
	//--------------------------------------------

	enum State
	{
		Start = 0,			// 開始時演出
		Wait,				// 実行
		OpenNoHaveHeart,	// ハート不足
		Close,				// 終了
	}
	
	//========================================
	
	void LwfInitCallback(int id)
	{
		if(id == mLwf.LwfId)
		{
			mLwf.AddButton("ins_btn_retry", "ins_btn_retry_rect", ButtonCallback);
			mLwf.AddButton("ins_btn_close", "ins_btn_close_rect", ButtonCallback);
			// メッセージはリソースから読み込みます。
			mLwf.SetText("txt_messege", DataMan.GetS(SId.Win5_Message));

			// ステージ番号の数字の設定
			string[] inst = new string[]{
				"position_stage_point_01",
				"position_stage_point_02",
				"position_stage_point_03"
			};
			mStageNum = new UICounter(
				mLwf, inst, 10);
			
			mStageNum.SetNum(stageNum, true);
			
			SetExec((int)State.Start, ExecStart());
		}
	}
	
	IEnumerator ExecStart()
	{
		var wait = UIUtil.WaitPlaying(mLwf, "center_middle");
		while(wait.MoveNext())
		{
			yield return null;
		}
		
		SetExec((int)State.Wait, ExecWait());
	}
	
	IEnumerator ExecWait()
	{
		yield return null;
	}
	
	IEnumerator ExecClose()
	{
		mLwf.GotoAndPlayMovie("center_middle", "close", false);
		
		yield return null;

		var wait = UIUtil.WaitPlaying(mLwf, "center_middle");
		while(wait.MoveNext())
		{
			yield return null;
		}
		
		DestroyAll();
		
		SetExec((int)State.Wait, ExecWait());
	}
	
	// ボタンコールバック
	void ButtonCallback(string instanceName, LWFObjectWrap.ButtonCallbackType type)
	{
		if(GetStateId() == (int)State.Wait)
		{
			if(type == LWFObjectWrap.ButtonCallbackType.RELEASE)
			{
				switch(instanceName)
				{
				case "ins_btn_retry":
					SoundMan.Play(SndId.SE_decision);
					break;
				case "ins_btn_close":
					SoundMan.Play(SndId.SE_cancel);
					break;
				}
			}
			
			if(type == LWFObjectWrap.ButtonCallbackType.RELEASE_PLAYEND)
			{
				switch(instanceName)
				{
				case "ins_btn_retry":
					isRetry = true;
					// With no usable heart the window detours to ExecNoHaveHeart instead of
					// closing; isRetry is already true either way.
					if (PrefsMan.IsCanUseHeart()) {
						SetExec((int)State.Close, ExecClose());
					} else {
						SetExec((int)State.OpenNoHaveHeart, ExecNoHaveHeart());
					}
					break;
				case "ins_btn_close":
					isRetry = false;
					SetExec((int)State.Close, ExecClose());
					break;
				}
			}
		}
	}
	
	public override void CallBack()
	{
		if(GetStateId() == (int)State.Wait)
		{
			isRetry = false;
			SetExec((int)State.Close, ExecClose());
		}
	}

	/// <summary>
	///	ハートが足りなかった時の動き
	/// </summary>
	/// <returns></returns>
	IEnumerator ExecNoHaveHeart()
	{
		// ゴールド、最大ＨＰ
		UIPartsGold.SetVisible(true, true, Const.cGUITopLayer);
		UIPartsLife.SetVisible(true, Const.cGUITopLayer);
		// ちょっと閉じる
		mLwf.GotoAndPlayMovie("center_middle", "close", false);
		yield return null;
		// ショップへ飛ぶ
		UIWindow71.Create();
		while(UIWindow71.IsExec())
		{
			yield return null;
		}
		// どっちも非表示に
		UIPartsGold.SetVisible(false, true, Const.cGUIUpperLayer);
		UIPartsLife.SetVisible(false, Const.cGUITopLayer);
		
		// Hearts bought in the shop decide the outcome: with any, the Win72 dialog runs and the
		// window closes as a retry; with none, the window rewinds to frame 0 and replays its
		// opening so the player is asked again.
		if (PrefsMan.heartNum > 0) {
			// ハートがあったら全部回復するか聞く
			UIWindowDialog.CreateWin72();
			while (UIWindowDialog.IsExec()) { yield return null; }
			isRetry = true;
			DestroyAll();
			SetExec((int)State.Wait, ExecWait());
		} else {
			// ハートがなかったので
			// 元に戻してやり直しかをもう一度聞く
			mLwf.GotoAndPlayMovie("center_middle", 0, false);
			yield return null;
			SetExec((int)State.Start, ExecStart());
		}
	}



	void Start()
	{
		UIHasBackList.Add(this);

		// Reset here so a result left over from an earlier window is not read as a retry.
		isRetry = false;

		mLwf = LWFObjectWrap.AddGUI("UI/window_5/window_5", string.Empty, "UI/Font/", 0f, 1f, 0, null, null, null, LwfInitCallback, true);
		mLwf.SetLayerId(Const.cGUIUpperLayer);
	}
	
	void OnDestroy()
	{
		LWFObjectWrap.Remove(mLwf);
	}
	
	void Update()
	{
		UpdateFiber();
		// Heart count is synced every frame, so the IsCanUseHeart and heartNum checks see current
		// values.
		PrefsMan.SyncHeartNum();
	}
	
	public static bool IsExec() { return (sGameObject); }
	
	public static UIWindow5 Instance
	{
		get
		{
			return sGameObject ? sGameObject.GetComponent<UIWindow5>() : null;
		}
	}
	
	public static void Create()
	{
		if(sGameObject == null)
		{
			sGameObject = new GameObject("UIWindow5");
			// The component is added and stageNum set in the same call, before Unity runs Start,
			// so the init callback shows this round.
			sGameObject.AddComponent<UIWindow5>().stageNum = Params.stage[PrefsMan.nowStageId].roundId;
		}
	}
	
	public static void DestroyAll()
	{
		Destroy(sGameObject);
	}
	
} // UIWindow5
