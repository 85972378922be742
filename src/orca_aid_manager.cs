using UnityEngine;

/// <summary>
/// Adapter for AID interstitials. The plugin preloads on its own; this class only sets the media
/// code and starts or stops preloading.
/// </summary>
public class orca_aid_manager : orca_ad_manager {
    /// <summary>
    /// シングルトン概念
    /// </summary>
    private static orca_aid_manager sInstance;

    /// <summary>
    ///　現在の広告のステータスを管理
    /// </summary>
    private Status status;

    /// <summary>
    /// 自身のゲームオブジェクト
    /// </summary>
    static GameObject sGameObject = null;

    /// <summary>
    /// Aid のオブジェクトをシーンに配置するのが必要らしいから
    /// </summary>
    private GameObject sAidManagerObject;

    /// <summary>
    /// Aidのintanceを中継する
    /// </summary>
    private AidManager sAidManagerInstance;

    private AdManager adManager;

    /// <summary>
    /// インスタンスは一つのみ
    /// </summary>
    public override orca_ad_manager Instance
    {
        get { return sInstance; }
    }

    /// <summary>
    /// 静的なゲームオブジェクトの生成
    /// </summary>
    public override GameObject CreateInstance()
    {
        if (sGameObject == null)
        {
            // ゲームオブジェクトの生成
            sGameObject = new GameObject("orca_aid_manager");
            sGameObject.AddComponent<orca_aid_manager>();
            // シングルトン
            sInstance = sGameObject.GetComponent<orca_aid_manager>();
            sInstance.transform.gameObject.name = "orca_aid_manager";
        }
        return sGameObject;
    }

    /// <summary>
    /// 広告の準備があるかどうか
    /// </summary>
    /// <value>The is ad ready.</value>
    public override bool IsAdReady
    {
        get
        {
            // Always true because readiness is not tracked, so callers cannot use this to skip a
            // show.
            return true;
        }
    }

    /// <summary>
    /// 広告のステータス
    /// </summary>
    /// <value>The ad status.</value>
    public override Status AdStatus
    {
        // No method here sets status; it changes only through this setter.
        get { return status; }
        set { status = value; }
    }

    /// <summary>
    ///管理本体
    /// </summary>
    public override void Init()
    {

        //親オブジェクトからgetしてこないといけない
        //AdManagerを介しているから
        adManager = transform.parent.gameObject.GetComponent<AdManager>();

        // Aidの初期化
        AIDPlugin.SetMediaCode(adManager.AidMediaIdAndroid);
    }

    /// <summary>
    /// 起動時
    /// </summary>
    private void Start()
    {
    }

    /// <summary>
    /// 更新
    /// </summary>
    void Update()
    {
    }



    /// <summary>
    /// ゲーム開始
    /// </summary>
    private void OnApplicationResume()
    {
        // Called only from OnApplicationPause(false); Init does not start preloading.
        AIDPlugin.StartPreloading();
    }

    /// <summary>
    /// ゲーム終了
    /// </summary>
    /// <param name="pause_status">If set to <c>true</c> pause status.</param>
    private void OnApplicationPause(bool pause_status)
    {
        // Preloading stops while paused and starts again on resume.
        if (pause_status) {
            AIDPlugin.StopPreLoading();
        } else {
            OnApplicationResume();
        }
    }



    /// <summary>
    /// インタースティシャル表示要求
    /// プレロードしているからこれだけでええわい
    /// </summary>
    public override void ShowInterstitial() {
        AIDPlugin.ShowInterstitial();
    }
    
    /// <summary>
    /// Aid終了画面表示要求
    /// exit使ってるならこっち
    /// </summary>
    public override void ShowExitInterstitial() {
        AIDPlugin.ShowExit();
    }
    
    /// <summary>
    /// Aidでなんかアクションが起きた場合どうするか
    /// </summary>
    public void AidDidOpenDialog(){}
    public void AidDidCloseDialog(){}
    public void AidGoToDetail(){}
}
