/*
 * Holds game-wide constants and static helpers: layer ids, depth offsets, server action codes,
 * purchase ids, camera references and screen-space conversions. Init must run once before most
 * helpers. It caches the scene cameras that the anchor and conversion methods read, then sizes
 * sMemShuffle by the EMem count and fills its slots, which the purchase and inn-recovery getters
 * read back. SetFitScreen sets a camera up to fit a fixed game width, and the anchor properties
 * and ConvCameraPosition map screen points onto the z = 0 plane. The other helpers build display
 * strings from DataMan text, read Android package info over JNI, and pick scale factors from the
 * screen dpi.
 */
using System;
using UnityEngine;

public static class Const
{
	/// <summary>
	/// Slot indices into sMemShuffle, whose size comes from the number of names here. PurChaseGold1
	/// to PurChaseGold5 must stay consecutive, because GetPurchaseGold finds a slot by adding an
	/// offset to PurChaseGold1.
	/// </summary>
	enum EMem
	{
		HPRECOVER,
		PurChaseGold1,
		PurChaseGold2,
		PurChaseGold3,
		PurChaseGold4,
		PurChaseGold5,
		INN_RECOVER_HPSEC,
		INN_RECOVER_START_HP,
		INN_RECOVER_SEND_SNS,
		INN_RECOVER_TEMP_START_HP,
	}

	// 移動方向(テンキーの並び). 0は全方向.
	public const int MoveDir_Up = 8;
	public const int MoveDir_Down = 2;
	public const int MoveDir_Left = 4;
	public const int MoveDir_Right = 6;

	public const float cStatusScale = 1.0f;
	public const float cMAX_WAIT_TIME = 60.0f;
	public const float cFPS = 30f;

	public const float cFADE_DEFAULT_SEC = 0.1f;
	public const string cResourceName = "Puzzle";

	public const string cCDNURL = "http://www.example.com/CDN";
	
	// csvデータ
	public const string cPARAM_CSV = "Params/param.csv";
	public const string cSTRING_INI = "Params/string.ini";
	public const string cENEMY_JSON = "Params/enemy.json";
	public const string cCHARACTER_JSON = "Params/character.json";
	public const string cLEVEL_JSON = "Params/level.json";
	public const string cSTAGE_JSON = "Params/stage.json"; 
	public const string cBARRIER_JSON = "Params/barrier.json";
	
	// LayerId

	public const int cDefaultLayer = 0;
	public const int cGUILayer = 5;
	public const int cGUIUpperLayer = 9;
	public const int cGUITopLayer = 10;
	public const int cFadeLayer = 11;


    public const float cLWF_SCREEN_WIDTH = 640f;
	public const float cLWF_SCREEN_HEIGHT = 1136f;

	public static GameObject cameraObject;
	public static GameObject mainCameraObject;
	public static GameObject guiCameraObject;
	public static GameObject guiTopCameraObject;
	public static GameObject guiUpperCameraObject;

	public static Camera mainCamera; // GetComponent<Camera>という処理が入るため、キャッシュする
	public static Camera guiCamera;
	public static Camera guiUpperCamera;
	public static Camera guiTopCamera;

	// MainCamera

	/// フェードのオフセット
	public const float cFADE_OFFSET_Z = 0.0f;

	/// <summary>
	/// These large z offsets stay inside the default far clip of SetFitScreen: with the camera at z
	/// -1 and farClipPlane 1000000, the deepest value here, 999799, is 999800 away.
	/// </summary>
	public const float cBaseBGOffsetZ = 999799.0f;

	public const float cBaseStageBGOffsetZ = 999799.0f;

	private const float cOFFSET_Z_SCALE = 10.0f;	//BGの奥行き

	//
	// CHARACTER
	//

	/// pic -> model で持っているオフセットの高さ
	public const float cCHARA_MODEL_OFFSET_Y = -4.0f;

	// TERRAIN
	public const float cNORMAL_TERRAIN_OFFSET_Z = 999599.0f;

	/// <summary>
	/// Each layer below has a smaller z than the one before it, so the order of these constants
	/// sets the depth order. Characters at 999499 sit nearer a camera looking down +z than terrain
	/// at 999599.
	/// </summary>
	public const float cNORMAL_CHARA_OFFSET_Z = 999499.0f;

