/*
 * Shows the player's own profile window: name, picture, received-heart count, and buttons to log
 * in, send hearts or close. Create makes the single instance, and Set loads the window with other
 * LWF buttons put to sleep. When the window loads, LwfInitCallback saves the picture material,
 * fills the fields and starts ExecStart, which waits for the opening animation. Update runs the
 * fiber and re-syncs the message and buttons every frame, so they follow login and the heart
 * timer. Closing plays the close animation, then OnDestroy restores the material, the buttons and
 * the data callback.
 */
using UnityEngine;
using System.Collections;

public class UIWindow111 : UIHasBack
{
	/// <summary>
	/// Cache key of the picture bitmap; its material is saved at load and put back on destroy,
	/// because the user picture replaces its texture.
	/// </summary>
	private const string 			cCacheName = "window_11_1/UI/window_11_1/bitmap_icon_user_pic_1_l";
	
	/// <summary>
	/// Shows the received-heart count over the five position markers.
	/// </summary>
	private UICounter				mHeartNum;
	
    private LWFObjectWrap					mLwf;
	
	//-----------------------------------------------
	private static GameObject		sGameObject = null;
	
	private enum State{
		Start,
		Wait,
		Close,
	}
	
	//=========================================================
	private void SetupLwf(string path){
		mLwf = LWFObjectWrap.AddGUI(path,
						string.Empty,
						"UI/Font/",
						0, 1.0f, 0,
						null,null,null,
						LwfInitCallback);
		mLwf.SetLayerId(Const.cGUIUpperLayer);
	}
	
	//-----------------------------------------------
	private void ButtonCallback(string instanceName, LWFObjectWrap.ButtonCallbackType type){
		// Sounds play only in Wait.
		if(type == LWFObjectWrap.ButtonCallbackType.RELEASE){
			switch(GetStateId()){
			case (int)State.Wait:
				switch(instanceName){
				case "ins_btn_close":
					SoundMan.Play(SndId.SE_cancel);
					break;
				case "ins_btn_facebook_login":
					SoundMan.Play(SndId.SE_decision);
					break;
				case "ins_btn_sent_life":
					SoundMan.Play(SndId.SE_decision);
					break;
				case "ins_btn_retire":
					SoundMan.Play(SndId.SE_decision);
					break;
				}
				break;
			}
		}
		
		if(type == LWFObjectWrap.ButtonCallbackType.RELEASE_PLAYEND){
			switch(GetStateId()){
			case (int)State.Wait:
				switch(instanceName){
				case "ins_btn_close":
					SetExec((int)State.Close, ExecClose());
					break;
				case "ins_btn_facebook_login":
					// Login and heart sending are queued as high-priority sequences; the window
					// stays open, and the per-frame sync shows the new state.
					Main.AddExecList(UIWorld.SeqFBLogin(), Main.SeqListPriority.High);
					break;
				case "ins_btn_sent_life":
					Main.AddExecList(UIBtnFriend.SeqLifeSend(), Main.SeqListPriority.High);
					break;
				case "ins_btn_retire":
					SetExec((int)State.Close, ExecClose());
					break;
				}
				break;
			}
		}
	}
	
	public override void CallBack(){
		if(GetStateId() == (int)State.Wait){
			SetExec((int)State.Close, ExecClose());
		}
	}

	//-----------------------------------------------
	private void SetName(string name){
		if(string.IsNullOrEmpty(name)){
			name = DataMan.GetS(SId.DefaultName);
		}
		mLwf.SetText("txt_name", name);
	}

	//-----------------------------------------------
	private void InvokeLoadUserDataEnd(){
		// Used both at load and as the callback for when user data finishes loading; it does
		// nothing until a user texture exists.
		if(GameResource.userTexture != null){
			LWFObjectWrap.ReplaceTexture(cCacheName, GameResource.userTexture);
		}
	}
	
	private bool IsCanSendHeart(){
		float sec = DataMan.GetF(EId.HeartSendLimitSec);
		return MathUtil.IsOverCurrentSec(PrefsMan.heartSendDateTime, sec);
	}
	
