/*
 * Keeps at most one title screen alive through the static sGameObject. CreateTitle builds it on
 * the top GUI layer and starts the world-map BGM, but only when none exists. The tap prompt
 * ins_skip starts hidden. Once SetVisibleSkip(true) is called, the first mouse press that Update
 * sees sets mIsEnd, which callers read by polling IsEnd.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// タイトル画面. 起動時にMainが作り、BGMもここで始まる.
/// マップの準備ができるとSelectStageがSetVisibleSkipで「タップしてスタート」を出し、画面をタップするとIsEndがtrueになる.
/// 消すのはSelectStage(DestroyAll).
/// </summary>
public class UITitle : HasFiber
{
	private LWFObjectWrap			mLwf;
	private bool					mIsSkip = false;
	private bool					mIsEnd = false;
	
	//-----------------------------------------------
	private static GameObject		sGameObject = null;
	
	//=========================================================
	private void Set(){
		mLwf = LWFObjectWrap.AddGUI("UI/title/title",
						string.Empty,
						"UI/Font/",
						0, 1.0f, 0,
						null,null,null,
						null);
		mLwf.SetLayerId(Const.cGUITopLayer);
		mLwf.SetVisibleMovie("ins_skip", false);
	}
	
	private void OnDestroy(){
		LWFObjectWrap.Remove(mLwf);
		// The mark is cleared without a check because CreateTitle never lets a second title exist.
		sGameObject = null;
	}
	
	private void Update(){
		// A press made before SetVisibleSkip(true) is ignored, so an early tap cannot end the
		// title.
		if(mIsSkip && InputMan.GetMouseButtonDown()){
			mIsEnd = true;
		}
	}
	
	//=========================================================
	public static void CreateTitle(){
		if(sGameObject == null){
			sGameObject = new GameObject("UITitle");
			sGameObject.AddComponent<UITitle>().Set();
			SoundMan.PlayBGM(SndId.BGM_worldmap);
		}
	}
	
	public static bool IsExec(){
		return sGameObject != null;
	}
	
	public static void SetVisibleSkip(bool on){
		if(sGameObject != null){
			UITitle title = sGameObject.GetComponent<UITitle>();
			title.mIsSkip = on;
			title.mLwf.SetVisibleMovie("ins_skip", on);
		}
	}
	
	public static bool IsEnd(){
		// With no title alive this returns true, so a caller waiting on it does not stall if the
		// title was never made or is already destroyed.
		return sGameObject == null || sGameObject.GetComponent<UITitle>().mIsEnd;
	}
	
	public static void DestroyAll(){
		Destroy(sGameObject);
	}
}