	public const float cNORMAL_PLAYER_CHARA_OFFSET_Z = 999399.0f;

	public const float cNORMAL_SMOKE_OFFSET_Z = 999299.0f;

	public const float cINSERT_FADE_OFFSET_Z = 999199.0f;

	public const float cINSERT_FADE_CHARA_OFFSET_Z = 998699.0f;

	public const float cFADE_SMOKE_OFFSET_Z = 998599.0f;

	public const float cSLOT_BASE_OFFSET_Z = 997699.0f;

	public const float cSLOT_CHARA_OFFSET_Z = 996699.0f;

	// Shader

	public const float cOffsetZ_SKY = 999.0f;
	public const float cOffsetZ_Scenery = 998.0f;
	public const float cOffsetZ_Ground = 997.0f;
	public const float cOffsetZ_Board = 10.0f;//Text

	public const float cOffsetX_Scenery = -1024f;
	public const float cOffsetX_Ground = -1024f;

	// HP

	public const float cOffsetZ_HP = 100.0f;//HPBAR

    //select推薦ステージBG
    public const float cSelectStageBGOffsetZ = 999799.0f;
                                            

	// 解析用

	public const string cTrakingID = "UA-00000000-0";

	// LeaderBoard

	public const string cLeaderBoardID = "attack_num";

	//
	// Host
	//
	const string hostReleaseAndroidJP 	= "game-server.example";
	const string hostDebugAndroidJP 	= "game-server-develop.example";
	const string hostReleaseiOSJP 		= "game-server.example";
	const string hostDebugiOSJP 		= "game-server-develop.example";

	/// <summary>
	/// Always returns the release Android host, whatever the platform or build.
	/// </summary>
	public static string Host { get { return hostReleaseAndroidJP; } }

	//
	// BundleDisplayName
	//
	public const string cBundleDisplayNameJA = "モテモテRPG";
	public const string cBundleDisplayNameEN = "MOTEMOTE";

	// サーバーへの問い合わせ間隔（[s]
	public const int cNextServerInterval = 60;
	public const int cNextServerIntervalErr = 15;
	
	//
	// アクションタイプ
	//
	public const string cActionTypeStageStart = "2";
	public const string cActionTypeStageClear = "3";
	public const string cActionTypeStageRetire = "4";
	public const string cActionTypeStageOver = "5";
	public const string cActionTypeItemUse = "6";
	public const string cActionTypeMoveContinue = "7";
	public const string cActionTypeUnityContinue = "8";
	public const string cActionTypeItemBuy = "10";
	public const string cActionTypeGoldGet = "11";
	public const string cActionTypeItemGet = "15";
	public const string cActionTypeStageStaminaUnit = "17";
	public const string cActionTypeStageRetry = "19";

	//
	// Rateトリガーポップアップ
	//
	public const string cRatePopupAndroidURL = "https://play.google.com/store/apps/details?id=com.example.puzzlerpg";
	
	//
	// アプリケーションLICENCE_KEY
	//
	public const string AppLicenseKey = "<APP_LICENSE_KEY>";
	
	//
	// GoldPurchaseID
	//
	// アプリ内課金アイテム
	public const string cPurchaseIdGold1 = "numbat_g_0100";    // アプリ内課金：ゴールド１
	public const string cPurchaseIdGold2 = "numbat_g_0330";    // アプリ内課金：ゴールド２
	public const string cPurchaseIdGold3 = "numbat_g_0600";    // アプリ内課金：ゴールド３
	public const string cPurchaseIdGold4 = "numbat_g_1300";    // アプリ内課金：ゴールド４
	public const string cPurchaseIdGold5 = "numbat_g_2800";    // アプリ内課金：ゴールド５
	
