/*
 * Shows a modal message with a close button and either a login or a logout button. Set puts the
 * buttons of all other LWFs to sleep and loads this LWF. The init callback sets the message,
 * registers the buttons and shows only the one chosen by is_login. Any button or the back action
 * plays the close animation and destroys the window. The static isCancel then tells callers
 * whether it was dismissed (true) or confirmed (false), and OnDestroy wakes the other LWFs.
 */
using UnityEngine;
using System.Collections;
using System;
    
public class UIWindow131 : UIHasBack
{
	bool mIsLogin;
	string mMessage;
	
	private LWFObjectWrap mLwf;
	
	private static GameObject sGameObject;
	
	/// <summary>
	/// Static so it can still be read after the window is destroyed; every button or back-action
	/// close sets it.
	/// </summary>
	public static bool isCancel = false;

	protected void SetupLwf(string path)
	{
		this.mLwf = LWFObjectWrap.AddGUI(path, string.Empty, "UI/Font/", 0f, 1f, 0, null, null, null, new Action<int>(this.LwfInitCallback), true);
		this.mLwf.SetLayerId(Const.cGUIUpperLayer);
	}
	
	enum State 
	{
		Start,
		Wait,
		Close
	}
	
	void ButtonCallback(string instanceName, LWFObjectWrap.ButtonCallbackType type)
	{
		if (type == LWFObjectWrap.ButtonCallbackType.RELEASE)
		{
			if (GetStateId() == (int)State.Wait)
			{
	            switch(instanceName)
	            {
	            case "ins_btn_close":
	                SoundMan.Play(SndId.SE_cancel, false, 0.0f, 0.031f, false, true);
	                break;
	            case "ins_btn_logout":
	            // Login and logout are handled alike; only one of them is visible.
	            case "ins_btn_login":
	                SoundMan.Play(SndId.SE_decision, false, 0.0f, 0.031f, false, true);
	                break;
	            }
			}
		}
		
		if (type == LWFObjectWrap.ButtonCallbackType.RELEASE_PLAYEND)
		{
			if (GetStateId() == (int)State.Wait)
			{
	            switch(instanceName)
	            {
	            case "ins_btn_close":
	                isCancel = true;
	                SetExec((int)State.Close, ExecClose());
	                break;
	            case "ins_btn_logout":
	            case "ins_btn_login":
	                isCancel = false;
	                SetExec((int)State.Close, ExecClose());
					break;
	            }
			}
		}
	}

	/// <summary>
	/// The back action counts as a cancel, and only in Wait.
	/// </summary>
	public override void CallBack()
	{
		if (this.GetStateId() == (int)State.Wait)
		{
			isCancel = true;
			SetExec((int)State.Close, ExecClose());
		}
	}

	protected void LwfInitCallback(int id)
	{
		if (id == this.mLwf.LwfId)
		{
			if (!string.IsNullOrEmpty(mMessage))
			{
				mLwf.SetText("txt_messege", mMessage);
			}
			this.mLwf.AddButton("ins_btn_close", "ins_btn_close_rect", ButtonCallback);
			this.mLwf.AddButton("ins_btn_logout", "ins_btn_logout_rect", ButtonCallback);
			this.mLwf.AddButton("ins_btn_login", "ins_btn_login_rect", ButtonCallback);

			// is_login true shows login and hides logout; false does the reverse.
			mLwf.SetVisibleMovie("ins_btn_login", mIsLogin);
			mLwf.SetVisibleMovie("ins_btn_logout", !mIsLogin);

			SetExec((int)State.Start, ExecStart());
		}
	}

	void Awake()
	{
		UIHasBackList.Add(this);

		sGameObject = this.gameObject;
	}
	
	void Set(string lwf_path, string message, bool is_login)
	{
		// Paired with PopButtonSleepAllLWF in OnDestroy, so other LWFs' buttons stay asleep for
		// this window's whole life.
		LWFObjectWrap.PushButtonSleepAllLWF();
		
		mIsLogin = is_login;
		SetupLwf(lwf_path);
		mMessage = message;
	}

	void OnDestroy()
	{
		LWFObjectWrap.PopButtonSleepAllLWF();
        LWFObjectWrap.Remove(mLwf);

		sGameObject = null;
	}

	IEnumerator ExecStart()
	{
		var exec = this.mLwf.WaitPlaying("center_middle");
		while(exec.MoveNext())
		{
			yield return null;
		}

		SetExec((int)State.Wait, ExecWait());
	}

	IEnumerator ExecWait()
	{
		while (true)
		{
			yield return null;
		}
	}

	IEnumerator ExecClose()
	{
		this.mLwf.GotoAndPlayMovie("center_middle", "close");
		
		var exec = this.mLwf.WaitPlaying("center_middle");
		while(exec.MoveNext())
		{
			yield return null;
		}

		DestroyAll();
	}
	
	void Update () 
	{
		UpdateFiber();
	}

	public static bool IsExec()
	{
		return sGameObject != null;
	}

	public static UIWindow131 Instance
	{
		get
		{
			if (sGameObject != null)
			{
				return sGameObject.GetComponent<UIWindow131>();
			}
			return null;
		}
	}

	/// <summary>
	/// Ignored while a window exists, so button sleep is not pushed twice.
	/// </summary>
	public static void Create(string lwf_path, string message, bool is_login)
	{
		if (sGameObject == null)
		{
			sGameObject = new GameObject("UIWindow131");
			sGameObject.AddComponent<UIWindow131>().Set(lwf_path, message, is_login);
		}
	}

	public static void CreateLogin(string message)
	{
		Create("UI/window_13_1/window_13_1", message, true);
	}
	public static void CreateLogout(string message)
	{
		Create("UI/window_13_1/window_13_1", message, false);
	}

	public static void DestroyAll()
	{
		Destroy(sGameObject);
	}
}
