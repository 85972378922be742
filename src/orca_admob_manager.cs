using UnityEngine;
using System.Collections;
using GoogleMobileAds.Api;

/// <summary>
/// Adapter for Google Mobile Ads: one bottom banner plus one preloaded interstitial. While the
/// device is offline, no load is sent; it is retried after AdManager.AdMobRetryInterval.
/// </summary>
public class orca_admob_manager : orca_ad_manager {
    /// <summary>
    /// バナー表示用インスタンス
    /// </summary>
    private BannerView bannerView;

    /// <summary>
    /// インタースティシャル表示用インスタンス
    /// </summary>
    private InterstitialAd interstitial;

    /// <summary>
    /// AdMobWallの状態を管理
    /// </summary>
    public bool isAdMobWallReady;

    /// <summary>
    /// シングルトン概念
    /// </summary>
    private static orca_admob_manager sInstance;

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

    private AdManager adManager;



    /// <summary>
    /// 自身のゲームオブジェクト
    /// </summary>
    static GameObject sGameObject = null;

    /// <summary>
    /// インスタンスは一つのみ
    /// </summary>
    public override orca_ad_manager Instance
    {
        // Returns the field of the object it is read on. CreateInstance fills that field on the
        // object it is called on, not on the new component.
        get { return sInstance; }
    }

    /// <summary>
    /// 静的なゲームオブジェクトの生成
    /// </summary>
    public override GameObject CreateInstance()
    {
        // sGameObject is static, so only the first call creates the object; later calls return the
        // same one.
        if (sGameObject == null)
        {
            // ゲームオブジェクトの生成
            sGameObject = new GameObject("orca_admob_manager");
            sGameObject.AddComponent<orca_admob_manager>();
            // シングルトン
            sInstance = sGameObject.GetComponent<orca_admob_manager>();
            sInstance.transform.gameObject.name = "orca_admob_manager";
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
            // Null until the first online RequestInterstitial, so this reads false while the
            // device starts offline.
            return interstitial != null && interstitial.IsLoaded();
        }
    }