	/// <summary>
	/// Shared by all the getters below; it holds nothing usable until Init has called
	/// sMemShuffle.Init and InitMemShuffle.
	/// </summary>
	static MemShuffle sMemShuffle = new MemShuffle();
	/// <summary>
	/// Fills the slots in sMemShuffle with fixed starting values. It relies on sMemShuffle.Init
	/// having been sized first, which Init does just before calling this. HPRECOVER is not set
	/// here; SetHPRecoverRate provides it.
	/// </summary>
	public static void InitMemShuffle()
	{
		sMemShuffle.SetValueI((int)EMem.PurChaseGold1, 85);
		sMemShuffle.SetValueI((int)EMem.PurChaseGold2, 3300);
		sMemShuffle.SetValueI((int)EMem.PurChaseGold3, 6000);
		sMemShuffle.SetValueI((int)EMem.PurChaseGold4, 13000);
		sMemShuffle.SetValueI((int)EMem.PurChaseGold5, 28000);
		sMemShuffle.SetValueI((int)EMem.INN_RECOVER_START_HP, cNextServerIntervalErr);
		sMemShuffle.SetValueI((int)EMem.INN_RECOVER_TEMP_START_HP, cNextServerIntervalErr);
		sMemShuffle.SetValueF((int)EMem.INN_RECOVER_HPSEC, Const.cFPS);
		sMemShuffle.SetValueI((int)EMem.INN_RECOVER_SEND_SNS, 20);
	}

	public static float innRecoverHPSec
	{
		get
		{
			return sMemShuffle.GetValueF((int)EMem.INN_RECOVER_HPSEC);
		}
	}
	public static int innRecoverSendSNS
	{
		get
		{
			return sMemShuffle.GetValueI((int)EMem.INN_RECOVER_SEND_SNS);
		}
	}
	public static int innRecoverStartHP
	{
		get
		{
			return sMemShuffle.GetValueI((int)EMem.INN_RECOVER_START_HP);
		}
	}
	/// <summary>
	/// Unlike the other inn values, this one can be written, which overwrites the slot that
	/// InitMemShuffle seeded with cNextServerIntervalErr.
	/// </summary>
	public static int innRecoverTempStartHP
	{
		get
		{
			return sMemShuffle.GetValueI((int)EMem.INN_RECOVER_TEMP_START_HP);
		}
		set
		{
			sMemShuffle.SetValueI((int)EMem.INN_RECOVER_TEMP_START_HP, value);
		}
	}
	
	/// <summary>
	/// The value of no is 0-based from PurChaseGold1. For example, no = 2 gives PurChaseGold3,
	/// which InitMemShuffle sets to 6000. A no outside 0..4 reaches a slot that is not a purchase
	/// amount.
	/// </summary>
	public static int GetPurchaseGold(int no)
	{
		EMem mem = (EMem)((int)EMem.PurChaseGold1 + no);
		return sMemShuffle.GetValueI((int)mem);
	}

	public static void SetHPRecoverRate(float rate)
	{
		sMemShuffle.SetValueF((int)EMem.HPRECOVER, rate);
	}
	/// <summary>
	/// Rounds up the product of the stored rate and up_hp. For example, a rate of 1.25 with the
	/// default up_hp of 10 gives ceil(12.5) = 13.
	/// </summary>
	public static int GetHPRecoverGold(int up_hp = 10)
	{
		return (Int32)Mathf.Ceil(sMemShuffle.GetValueF((int)EMem.HPRECOVER) * up_hp);
	}
	
	/// <summary>
	/// Does not read the recover rate; for example, max_hp 50 gives 100.
	/// </summary>
	public static int GetHPRecoverGold20(int max_hp)
	{
		return max_hp * 2;
	}
	
	/// <summary>
	/// Sets the layer on the object and then recurses depth-first, so every descendant in the
	/// hierarchy ends up on the same layer.
	/// </summary>
	public static void SetObjectLayer(GameObject now, Int32 layer_id = Const.cGUILayer)
	{
		now.layer = layer_id;
		int childCount = now.transform.childCount;
		for(int i=0;i<childCount;i++)
		{
			SetObjectLayer(now.transform.GetChild(i).gameObject,layer_id);
		}
	}
	
	/// <summary>
	/// GameObject.Find returns null for a missing object, and the .camera access that follows would
	/// then throw. All five camera objects must therefore exist in the scene when this runs.
	/// </summary>
	public static void Init()
	{
		cameraObject = GameObject.Find("Camera");
		mainCameraObject = GameObject.Find("Main Camera");
		guiCameraObject = GameObject.Find("GUICamera");
		guiUpperCameraObject = GameObject.Find("GUIUpperCamera");
		guiTopCameraObject = GameObject.Find("GUITopCamera");

		mainCamera = mainCameraObject.camera;
		guiCamera = guiCameraObject.camera;
		guiUpperCamera = guiUpperCameraObject.camera;
		guiTopCamera = guiTopCameraObject.camera;
		
		sMemShuffle.Init(Enum.GetNames(typeof(EMem)).Length);
		InitMemShuffle();
	}
	
