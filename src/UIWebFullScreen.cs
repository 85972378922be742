/*
 * Shows a web page full screen under an LWF frame with a title and a close button, with one
 * instance at a time held in sGameObject. Create adds the component and stores the caption and
 * URL, and Awake loads the frame and disables buttons of other LWF objects. Once the frame is
 * ready, LwfInitCallback sets the title and starts ExecStart, which opens the web view above the
 * frame's bottom area. Closing ends the web view, waits a frame and destroys the object, and
 * OnDestroy then restores the buttons.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIWebFullScreen : UIHasBack
{
	private string					mCaption;
	private string					mUrl;
	private LWFObjectWrap			mLwf;
	
	//-----------------------------------------------
	private static GameObject		sGameObject = null;
	
	private enum State{
		Start,
		Wait,
		Exit,
	}
	
	//=========================================================
	private void SetupLwf(string path){
		mLwf = LWFObjectWrap.AddGUI(path,
						string.Empty,
						"UI/Font/",
						0, 1.0f, 0,
						null,null,null,
						LwfInitCallback);
		mLwf.SetLayerId(Const.cGUITopLayer);
	}

	//-----------------------------------------------
	/// <summary>
	/// ボタンコールバック.
	/// </summary>
	private void ButtonCallback(string instanceName, LWFObjectWrap.ButtonCallbackType type){
		if(type == LWFObjectWrap.ButtonCallbackType.RELEASE){
			switch(instanceName){
			case "ins_btn_close":
				SoundMan.Play(SndId.SE_cancel);
				break;
			}
		}
		
		// Closing starts after the release animation ends; the state check stops a second close
		// while one is already running.
		if(type == LWFObjectWrap.ButtonCallbackType.RELEASE_PLAYEND){
			switch(instanceName){
			case "ins_btn_close":
				if(GetStateId() != (int)State.Exit){
					SetExec((int)State.Exit, ExecClose());
				}
				break;
			}
		}
	}
	
	public override void CallBack(){
		if(GetStateId() != (int)State.Exit){
			SetExec((int)State.Exit, ExecClose());
		}
	}

	//-----------------------------------------------
	private void LwfInitCallback(int id){
		if(id == mLwf.LwfId){
			mLwf.SetText("txt_title", mCaption);
			mLwf.SetText("txt_title_shadow", mCaption);
			SetExec((int)State.Start, ExecStart());
		}
	}
	
	//=========================================================
	private IEnumerator ExecStart(){
		yield return null;	// lwfの座標などが非同期に反映されているので,1フレ待つ.
		var bottom_pos = mLwf.GetPosition("ins_bottom");
		var bottom_pos2 = mLwf.LwfCoordinate2MouseCoordinate(bottom_pos);
		// The y of the bottom marker, in mouse coordinates, becomes the web view's smallest bottom
		// margin, so the page stays above that area.
		int bottom_margin = (int)bottom_pos2.y;

        mLwf.AddButton("ins_btn_close", "ins_btn_close_rect", ButtonCallback);
		mLwf.RegistBackButton("ins_btn_close");
		UIWebViewBase.StartWebView(mLwf, "ins_btn_webview", mUrl, bottom_margin);
		
		SetExec((int)State.Wait, ExecButtonWait());
	}
	
	//--------------------
	private IEnumerator ExecButtonWait(){
		for(;;){
			yield return null;
		}
	}
	
	/// <summary>
	/// The web view ends first, and one frame passes before the object is destroyed.
	/// </summary>
	private IEnumerator ExecClose(){
		UIWebViewBase.EndWebView();
		yield return null;
		
		DestroyAll();
	}

	//=========================================================
	private void Awake(){
		LWFObjectWrap.PushButtonSleepAllLWF();
		SetupLwf("UI/web_full_screen/web_full_screen");
		sGameObject = gameObject;
	}
	
	private void OnDestroy(){
		LWFObjectWrap.PopButtonSleepAllLWF();
		LWFObjectWrap.Remove(mLwf);
		sGameObject = null;
	}
	
	//-----------------------------------------------
	private void Start(){
		UIHasBackList.Add(this);
	}
	
	//-----------------------------------------------
	private void Update(){
		UpdateFiber();
	}
	
	//-----------------------------------------------
	private void Set(string caption, string url){
		mCaption = caption;
		mUrl = url;
	}

	//=========================================================
	public static bool IsExec(){
		return sGameObject != null;
	}

	public static void Create(string caption, string url){
		// A second Create while a window is open is ignored, so the first caption and URL stay.
		if(sGameObject == null){
			sGameObject = new GameObject("UIWebFullScreen");
			var uiWebFullScreen = sGameObject.AddComponent<UIWebFullScreen>();
			uiWebFullScreen.Set(caption, url);
		}
	}
	
	public static void CreateHelp(){
		string caption = DataMan.GetS(SId.WebScreen_Help_Title);
		string url = PrefsMan.webviewHelpURL;
		Create(caption, url);
	}

	public static IEnumerator ExecHelp(){
		CreateHelp();
		while(IsExec()){
			yield return null;
		}
	}
	
	public static void DestroyAll(){
		Destroy(sGameObject);
	}
}
