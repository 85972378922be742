/*
 * Shows one friend's details in an LWF window and lets the player receive or send a heart for that
 * friend. Create makes the single GameObject, and Set stores the friend and loads the LWF. Its
 * init callback registers the buttons, fills the texts, starts the face download and enters the
 * Start state. The state fiber moves from Start (opening animation) to Wait (idle, the only state
 * that accepts buttons or the back action) to Close (close animation, then DestroyAll). Heart
 * sequences run on Main's exec list and share mIsExecNet, so a second press queues nothing until
 * the running sequence clears it.
 */
using UnityEngine;
using System.Collections;
using System;
    
public class UIWindow112 : UIHasBack
{
	/// <summary>
	/// Texture key whose image SeqLoadFace replaces with the downloaded picture; SaveMaterial and
	/// LoadMaterial are called with the same key at init, on friend change and on destroy.
	/// </summary>
	private const string cCacheName = "window_11_2/UI/window_11_2/bitmap_icon_user_pic_2_l";

	/// <summary>
	/// True from the press that queues a heart sequence until that sequence reaches its end.
	/// </summary>
	private bool mIsExecNet = false;

	private ServerData.Friend mFriend;

	private LWFObjectWrap mLwf;

	/// <summary>
	/// Handle to the open window, set by Create and Awake and cleared in OnDestroy; Instance,
	/// IsExec and DestroyAll all read it.
	/// </summary>
	private static GameObject sGameObject = null;

	protected void SetupLwf(string path)
	{
		// LwfInitCallback does all button and text setup once the LWF with this window's id
		// reports it is ready.
		this.mLwf = LWFObjectWrap.AddGUI(path, string.Empty, "UI/Font/", 0f, 1f, 0, null, null, null, new Action<int>(this.LwfInitCallback), true);
		this.mLwf.SetLayerId(Const.cGUIUpperLayer);
	}
	
	/// <summary>
	/// Cast to int for SetExec and GetStateId, so these values are the ids compared in
	/// ButtonCallback, CallBack and IsClosing.
	/// </summary>
	enum State 
	{
		Start,
		Wait,
		Close
	}
	
