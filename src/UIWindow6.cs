/*
 * Shows the actor's maximum HP in a window at stage start, with no buttons. Create builds the
 * single window, Start6 loads the LWF, and the init callback fills in the HP number and plays the
 * opening; the window then idles in Wait until SetClose plays the closing movie and destroys it.
 */
using UnityEngine;
using System.Collections;

public class UIWindow6 : HasFiber
{
	// 状態
	private GameEngine.Actor mAct = null;

	private LWFObjectWrap mLwf = null;
	
	private UICounter mMaxHP = null;

	private static GameObject sGameObject = null;
	
 	void OnDestroy()
 	{
 		LWFObjectWrap.Remove(mLwf);
 	}

	/// <summary>
	/// ステージ開始時
	/// </summary>
	/// <param name="act"></param>
	private void Start6(GameEngine.Actor act)
	{
		mAct = act;
		
		mLwf = LWFObjectWrap.AddGUI("UI/window_6/window_6", string.Empty, "UI/Font/", 0f, 1f, 0, null, null, null, LwfInitCallback, false);
		mLwf.SetLayerId(Const.cGUIUpperLayer);
	}

 	void Start()
 	{
 	}

	//--------------------------------------------


	/// <summary>
	/// ステージ開始時
	/// </summary>
	/// <param name="id"></param>
	void LwfInitCallback(int id)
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
				// mAct is set in Start6 before the LWF is created, so it is already available when
				// this callback runs.
				mMaxHP.SetNum(mAct.maxHp, true);
			}

			SetExec((int)State.Start, ExecStart());
		}
	}
	
	enum State
	{
		Start = 0,		// 開始時演出
		Wait,			// 実行
		Close,			// 終了
	}
	
	IEnumerator ExecStart()
	{
		//-- 開く
		var wait = UIUtil.WaitPlaying(mLwf, "center_top");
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
		//-- 終了
		mLwf.GotoAndPlayMovie("center_top", "close", false);
		
		yield return null;

		var wait = UIUtil.WaitPlaying(mLwf, "center_top");
		while(wait.MoveNext())
		{
			yield return null;
		}

		DestroyAll();
		SetExec((int)State.Wait, ExecWait());
	}
	
	void Update()
	{
		UpdateFiber();
	}

	//========================================

	public static bool IsExec() { return (sGameObject); }

	/// <summary>
	/// With no buttons, this call is the only way to start the close sequence, which ends in
	/// DestroyAll.
	/// </summary>
	public static void SetClose()
	{
		if(Instance != null)
		{
		    Instance.SetExec((int)State.Close, Instance.ExecClose());
		}
	}
	
	public static UIWindow6 Instance
	{
		get
		{
			return sGameObject ? sGameObject.GetComponent<UIWindow6>() : null;
		}
	}

	//--------------------------------------------
	
	public static void Create(GameEngine.Actor act)
	{
		if(sGameObject == null)
		{
			sGameObject = new GameObject("UIWindow6");
			sGameObject.AddComponent<UIWindow6>().Start6(act);
		}
	}

	public static void DestroyAll()
	{
		Destroy(sGameObject);
	}
	
}