	//-----------------------------------------------
	private void SyncExplanation(){
		// Both branches below write the same text field; the heart message is written only once
		// logged in, so the login message stays until then.
		if(!SNSManager.Instance.IsLogin){
			mLwf.SetText("txt_messege", DataMan.GetS(SId.NoFacebookLoginExplanation));
			mLwf.SetVisibleMovie("ins_btn_facebook_login", true, false);	// 表示.
		}else{
			mLwf.SetVisibleMovie("ins_btn_facebook_login", false, false);
		}
		
		if(IsCanSendHeart()){
			if(SNSManager.Instance.IsLogin) mLwf.SetText("txt_messege", DataMan.GetS(SId.CanSendHeartExplanation));
			mLwf.SetVisibleMovie("ins_btn_sent_life", true, false);	// 表示.
		}else{
			if(SNSManager.Instance.IsLogin) mLwf.SetText("txt_messege", DataMan.GetS(SId.CannotSendHeartExplanation));
			mLwf.SetVisibleMovie("ins_btn_sent_life", false, false);
		}
	}
	
	//-----------------------------------------------
	private void LwfInitCallback(int id){
		if(id == mLwf.LwfId){
			LWFObjectWrap.SaveMaterial(cCacheName);	// キャッシュで使われるので、先に取っておく.
			//------------
			ServerData.Friend me = ServerData.Instance.SNSMe;
			//------------
			mLwf.AddButton("ins_btn_close", "ins_btn_close_rect", ButtonCallback);
			mLwf.AddButton("ins_btn_facebook_login", "ins_btn_facebook_login_rect", ButtonCallback);
			mLwf.AddButton("ins_btn_sent_life", "ins_btn_sent_life_rect", ButtonCallback);
			//------------
			string[] lifeStr = new string[]{
				"position_life_point_01",
				"position_life_point_02",
				"position_life_point_03",
				"position_life_point_04",
				"position_life_point_05"
			};
			mHeartNum = new UICounter(mLwf, lifeStr, 10);
			mHeartNum.SetNum(me.receive_heart_count);
			
			// Registered so that a picture loading later is still applied; removed again in
			// OnDestroy.
			GameResource.AddInvokeLoadMyDataEnd(InvokeLoadUserDataEnd);
			
			SetName(me.name);
			SyncExplanation();
			// Also called once here, for a picture that has already loaded.
			InvokeLoadUserDataEnd();
			SetExec((int)State.Start, ExecStart());
		}
	}

    //=========================================================
    private void Awake()
    {
		sGameObject = gameObject;
		
		UIHasBackList.Add(this);
    }
	
	//-----------------------------------------------
	private void Set(string lwf_path){
		LWFObjectWrap.PushButtonSleepAllLWF();
		SetupLwf(lwf_path);
	}
	
	private void OnDestroy(){
		LWFObjectWrap.PopButtonSleepAllLWF();
		// Puts back the material saved in LwfInitCallback before the LWF is removed.
		LWFObjectWrap.LoadMaterial(cCacheName);
		LWFObjectWrap.Remove(mLwf);
		GameResource.RemoveInvokeLoadMyDataEnd(InvokeLoadUserDataEnd);
		sGameObject = null;
	}
	
	//-----------------------------------------------
	private IEnumerator ExecStart(){
		var exec = UIUtil.WaitPlaying(mLwf, "center_middle");
		while(exec.MoveNext()){
			yield return null;
		}
		
		SetExec((int)State.Wait, ExecWait());
	}
	//-------
	private IEnumerator ExecWait(){
		for(;;){
			yield return null;
		}
	}
	private IEnumerator ExecClose(){
		mLwf.GotoAndPlayMovie("center_middle", "close");
		var exec = UIUtil.WaitPlaying(mLwf, "center_middle");
		while(exec.MoveNext()){
			yield return null;
		}
		
		DestroyAll();
	}
	
	//-----------------------------------------------
	private void SyncData(){
		SyncExplanation();
	}
	
	//-----------------------------------------------
	private void Update(){
		UpdateFiber();
		SyncData();
	}
	
	//=========================================================
    public static bool IsExec()
    {
        return sGameObject != null;
    }
	public static UIWindow111 Instance{
		get{
			if(sGameObject != null) {
				return sGameObject.GetComponent<UIWindow111>();
			}
			return null;
		}
	}

	/// <summary>
	/// Ignored while a window is open.
	/// </summary>
	public static void Create(){
		if(sGameObject == null){
			sGameObject = new GameObject("UIWindow111");
			var uiWindow11_1 = sGameObject.AddComponent<UIWindow111>();
			uiWindow11_1.Set("UI/window_11_1/window_11_1");
		}
	}

	public static void DestroyAll(){
		Destroy(sGameObject);
	}
}
