/*
 * Shows a stage window with the round number and clear stars, and records in the static isPlay
 * whether the player chose to play. Create passes the stage right after attaching the component,
 * before Start runs, so LwfInitCallback can read it once the movie is ready. Every close path goes
 * through ExecClose, which plays the exit and destroys the shared object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIWindow8 : UIHasBack
{
	private static GameObject sGameObject;
	
	private LWFObjectWrap mLwf;
	private Params.Stage mStage;
	
	private void OnDestroy()
	{
		LWFObjectWrap.PopButtonSleepAllLWF ();
		LWFObjectWrap.Remove(mLwf);
	}
	
	/// <summary>
	/// Called from Create right after AddComponent, which is before Unity runs Start.
	/// </summary>
	private void Set(Params.Stage stage)
	{
		mStage = stage;
	}
	
	private void Start()
	{
		UIHasBackList.Add (this);
		LWFObjectWrap.PushButtonSleepAllLWF ();
		mLwf = LWFObjectWrap.AddGUI(
			"UI/window_8/window_8"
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
	/// Static, so it outlives the destroyed window. It is set true only by the play button, and
	/// false by close, back, and each new window's init.
	/// </summary>
	public static bool isPlay = false;
	
	public override void CallBack()
	{
		if (GetStateId() == (int)State.Wait)
		{
			isPlay = false;
			SetExec((int)State.Close, ExecClose());
		}
	}
	
	private void ButtonCallback(
		string instanceName
		, LWFObjectWrap.ButtonCallbackType type
		)
	{
		if (type == LWFObjectWrap.ButtonCallbackType.RELEASE && GetStateId() == (int)State.Wait)
		{
			switch (instanceName)
			{
			case "ins_btn_close":
				SoundMan.Play(SndId.SE_cancel);
				break;
			case "ins_btn_play":
				SoundMan.Play(SndId.SE_decision);
				break;
			}
		}
		// Actions run only on RELEASE_PLAYEND in Wait. The flag is set before ExecClose, so it
		// already holds during the close animation.
		if (type == LWFObjectWrap.ButtonCallbackType.RELEASE_PLAYEND && GetStateId() == (int)State.Wait)
		{
			switch (instanceName)
			{
			case "ins_btn_close":
				isPlay = false;
				SetExec((int)State.Close, ExecClose());
				break;
			case "ins_btn_play":
				isPlay = true;
				SetExec((int)State.Close, ExecClose());
				break;
			}
		}
	}
	
	private void InitStageNum(int stage_id)
	{
		new UICounter(mLwf, new string[] { "position_stage_point_01", "position_stage_point_02", "position_stage_point_03" }, 10).SetNum(stage_id, true);
	}
	
	private void LwfInitCallback(int id)
	{
		if (id == mLwf.LwfId)
		{
			InitStageNum(mStage.roundId);
			// The frame is the star count plus one; e.g. 2 stars selects frame 3.
			mLwf.GotoAndStopMovie("ins_clear_star", mStage.stageStar + 1);
			mLwf.AddButton("ins_btn_close", "ins_btn_close_rect", new Action<string, LWFObjectWrap.ButtonCallbackType>(ButtonCallback));
			mLwf.AddButton("ins_btn_play", "ins_btn_play_rect", new Action<string, LWFObjectWrap.ButtonCallbackType>(ButtonCallback));
			isPlay = false;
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
		// Unity applies Destroy at the end of the frame, so the SetExec below still runs.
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
	
	public static UIWindow8 Instance
	{ 
		get
		{
			return sGameObject != null ? sGameObject.GetComponent<UIWindow8>(): null;
		}
	}
	
	public static void Create(Params.Stage stage)
	{
		// Later calls while a window exists are ignored, along with the stage they pass.
		if (sGameObject == null)
		{
			sGameObject = new GameObject("UIWindow8");
			sGameObject.AddComponent<UIWindow8>().Set(stage);
		}
	}
	
	public static void DestroyAll()
	{
		GameObject.Destroy(sGameObject);
	}
}
