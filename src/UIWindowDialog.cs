/*
 * Shows a message dialog with one close button, either as a shared instance tracked in a static
 * handle or as a local instance the caller holds. Awake registers for back input and pushes the
 * button sleep. Set builds the LWF and stores the text. LwfInitCallback writes the text and starts
 * the fiber once the movie is ready. Closing plays the exit and destroys the object, and OnDestroy
 * undoes the push and clears the shared handle. The Exec helpers wrap creation in enumerators that
 * end when the dialog is gone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIWindowDialog : UIHasBack
{
	private static GameObject sGameObject = null;

	private LWFObjectWrap mLwf;
	private string mMessage;

	/// <summary>
	/// Name of the text instance the message is written into; CreateWin12 points it at txt_title.
	/// </summary>
	private string mTxtInstance = "txt_messege";

	/// <summary>
	/// True while the exit animation plays, before the object is destroyed.
	/// </summary>
	public bool IsClosing ()
	{
		return GetStateId () == (int)State.Close;
	}
	//set-up menu-layer
	private void SetupLwf(string path, int layer_id)
	{
		mLwf = LWFObjectWrap.AddGUI (
			path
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
		mLwf.SetLayerId(layer_id);
	}

	private void ButtonCallback(
		string instanceName
		, LWFObjectWrap.ButtonCallbackType type
		)
	{
		if (type == LWFObjectWrap.ButtonCallbackType.RELEASE && instanceName == "ins_btn_close" && GetStateId() == (int)State.Wait)
		{
			SoundMan.Play(SndId.SE_decision);
		}
		// The close action waits for RELEASE_PLAYEND and for Wait, so presses during opening or
		// closing do nothing.
		if (type == LWFObjectWrap.ButtonCallbackType.RELEASE_PLAYEND && instanceName == "ins_btn_close" && GetStateId() == (int)State.Wait)
		{
			SetExec((int)State.Close, ExecClose());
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
			// A null or empty message, as CreateWin72 passes, leaves the movie's own text
			// untouched.
			if (!String.IsNullOrEmpty(mMessage))
			{
				mLwf.SetText(mTxtInstance, mMessage);
			}

			mLwf.AddButton("ins_btn_close", "ins_btn_close_rect", new Action<string, LWFObjectWrap.ButtonCallbackType>(ButtonCallback));
			SetExec((int)State.Start, ExecStart());
		}
	}

	/// <summary>
	/// Runs inside AddComponent, before Set; the shared handle is Create's to set, so a local
	/// dialog leaves it alone.
	/// </summary>
	private void Awake ()
	{
		UIHasBackList.Add (this);
		LWFObjectWrap.PushButtonSleepAllLWF ();
	}

	private void Set (string lwf_path, string message, int layer_id = Const.cGUIUpperLayer)
	{
		//menu-mode setting
		SetupLwf (lwf_path, layer_id);
		//message text
		mMessage = message;
	}

	/// <summary>
	/// Clears the handle when this is the shared dialog, so IsExec and the ExecWin loops end on the
	/// frame the object is destroyed.
	/// </summary>
	private void OnDestroy()
	{
		LWFObjectWrap.PopButtonSleepAllLWF ();
		LWFObjectWrap.Remove(mLwf);
		if (sGameObject == gameObject) sGameObject = null;
	}
	
	private enum State
	{
		Start,
		Wait,
		Close,
	}
	
	private System.Collections.IEnumerator ExecStart()
	{
		var exec = UIUtil.WaitPlaying(mLwf, "center_middle");
		while (exec.MoveNext())
		{
			yield return null;
		}
		SetExec((int)State.Wait, ExecWait());
	}
	
	private System.Collections.IEnumerator ExecWait()
	{
		// Never finishes, so the dialog stays in Wait until a button or back input replaces this
		// state.
		while (true)
		{
			yield return null;
		}
	}
	
	private System.Collections.IEnumerator ExecClose()
	{
		mLwf.GotoAndPlayMovie("center_middle", "close", false);
		var exec = UIUtil.WaitPlaying(mLwf, "center_middle");
		while (exec.MoveNext())
		{
			yield return null;
		}
		// Destroying triggers OnDestroy, which clears the shared handle when this is the shared
		// dialog.
		Destroy(gameObject);
	}
	
	private void Update()
	{
		UpdateFiber();
	}
	
	public static bool IsExec()
	{
		return sGameObject != null;
	}

	public static UIWindowDialog Instance
	{ 
		get
		{
			return sGameObject != null ? sGameObject.GetComponent<UIWindowDialog>(): null;
		}
	}

	public static void Create (string lwf_path, string message, int layer_id = Const.cGUIUpperLayer)
	{
		if (sGameObject == null)
		{
			sGameObject = new GameObject("UIWindowDialog");
			sGameObject.AddComponent<UIWindowDialog>().Set (lwf_path, message, layer_id);
		}
	}

	/// <summary>
	/// The object is not stored in sGameObject, so several can be open at once. IsExec ignores
	/// them, and the caller holds the only reference.
	/// </summary>
	public static GameObject CreateLocal (string lwf_path, string message, int layer_id = Const.cGUIUpperLayer)
	{
		var obj = new GameObject("UIWindowDialog");
		obj.AddComponent<UIWindowDialog>().Set (lwf_path, message, layer_id);
		return obj;
	}

	public static void CreateWin (string message)
	{
		Create ("UI/window_1_1/window_1_1", message);
	}

	public static GameObject CreateWinLocal (string message, int layer_id = Const.cGUIUpperLayer)
	{
		return CreateLocal ("UI/window_1_1/window_1_1", message, layer_id);
	}

	/// <summary>
	/// If a shared dialog already exists, CreateWin does nothing and this waits on that one
	/// instead.
	/// </summary>
	public static System.Collections.IEnumerator ExecWin (string message)
	{
		CreateWin (message);
		while (IsExec ()) {
			yield return null;
		}
	}

	public static System.Collections.IEnumerator ExecWinLocal (string message, int layer_id = Const.cGUIUpperLayer)
	{
		var obj = CreateWinLocal (message, layer_id);
		// Unity treats a destroyed GameObject as equal to null, so this loop ends once ExecClose
		// destroys the object.
		while (obj != null) {
			yield return null;
		}
	}

	public static void CreateWin72 ()
	{
		Create  ("UI/window_7_2/window_7_2", null);
	}
	
	public static void CreateWin91 (int star_num)
	{
		// The message comes from a string id, with the key %star paired with the count as text;
		// e.g. 3 gives "3".
		var message = Const.CreateStr (
			SId.DialogWindow91
			, new string[]{ "%star", star_num.ToString () }
			);
		Create  ("UI/window_9_1/window_9_1", message);
	}
	
	public static void CreateWin92 (int star_num)
	{
		var message = Const.CreateStr (
			SId.DialogWindow92
			, new string[]{ "%star", star_num.ToString () }
			);
		Create  ("UI/window_9_2/window_9_2", message);
	}

	public static void CreateWin12 (int gold_num)
	{
		var message = Const.CreateStr(SId.DialogWindow12, new string[] { "%gold", gold_num.ToString(), });
		Create("UI/window_12/window_12", message, 10);
		Instance.mTxtInstance = "txt_title";
	}
	
	public static System.Collections.IEnumerator ExecWin91 (int star_num)
	{
		CreateWin91 (star_num);
		while (IsExec ()) {
			yield return null;
		}
	}

	public static System.Collections.IEnumerator ExecWin92 (int star_num)
	{
		CreateWin92 (star_num);
		while (IsExec ()) {
			yield return null;
		}
	}

	public static System.Collections.IEnumerator ExecWin12 (int gold_num)
	{
		CreateWin12 (gold_num);
		while (IsExec ()) {
			yield return null;
		}
	}

	public static void DestroyAll()
	{
		GameObject.Destroy(sGameObject);
	}
}
