/*
 * Declares what every ad adapter must supply: its instance, whether an ad is ready, a settable
 * status and Init. Each Show or Hide call defaults to an empty body, so an adapter that lacks that
 * kind of ad ignores the request.
 */
using UnityEngine;

/// <summary>
/// 広告アダプタの基底. AdManagerの子として作られ、Initで広告SDKを準備する.
/// 表示の種類ごとに、対応しているアダプタだけが上書きする.
/// </summary>
public abstract class orca_ad_manager : MonoBehaviour {
    /// <summary>
    /// 広告のステータス. NONEは何もしていない状態.
    /// </summary>
    public enum Status {
        NONE,
        NORMAL,
        FAIL,
        OPEN,
        SUCCESS,
        CANCEL,
    }

    public abstract orca_ad_manager Instance { get; }
    public abstract GameObject CreateInstance();
    public abstract bool IsAdReady { get; }
    public abstract Status AdStatus { get; set; }
    public abstract void Init();

    public virtual void ShowBanner() {}
    public virtual void HideBanner() {}
    public virtual void ShowInterstitial() {}
    public virtual void ShowExitInterstitial() {}
    public virtual void ShowWall() {}
}
