/*
 * Asks the player to retire or cancel in an LWF window, keeping the answer in a static field that
 * callers read through IsCancel after the window closes. Create builds the single instance, and
 * Set loads the window with other LWF buttons put to sleep. Once the window loads, its buttons and
 * texts are set, and ExecStart waits for the opening animation before entering Wait. Close, retire
 * and back each record an answer and play the close animation, then the object is destroyed and
 * OnDestroy restores the buttons.
 */
using UnityEngine;
using System.Collections;

public class UIWindow10 : UIHasBack
{
	private LWFObjectWrap			mLwf;
	
	//-----------------------------------------------
	private static GameObject		sGameObject;
	
	//---------------------------
	private enum Next{
		Retire,
		Cancel,
	}
	private enum State{
		Start,
		Wait,
		Close,
	}
	/// <summary>
	/// Static so the answer outlives the window; it starts as Retire and keeps the last answer
	/// until a later window sets it.
	/// </summary>
	private static Next		mNextState = Next.Retire;
	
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
		if(type == LWFObjectWrap.ButtonCallbackType.RELEASE){
			switch(instanceName){
			case "ins_btn_close":
				SoundMan.Play(SndId.SE_cancel);
				break;
			case "ins_btn_retire":
				SoundMan.Play(SndId.SE_decision);
				break;
			}
		}
		if(type == LWFObjectWrap.ButtonCallbackType.RELEASE_PLAYEND){
			// Choices act only in Wait, so taps during the opening or closing animation are
			// ignored.
			switch(GetStateId()){
			case (int)State.Wait:
				switch(instanceName){
				case "ins_btn_close":
					mNextState = Next.Cancel;
					SetExec((int)State.Close, ExecClose());
					break;
				case "ins_btn_retire":
					mNextState = Next.Retire;
					SetExec((int)State.Close, ExecClose());
					break;
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// The back button counts as cancel.
	/// </summary>
	public override void CallBack(){
		if(GetStateId() == (int)State.Wait){
			mNextState = Next.Cancel;
			SetExec((int)State.Close, ExecClose());
		}
	}

	//-----------------------------------------------
	private void LwfInitCallback(int id){
		if(id == mLwf.LwfId){
			mLwf.AddButton("ins_btn_close", "ins_btn_close_rect", ButtonCallback);
			mLwf.AddButton("ins_btn_retire", "ins_btn_retire_rect", ButtonCallback);
			//-------------------
			mLwf.SetText("txt_title", DataMan.GetS(SId.Win10_Title));
			mLwf.SetText("txt_messege", DataMan.GetS(SId.Win10_Message));
			//-------------------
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
		// Paired with the Pop call in OnDestroy.
		LWFObjectWrap.PushButtonSleepAllLWF();
		SetupLwf(lwf_path);
	}
	
	private void OnDestroy(){
		LWFObjectWrap.PopButtonSleepAllLWF();
		LWFObjectWrap.Remove(mLwf);
		sGameObject = null;
	}
	
	//-----------------------------------------------
	private IEnumerator ExecStart(){
		// Runs the WaitPlaying enumerator one step per frame until it ends.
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
	private void Update(){
		UpdateFiber();
	}
	
	//=========================================================
	public static bool IsCancel(){
		// Meant to be read after IsExec turns false; true only when close or back was chosen.
		return mNextState == Next.Cancel;
	}
	
	public static bool IsExec(){
		return sGameObject != null;
	}
	public static UIWindow10 Instance{
		get{
			if(sGameObject != null) {
				return sGameObject.GetComponent<UIWindow10>();
			}
			return null;
		}
	}

	public static void Create(){
		if(sGameObject == null){
			sGameObject = new GameObject("UIWindow10");
			var uiWindow10 = sGameObject.AddComponent<UIWindow10>();
			uiWindow10.Set("UI/window_10/window_10");
		}
	}

	public static void DestroyAll(){
		Destroy(sGameObject);
	}
}
