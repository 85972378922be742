using UnityEngine;

/// <summary>
/// Adapter for Zucks Ad Network interstitial and banner.
/// </summary>
public class orca_zucks_manager : orca_ad_manager {
    /// <summary>
    /// シングルトン概念
    /// </summary>
    private static orca_zucks_manager sInstance;

    /// <summary>
    ///　現在の広告のステータスを管理
    /// </summary>
    private Status status;

    /// <summary>
    /// 自身のゲームオブジェクト
    /// </summary>
    static GameObject sGameObject = null;

    private GameObject ZucksInterstitial;
    private GameObject ZucksBanner;

    private AdManager adManager;

    private ZucksAdNetworkInterstitial interstitial;
    private ZucksAdNetworkBanner banner;
    /// <summary>
    /// A 320x50 banner at the left edge, its top 50 px above mid-screen. Example: Screen.height
    /// 1136 gives y = 568 - 50 = 518. Screen.height is read once, when this object is created.
    /// </summary>
    private Rect rc = new Rect(0, Screen.height/2 - 50, 320, 50);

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
            sGameObject = new GameObject("orca_zucks_manager");
            sGameObject.AddComponent<orca_zucks_manager>();
            // シングルトン
            sInstance = sGameObject.GetComponent<orca_zucks_manager>();
            sInstance.transform.gameObject.name = "orca_zucks_manager";
        }
        return sGameObject;
    }

    /// <summary>
    /// 広告の準備があるかどうか
    /// </summary>
    /// <value>The is ad ready.</value>
    public override bool IsAdReady
    {
        // Always true; readiness is not checked.
        get { return true; }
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
    public override void Init()
    {

        // Zucksの生成
        ZucksInterstitial = new GameObject("ZucksAdNetworkInterstitial");
        ZucksInterstitial.AddComponent<ZucksAdNetworkInterstitial>();
        // This name is passed to ShowInterstitial below, so change both together.
        ZucksInterstitial.name = "ZucksAdNetworkInterstitialObject";
        ZucksInterstitial.transform.parent = transform;

        adManager = transform.parent.gameObject.GetComponent<AdManager>();
		// Needs the AdManager parent set before Init, as in the other adapters.
		ZucksInterstitial.GetComponent<ZucksAdNetworkInterstitial>().MediaId = adManager.ZucksMediaIdAndroid;
        
        // Zucksの生成
        ZucksBanner = new GameObject("ZucksAdNetworkBanner");
        ZucksBanner.AddComponent<ZucksAdNetworkBanner>();
        ZucksBanner.transform.parent = transform;
    }


    /// <summary>
    /// インタースティシャル広告表示
    /// </summary>
    public override void ShowInterstitial()
    {
        Debug.Log("ShowInterstitial Start!!!");
        // The first argument must match the name given in Init.
        ZucksInterstitial.GetComponent<ZucksAdNetworkInterstitial>().ShowInterstitial("ZucksAdNetworkInterstitialObject", null, null);
        Debug.Log("ShowInterstitial End!!!");
    }

    /// <summary>
    /// バナー広告表示
    /// </summary>
    public override void ShowBanner() {
        // The banner built in Init is taken on the first ShowBanner, so HideBanner before that does
        // nothing.
        if (banner == null) {
            banner = ZucksBanner.GetComponent<ZucksAdNetworkBanner>();
        }
        banner.Show(rc, null);
    }
    
    /// <summary>
    /// バナー広告非表示
    /// </summary>
    public override void HideBanner() {
        if (banner != null) {
            banner.Hide();
        }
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
        if (ZucksInterstitial != null) {
            
        }
    }
}
