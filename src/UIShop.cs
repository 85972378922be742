using UnityEngine;
using System.Collections;

/// <summary>
/// Gold shop. Lists the products PurchaseManager gets from the store and buys the one pressed; a
/// bought product adds Const.GetPurchaseGold(no) to the gold and is recorded for the server.
/// </summary>
public class UIShop : UIHasBack
{
	private LWFObjectWrap			mLwf;

	//-----------------------------------------------
	private static GameObject		sGameObject;

	private const int cProductNum = 5;

	private enum State{
		Start,
		Wait,
		Buy,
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
		if(type == LWFObjectWrap.ButtonCallbackType.RELEASE){
			SoundMan.Play(instanceName == "ins_btn_close" ? SndId.SE_cancel : SndId.SE_decision);
		}
		// Presses are acted on only in Wait, so a purchase in progress cannot start another.
		if(type == LWFObjectWrap.ButtonCallbackType.RELEASE_PLAYEND && GetStateId() == (int)State.Wait){
			if(instanceName == "ins_btn_close"){
				SetExec((int)State.Close, ExecClose());
			}else{
				// ins_btn_item_1 .. ins_btn_item_5 buy products 0 .. 4.
				int no = int.Parse(instanceName.Substring("ins_btn_item_".Length)) - 1;
				SetExec((int)State.Buy, ExecBuy(no));
			}
		}
	}

	/// <summary>
	/// The back button closes the shop.
	/// </summary>
	public override void CallBack(){
		if(GetStateId() == (int)State.Wait){
			SetExec((int)State.Close, ExecClose());
		}
	}

	//-----------------------------------------------
	private void LwfInitCallback(int id){
		if(id == mLwf.LwfId){
			mLwf.AddButton("ins_btn_close", "ins_btn_close_rect", ButtonCallback);
			for(int i = 1; i <= cProductNum; i++){
				mLwf.AddButton("ins_btn_item_" + i, "ins_btn_item_" + i + "_rect", ButtonCallback);
			}
			SetExec((int)State.Start, ExecStart());
		}
	}

	//=========================================================
	private void Awake(){
		sGameObject = gameObject;
		UIHasBackList.Add(this);
	}

	private void Set(string lwf_path){
		LWFObjectWrap.PushButtonSleepAllLWF();
		SetupLwf(lwf_path);
	}

	private void OnDestroy(){
		LWFObjectWrap.PopButtonSleepAllLWF();
		LWFObjectWrap.Remove(mLwf);
		sGameObject = null;
	}

	//-----------------------------------------------
	/// <summary>
	/// Gets the product list from the store; without it the shop shows the error and closes.
	/// </summary>
	private IEnumerator ExecStart(){
		var exec = UIUtil.WaitPlaying(mLwf, "center_middle");
		while(exec.MoveNext()){
			yield return null;
		}
		PurchaseManager.Instance.PrePurchaseEvent();
		while(PurchaseManager.Instance.PurchaseRequestIsBusy){
			yield return null;
		}
		if(!string.IsNullOrEmpty(PurchaseManager.Instance.PurchaseErrorString)){
			exec = UIWindowDialog.ExecWin(DataMan.GetS(SId.Purchase_Error_Message));
			while(exec.MoveNext()){
				yield return null;
			}
			SetExec((int)State.Close, ExecClose());
			yield break;
		}
		for(int i = 0; i < cProductNum && i < PurchaseManager.Instance.ProductList.Count; i++){
			PurchaseManager.Product product = PurchaseManager.Instance.ProductList[i];
			mLwf.SetText("txt_gold_" + (i + 1), Const.GetPurchaseGold(i).ToString());
			mLwf.SetText("txt_price_" + (i + 1), "¥" + product.price);
		}
		SetExec((int)State.Wait, ExecWait());
	}
	//-------
	private IEnumerator ExecWait(){
		for(;;){
			yield return null;
		}
	}
	/// <summary>
	/// A paid product adds its gold and is recorded for the server; anything else shows the error.
	/// </summary>
	private IEnumerator ExecBuy(int no){
		PurchaseManager.Instance.PurchaseEvent(no);
		while(PurchaseManager.Instance.PurchaseRequestIsBusy){
			yield return null;
		}
		if(string.IsNullOrEmpty(PurchaseManager.Instance.PurchaseErrorString)){
			PrefsMan.gold += Const.GetPurchaseGold(no);
			PrefsMan.purchaseGold = Const.GetPurchaseGold(no);
			ServerManager.Instance.Purchase();
			SoundMan.Play(SndId.SE_win);
		}else{
			var exec = UIWindowDialog.ExecWin(DataMan.GetS(SId.Purchase_Error_Message));
			while(exec.MoveNext()){
				yield return null;
			}
		}
		SetExec((int)State.Wait, ExecWait());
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
	public static bool IsExec(){
		return sGameObject != null;
	}

	public static void Create(){
		if(sGameObject == null){
			sGameObject = new GameObject("UIShop");
			sGameObject.AddComponent<UIShop>().Set("UI/shop/shop");
		}
	}

	public static void DestroyAll(){
		Destroy(sGameObject);
	}
}