	/// <summary>
	/// The same object is both fitted and moved. The orthographic branch sizes the view from the
	/// game width and places the camera at (0, camera_main_y, camera_main_z). The perspective
	/// branch instead rotates (0, 0, -dis) by the camera's rotation and keeps only the resulting y,
	/// so camera_main_y and camera_main_z have no effect there.
	/// </summary>
	public static void SetFitScreen(
		GameObject main_camera,
		bool is_ortho = true,
		float game_pixel_width = cLWF_SCREEN_WIDTH,
		float far_clip = 1000000,
		float near_clip = 0.1f,
		float camera_main_y = 0,
		float camera_main_z = -1,
		float camera_fov = 60f
	)
	{
		GameObject fit_obj = main_camera;
		GameObject camera_obj = fit_obj;
		
		fit_obj.camera.orthographic = is_ortho;
		
		if(fit_obj.camera.orthographic)
		{
			fit_obj.camera.orthographicSize = ScreenFitting.OrthoGraphic.GetOrthoGraphicSizeWithWidth(game_pixel_width);//Z軸は原点 + y
			fit_obj.camera.farClipPlane = far_clip;//視点から0で const値に? 奥行き数kmで収める
			fit_obj.camera.nearClipPlane = near_clip;//R-3?
			
			//カメラ位置は 0,val,-1
			camera_obj.transform.position = new Vector3(0, camera_main_y, camera_main_z);
		}
		else
		{
			fit_obj.camera.fieldOfView = camera_fov;
			float dis = ScreenFitting.Perspective.GetCameraDistanceWithWidth(fit_obj.camera.fieldOfView,game_pixel_width);
			SimpleTransform simple_trans = new SimpleTransform();
			fit_obj.camera.farClipPlane = far_clip;//視点から0で const値に? 奥行き数kmで収める
			fit_obj.camera.nearClipPlane = near_clip;//R-3?
			simple_trans.ApplyRotateLocal(fit_obj.transform.rotation);
			
			Vector3 pos = simple_trans.TransformPoint(new Vector3(0,0,-dis));
			
			camera_obj.transform.position = new Vector3(0,pos.y,0);
		}
	}

	/// <summary>
	/// Each anchor casts a ray from a screen point through mainCamera onto the z = 0 plane and
	/// returns the hit point. When the ray misses the plane, for example when it runs parallel to
	/// it, the result is Vector3.zero. mainCamera must be set by Init first.
	/// </summary>
	public static Vector3 anchorCenterMainCamera {
		get {
			Ray ray = mainCamera.ScreenPointToRay(new Vector3( Screen.width * 0.5f, Screen.height * 0.5f, 0));
			
			Plane plane = new Plane(-Vector3.forward, Vector3.zero);
			float distance;
			if(plane.Raycast(ray,out distance)) {
				return ray.GetPoint(distance);
			}
			
			D.Assert("AnchorLeftTop Cannot Get In Plane XY");
			return Vector3.zero;
		}
	}

	public static Vector3 anchorLeftTopMainCamera {
		get {
			Ray ray = mainCamera.ScreenPointToRay(new Vector3( 0, Screen.height, 0));
			
			Plane plane = new Plane(-Vector3.forward, Vector3.zero);
			float distance;
			if(plane.Raycast(ray,out distance)) {
				return ray.GetPoint(distance);
			}

			D.Assert("AnchorLeftTop Cannot Get In Plane XY");
			return Vector3.zero;
		}
	}

	public static Vector3 anchorLeftDownMainCamera {
		get {
			Ray ray = mainCamera.ScreenPointToRay(new Vector3( 0, 0, 0));
		
			Plane plane = new Plane(-Vector3.forward, Vector3.zero);
			float distance;
			if(plane.Raycast(ray,out distance)) {
				return ray.GetPoint(distance);
			}
		
			D.Assert("AnchorLeftDown Cannot Get In Plane XY");
			return Vector3.zero;
		}
	}

