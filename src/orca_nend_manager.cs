/*
 * Interstitial ad backend built on the Nend plugin. CreateInstance builds one GameObject holding
 * this component and caches both statically. Init adds a child object carrying NendAdInterstitial,
 * reads the key and spot id from the AdManager on the parent, and starts a load. ShowInterstitial
 * then shows through the plugin's static Instance. IsAdReady always reports true, and AdStatus is
 * only a stored value that this class never changes.
 */
using UnityEngine;

/// <summary>
/// Implements the plugin's interstitial callback interface with empty bodies, so anything passed to
/// these three methods is discarded.
/// </summary>
public class NendAdInterstitialCallbackImpl : NendUnityPlugin.Callback.NendAdInterstitialCallback {
    public void OnFinishLoadInterstitialAd(NendUnityPlugin.Common.NendAdInterstitialStatusCode statusCode) {}
    public void OnClickInterstitialAd(NendUnityPlugin.Common.NendAdInterstitialClickType clickType) {}
    public void OnShowInterstitialAd(NendUnityPlugin.Common.NendAdInterstitialShowResult showResult) {}
}

public class orca_nend_manager : orca_ad_manager {
    /// <summary>
    /// シングルトン概念
    /// </summary>
    private static orca_nend_manager sInstance;

    /// <summary>
    /// 自身のゲームオブジェクト
    /// </summary>
    static GameObject sGameObject = null;

    /// <summary>
    /// ドロイドくんのオブジェクトをシーンに配置するのが必要らしいから
    /// </summary>
    private GameObject NendObject;

    private AdManager adManager;

    private orca_ad_manager.Status status;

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
        // Only the first call builds the object; later calls return the cached one held in the
        // static field.
        if (sGameObject == null)
        {
            // ゲームオブジェクトの生成
            sGameObject = new GameObject("orca_nend_manager");
            sGameObject.AddComponent<orca_nend_manager>();
            // シングルトン
            sInstance = sGameObject.GetComponent<orca_nend_manager>();
            sInstance.transform.gameObject.name = "orca_nend_manager";
        }
        return sGameObject;
    }

    /// <summary>
    /// 広告の準備があるかどうか
    /// </summary>
    /// <value>The is ad ready.</value>
    public override bool IsAdReady
    {
        get { return true; }
    }

    /// <summary>
    /// 広告のステータス
    /// </summary>
    /// <value>The ad status.</value>
    public override orca_ad_manager.Status AdStatus
    {
        get { return status; }
        set { status = value; }
    }

    /// <summary>
    ///管理本体
    /// </summary>
    public override void Init()
    {
        // Nendの初期化
        // Nend than Droidsで異なるから下の２行ずつ必要
        NendObject = new GameObject("NendAdInterstitial");
        // The plugin component lives on its own child object under this manager, so it moves with
        // it and is destroyed along with it.
        NendObject.AddComponent<NendUnityPlugin.AD.NendAdInterstitial>();
        NendObject.transform.parent = transform;

        //親オブジェクトからgetしてこないといけない
        //AdManagerを介しているから
        adManager = transform.parent.gameObject.GetComponent<AdManager>();
        // transform.parent must already hold an AdManager, because the API key and spot id come
        // from it; the load starts as soon as Init runs.
        NendUnityPlugin.AD.NendAdInterstitial.Instance.Load(adManager.NendApiKeyAndroid, adManager.NendSpotIdAndroid);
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
    /// インタースティシャル広告表示
    /// </summary>
    public override void ShowInterstitial()
    {
        // AdStatus is left unchanged here.
        NendUnityPlugin.AD.NendAdInterstitial.Instance.Show();
    }


}
