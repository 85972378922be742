// Stand-in for the nend ad plug-in (NendUnityPlugin): no ad is fetched; a shown interstitial is
// logged.
using UnityEngine;

namespace NendUnityPlugin.Common
{
	public enum NendAdInterstitialStatusCode { SUCCESS }
	public enum NendAdInterstitialClickType { CLOSE }
	public enum NendAdInterstitialShowResult { AD_SHOW_SUCCESS }
}

namespace NendUnityPlugin.Callback
{
	public interface NendAdInterstitialCallback
	{
		void OnFinishLoadInterstitialAd(NendUnityPlugin.Common.NendAdInterstitialStatusCode statusCode);
		void OnClickInterstitialAd(NendUnityPlugin.Common.NendAdInterstitialClickType clickType);
		void OnShowInterstitialAd(NendUnityPlugin.Common.NendAdInterstitialShowResult showResult);
	}
}

namespace NendUnityPlugin.AD
{
	public class NendAdInterstitial : MonoBehaviour
	{
		public static NendAdInterstitial Instance { get; private set; }
		string mSpotId;

		void Awake() { Instance = this; }

		/// <summary>
		/// Load here only keeps the spot id and ignores apiKey. The plug-in fetches an ad and
		/// reports the result through its callbacks.
		/// </summary>
		public void Load(string apiKey, string spotId) { mSpotId = spotId; }
		public void Show() { Debug.Log("nend: interstitial " + mSpotId + " shown"); }
	}
}
