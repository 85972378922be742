/*
 * Runs the game's server calls as Unity coroutines on one persistent object and keeps the outcome
 * of the latest call in shared fields. Each public action starts a coroutine that sets the busy
 * flag and calls HttpRequest, then clears the flag. HttpRequest sends a ServerData.WebAPI
 * description through HttpRequestManager, and HttpCallback decodes the reply's _sys block into the
 * result, error and interrupt fields. Save, login and SNS steps chain: a login request goes first
 * when PrefsMan reports no login, and later steps run only while the error string stays empty.
 * Stage and purchase methods write progress strings into PrefsMan, and most then call Save, which
 * contacts the server only once the next sync time has passed.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Facebook.MiniJSON;
using SimpleJSON;

public class ServerManager : MonoBehaviour
{
	public const string DEFAULT_EXIT_STRING = "";
	/// <summary>
	/// Value of _sys.result that marks success; any other value fails, including the 0 left when
	/// the reply has no result.
	/// </summary>
	protected const int RESULT_OK = 1;

	public static ServerManager sInstance;
	/// <summary>
	/// Host object for the component; CreateInstance builds it on first use and returns the same
	/// one after that.
	/// </summary>
	private static GameObject sGameObject = null;
	public static ServerManager Instance { get { return sInstance; } }
	
	/// <summary>
	/// Parsed reply of the latest call, handed to the API's parser delegate once the call succeeds.
	/// </summary>
	protected SimpleJSON.JSONNode json = null;
	protected HttpRequester httpRequester = null;
	
	/// <summary>
	/// Transport-level success reported to HttpCallback, kept apart from httpResult, which holds
	/// the server's own result code.
	/// </summary>
	protected bool httpSuccess = false;
	protected int httpResult = 0;
	protected string httpErrorString;
	protected string httpErrorCode;
	protected bool isHttpBusy = false;
	/// <summary>
	/// Value of _sys.interrupt; anything other than empty or the text null replaces the error
	/// string.
	/// </summary>
	protected string interrupt;
	
	// インスタンスの作成
	public static GameObject CreateInstance()
	{
		// Unity's equality treats a destroyed GameObject as null, so after DestroyGameObject a new
		// host and component are created here.
		if (sGameObject == null) 
		{
			sGameObject = new GameObject ("ServerManager");
			sGameObject.AddComponent<ServerManager>();
			sInstance = sGameObject.GetComponent<ServerManager>();
		}
		return sGameObject;
	}
	
	// アプリケーションのバージョン番号
	public string GetAppVersion()
	{
		return Const.AppVersion;
	}

	// Http通信の結果を記録
	private void HttpCallback(bool isSuccess, NameValueCollection header, string text, WWW www)
	{
		// Every field is reset before decoding, so nothing from an earlier reply carries into this
		// one.
		httpSuccess     = isSuccess;
		httpResult      = 0;
		httpErrorString = string.Empty;
		httpErrorCode   = string.Empty;
		interrupt = string.Empty;
	
		json = null;

		if (isSuccess && text != null){
			try {
				D.DTLog("HttpCallback_JSON:"+ text.ToString());
				json = JSON.Parse(text);
			}
			catch(System.Exception e) {
				// The exception text replaces the body, so it becomes the error string below.
				text = e.ToString();
				json = null;
			}

			// A reply without _sys, or without _sys.result, leaves httpResult at 0 and keeps the
			// raw body as the error string.
			if(json != null && json.ContainsKey("_sys")){
				SimpleJSON.JSONNode _sys = json["_sys"];
				if(_sys.ContainsKey("result")){
					httpResult = _sys["result"].AsInt;
					// The text null counts the same as a missing error.
					if(_sys.ContainsKey("error") && (string)_sys["error"] != "null"){
						httpErrorString = (string)_sys["error"];
					}
					if(_sys.ContainsKey("error_code") && (string)_sys["error_code"] != "null"){
						// error_code goes through an int, so it is stored as the decimal text of
						// its integer value.
						int err_code = _sys["error_code"].AsInt;
						httpErrorCode = err_code.ToString();
					}
					if(_sys.ContainsKey("interrupt")){
						interrupt = (string)_sys["interrupt"];
					}
					if(_sys.ContainsKey("now")){
						// now is read at fixed offsets: four year digits at 0, then two digits
						// each for month, day, hour, minute and second at 5, 8, 11, 14 and 17. The
						// single character between fields is skipped, whatever it is.
						string now_str = (string)_sys["now"];
						TimeMan.SetServerTime(
							new DateTime(
								Convert.ToInt32(now_str.Substring(0,4)), //year
								Convert.ToInt32(now_str.Substring(5,2)), //month
								Convert.ToInt32(now_str.Substring(8,2)), //day
								Convert.ToInt32(now_str.Substring(11,2)),//hour
								Convert.ToInt32(now_str.Substring(14,2)),//min
								Convert.ToInt32(now_str.Substring(17,2)) //sec
							)
						);
					}
					D.DTLog("error_string:"+httpErrorString);
					D.DTLog("HTTP JSON:"+ json.ToString());
				}else{
					httpErrorString = text;
				}
			}else{
				httpErrorString = text;
			}
		}else{
			httpErrorString = text != null ? text : "text is null";
			D.DTLog("ServerManager_Callback_Error:" + httpErrorString);
		}
		
		// Any result other than 1 discards the _sys.error text. The whole body, or the parse
		// exception text, becomes the error string instead.
		if(httpResult != RESULT_OK){
			httpErrorString = text != null ? text : "text is null";
		}
		
		// The interrupt is checked last, so it overrides every other error text, even on a result
		// of 1, and HttpRequest then skips the parser.
		if(interrupt != string.Empty && interrupt != "null"){
			httpErrorString = interrupt;
			D.DTLog("interrupt scene name:" + interrupt);
		}
	}

	// サーバーの終了
	public void DestroyGameObject(int exitCode, string exitString = DEFAULT_EXIT_STRING)
	{
		// Destroys the whole host object; coroutines running on this component stop with it.
		Destroy(gameObject);
	}
	
	// 通信結果
	public bool HttpRequestIsSucceed()
	{
		// Only the server result is checked; a transport failure leaves httpResult at 0 and so
		// also reads false.
		return httpResult == RESULT_OK;
	}
	
	// 通信中かのフラグ
	public bool HttpRequestIsBusy()
	{
		return isHttpBusy;
	}

	// エラーコードを受け渡し
	public string HttpErrorString
	{
		// The public setter lets callers clear or replace the error string that the next chained
		// step tests.
		set { httpErrorString = value; }
		get { return httpErrorString; }
	}
	// エラーコードを受け渡し
	public string HttpErrorCode
	{
		set { httpErrorCode = value; }
		get { return httpErrorCode; }
	}

	/*
	 *  通信リクエスト
	 */
	private IEnumerator HttpRequest(ServerData.WebAPI webAPI)
	{
		// Returns without resetting any result field, so callers that test httpErrorString see the
		// previous call's value.
		if( !ServerData.Instance.isLoginStart ) {
			yield break;
		}

		string httpRequestEndpoint = webAPI.endpoint;
		// argumentDelegate runs once here, before any attempt, so every retry sends the same
		// parameters.
		NameValueCollection argumentParameters = webAPI.argumentDelegate();
		ServerData.JsonPaserDelegate jsonPaserDelegate = webAPI.parserDelegate;
		bool isGetMethod = webAPI.isGetMethod;
		bool addUuidToken = webAPI.addUuidToken;
		bool isPlain = webAPI.isPlain;

		// Reset before sending, so a call whose callback never runs does not report the previous
		// call's result.
		json = null;
		httpRequester = null;
		httpSuccess     = false;
		httpResult      = 0;
		httpErrorString = string.Empty;
		
		HttpRequestManager httpRequestManager = HttpRequestManager.Instance;
		bool isRetry = true;  //通信失敗時にリトライをするか
		
		// Repeats only while the transport has not succeeded and no error text was set. A failure
		// that produced error text ends the coroutine without running the parser.
		do {
			httpRequester = httpRequestManager.Request(
				new HttpRequester.HttpResultDelegate(HttpCallback),
				httpRequestEndpoint, argumentParameters,
				isGetMethod, addUuidToken, isPlain);
			
			// Waits for the request coroutine, so the fields HttpCallback fills are read only
			// after the reply is in.
			yield return StartCoroutine(httpRequestManager.WaitRequestWithRelease(httpRequester));

			if (!httpSuccess || httpResult != RESULT_OK) {
				if(!string.IsNullOrEmpty(httpErrorString)) {
					yield break;
				}
			}
		} while(!httpSuccess && isRetry);

		// The parser runs only with result 1 and an empty error string. An exception inside it
		// becomes the error string JSON_PARSE_ERROR, which the chained steps treat as failure.
		if (httpResult == RESULT_OK && string.IsNullOrEmpty(httpErrorString)) {
			bool jsonFailture = false;
			try {
				jsonPaserDelegate(json);
			}
			catch (System.Exception numEx){
				httpErrorString = "JSON_PARSE_ERROR";
				D.DTLog ("JSON Parse Error:" + numEx.ToString ());
				jsonFailture = true;
			}
		}
	}
	
	/*
	 * S1.ログイン
	 */
	public void Login()
	{
		PrefsMan.snsMe.is_clear = PrefsMan.isClear;
		StartCoroutine(LoginCore());
	}
	private IEnumerator LoginCore() 
	{
		D.DTLog ("!!!!!LoginCore Start");
		isHttpBusy = true;
		
		// A UUID is created and saved only when none is stored, so an existing one is kept.
		if(string.IsNullOrEmpty(PrefsMan.GetUUID())) {
			PrefsMan.SaveUUID(PrefsMan.CreateUUID(true));
		}
		
		yield return StartCoroutine (HttpRequest (ServerData.Instance.webAPI_login));

		isHttpBusy = false;
		
		// ログイン時は、次回サーバー同期時間を更新しておく
		PrefsMan.nextServerTime = DateTime.Now;
		
		// nextServerTime was just set to the current time, so Save finds it already due and starts
		// SaveCore at once.
		if (string.IsNullOrEmpty (HttpErrorString)) {
			// セーブも読み込む
			Save();
		}
	}
	
	/*
	 * S2.Facebook接続
	 */
	public void SNSConnect()
	{
		StartCoroutine(SNSConnectCore());
	}
	private IEnumerator SNSConnectCore() 
	{
		isHttpBusy = true;
		// Clearing first lets the sns request run when PrefsMan already reports a login and no
		// login request is sent.
		httpErrorString = string.Empty;
		if (!PrefsMan.isLoginOK) {
			if(string.IsNullOrEmpty(PrefsMan.GetUUID())){ 
				PrefsMan.SaveUUID(PrefsMan.CreateUUID(true));
			}
			yield return StartCoroutine(HttpRequest(ServerData.Instance.webAPI_login));
		}
		if (string.IsNullOrEmpty(httpErrorString)) {
			yield return StartCoroutine(HttpRequest(ServerData.Instance.webAPI_sns));
		}
		isHttpBusy = false;
	}
	
	/*
	 * S4.ゲーム開始
	 */
	public void GamesStart()
	{
		// For example, area id 7 gives stageData 2:7, and each per-stage field becomes 7.
		PrefsMan.stageData = "2:" + PrefsMan.nowAreaListId.ToString();

		// Each per-stage field is set to empty and then to the area id, so both values pass
		// through its PrefsMan setter in that order.
		PrefsMan.stageItemData = string.Empty;
		PrefsMan.stageMoveData = string.Empty;
		PrefsMan.stageUnitData = string.Empty;
		PrefsMan.stageGetGoldData = string.Empty;
		PrefsMan.stageGetItemData = string.Empty;
		PrefsMan.stageStaminaUnitData = string.Empty;
		PrefsMan.stageBuyItemData = string.Empty;
		PrefsMan.stageItemData = PrefsMan.nowAreaListId.ToString();
		PrefsMan.stageMoveData = PrefsMan.nowAreaListId.ToString();
		PrefsMan.stageUnitData = PrefsMan.nowAreaListId.ToString();
		PrefsMan.stageGetGoldData = PrefsMan.nowAreaListId.ToString();
		PrefsMan.stageGetItemData = PrefsMan.nowAreaListId.ToString();
		PrefsMan.stageStaminaUnitData = PrefsMan.nowAreaListId.ToString();
		PrefsMan.stageBuyItemData = PrefsMan.nowAreaListId.ToString();
	}
	
	/*
	 * S5.ゲーム再挑戦
	 */
	public void GamesRetry()
	{
		// The per-stage fields go to stageData one after another, with the 19: code last. The gold
		// and item gain fields are not among them, and no Save follows.
		PrefsMan.stageData = PrefsMan.stageItemData;
		PrefsMan.stageData = PrefsMan.stageMoveData;
		PrefsMan.stageData = PrefsMan.stageUnitData;
		PrefsMan.stageData = PrefsMan.stageStaminaUnitData;
		PrefsMan.stageData = PrefsMan.stageBuyItemData;
		PrefsMan.stageData = "19:" + PrefsMan.nowAreaListId.ToString();	
		PrefsMan.stageItemData = string.Empty;
		PrefsMan.stageMoveData = string.Empty;
		PrefsMan.stageUnitData = string.Empty;
		PrefsMan.stageGetGoldData = string.Empty;
		PrefsMan.stageGetItemData = string.Empty;
		PrefsMan.stageStaminaUnitData = string.Empty;
		PrefsMan.stageBuyItemData = string.Empty;
		PrefsMan.stageItemData = PrefsMan.nowAreaListId.ToString();
		PrefsMan.stageMoveData = PrefsMan.nowAreaListId.ToString();
		PrefsMan.stageUnitData = PrefsMan.nowAreaListId.ToString();
		PrefsMan.stageGetGoldData = PrefsMan.nowAreaListId.ToString();
		PrefsMan.stageGetItemData = PrefsMan.nowAreaListId.ToString();
		PrefsMan.stageStaminaUnitData = PrefsMan.nowAreaListId.ToString();
		PrefsMan.stageBuyItemData = PrefsMan.nowAreaListId.ToString();
	}
	
	/*
	 * S6.ゲームクリア
	 */
	public void GamesClear()
	{
		// Same sequence as the other end-of-stage methods, but it includes the gold and item gain
		// fields.
		PrefsMan.stageData = PrefsMan.stageItemData;
		PrefsMan.stageData = PrefsMan.stageMoveData;
		PrefsMan.stageData = PrefsMan.stageUnitData;
		PrefsMan.stageData = PrefsMan.stageGetGoldData;
		PrefsMan.stageData = PrefsMan.stageGetItemData;
		PrefsMan.stageData = PrefsMan.stageStaminaUnitData;
		PrefsMan.stageData = PrefsMan.stageBuyItemData;
		
		// stageStar is read into the string before it is reset to 0; area 7 with 3 stars gives
		// 3:7:3.
		PrefsMan.stageData = "3:" + PrefsMan.nowAreaListId.ToString() + ":" + PrefsMan.stageStar.ToString();	
		PrefsMan.stageStar = 0;
		PrefsMan.stageItemData = string.Empty;
		PrefsMan.stageMoveData = string.Empty;
		PrefsMan.stageUnitData = string.Empty;
		PrefsMan.stageGetGoldData = string.Empty;
		PrefsMan.stageGetItemData = string.Empty;
		PrefsMan.stageStaminaUnitData = string.Empty;
		PrefsMan.stageBuyItemData = string.Empty;
		Save();
	}
		
	/*
	 * S7.ゲームオーヴァー
	 */
	public void GamesOver()
	{
		PrefsMan.stageData = PrefsMan.stageItemData;
		PrefsMan.stageData = PrefsMan.stageMoveData;
		PrefsMan.stageData = PrefsMan.stageUnitData;
		PrefsMan.stageData = PrefsMan.stageStaminaUnitData;
		PrefsMan.stageData = PrefsMan.stageBuyItemData;
		// Game over sends code 5, then Save.
		PrefsMan.stageData = "5:" + PrefsMan.nowAreaListId.ToString();	
		PrefsMan.stageItemData = string.Empty;
		PrefsMan.stageMoveData = string.Empty;
		PrefsMan.stageUnitData = string.Empty;
		PrefsMan.stageGetGoldData = string.Empty;
		PrefsMan.stageGetItemData = string.Empty;
		PrefsMan.stageStaminaUnitData = string.Empty;
		PrefsMan.stageBuyItemData = string.Empty;
		Save();
	}
	
	/*
	 * S8.バトルリタイヤ
	 */
	public void GamesRetire()
	{
		PrefsMan.stageData = PrefsMan.stageItemData;
		PrefsMan.stageData = PrefsMan.stageMoveData;
		PrefsMan.stageData = PrefsMan.stageUnitData;
		PrefsMan.stageData = PrefsMan.stageStaminaUnitData;
		PrefsMan.stageData = PrefsMan.stageBuyItemData;
		// Retirement sends code 4, then Save.
		PrefsMan.stageData = "4:" + PrefsMan.nowAreaListId.ToString();	
		PrefsMan.stageItemData = string.Empty;
		PrefsMan.stageMoveData = string.Empty;
		PrefsMan.stageUnitData = string.Empty;
		PrefsMan.stageGetGoldData = string.Empty;
		PrefsMan.stageGetItemData = string.Empty;
		PrefsMan.stageStaminaUnitData = string.Empty;
		PrefsMan.stageBuyItemData = string.Empty;
		Save();
	}

	/*
	 * S9.課金
	 */
	public void Purchase()
	{
		// Gold 100 and money 120 give 100:120; both values are then set to -1.
		PrefsMan.purchaseData = PrefsMan.purchaseGold.ToString() + ":" + PrefsMan.purchaseMoney.ToString();
		PrefsMan.purchaseGold = -1;
		PrefsMan.purchaseMoney = -1;
		Save();
	}
	
	/*
	 * S10.データセーブ
	 */
	public void Save()
	{
		// DateTime(0) is the default DateTime, read as no sync scheduled. The first Save only
		// schedules one 60 minutes ahead and sends nothing.
		DateTime defTime = new DateTime(0);
		if (PrefsMan.nextServerTime == defTime) {
			PrefsMan.nextServerTime = DateTime.Now.AddMinutes(60d);
		}
		else if (DateTime.Now >= PrefsMan.nextServerTime) {
			// Before that time Save does nothing, and progress already written to PrefsMan waits
			// for a later call.
			StartCoroutine(SaveCore());
		}
	}
	private IEnumerator SaveCore() 
	{
		isHttpBusy = true;
		// Cleared so the checks below reflect only this save's login and save requests.
		httpErrorString = string.Empty;
		if (!PrefsMan.isLoginOK) {
			if(string.IsNullOrEmpty(PrefsMan.GetUUID())) {
				PrefsMan.SaveUUID(PrefsMan.CreateUUID(true));
			}
			yield return StartCoroutine(HttpRequest(ServerData.Instance.webAPI_login));
		}
		if (string.IsNullOrEmpty(httpErrorString)) {
			yield return StartCoroutine(HttpRequest(ServerData.Instance.webAPI_save));
			// A failure keeps the action data and leaves nextServerTime already past, so the next
			// Save call tries again at once.
			if (string.IsNullOrEmpty(httpErrorString)) {
				// セーブが成功したら、アクションデータをクリアして、次回セーブ時間をセット
				PrefsMan.actionStageData = string.Empty;
				PrefsMan.actionPurchaseData = string.Empty;
				PrefsMan.actionGoldGetData = string.Empty;
				PrefsMan.actionHeartBuyData = string.Empty;
				PrefsMan.nextServerTime = DateTime.Now.AddMinutes(60d);
			}
		}
		isHttpBusy = false;
	}
	
	/*
	 * S11.バトルワールド友達
	 */
	public void FriendsStage()
	{
		StartCoroutine(FriendsStageCore());
	}
	private IEnumerator FriendsStageCore() 
	{
		isHttpBusy = true;
		yield return StartCoroutine(HttpRequest(ServerData.Instance.webAPI_friends_stage));
		
		isHttpBusy = false;
	}
	
	/*
	 * S12.ハートの送信
	 *   face_book_id: 送信先の相手。Nullなら全員
	 */
	public void HeartSend(string face_book_id=null)
	{
		// The target is stored in PrefsMan before the coroutine starts; null means every friend.
		PrefsMan.heartReceiveFacebookID = face_book_id;
		StartCoroutine(HeartSendCore());
	}
	private IEnumerator HeartSendCore() 
	{
		isHttpBusy = true;
		// Copied before the request, so a later HeartSend that changes the stored target while
		// this one waits does not change which friend is stamped.
		string send_face_book_id = PrefsMan.heartReceiveFacebookID;
		yield return StartCoroutine(HttpRequest(ServerData.Instance.webAPI_heart_send));
		// A null or empty target means the heart went to everyone, so the global send time is
		// stamped. Otherwise only that friend's receive time is stamped, if the friend is in the
		// list. A failed send stamps nothing, so it can be sent again.
		if( string.IsNullOrEmpty(httpErrorString) ) {
			if( string.IsNullOrEmpty(send_face_book_id) ) {
				PrefsMan.heartSendDateTime = DateTime.Now;
			} else {
				// Only the first friend with a matching facebook_id is stamped.
				ServerData.Friend user = ServerData.Instance.SNSFriends.Find(x => x.facebook_id == send_face_book_id );
				if(user != null) {
					user.recieveHeartDateTime = DateTime.Now;
				}
			}
		}
		isHttpBusy = false;
	}
	
	/*
	 * S13.ハートの受信
	 *   face_book_id: 受信元の相手
	 */
	public void HeartReceive(string face_book_id)
	{
		// The sender is stored in PrefsMan before the request starts; nothing is recorded locally
		// afterwards.
		PrefsMan.heartSendFacebookID = face_book_id;
		StartCoroutine(HeartReceiveCore());
	}
	private IEnumerator HeartReceiveCore() 
	{
		isHttpBusy = true;
		yield return StartCoroutine(HttpRequest(ServerData.Instance.webAPI_heart_receive));
		isHttpBusy = false;
	}
}
