/*
 * Runs the world screen's top menu: the star total, settings, sharing, login state and an ad
 * button. Create makes one shared object. Start loads the LWF and shows the gold display, and
 * LwfInitCallback sets the star count, buttons and ad visibility. Each button starts its work as a
 * sequence under the single id cExecNet, and new presses are refused while one runs, so one button
 * flow is active at a time. Update steps those sequences and refreshes the login buttons every
 * frame, and OnDestroy hides the gold display again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Advertisements;

public class UIWorld : HasFiber
{
	private static GameObject sGameObject = null;

	/// <summary>
	/// Sequence id shared by every flow the buttons start. It is a string hash, so it is only
	/// meaningful within the running process.
	/// </summary>
	public static int cExecNet = "cExecNet".GetHashCode ();
	
	private LWFObjectWrap mLwf;
	private Params.Stage mStage;

	public static bool IsAdReady()
	{
		return PrefsMan.isShowSpecialBonus && Advertisement.isReady();
	}
	
	private void Start()
	{
		mLwf = LWFObjectWrap.AddGUI(
			"UI/world_1/world_1"
			, String.Empty
			, "UI/Font/"
			, 0.0F
			, 1.0F
			, 0
			, null
			, null
			, null
			, new Action<int>(LwfInitCallback)
			, false
			);
		mLwf.SetLayerId(Const.cGUILayer);
		
		// Shown on the upper layer while the menu exists; OnDestroy hides it with the same layer.
		UIPartsGold.SetVisible (true, true, Const.cGUIUpperLayer);
	}
	
	private static System.Collections.IEnumerator ExecLoadPicture (
		string file_path
		, string picture_url
		)
	{
		TimeMan.StartIndicator();
		//まず、ファイルが存在する場合は削除
		//なぜか同じファイルで上書きすると、
		//実際には上書きされていなかった。
		//なので、面倒だけれど先に削除してから
		//新規に書き込む...
		if (File.Exists(file_path)) {
			File.Delete(file_path);
		}
		
		// Polled once per step of the enumerator. The using block disposes the request whether or
		// not the bytes were written.
		using (WWW pic_www = new WWW(picture_url)) {
			while(!pic_www.isDone) {
				yield return null;
			}
		
			// An error or a null texture means the download or image decode failed; the file is
			// not written, so sharing goes ahead without the image.
			if(string.IsNullOrEmpty(pic_www.error) && pic_www.texture != null) {
				File.WriteAllBytes(file_path, pic_www.bytes);
			}
		}
		

		// Keeps the indicator up after the download by counting 0.25 down by TimeMan.deltaFade
		// each step; at 0.05 per step that is five steps.
		var wait = 0.25f;
		while (wait > 0)
		{
			wait -= TimeMan.deltaFade;
			yield return null;
		}
		TimeMan.StopIndicator ();
	}
	
	private string GetSocialConnectorMessage()
	{
		var option_message = PrefsMan.snsOptionMessage;
		var tail_message = " " + PrefsMan.snsMessageURL;
		// Area 0 uses the start message. Area 99 with stars on its first stage uses the clear
		// message. Any other area fills %level with the area number plus one (e.g. 4 gives 5) and
		// then applies ChangeHan2Zen. The URL follows a space in every case.
		var open_start_area = PrefsMan.openAreaTop;
		//スタート地点であれば、スタート地点用のメッセージを出す
		if (open_start_area == 0) {
			return DataMan.GetS(SId.StartConnectMessage) + tail_message;
		}
		else if( open_start_area == 99 && Params.areaList[open_start_area][0].stageStar > 0) {
			return DataMan.GetS(SId.Clear100ConnectMessage) + tail_message;
		}
		else {
			return Const.ChangeHan2Zen(
				option_message.Replace("%level", "" + (open_start_area + 1))
				) + tail_message;
		}
	}
	
	/// <summary>
	/// Each branch returns the pictureURL of the first stage of the area at openAreaTop.
	/// </summary>
	private string GetSocialConnectorPictureUrl()
	{
		//スタート地点ならスタート専用の画像を...
		var open_start_area = PrefsMan.openAreaTop;
		if (open_start_area == 0) {
			return Params.areaList[0][0].pictureURL;
		}
		else {
			if( PrefsMan.isClear ) {
				return Params.areaList[open_start_area][0].pictureURL;
			}
			else {
				return Params.areaList[open_start_area][0].pictureURL;
			}
		}
	}
	
	private System.Collections.IEnumerator ExecPostingSocialConnector()
	{
		TimeMan.SetPause(true);
		var picture_url = GetSocialConnectorPictureUrl();
		var base_name = StringUtil.GetBaseFileName(picture_url);
		// Saves under the persistent data path with /Documents rewritten to /Library/Caches, in a
		// file named from the URL's base name plus .png.
		var path = Application.persistentDataPath.Replace("/Documents", "/Library/Caches");
		var cScreenShotBaseFileName = base_name + ".png";
		var cScreenShotSaveFileName = "../Library/Caches/" + cScreenShotBaseFileName;
		var cScreenShotFilePath = path + "/" + cScreenShotBaseFileName;
		
		//画像を呼び出して書き込む処理
		var load_picture = ExecLoadPicture(cScreenShotFilePath, picture_url);
		while (load_picture.MoveNext())
		{
			yield return null;
		}

		// Sharing runs after the download step ends, even when no file was written; the pause set
		// at the start is lifted only after it.
		SocialConnector.Share(GetSocialConnectorMessage(), String.Empty, cScreenShotFilePath);
		TimeMan.SetPause(false);
	}
	
	private void OnDestroy()
	{
		LWFObjectWrap.Remove(mLwf);
		UIPartsGold.SetVisible (false, true, Const.cGUIUpperLayer);
	}

	public static bool IsScrollEnable()
	{
		// Scrolling is off when no menu exists, while any cExecNet flow runs, or while any of the
		// three listed windows is open.
		if (Instance != null)
		{
			return !Instance.IsExecSequence(cExecNet) &&
				!UIWindow8.IsExec() &&
					!UIFriendViewer.IsExec() &&
						!UIWindow111.IsExec ();
		}
		return false;
	}

	public static System.Collections.IEnumerator SeqSetting()
	{
		TimeMan.SetPause(true);
		UISetting.Create();
		while (UISetting.IsExec())
		{
			yield return null;
		}
		TimeMan.SetPause (false);
	}

	public static bool IsConnectNet() {
				return Application.internetReachability != NetworkReachability.NotReachable;
	}

	public static System.Collections.IEnumerator SeqShowWall() {
		// The first yield delays the start by one step. BGM and button sleep are restored at the
		// end on every path.
		yield return null;
		SoundMan.PauseBGM (0.1f);
		LWFObjectWrap.PushButtonSleepAllLWF ();
		AdManager.Instance.ShowWallSequential ();
		yield return null;
		//1.ネット通信が開始されるまで、何もしない
		while(AdManager.Instance.UnityAdsStatus == orca_ad_manager.Status.NONE && IsConnectNet())
		{
			D.DTLog("Status:" + AdManager.Instance.UnityAdsStatus);
			yield return null;
		}
		// Losing connection, before or while waiting for the request to start, shows the
		// not-reachable dialog and skips the reward.
		if (!IsConnectNet ()) 
		{
			D.DTLog ("IsConnect:" + Application.internetReachability);
			var exec = UIWindowDialog.ExecWin (DataMan.GetS (SId.NetWork_NotReach_Message));
			while (exec.MoveNext ()) {
				yield return null;
			}
			
		}
		else 
		{
			//2.通信中であれば、通信が終わるまで待つ
			while (AdManager.Instance.UnityAdsStatus == orca_ad_manager.Status.OPEN) {
				D.DTLog("Status:" + AdManager.Instance.UnityAdsStatus);
				yield return null;
			}
			
			//3.広告の視聴に成功したかどうか調べる
			yield return new WaitForSeconds(1f);
			D.DTLog("!!!!!Status:" + AdManager.Instance.UnityAdsStatus);
			// Only a SUCCESS status after the wait unlocks the special slot and runs its sequence.
			if(AdManager.Instance.UnityAdsStatus == orca_ad_manager.Status.SUCCESS)
			{
				//1年プレイボタン開放処理
				PrefsMan.specialSlotEnable = true;
				var exec = SelectStage.ExecSpecialSlot();
				while(exec.MoveNext())
				{
					yield return null;
				}
			}
		}
		
		LWFObjectWrap.PopButtonSleepAllLWF ();
		SoundMan.ResumeBGM (0.1f);
	}
	
	private bool IsFBLoggedIn()
	{
		return FB.IsLoggedIn;
	}

	public static System.Collections.IEnumerator SeqFBLogin()
	{
		TimeMan.SetPause (true);
		// The whole flow keeps the game paused; a cancel in this dialog skips straight to
		// unpausing.
		UIWindow131.CreateLogin(DataMan.GetS (SId.Facebook_LoginDialog));
		while (UIWindow131.IsExec ()) {
			yield return null;
		}
		if (!UIWindow131.isCancel) {
			UIWindow132.CreateDialog(DataMan.GetS(SId.Facebook_Connecting));
			// Login starts only once the connecting dialog reports IsWait, and that dialog is
			// closed and awaited before the result is shown.
			while (!UIWindow132.IsWait()) {
				yield return null;
			}
			SNSManager.Instance.Login ();
			yield return null;
			while (!SNSManager.Instance.IsEnd) {
				yield return null;
			}
			UIWindow132.SetClose ();
			while (UIWindow132.IsExec ()) {
				yield return null;
			}
			// Error code 0 loads user data. Any other code follows the failure message in
			// parentheses; e.g. 3 appends (3).
			if (SNSManager.Instance.ErrorCode == 0) {
				GameResource.LoadUserData ();
			} 
			else {
				var exec = UIWindowDialog.ExecWin(DataMan.GetS(SId.FaceBook_LoginFail_Message) + "(" + SNSManager.Instance.ErrorCode + ")");
				while(exec.MoveNext()) {
					yield return null;
				}
			}
		}
		TimeMan.SetPause (false);
		
	}
	
	private System.Collections.IEnumerator SeqFBLogout()
	{
		TimeMan.SetPause (true);
		UIWindow131.CreateLogout(DataMan.GetS (SId.Facebook_LogoutDialog));
		while (UIWindow131.IsExec ()) {
			yield return null;
		}
		// Local user data is cleared only after the manager reports IsEnd, then the logout message
		// is shown.
		if (!UIWindow131.isCancel) {
			SNSManager.Instance.Logout ();
			while (!SNSManager.Instance.IsEnd) {
				yield return null;
			}
			GameResource.ClearUserData ();
			var exec = UIWindowDialog.ExecWin(DataMan.GetS(SId.FaceBook_Logout_Message));
			while(exec.MoveNext()) {
				yield return null;
			}
		}
		TimeMan.SetPause (false);
		
	}

	public static bool IsExecNet()
	{
		if (Instance != null) {
			return Instance.IsExecSequence(cExecNet);
		}
		return false;
	}

	private void ButtonCallback(
		string instanceName
		, LWFObjectWrap.ButtonCallbackType type
		) {
		// RELEASE only plays sounds. Work starts on RELEASE_PLAYEND, and not at all while a
		// cExecNet flow runs, so repeat taps do not stack flows.
		if (type == LWFObjectWrap.ButtonCallbackType.RELEASE)
		{
			switch (instanceName)
			{
			case "ins_btn_share":
				SoundMan.Play(SndId.SE_decision);
				break;
			case "ins_btn_setting":
				SoundMan.Play(SndId.SE_decision);
				break;
			case "ins_btn_facebook_connect_on":
				SoundMan.Play(SndId.SE_cancel);
				break;
			case "ins_btn_facebook_connect_off":
				SoundMan.Play(SndId.SE_decision);
				break;
			case "ins_btn_wall_ads":
				SoundMan.Play(SndId.SE_decision);
				break;
			}
		}
		if (type == LWFObjectWrap.ButtonCallbackType.RELEASE_PLAYEND &&
			!IsExecNet())
		{
			switch (instanceName)
			{
			case "ins_btn_setting":
				AddSequence(cExecNet, SeqSetting());
				break;
			case "ins_btn_facebook_connect_on":
				AddSequence(cExecNet, SeqFBLogout());
				break;
			case "ins_btn_facebook_connect_off":
				AddSequence(cExecNet, SeqFBLogin());
				break;
			case "ins_btn_share":
				AddSequence(cExecNet, ExecPostingSocialConnector());
				break;
			case "ins_btn_wall_ads":
				// Hides the ad button and icon and records the time before the flow starts. Only
				// LwfInitCallback shows them, so the button cannot be pressed again while this
				// menu lives.
				mLwf.SetVisibleMovie("ins_icon_wall_ads", false);
				mLwf.SetVisibleMovie("ins_btn_wall_ads", false);
				PrefsMan.specialBonusShowDateTime = System.DateTime.Now;

				AddSequence(cExecNet, SeqShowWall());
				break;
			}
		}
	}

	private void SetStarNum()
	{
		//全ステージの星を足し算して増やす、
		var all_star = Params.GetAllStarNum ();
		// Four slots hold the total across all stages; e.g. 123 is written to the counter as 123.
		var counter = new UICounter(
			mLwf
			, new string[]{ "position_star_point_01", "position_star_point_02", "position_star_point_03" , "position_star_point_04"}
			, 10
		);
		D.Log("StarNum:" + all_star);
		counter.SetNum(all_star, true);
	}

	public static void SyncStarNum()
	{
		if (Instance != null) {
			Instance.SetStarNum();
		}
	}

	private void SyncData()
	{
		// Exactly one of the on and off login buttons is visible, matching the current login
		// state.
		if (mLwf != null) {
			mLwf.SetVisibleMovie("ins_btn_facebook_connect_on", IsFBLoggedIn() );
			mLwf.SetVisibleMovie("ins_btn_facebook_connect_off", !IsFBLoggedIn() );
		}
	}
	
	private void LwfInitCallback(int id)
	{
		if (id == mLwf.LwfId)
		{
			SetStarNum ();
			mLwf.AddButton("ins_btn_share", "ins_btn_share_rect", new Action<string, LWFObjectWrap.ButtonCallbackType>(ButtonCallback));
			mLwf.AddButton("ins_btn_setting", "ins_btn_setting_rect", new Action<string, LWFObjectWrap.ButtonCallbackType>(ButtonCallback));
			mLwf.AddButton("ins_btn_wall_ads", "ins_btn_wall_ads_rect", new Action<string, LWFObjectWrap.ButtonCallbackType>(ButtonCallback));
			mLwf.AddButton("ins_btn_facebook_connect_on", "ins_btn_facebook_connect_on_rect", new Action<string, LWFObjectWrap.ButtonCallbackType>(ButtonCallback));
			mLwf.AddButton("ins_btn_facebook_connect_off", "ins_btn_facebook_connect_off_rect", new Action<string, LWFObjectWrap.ButtonCallbackType>(ButtonCallback));
			// The ad button and its icon show only when PrefsMan.CreateIsShowFreeGoldGet and
			// IsAdReady both hold.
			bool isWallAd = PrefsMan.CreateIsShowFreeGoldGet() && IsAdReady();
			mLwf.SetVisibleMovie("ins_btn_wall_ads", isWallAd);
			mLwf.SetVisibleMovie("ins_icon_wall_ads",isWallAd);
			SyncData ();
		}
	}

	private void Update()
	{
		UpdateFiber();
		//めんどかったので毎フレーム調べることにしたよ。ごめんね！
		SyncData ();
	}

	public static void ForeFront()
	{
		if (Instance != null) {
			Instance.mLwf.ForeFront();
		}
	}
		
	public static bool IsExec()
	{
		return sGameObject != null;
	}

	public static UIWorld Instance
	{ 
		get
		{
			return sGameObject != null ? sGameObject.GetComponent<UIWorld>(): null;
		}
	}
	
	public static void Create()
	{
		if (sGameObject == null)
		{
			sGameObject = new GameObject("UIWorld");
			sGameObject.AddComponent<UIWorld>();
		}
	}
	
	public static void DestroyAll()
	{
		GameObject.Destroy(sGameObject);
	}
}