    /// <summary>
    /// 広告のステータス
    /// </summary>
    /// <value>The ad status.</value>
    public override Status AdStatus
    {
        get { return status; }
        set { status = value; }
    }
    
    
    /// <summary>
    ///管理本体
    /// </summary>
	public override void Init () {

        //親オブジェクトからgetしてこないといけない
        //AdManagerを介しているから
        adManager = transform.parent.gameObject.GetComponent<AdManager>();
		
		// Init must run after this object is parented under the AdManager object; with no parent
		// the lookup above throws. The banner is only created here and loads nothing until
		// ShowBanner.
		bannerView = new BannerView(
		    adManager.AdMobBannerIdAndroid, AdSize.Banner, AdPosition.Bottom);

		// バナの生成
		this.bannerView.AdLoaded += this.HandleAdLoaded;
		this.bannerView.AdFailedToLoad += this.HandleAdFailedToLoad;
		this.bannerView.AdOpened += this.HandleAdOpened;
		this.bannerView.AdClosing += this.HandleAdClosing;
		this.bannerView.AdClosed += this.HandleAdClosed;
		this.bannerView.AdLeftApplication += this.HandleAdLeftApplication;
        // イン
        RequestInterstitial();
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
	void Update(){
	    
	}


    /// <summary>
    /// バナー広告の再取得要求
    /// </summary>
    private void RetryShowBanner() {
        // StopCoroutine with a string stops only coroutines started with a string, so both calls
        // use the name. Stopping first keeps at most one retry pending.
        StopCoroutine("RetryShowBannerCoroutine");
        StartCoroutine("RetryShowBannerCoroutine");
    }

    /// <summary>
    /// バナー広告の再取得要求停止
    /// </summary>
    private void StopRetryShowBanner() {
        StopCoroutine("RetryShowBannerCoroutine");
    }

    /// <summary>
    /// バナー広告の再取得処理
    /// </summary>
    /// <returns>The request interstitial coroutine.</returns>
    private IEnumerator RetryShowBannerCoroutine() {
        // Counts down with Time.deltaTime, which is scaled by Time.timeScale; at timeScale 0 the
        // wait never ends. Example: an interval of 10 at 30 fps is about 300 frames.
        float t = adManager.AdMobRetryInterval;
        while (t > 0) {
            t -= Time.deltaTime;
            yield return null;
        }
        ShowBanner();
    }

    /// <summary>
    /// バナー広告の表示要求
    /// </summary>
    public override void ShowBanner() {

        Debug.Log("!!!!!orca_admob_manager_ShowBanner start");
        if (bannerView != null) {
            Debug.Log("!!!!!orca_admob_manager_StopRetryShowBanner start");
            // A retry still pending from an earlier failure is dropped before deciding again.
            StopRetryShowBanner();

            // Offline: no request is sent. ShowBanner runs again after the interval and checks
            // reachability anew.
            if (Application.internetReachability == NetworkReachability.NotReachable) {
                RetryShowBanner();
            } else {
                Debug.Log("!!!!!orca_admob_manager_bannerView.LoadAd start");
                bannerView.LoadAd(createAdRequest());
                bannerView.Show();
            }
        }
        Debug.Log("!!!!!orca_admob_manager_ShowBanner end");
    }
    
    /// <summary>
    /// バナー広告の非表示要求
    /// </summary>
    public override void HideBanner() {
        if (bannerView != null) {
            StopRetryShowBanner();
            bannerView.Hide();
        }
    }
    
    
    /// <summary>
    /// インタースティシャル広告表示
    /// </summary>
	private void RequestInterstitial()
    {

        // notを使って問題が発生してきたのでこれに変更
        StopCoroutine("RequestInterstitialCoroutine");

        // Offline: wait the interval and try again. Online: the old ad is destroyed before its
        // reference is overwritten, since it cannot be reached afterward.
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            StartCoroutine("RequestInterstitialCoroutine");
        } else {
            // adMobの解放
            if (interstitial != null)
            {
                interstitial.Destroy();
            }

            // Each new ad object gets its own handler set once, so handlers do not stack across
            // reloads.
            interstitial = new InterstitialAd (adManager.AdMobInterstitialIdAndroid);

            // Register for ad events.
            interstitial.AdLoaded += HandleInterstitialLoaded;
            interstitial.AdFailedToLoad += HandleInterstitialFailedToLoad;
            interstitial.AdOpened += HandleInterstitialOpened;
            interstitial.AdClosing += HandleInterstitialClosing;
            interstitial.AdClosed += HandleInterstitialClosed;
            interstitial.AdLeftApplication += HandleInterstitialLeftApplication;

            // Build the request, and use it to initialize the interstitial.
            interstitial.LoadAd(createAdRequest());
        }
	}

    private IEnumerator RequestInterstitialCoroutine() {
        float t = adManager.AdMobRetryInterval;
        while (t > 0) {
            t -= Time.deltaTime;
            yield return null;
        }
        RequestInterstitial();
    }

    /// <summary>
    /// インタースティシャル表示要求
    /// </summary>
    public override void ShowInterstitial() {
        // OPEN marks a shown ad. CANCEL marks a request made before any ad loaded. SUCCESS is set
        // only when the ad closes.
        if (interstitial != null && interstitial.IsLoaded ()) {
            status = Status.OPEN;
            interstitial.Show ();
        } else {
            status = Status.CANCEL;
        }
	}

    /// <summary>
    /// 広告取得設定
    /// </summary>
    /// <returns>The ad request.</returns>
    AdRequest createAdRequest() {
            return new AdRequest.Builder()
                .Build();
    }
	
	#region Banner callback
	
    /// <summary>
    /// Listen Banner 広告の表示に成功した際の処理
    /// </summary>
    /// <param name="sender">バナーを表示するオブジェクト</param>
    /// <param name="args">処理に使用する引数</param>
	public void HandleAdLoaded(object sender, System.EventArgs args)
	{
		print("HandleAdLoaded event received.");
	}
	
