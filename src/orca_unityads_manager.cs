using UnityEngine;
using System.Collections;

using UnityEngine.Advertisements;

/// <summary>
/// Adapter for Unity Ads video. OPEN is set while the video plays; SUCCESS, FAIL or NORMAL then
/// comes from the show result callback.
/// </summary>
public class orca_unityads_manager : orca_ad_manager {
    /// <summary>
    /// シングルトン概念
    /// </summary>
    private static orca_unityads_manager sInstance;
    
    /// <summary>
    /// 自身のゲームオブジェクト
    /// </summary>
    static GameObject sGameObject = null;
    
    /// <summary>
    ///　現在の広告のステータスを管理
    ///  NORMAL   : 通常 広告待機状態
    ///  FAIL     : 何かしらで失敗したら確定
    ///  OPEN     : 広告開いている
    ///  SUCCESS  : 一度でも SUCCESS は絶対 SUCCESS にしたいから
    ///             OPEN までに成功した or 失敗した状態を退避しておく
    ///             広告が正常に終了したら呼ぶ
    /// </summary>
    private Status status;

    /// <summary>
    /// インスタンスは一つだけ
    /// </summary>
    public override orca_ad_manager Instance {
        get { return sInstance; }
    }

    /// <summary>
    /// 静的なゲームオブジェクトの生成
    /// </summary>
    public override GameObject CreateInstance() {
        if (sGameObject == null) {
            // ゲームオブジェクトの生成
            sGameObject = new GameObject ("orca_unityads_manager");
            sGameObject.AddComponent<orca_unityads_manager> ();
            // シングルトン
            sInstance = sGameObject.GetComponent<orca_unityads_manager> ();
            sInstance.transform.gameObject.name = "orca_unityads_manager";
        }
        return sGameObject;
    }

    /// <summary>
    /// 広告の準備があるかどうか
    /// </summary>
    /// <value>The is ad ready.</value>
    public override bool IsAdReady{
        get{ return Advertisement.isReady(null); }
    }

    /// <summary>
    /// 広告のステータス
    /// </summary>
    /// <value>The ad status.</value>
    public override Status AdStatus {
        get { return status; }
        set { status = value; }
    }
    
    
    /// <summary>
    /// Unityadsの初期化
    /// </summary>
    private void Initialize(){

        StopCoroutine("InitializeCoroutine");
        
        // ネットに繋がってないと死ぬ
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            // Each waiting branch comes back here after UnityAdsRetryInterval, so the checks run
            // in this order: network, then AdMob interstitial loaded, then platform support.
            StartCoroutine ("InitializeCoroutine");
        }
        // admobの準備は早急　Unityadsどれくらい重いか分からん
        else if (!AdManager.Instance.isAdMobWallReady()) {
            // Unity Ads is initialized only after AdMob reports its interstitial ready; until then
            // this retries every interval.
            StartCoroutine ("InitializeCoroutine");
        }
        // プラットホームが対応してないと死ぬ
        else if (Advertisement.isSupported) {
            // On an unsupported platform nothing happens and no retry is scheduled.
            Advertisement.allowPrecache = true;
            Advertisement.Initialize (GameObject.Find ("AdManager").GetComponent<AdManager> ().UnityAdsGameIdAndroid, false);
        } else {
        }
    }

    /// <summary>
    /// 再初期化待ち
    /// </summary>
    /// <returns>The initialize coroutine.</returns>
    private IEnumerator InitializeCoroutine() {
        // Needs an active object named exactly AdManager, since Find returns null otherwise.
        float t = GameObject.Find("AdManager").GetComponent<AdManager>().UnityAdsRetryInterval;
        while (t > 0) {
            t -= Time.deltaTime;
            yield return null;
        }
        Initialize();
    }

    /// <summary>
    /// 動画広告表示
    /// </summary>
    public override void ShowWall() {

        // ここでプラットホームが対応してるかと準備があるかだけ確認すればいいや
        if (Advertisement.isReady(null)) {
            // OPEN is set before Show so callers can tell a video is in progress until the
            // callback runs. When no ad is ready, status is left unchanged and initialization is
            // tried again.
            status = Status.OPEN;
            ShowOptions options = new ShowOptions ();
            options.pause = true; // 時間止める

            //finished:   The ad was successfully shown
            //skipped:    The ad was skipped before reaching the end.
            //failed:     The ad failed to be shown.

            options.resultCallback = result => {
                switch (result) {
                case ShowResult.Finished:
                    status = Status.SUCCESS;
                    break;
                // Skipped is counted as SUCCESS just like Finished; only Failed gives FAIL.
                case ShowResult.Skipped:
                    status = Status.SUCCESS;
                    break;
                case ShowResult.Failed:
                    status = Status.FAIL;
                    break;
                default:
                    status = Status.NORMAL;
                    break;
                }
            };
            Advertisement.Show(null, options);
        } else {
            // もう１回やる
            Initialize();
        }
    }

    /// <summary>
    /// 初期化
    /// </summary>
	public override void Init () {
		Initialize ();
    }

    /// <summary>
    /// 起動時
    /// </summary>
	private void Start () {
	}
	
    /// <summary>
    /// 更新
    /// </summary>
    void Update(){}
}