	/// <summary>
	/// RELEASE only plays a sound; the action runs on RELEASE_PLAYEND. Both require Wait, so
	/// presses during the open or close animation do nothing.
	/// </summary>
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
				case "ins_btn_receive_life":
	                SoundMan.Play(SndId.SE_decision, false, 0.0f, 0.031f, false, true);
					break;
				case "ins_btn_sent_life":
	                SoundMan.Play(SndId.SE_decision, false, 0.0f, 0.031f, false, true);
					break;
				case "ins_btn_retire":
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
	        		SetExec((int)State.Close, ExecClose());
					break;
				case "ins_btn_receive_life":
					if (!mIsExecNet)
					{
						mIsExecNet = true;
						Main.AddExecList(SeqLifeGet(), Main.SeqListPriority.High);
					}
					break;
				case "ins_btn_sent_life":
					if (!mIsExecNet)
					{
						mIsExecNet = true;
						Main.AddExecList(SeqLifeSend(), Main.SeqListPriority.High);
					}
					break;
				case "ins_btn_retire":	
	                SetExec((int)State.Close, ExecClose());
					break;
				}
			}
		}
	}

	public override void CallBack()
	{
		if (this.GetStateId() == (int)State.Wait)
		{
			SetExec((int)State.Close, ExecClose());
		}
	}

	IEnumerator SeqLifeSend()
	{
		yield return null;

        while (ServerManager.Instance.HttpRequestIsBusy())
        {
            yield return null;
        }

        ServerManager.Instance.HeartSend(mFriend.facebook_id);

        while (ServerManager.Instance.HttpRequestIsBusy())
        {
            yield return null;
        }
		
		this.mIsExecNet = false;
	}

	/// <summary>
	/// Adds a heart only while heartNum is below HeartAddTimeMaxNum, and checks the cap again after
	/// waiting for the server. With a cap of 5, heartNum 4 becomes 5 and the server is told; at 5
	/// the dialog is shown instead.
	/// </summary>
	IEnumerator SeqLifeGet()
	{
		if (PrefsMan.heartNum < DataMan.GetI(EId.HeartAddTimeMaxNum))
		{
			yield return null;
	        while (ServerManager.Instance.HttpRequestIsBusy())
	        {
	            yield return null;
	        }
			
			if (PrefsMan.heartNum < DataMan.GetI(EId.HeartAddTimeMaxNum))
			{
				PrefsMan.heartNum++;
				PrefsMan.SyncHeartNum();

				// The local flag is cleared before the server call, so the next SyncFriendData
				// hides the receive button.
				mFriend.is_heart_send = false;
				ServerManager.Instance.HeartReceive(mFriend.facebook_id);
				// The button is removed, re-added a frame later and hidden, which leaves it reset
				// and invisible after a receive.
				mLwf.RemoveButton("ins_btn_receive_life");

				yield return null;

				mLwf.AddButton("ins_btn_receive_life", "ins_btn_receive_life_rect", ButtonCallback);
				mLwf.SetVisibleMovie("ins_btn_receive_life", false);
			}
		}
		else
		{
			// At the cap, the dialog's enumerator is driven to its end here, so mIsExecNet stays
			// set while the dialog is open.
			var exec = UIWindowDialog.ExecWin(DataMan.GetS(SId.HeartMax_Message));
			mLwf.ResetButton("ins_btn_receive_life");

			while (exec.MoveNext ())
			{
				yield return null;
			}

		}
		// Reached on every path through the method, including a failed second check.
		this.mIsExecNet = false;
	}

	private void SetName(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			name = DataMan.GetS(SId.DefaultName);
		}
		mLwf.SetText("txt_name", name);
	}

	/// <summary>
	/// Asks MathUtil.IsOverCurrentSec whether recieveHeartDateTime lies beyond the
	/// HeartSendLimitSec window.
	/// </summary>
	private bool IsCanSendHeart()
	{
		float restSec = DataMan.GetF(EId.HeartSendLimitSec);
		return MathUtil.IsOverCurrentSec(mFriend.recieveHeartDateTime, restSec);
	}

	/// <summary>
	/// Called every frame from Update through SyncData, so the text and the send button switch
	/// while the window stays open.
	/// </summary>
	private void SyncExplanation()
	{
		if (IsCanSendHeart())
		{
			mLwf.SetText("txt_messege", DataMan.GetS(SId.Friend_CanSendHeartExplanation));
			mLwf.SetVisibleMovie("ins_btn_sent_life", true);
		}
		else
		{
			mLwf.SetText("txt_messege", DataMan.GetS(SId.Friend_CannotSendHeartExplanation));
			mLwf.SetVisibleMovie("ins_btn_sent_life", false);
		}
	}

	/// <summary>
	/// The friend is captured at the start so that a download finishing after SetFriendData
	/// switched friends is discarded.
	/// </summary>
	private IEnumerator SeqLoadFace()
	{
		ServerData.Friend friend = mFriend;
		if (!String.IsNullOrEmpty (friend.image_url))
		{
			using(var www = new WWW(friend.image_url))
			{
				// Gives up after 30 seconds of frame time; the loop also ends on completion or on
				// an error.
				float timeOutCountDown = 30.0f;
				while(!www.isDone && www.error == null && timeOutCountDown >= 0)
				{
					timeOutCountDown -= Time.deltaTime;
					yield return null;
				}
	
				// 上の条件でwhileから抜けてタイムアウトしてない時だけ. 別の友達に切り替わっていたら使わない.
				if(timeOutCountDown >= 0 && string.IsNullOrEmpty(www.error) && friend == mFriend)
				{
					LWFObjectWrap.ReplaceTexture(cCacheName, www.textureNonReadable);
				}
				ResourceManager.UnloadUnusedAssets();
			}
		}
	}

	private void SyncFriendData()
	{
		D.DTLog("IsHeartSend:" + mFriend.is_heart_send);
		mLwf.SetVisibleMovie("ins_btn_receive_life", mFriend.is_heart_send);
		SetName (mFriend.name);
		SyncExplanation ();
		mLwf.SetVisibleMovie("ins_btn_receive_life",mFriend.is_heart_send);
	}

	/// <summary>
	/// Swaps the friend shown in an already open window; does nothing when no window exists.
	/// </summary>
	public static void SetFriendData(ServerData.Friend friend)
	{
		if (Instance != null)
		{
			Instance.mFriend = friend;
			Instance.SyncFriendData ();
			// The default picture comes back before the new friend's face is loaded.
			LWFObjectWrap.LoadMaterial(cCacheName);
			LWFObjectWrap.SaveMaterial(cCacheName);
			// Starts a new download; an older one still running sees that mFriend has changed and
			// drops its result.
			Main.AddExecList(Instance.SeqLoadFace());
		}
	}

	/// <summary>
	/// Only this window's own LWF id triggers setup. The Start state begins here, after loading, so
	/// the opening animation is awaited on a ready LWF.
	/// </summary>
	protected void LwfInitCallback(int id)
	{
        if (id == this.mLwf.LwfId)
        {
			this.mLwf.AddButton("ins_btn_close", "ins_btn_close_rect", ButtonCallback);
			this.mLwf.AddButton("ins_btn_receive_life", "ins_btn_receive_life_rect", ButtonCallback);
			this.mLwf.AddButton("ins_btn_sent_life", "ins_btn_sent_life_rect", ButtonCallback);
			LWFObjectWrap.SaveMaterial(cCacheName);	// キャッシュで使われるので、先に取っておく.
			SyncFriendData();
			Main.AddExecList(SeqLoadFace());
			SetExec((int)State.Start, ExecStart());
        }
	}

	/// <summary>
	/// UIHasBackList registration routes the back action to CallBack.
	/// </summary>
	void Awake()
	{
		UIHasBackList.Add(this);

		sGameObject = this.gameObject;
	}
	
	/// <summary>
	/// Called by Create right after AddComponent; mFriend is assigned before SetupLwf so the init
	/// callback can read it.
	/// </summary>
	void Set(string lwf_path, ServerData.Friend friend)
	{
		mFriend = friend;
		SetupLwf(lwf_path);
	}

	/// <summary>
	/// Clearing sGameObject makes IsExec false and lets Create build a new window.
	/// </summary>
	void OnDestroy()
	{
		LWFObjectWrap.LoadMaterial(cCacheName);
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

	/// <summary>
	/// Unlike CallBack, starts closing without checking the current state.
	/// </summary>
	public static void SetClose()
	{
		if (Instance != null)
		{
			Instance.SetExec((int)State.Close, Instance.ExecClose());
		}
	}

	public static bool IsClosing()
	{
		if (Instance != null)
		{
			return Instance.GetStateId() == (int)State.Close;
		}
		return false;
	}

	private void SyncData()
	{
		SyncExplanation ();
	}

	void Update () 
	{
		UpdateFiber();
		SyncData();
	}

	public static bool IsExec()
	{
		return sGameObject != null;
	}

	public static UIWindow112 Instance
	{
		get
		{
			if (sGameObject != null)
			{
				return sGameObject.GetComponent<UIWindow112>();
			}
			return null;
		}
	}

	/// <summary>
	/// One window at a time: a call while a window exists is ignored, friend included.
	/// </summary>
	public static void Create(ServerData.Friend friend)
	{
		if (sGameObject == null)
		{
			sGameObject = new GameObject("UIWindow112");
			sGameObject.AddComponent<UIWindow112>().Set("UI/window_11_2/window_11_2", friend);
		}
	}

	/// <summary>
	/// Unity defers destruction to the end of the frame; OnDestroy then does the cleanup.
	/// </summary>
	public static void DestroyAll()
	{
		Destroy(sGameObject);
	}
}
