/*
 * Boots the app and switches between game modes. Awake makes this the shared Instance, builds the
 * manager objects under it, fits the GUI cameras to the screen and starts ExecLoadSetting, which
 * keeps IsLoadSetting true until the AdManager settings have been read. Start then enters Setup
 * mode. ChangeMode replaces the single per-mode child object with a fresh one carrying that mode's
 * component. Each frame, Update steps at most one queued IEnumerator from a three-level priority
 * queue fed by AddExecList, and app pause, resume and quit end the analytics session and save
 * data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
public class Main : HasFiber {
    //シーケンス関数
    IEnumerator mWorkSeq = null;
    
    /// <summary>
    ///  処理シーケンス-個別読み込みバージョン
    /// </summary>
    /// <returns>The load setting.</returns>
    IEnumerator ExecLoadSetting() {
        //設定の取得に利用したのをあげる
        mIsLoadSetting = true;

        // AdMobを作る->AdMobManager::Start() -> AdSupportCommon::HideIfNeeded() -> AdSupportCommon::dic_hideorshow..で
        // 一つしかシーンis_first_showなクラスがない場合なんかおかしい状態になり死ぬらしい
        // 空読み込みして、表示をしっかり保持してから読み込みを行わないといけないっぽい
        IEnumerator load_setting = GameObject.Find("AdManager").GetComponent<AdManager>().SetSettingParam();
        while (load_setting.MoveNext()) yield return null;
        
        // バナー広告を非表示
        AdManager.Instance.HideBannerAd();

        //設定を取得完了
        mIsLoadSetting = false;
    }

    // Sequenceキュー


    public enum SeqListPriority {
        /// <summary>
        /// Member order is the index into mSeqList, so High (0) is checked before Normal (1) and
        /// Low (2).
        /// </summary>
        High,
        Normal,
        Low
    };
    /// <summary>
    /// One FIFO list per SeqListPriority, indexed by the enum value; the length of three has to
    /// match the enum's member count, or AddExecList indexes past the end.
    /// </summary>
    List<IEnumerator > [] mSeqList = new List<IEnumerator > [3]
         {
            new List<IEnumerator>(),
            new List<IEnumerator>(),
            new List<IEnumerator>()
        };


    //スクエアサーバー作業時間の適当実装
    System.DateTime mPauseSec = System.DateTime.Now;


    /// <summary>
    /// Main処理
    /// </summary>
    void Awake() {
        // Runs first because later steps in Awake read Const values such as guiCamera,
        // cResourceName and cCDNURL.
        Const.Init();

        //参照にが入ったのでおいて
        Main.sInstnce = this;
        this.gameObject.AddComponent<SyncIdManager>();
        
        //シャッフルのテスト
        MemShuffle.Test();

        //まずはセーブデータの読み込みから始まる：シーンレベルでのわりこみかな？
        Setup.LoadDataMan();

        // Each manager is parented under this object as it is created, so they all sit beneath
        // Main in the hierarchy.
        TimeMan.CreateInstance().transform.parent = transform;
        UIHasBackList.Create().transform.parent = this.transform;

        ResourceManager.CreateInstance().transform.parent = transform;
        FadeManager.CreateInstance().transform.parent = this.transform;

        //まずはセーブデータの読み込みから始まる：シーンレベルでのわりこみかな？
        Setup.LoadDataMan();
        ServerManager.CreateInstance().transform.parent = transform;
        HttpRequestManager.CreateInstance().transform.parent = transform;

        // サーバーのセットアップ
        GAManager.CreateInstance().transform.parent = transform;
        PurchaseManager.CreateInstance().transform.parent = transform;
        SNSManager.Create().transform.parent = transform;


        //リソースを必須にするかどうか

        //release phase
        bool isLocalResourceRequired = false;
        //bundle
        ResourceManager.Setup(Const.cResourceName, Const.cCDNURL,  isLocalResourceRequired);
        
        //カメラの調整もこっち
        Camera cam = Const.guiCamera;
        //もし 横より の解像度
        if ((float)Screen.width / (float)Screen.height <= 0.6672227f) {
            // Aspect test example: 720x1280 gives 0.5625, which is at or below 0.6672227, so all
            // three GUI cameras fit to width; 768x1024 gives 0.75 and takes the fit-to-height
            // branch.
            LWFObjectWrap.FitForScreenWidth(cam, Const.cLWF_SCREEN_WIDTH, Const.cLWF_SCREEN_HEIGHT);
            LWFObjectWrap.FitForScreenWidth(Const.guiUpperCamera, Const.cLWF_SCREEN_WIDTH, Const.cLWF_SCREEN_HEIGHT);
            LWFObjectWrap.FitForScreenWidth(Const.guiTopCamera, Const.cLWF_SCREEN_WIDTH, Const.cLWF_SCREEN_HEIGHT);
        } else {
            LWFObjectWrap.FitForScreenHeight(cam, Const.cLWF_SCREEN_WIDTH, Const.cLWF_SCREEN_HEIGHT);
            LWFObjectWrap.FitForScreenHeight(Const.guiUpperCamera, Const.cLWF_SCREEN_WIDTH, Const.cLWF_SCREEN_HEIGHT);
            LWFObjectWrap.FitForScreenHeight(Const.guiTopCamera, Const.cLWF_SCREEN_WIDTH, Const.cLWF_SCREEN_HEIGHT);
        }

        InsertFadeManager.CreateInstance().transform.parent = transform;
        InsertFadeManager.SetColor(0, 0, 0);

        //設定読み込みをまずやろう以下のそ誰追主要は
        mIsLoadSetting = true;
        //特別なクラスを読み込むには特別な処理が必要
        //多分他クラスからは扱わないだろうから詳細は決めない
        SoundMan.CreateInstance().transform.parent = Instance.transform;

        // FadeManager is set to black with an immediate fade-out before the title screen is
        // created.
        FadeManager.SetColor(0, 0, 0);
        FadeManager.SetFadeOutImmediate(true);

        //起動したら
        UITitle.CreateTitle();
        
        //設定読み込みを行う
        D.DTLog("ExecLoadSetting");
        // mIsLoadSetting is already true from above, so IsLoadSetting reads true from here, before
        // the coroutine's first step, until ExecLoadSetting finishes. Start does not wait for it.
        StartCoroutine("ExecLoadSetting");
    }

    void Start() {

        // ChangeMode sets the frame rate again on every switch; only Game mode raises it to 60.
        Application.targetFrameRate = 30;

        //ゲームモードを設定してトップへ移動
        ChangeMode(Mode.Setup);    //ゲームモードを設定してトップへ移動
    }

    //他人が使ってるかどうかを判定
    static public bool IsExec(int hash_code) {
        //生成してなければなにもない
        if (Instance != null) {
            // Returns false instead of throwing when Awake has not run yet.
            return Instance.IsExecSequence(hash_code);
        }
        return false;
    }


    static public void AddSeq(int hash_code, IEnumerator exec) {
        if (Instance != null) {
            // The sequence is dropped when there is no Instance.
            Instance.AddSequence(hash_code, exec);
        }
    }


    /// <summary>
    /// The queue step runs before the fiber update within the same frame.
    /// </summary>
    void Update() {

        // Sequenceキューの更新
        UpdateSeqList();

        UpdateFiber();

        // 端末Backボタン検知 
        if (InputMan.IsAndroidBackButton()) {
        }

    }

    /// <summary>
    /// 起動時
    /// </summary>
    private void OnApplicationResume() {
        // This is not a Unity message; here only OnApplicationPause(false) calls it.
        GAManager.Instance.SessionStart();

        D.DTLog("!!!!!main.AdManager.Instance.UnityAdsStatus:" + AdManager.Instance.UnityAdsStatus);
        // Unityadsの表示を行いました
        // これ入れないと広告の 前回 広告の結果報酬に飛ぶ
        if (AdManager.Instance.UnityAdsStatus != orca_ad_manager.Status.SUCCESS) {
            // For example, an OPEN or FAIL status left from before the pause reads as CANCEL
            // afterwards, while SUCCESS is kept.
            AdManager.Instance.UnityAdsStatus = orca_ad_manager.Status.CANCEL;
        }

    }

    //フォーカスロスとった
    // タスクスイッチで行くよな
    private void OnApplicationPause(bool pause_status) {
        if (pause_status){
            GAManager.Instance.SessionEnd();

            // The pause time is recorded only when going into the background, not on return.
            mPauseSec = System.DateTime.Now;
            GameEngine.Save();
        }
        else{
            OnApplicationResume();
        }
        // Prefs are saved on both pause and resume.
        PrefsMan.Save();
    }

    /// <summary>
    /// 終了時処理
    /// あんま大事にしてんかいやつやから
    /// 落ちる次元ならいいよ
    /// </summary>

    private void OnApplicationQuit() {
        // A heart still reserved at quit is spent, one unit.
        if (PrefsMan.isReserveHeart) {
            PrefsMan.UseHeart(1);
        }
        GAManager.Instance.SessionEnd();
        
        GameEngine.Save();
        PrefsMan.Save();
    }

    /// <summary>
    /// モード変更
    /// </summary>
    public static void ChangeMode(Mode game_mode) {

        // Instance is read without a null check, so ChangeMode needs Awake to have run first.
        Mode nowMode = Instance.mMode;

        // 前のモードを退避しておく 現在のモードに入る前にやる
        Instance.mPrevMode = nowMode;

        Application.targetFrameRate = 30;

        //モードを変更
        Instance.mMode = game_mode;

        //もしモードがすでにあれば削除.
        if (Instance.mModeObj != null) DestroyImmediate(Instance.mModeObj);
        //今回のモードをセットするためのゲームオブジェクトを作成
        PrefsMan.isReserveHeart = false;

        // The previous mode object was destroyed immediately above, so one mode object exists at a
        // time. The new one is named after the enum member; for example, Mode.Game gives "Game".
        Instance.mModeObj = new GameObject(Enum.GetName(typeof(Mode), Instance.mMode));
        

        //ここにモードごとの特別処理を書いていく
        switch (Instance.mMode) {
        case Mode.Setup:
            Instance.mModeObj.AddComponent<Setup>();
            break;
        case Mode.Game:
            // Game is the only mode that runs at 60 fps; every other switch keeps the 30 set
            // above.
            Application.targetFrameRate = 60;
            Instance.mModeObj.AddComponent<GameMain>();
            break;
        case Mode.NextInstant:
            Instance.mModeObj.AddComponent<NextInstant>();
            break;
        case Mode.SelectStage:
            Instance.mModeObj.AddComponent<SelectStage>();
            break;
        case Mode.DeckEdit:
            Instance.mModeObj.AddComponent<DeckEdit>();
            break;
        case Mode.DebugMenu:
            Instance.mModeObj.AddComponent<DebugMenu>();
            break;
        default:
            // An unlisted mode still leaves an empty GameObject named after it as the current mode
            // object.
            D.Assert(false, "Invalid Mode Error:" + game_mode);
            break;
        }
        
        // Collection and asset unloading run after the old mode object is gone and the new
        // component is added, so assets held only by the old mode can be freed.
        System.GC.Collect();
        
        ResourceManager.UnloadUnusedAssets();

        //このモードを子供へ
        Instance.mModeObj.transform.parent = Instance.transform;
    }

    public static bool IsEnableGameHud() {
        return true;
    }

    /// <summary>
    /// 現在のモード取得
    /// </summary>
    public static Mode GetMode() {
        if (Instance != null) {
            return Instance.mMode;
        }
        // With no Instance, both mode getters fall back to Setup.
        return Mode.Setup;
    }

    /// <summary>
    /// 前のモード取得
    /// </summary>
    public static Mode GetPrevMode() {
        if (Instance != null) {
            return Instance.mPrevMode;
        }
        return Mode.Setup;
    }

    /// <summary>
    /// 設定読み込み中()
    /// </summary>
    public static bool IsLoadSetting() {
        if (Instance != null) {
            return Instance.mIsLoadSetting;
        }
        return false;
    }

    //サーバーから取ってくるパスはプールを使わないと読み込めないのであればこれを使って
    public static void AddExecList(IEnumerator exec, SeqListPriority priority = SeqListPriority.Low) {
        if (Instance != null) {
            // Appended at the end, so sequences of one priority run in the order they were added.
            Instance.mSeqList[(int)priority].Add(exec);
        }
    }

    /// <summary>
    /// Runs at most one queued sequence at a time. While mWorkSeq is set, it advances one step per
    /// frame. Once MoveNext returns false, the slot clears and the next sequence is picked only on
    /// the following frame. When idle, it takes the head of the first non-empty list from High to
    /// Low, and that sequence's first step also waits a frame. Example: if Normal holds a and Low
    /// holds b, a is taken and stepped until done, then b starts.
    /// </summary>
    private void UpdateSeqList() {
        if (mWorkSeq != null) {
            if (!mWorkSeq.MoveNext()) {
                mWorkSeq = null;
            }
        } else {
            for (int i = 0; i < mSeqList.Length; ++i) {
                if (mSeqList[i].Count > 0) {
                    mWorkSeq = mSeqList[i][0];
                    mSeqList[i].RemoveAt(0);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// メンバー変数
    /// </summary>
    /// <value>The instance.</value>


    static Main sInstnce = null;
    public static Main Instance {
        get {
            // Set in Awake; null before that.
            return sInstnce;
        }
    }
    //設定読込状態
    bool mIsLoadSetting = false;
    
    //ゲームモード
    Mode mMode = Mode.Setup;
    /// <summary>
    /// The mode that was active before the latest ChangeMode call.
    /// </summary>
    Mode mPrevMode;
    GameObject mModeObj = null;    //外部にGetしないでー
}
