/*
 * Shows one banner movie at a time on the upper GUI layer. Create destroys any banner still shown
 * and makes a new object that loads the given movie. When that movie is ready, its init callback
 * starts center_middle and a fiber that waits for it to stop and then destroys the object. The
 * static sGameObject marks the current banner, and OnDestroy removes the LWF before clearing that
 * mark.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// ゲーム中の帯(スタート、勝ち、負け). 一回流れたら自分で消える. 出ている間はIsExecがtrue.
/// </summary>
public class UITelop : HasFiber
{
	private LWFObjectWrap			mLwf;
	
	//-----------------------------------------------
	private static GameObject		sGameObject = null;
	
	//=========================================================
	private void Set(string path){
		mLwf = LWFObjectWrap.AddGUI(path,
						string.Empty,
						"UI/Font/",
						0, 1.0f, 0,
						null,null,null,
						LwfInitCallback);
		mLwf.SetLayerId(Const.cGUIUpperLayer);
	}
	
	//-----------------------------------------------
	private void LwfInitCallback(int id){
		// Only this banner's own LWF id starts playback and the waiting fiber.
		if(id == mLwf.LwfId){
			mLwf.GotoAndPlayMovie("center_middle", 1);
			SetExec(0, Exec());
		}
	}
	
	private IEnumerator Exec(){
		var exec = UIUtil.WaitPlaying(mLwf, "center_middle");
		while(exec.MoveNext()){
			yield return null;
		}
		Destroy(gameObject);
	}
	
	private void OnDestroy(){
		LWFObjectWrap.Remove(mLwf);
		// 次の帯に置き換えられて消える時は、その帯を残す.
		if(sGameObject == gameObject){
			sGameObject = null;
		}
	}
	
	private void Update(){
		UpdateFiber();
	}
	
	//=========================================================
	public static bool IsExec(){
		return sGameObject != null;
	}
	
	private static void Create(string path){
		// Unity runs the old banner's OnDestroy later than this call, after sGameObject already
		// holds the new object, so the old banner's OnDestroy leaves the mark on the new one.
		Destroy(sGameObject);
		sGameObject = new GameObject("UITelop");
		sGameObject.AddComponent<UITelop>().Set(path);
	}
	
	public static void CreateGameStart(){
		Create("UI/telop_start/telop_start");
	}
	
	public static void CreateWin(){
		Create("UI/telop_win/telop_win");
	}
	
	public static void CreateLose(){
		Create("UI/telop_lose/telop_lose");
	}
}
