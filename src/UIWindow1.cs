/*
 * Keeps one LWF window on the GUI layer for as long as its GameObject exists. Create adds the
 * component only once. Awake loads the window and starts an Exec fiber that only idles each frame
 * through UpdateFiber. OnDestroy removes the LWF and clears the static reference, so Create can
 * make a new window.
 */
using UnityEngine;
using System.Collections;

public class UIWindow1 : HasFiber
{
    private LWFObjectWrap					mLwf;
	
	//-----------------------------------------------
	private static GameObject		sGameObject = null;
	
	private enum State{
		Start,
	}
	
	//=========================================================
	private void SetupLwf(string path){
		mLwf = LWFObjectWrap.AddGUI(path,
						string.Empty,
						"UI/Font/",
						0, 1.0f, 0,
						null,null,null,
						LwfInitCallback);
		mLwf.SetLayerId(Const.cGUILayer);
	}
	
	//-----------------------------------------------
	private void ButtonCallback(string instanceName, LWFObjectWrap.ButtonCallbackType type){
	}
	
	//-----------------------------------------------
	private void LwfInitCallback(int id){
		// Only this window's own LWF is matched here, and nothing is set up on it.
		if(id == mLwf.LwfId){
		}
	}
	
	//=========================================================
	private void Awake(){
		SetupLwf("UI/window_1/window_1");
        sGameObject = gameObject;
		
		// The fiber starts in Awake, before the LWF has finished loading.
		SetExec((int)State.Start, Exec());
	}
	
	private void OnDestroy(){
		LWFObjectWrap.Remove(mLwf);
        sGameObject = null;
	}
	
	//-----------------------------------------------
	private IEnumerator Exec(){
		for(;;){
			yield return null;
		}
	}

	//-----------------------------------------------
	private void Start(){
	}
	
	//-----------------------------------------------
	private void Update(){
		UpdateFiber();
	}
	
	//=========================================================
    public static bool IsExec()
    {
        return sGameObject != null;
    }
	/// <summary>
	/// Null when no window exists.
	/// </summary>
	public static UIWindow1 Instance{
		get{
			if(sGameObject != null) {
				return sGameObject.GetComponent<UIWindow1>();
			}
			return null;
		}
	}

	public static void Create(){
		if(sGameObject == null){
			sGameObject = new GameObject("UIWindow1");
			var uiWindow1 = sGameObject.AddComponent<UIWindow1>();
		}
	}
	
	public static void DestroyAll(){
		Destroy(sGameObject);
	}
}
