/*
 * Runs a tutorial window as a small state machine on the fiber. The init callback hooks the close
 * button and enters Start, which waits for the opening play of center_middle and then idles in
 * Wait. Closing comes from the button or from CallBack and is accepted only in Wait. It plays the
 * close label and then destroys the object. Set pushes PushButtonSleepAllLWF and OnDestroy pops
 * it, so the two calls are matched for as long as the window lives.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// ラウンドの説明ウィンドウ. UI/tutorial_(ラウンド番号) があるラウンドだけ出て、閉じるボタンで消える.
/// ないラウンドでは何も出ず、IsExecはすぐfalseになる.
/// </summary>
public class UITutorial : UIHasBack
{
	private LWFObjectWrap			mLwf;
	
	//-----------------------------------------------
	private static GameObject		sGameObject = null;
	
	private enum State{
		Start,
		Wait,
		Close,
	}
	
	//=========================================================
	private void Set(string path){
		LWFObjectWrap.PushButtonSleepAllLWF();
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
		// The decision sound plays on RELEASE, while the close itself waits for RELEASE_PLAYEND.
		if(type == LWFObjectWrap.ButtonCallbackType.RELEASE && instanceName == "ins_btn_close"){
			SoundMan.Play(SndId.SE_decision);
		}
		if(type == LWFObjectWrap.ButtonCallbackType.RELEASE_PLAYEND && instanceName == "ins_btn_close"){
			CallBack();
		}
	}
	
	/// <summary>
	/// 戻るボタンでも閉じる.
	/// </summary>
	public override void CallBack(){
		// Only Wait may close, so a back press during the opening, or a second press while
		// closing, is ignored.
		if(GetStateId() == (int)State.Wait){
			SetExec((int)State.Close, ExecClose());
		}
	}
	
	//-----------------------------------------------
	private void LwfInitCallback(int id){
		if(id == mLwf.LwfId){
			// The button is added only after the movie has loaded, so no press can reach the
			// window before Start.
			mLwf.AddButton("ins_btn_close", "ins_btn_close_rect", ButtonCallback);
			SetExec((int)State.Start, ExecStart());
		}
	}
	
	private void Awake(){
		// Registering in Awake lets the back-button path reach CallBack from the first frame.
		UIHasBackList.Add(this);
	}
	
	private void OnDestroy(){
		LWFObjectWrap.PopButtonSleepAllLWF();
		LWFObjectWrap.Remove(mLwf);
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
	private IEnumerator ExecWait(){
		// Idles until CallBack switches the state to Close, the only way out of Wait.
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
		Destroy(gameObject);
	}
	
	private void Update(){
		UpdateFiber();
	}
	
	//=========================================================
	public static bool IsExec(){
		return sGameObject != null;
	}
	
	public static void Create(int round_id){
		string path = "UI/tutorial_" + round_id + "/tutorial_" + round_id;
		// The && stops at a window that is already open, so the movie is not loaded then. Rounds
		// without a movie make nothing. For example, round 3 checks UI/tutorial_3/tutorial_3.
		if(sGameObject == null && ResourceManager.Load(path) != null){
			sGameObject = new GameObject("UITutorial");
			sGameObject.AddComponent<UITutorial>().Set(path);
		}
	}
}