    /// <summary>
    /// Listen Banner 広告の表示に失敗した際の処理
    /// </summary>
    /// <param name="sender">バナーを表示するオブジェクト</param>
    /// <param name="args">処理に使用する引数</param>
	public void HandleAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
	{
		// Hide first so the failed banner is not left on screen, then load again after the
		// interval.
		HideBanner();
        RetryShowBanner();
		print("HandleFailedToReceiveAd event received with message: "
                + args.Message);
	}
	
    /// <summary>
    /// Listen Banner 広告の実行開始の合図の際の処理
    /// </summary>
    /// <param name="sender">バナーを表示するオブジェクト</param>
    /// <param name="args">処理に使用する引数</param>
	public void HandleAdOpened(object sender, System.EventArgs args)
	{
		print("HandleAdOpened event received");
	}
	
    /// <summary>
    /// Listen Banner 広告の終端近いフレーズの際の処理
    /// </summary>
    /// <param name="sender">バナーを表示するオブジェクト</param>
    /// <param name="args">処理に使用する引数</param>
	private void HandleAdClosing(object sender, System.EventArgs args)
	{
		print("HandleAdClosing event received");
	}

    /// <summary>
    /// Listen Banner 広告の終了の合図の際の処理
    /// </summary>
    /// <param name="sender">バナーを表示するオブジェクト</param>
    /// <param name="args">処理に使用する引数</param>
	public void HandleAdClosed(object sender, System.EventArgs args)
	{
		print("HandleAdClosed event received");

	}
	   
	public void HandleAdLeftApplication(object sender, System.EventArgs args)
	{
		print("HandleAdLeftApplication event received");
	}
	
	#endregion
	
    /// <summary>
    ///  inter 広告の表示に成功した際の処理
    /// </summary>
    /// <param name="sender">バナーを表示するオブジェクト</param>
    /// <param name="args">処理に使用する引数</param>
	public void HandleInterstitialLoaded (object sender, System.EventArgs args)
	{
	    // inter表示準備
	    isAdMobWallReady = true;
		print("HandleInterstitialLoaded event received.");
	}
	
    /// <summary>
    /// inter 広告の表示に失敗した際の処理
    /// </summary>
    /// <param name="sender">バナーを表示するオブジェクト</param>
    /// <param name="args">処理に使用する引数</param>
	public void HandleInterstitialFailedToLoad (object sender, AdFailedToLoadEventArgs args)
	{
        // 再取得
        RequestInterstitial();
		// Online, the RequestInterstitial above asks again at once with no interval; the interval
		// applies only while unreachable.
		print("HandleInterstitialFailedToLoad event received with message: "
                + args.Message);
	}
	
    /// <summary>
    /// inter 広告の実行開始の合図の際の処理
    /// </summary>
    /// <param name="sender">バナーを表示するオブジェクト</param>
    /// <param name="args">処理に使用する引数</param>
	public void HandleInterstitialOpened (object sender, System.EventArgs args)
	{
		print("HandleInterstitialOpened event received");
	}
	
    /// <summary>
    /// inter 広告の終端近いフレーズの際の処理
    /// </summary>
    /// <param name="sender">バナーを表示するオブジェクト</param>
    /// <param name="args">処理に使用する引数</param>
	void HandleInterstitialClosing (object sender, System.EventArgs args)
	{
		print("HandleInterstitialClosing event received");
	}

    /// <summary>
    /// inter 広告の終了の合図の際の処理
    /// </summary>
    /// <param name="sender">バナーを表示するオブジェクト</param>
    /// <param name="args">処理に使用する引数</param>
	public void HandleInterstitialClosed (object sender, System.EventArgs args)
	{
		print("HandleInterstitialClosed event received");
        // Closing counts as success. A new interstitial is requested right after, so the next
        // ShowInterstitial has one ready.
        status = Status.SUCCESS;
        RequestInterstitial();
	}
	   
    /// <summary>
    /// inter 広告の終了の合図の際の処理
    /// いつ通るか分からん
    /// </summary>
    /// <param name="sender">バナーを表示するオブジェクト</param>
    /// <param name="args">処理に使用する引数</param>
	public void HandleInterstitialLeftApplication (object sender, System.EventArgs args)
	{
		print("HandleInterstitialLeftApplication event received");
	}
}
