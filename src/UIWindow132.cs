/*
 * Shows a message with no buttons. It opens through CreateDialog or Create and closes only when
 * outside code calls SetClose. Like the login window, it sleeps other LWFs' buttons from Set until
 * OnDestroy and runs Start, Wait and Close. IsWait lets callers learn when the opening animation
 * has finished.
 */
using UnityEngine;
using System.Collections;
using System;
    
public class UIWindow132 : HasFiber
{
	enum State 
	{
		Start,
		Wait,
		Close
	}

	string mMessage;
	
	private LWFObjectWrap mLwf;

	private static GameObject sGameObject = null;

	protected void SetupLwf(string path)
	{
		this.mLwf = LWFObjectWrap.AddGUI(path, string.Empty, "UI/Font/", 0f, 1f, 0, null, null, null, new Action<int>(this.LwfInitCallback), true);
		this.mLwf.SetLayerId(Const.cGUIUpperLayer);
	}
	
	protected void LwfInitCallback(int id)
	{
		if (id == this.mLwf.LwfId)
		{
			// A null or empty message leaves the LWF's own text in place.
			if (!string.IsNullOrEmpty(mMessage))
			{
				mLwf.SetText("txt_messege", mMessage);
			}

			SetExec((int)State.Start, ExecStart());
		}
	}

	void Awake()
	{
		sGameObject = this.gameObject;
	}

	void Set(string lwf_path, string message)
	{
		// Balanced by PopButtonSleepAllLWF in OnDestroy.
		LWFObjectWrap.PushButtonSleepAllLWF();

		SetupLwf(lwf_path);
		mMessage = message;
	}

	/// <summary>
	/// Starts closing without checking the current state.
	/// </summary>
	public static void SetClose()
	{
		if (Instance != null)
		{
			Instance.SetExec((int)State.Close, Instance.ExecClose());
		}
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

	/// <summary>
	/// False while opening, while closing and when no window exists.
	/// </summary>
	public static bool IsWait()
	{
		if (Instance != null)
		{
			return Instance.GetStateId() == (int)State.Wait;
		}
		return false;
	}

	public static bool IsExec()
	{
		return sGameObject != null;
	}

	public static UIWindow132 Instance
	{
		get
		{
			if (sGameObject != null)
			{
				return sGameObject.GetComponent<UIWindow132>();
			}
			return null;
		}
	}

	/// <summary>
	/// Ignored while a window exists.
	/// </summary>
	public static void Create(string lwf_path, string message)
	{
		if (sGameObject == null)
		{
			sGameObject = new GameObject("UIWindow132");
			var com = sGameObject.AddComponent<UIWindow132>();
			com.Set(lwf_path, message);
		}
	}
	public static void CreateDialog(string message)
	{
		Create("UI/window_13_2/window_13_2", message);
	}
	public static void DestroyAll()
	{
		Destroy(sGameObject);
	}
}