	public static Vector3 anchorRightTopMainCamera {
		get {
			Ray ray = mainCamera.ScreenPointToRay(new Vector3( Screen.width, Screen.height, 0));
			
			Plane plane = new Plane(-Vector3.forward, Vector3.zero);
			float distance;
			if(plane.Raycast(ray,out distance)) {
				return ray.GetPoint(distance);
			}
			
			D.Assert("AnchorLeftTop Cannot Get In Plane XY");
			return Vector3.zero;
		}
	}

	public static Vector3 anchorRightDownMainCamera {
		get {
			Ray ray = mainCamera.ScreenPointToRay(new Vector3( Screen.width, 0, 0));
			
			Plane plane = new Plane(-Vector3.forward, Vector3.zero);
			float distance;
			if(plane.Raycast(ray,out distance)) {
				return ray.GetPoint(distance);
			}
			
			D.Assert("AnchorLeftDown Cannot Get In Plane XY");
			return Vector3.zero;
		}
	}

	public static Vector3 GetAnchorMainCamera(Anchor anchor) {
		switch(anchor) {
			case Anchor.Center:
				return anchorCenterMainCamera;
			case Anchor.LeftTop:
				return anchorLeftTopMainCamera;
			case Anchor.RightTop:
				return anchorRightTopMainCamera;
			case Anchor.LeftDown:
				return anchorLeftDownMainCamera;
			// The default label shares the RightDown case, so any Anchor value not listed returns
			// the right-down corner.
			default:
			case Anchor.RightDown:
				return anchorRightDownMainCamera;
		}
	}

	/// スプラッシュを削除する
	public static void DeleteSplash()
	{
		GameObject splashObj;
		
		splashObj = GameObject.Find("SplashiOS");
		if(splashObj != null) GameObject.Destroy(splashObj);
		
		splashObj = GameObject.Find("SplashAndroid");
		if(splashObj != null) GameObject.Destroy(splashObj);
		
	}
	
	/// <summary>
	/// The table alternates source and replacement. Each ASCII digit and the colon are replaced in
	/// turn with the DataMan string for that character, so "12:30" comes back with all five
	/// characters swapped.
	/// </summary>
	public static string ChangeHan2Zen(string str)
	{
		string[] table = new string[]{
			"0", DataMan.GetS(SId.ZEN_0),
			"1", DataMan.GetS(SId.ZEN_1),
			"2", DataMan.GetS(SId.ZEN_2),
			"3", DataMan.GetS(SId.ZEN_3),
			"4", DataMan.GetS(SId.ZEN_4),
			"5", DataMan.GetS(SId.ZEN_5),
			"6", DataMan.GetS(SId.ZEN_6),
			"7", DataMan.GetS(SId.ZEN_7),
			"8", DataMan.GetS(SId.ZEN_8),
			"9", DataMan.GetS(SId.ZEN_9),
			":", DataMan.GetS(SId.ZEN_COLON),
		};
		for(int i=0;i<table.Length;i+=2) {
			str = str.Replace(table[i],table[i+1]);
		}
		return str;
	}

	/// <summary>
	/// replace_pairs alternates search and replacement text and must have even length; with an odd
	/// length the last i + 1 goes past the end and throws. ChangeHan2Zen then runs on the whole
	/// result, so digits brought in by the replacements are converted too.
	/// </summary>
	public static string CreateStr(SId id,string[] replace_pairs)
	{
		string str = DataMan.GetS(id);
		for(int i=0;i<replace_pairs.Length;i+=2) {
			str = str.Replace(replace_pairs[i],replace_pairs[i+1]);
		}
		//ここが時間がちょっとかかっている可能性がある
		str = Const.ChangeHan2Zen(str);
		return str;
	}

	/// クロスプラットフォーム対応
	static string GetAppVersionName_Android()
	{
		AndroidJavaObject info = GetPackageInfo();
		string name = info.Get<string>("versionName");		
		return name;
	}

	/// クロスプラットフォーム対応
	static string GetAppBundleName_Android()
	{
		// Keeps only the text after the last dot. For example, "com.example.app" gives "app". A
		// name with no dot gives LastIndexOf -1, so the substring starts at 0 and returns the
		// whole name.
		AndroidJavaObject info = GetPackageInfo();
		string name = info.Get<string>("packageName");		
		return name.Substring(name.LastIndexOf('.') + 1);
	}
	
