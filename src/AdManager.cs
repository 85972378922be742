/*
 * Builds ad adapters as children of this object, one per frame, then hands banner, interstitial
 * and video requests to them. SetSettingParam must run as a coroutine to its end before the lists
 * are filled. Until then, banner and popup calls do nothing, video calls return at once, and
 * UnityAdsStatus reads NONE. Banners rotate round-robin through mBanner. Interstitials rotate
 * through mPopup but skip adapters that are not ready. The video path uses only mUnityAds. The
 * static Instance is null until Awake has run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 広告の管理. シーンの "AdManager" オブジェクトに付ける.
/// SetSettingParamで5つの広告アダプタを子として作り、表示の要求を順番にアダプタへ回す.
/// </summary>
public class AdManager : MonoBehaviour {
    // 広告ID(インスペクタで設定)
    public string AdMobBannerIdAndroid = string.Empty;
    public string AdMobInterstitialIdAndroid = string.Empty;
    public string AidMediaIdAndroid = string.Empty;
    public string NendApiKeyAndroid = string.Empty;
    public string NendSpotIdAndroid = string.Empty;
    public string UnityAdsGameIdAndroid = string.Empty;
    public string ZucksMediaIdAndroid = string.Empty;
    // 再取得の間隔(秒)
    public float AdMobRetryInterval = 30.0f;
    public float UnityAdsRetryInterval = 30.0f;

    static AdManager sInstance;
    public static AdManager Instance { get { return sInstance; } }

    orca_admob_manager mAdMob;
    orca_unityads_manager mUnityAds;
    List<orca_ad_manager> mBanner = new List<orca_ad_manager>();
    List<orca_ad_manager> mPopup = new List<orca_ad_manager>();
    int mBannerIndex = 0;
    int mPopupIndex = 0;

    void Awake() {
        sInstance = this;
    }

    /// <summary>
    /// アダプタを作って自分の子にしてからInitする(Initは親のAdManagerを見る).
    /// </summary>
    T CreateAdapter<T>() where T : orca_ad_manager {
        // The component added here is a temporary instance, used only to call CreateInstance. It
        // is removed at once so this object keeps no extra adapter; the adapter found on the
        // returned object is the one kept.
        T factory = gameObject.AddComponent<T>();
        GameObject obj = factory.CreateInstance();
        DestroyImmediate(factory);
        // The object is parented before Init runs, because Init looks at the parent AdManager.
        obj.transform.parent = transform;
        T adapter = obj.GetComponent<T>();
        adapter.Init();
        return adapter;
    }

    /// <summary>
    /// 広告アダプタを1フレームに1つずつ作る.
    /// </summary>
    public IEnumerator SetSettingParam() {
        mAdMob = CreateAdapter<orca_admob_manager>();
        yield return null;
        orca_zucks_manager zucks = CreateAdapter<orca_zucks_manager>();
        yield return null;
        orca_aid_manager aid = CreateAdapter<orca_aid_manager>();
        yield return null;
        orca_nend_manager nend = CreateAdapter<orca_nend_manager>();
        yield return null;
        mUnityAds = CreateAdapter<orca_unityads_manager>();
        yield return null;
        // The lists are filled only after all five adapters exist, so rotation never reaches one
        // that is half built. The mAdMob and zucks adapters appear in both lists.
        mBanner.Add(mAdMob);
        mBanner.Add(zucks);
        mPopup.Add(mAdMob);
        mPopup.Add(aid);
        mPopup.Add(nend);
        mPopup.Add(zucks);
    }

    public bool isAdMobWallReady() {
        return mAdMob != null && mAdMob.isAdMobWallReady;
    }

    public orca_ad_manager.Status UnityAdsStatus {
        get { return mUnityAds != null ? mUnityAds.AdStatus : orca_ad_manager.Status.NONE; }
        set { if (mUnityAds != null) { mUnityAds.AdStatus = value; } }
    }

    public void HideBannerAd() {
        foreach (orca_ad_manager ad in mBanner) {
            ad.HideBanner();
        }
    }

    /// <summary>
    /// バナーはアダプタを順番に使う.
    /// </summary>
    public void ShowBannerSequential() {
        if (mBanner.Count == 0) {
            return;
        }
        HideBannerAd();
        mBanner[mBannerIndex].ShowBanner();
        // The index advances after each show, so with two banners the calls go 0, 1, 0, 1.
        mBannerIndex = (mBannerIndex + 1) % mBanner.Count;
    }

    /// <summary>
    /// インタースティシャルは準備のできているアダプタを順番に使う.
    /// </summary>
    public void ShowPopupSequential() {
        // Each adapter is tried at most once, starting from mPopupIndex, and the index moves past
        // every adapter tried. The next call therefore starts after the one shown. If none is
        // ready, nothing is shown and the index comes back to where it began. An empty list skips
        // the loop, so there is no modulo by zero.
        for (int i = 0; i < mPopup.Count; i++) {
            orca_ad_manager ad = mPopup[mPopupIndex];
            mPopupIndex = (mPopupIndex + 1) % mPopup.Count;
            if (ad.IsAdReady) {
                ad.ShowInterstitial();
                return;
            }
        }
    }

    /// <summary>
    /// 動画広告. 出せなかった時はFAILにする(NONEのままにしない).
    /// </summary>
    public void ShowWallSequential() {
        if (mUnityAds == null) {
            return;
        }
        // The status is reset first so that a ShowWall which sets no status can be detected and
        // turned into FAIL.
        mUnityAds.AdStatus = orca_ad_manager.Status.NONE;
        mUnityAds.ShowWall();
        if (mUnityAds.AdStatus == orca_ad_manager.Status.NONE) {
            mUnityAds.AdStatus = orca_ad_manager.Status.FAIL;
        }
    }
}