	/// <summary>
	/// Follows JNI calls from UnityPlayer.currentActivity to the application context and its
	/// package manager, then asks for the package's own info with the GET_ACTIVITIES flag. This
	/// works only when running on Android.
	/// </summary>
	static AndroidJavaObject GetPackageInfo() {
		AndroidJavaClass jc = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" );
		AndroidJavaObject ac = jc.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject appCtx = ac.Call<AndroidJavaObject>("getApplicationContext");
		var pkgMgr = appCtx.Call<AndroidJavaObject>("getPackageManager");
		AndroidJavaObject info = pkgMgr.Call<AndroidJavaObject>("getPackageInfo", appCtx.Call<string>("getPackageName"), pkgMgr.GetStatic<int>("GET_ACTIVITIES"));
		return info;
	}

	public static string AppVersion {
		get {
			return GetAppVersionName_Android();
		}
	}

	public static string BundleName {
		get {
			return GetAppBundleName_Android();
		}
	}

	public static string BundleDisplayName {
		get {
			return string.Empty;
		}
	}


	/// <summary>
	/// Maps dpi to a factor that gets smaller as density rises: below 200 gives 3, 200 up to 280
	/// gives 2, 280 up to 400 gives 1.5, and 400 up to 560 gives 1. Values of 560 and above match
	/// no band and keep the starting 1.0.
	/// </summary>
	public static float GetDpiBasisAd()
	{
		Single dpi = Screen.dpi;
		D.DTLog("Screen.dpi:" + Screen.dpi);;
		Single basisAd = 1.0f;
		
		if (dpi < 200)
		{
			basisAd = 3;
		}
		else if (dpi >= 200 && dpi < 280)
		{
			basisAd = 2;
		}
		else if (dpi >= 280 && dpi < 400)
		{
			basisAd = 1.5f;
		}
		else if (dpi >= 400 && dpi < 560)
		{
			basisAd = 1;
		}
		
		return basisAd;
	}	
	
	/// <summary>
	/// Uses the opposite mapping, with the factor growing with density, and the middle boundary at
	/// 281. For example, a dpi of 320 gives 2 here but 1.5 from GetDpiBasisAd. A dpi of 560 or more
	/// again falls through to 1.0.
	/// </summary>
	public static float GetDpiBasisAd2()
	{
		Single dpi = Screen.dpi;
		D.DTLog("Screen.dpi:" + Screen.dpi);;
		Single basisAd = 1.0f;
		
		if (dpi < 200)
		{
			basisAd = 1;
		}
		else if (dpi >= 200 && dpi < 281)
		{
			basisAd = 1.5f;
		}
		else if (dpi >= 281 && dpi < 400)
		{
			basisAd = 2;
		}
		else if (dpi >= 400 && dpi < 560)
		{
			basisAd = 3;
		}
		
		return basisAd;
	}
	
	/// <summary>
	/// Cuts toward zero to the given number of decimal places. For example, 3.14159 with 2 digits
	/// gives floor(314.159) / 100 = 3.14, and -2.567 gives ceil(-256.7) / 100 = -2.56.
	/// </summary>
	public static float ToRoundDown(float val, int digits)
	{
		var rate = Math.Pow( 10, digits );
		if ( val > 0 )
			return (float)( Math.Floor( val * rate ) / rate );
		else
			return (float)( Math.Ceiling( val * rate ) / rate );
	}
	
	/// src のカメラに映っている src_world_pos を dst から見たときの平面に投影する
	public static Vector3 ConvCameraPosition(Vector3 src_world_pos,Camera src,Camera dst,Plane dst_plane)
	{
		Vector3 point = src.WorldToScreenPoint(src_world_pos);
		Ray ray = dst.ScreenPointToRay(point);
		
		float distance;

		if(dst_plane.Raycast(ray,out distance)) {
			return ray.GetPoint(distance);
		}
		
		D.Assert(false, "Cannot Get ScreenPoint:" + src_world_pos);
		return Vector3.zero;
	}

	/// ローカル座標を受け取って渡すと、GUIカメラスペースの座標に変換して返す
	public static Vector3 ConvGUICamPos(Vector3 main_camera_world_pos)
	{
		Plane plane = new Plane(-Vector3.forward, Vector3.zero);
		
		return ConvCameraPosition(main_camera_world_pos,mainCamera,guiCamera,plane);
	}

}
