// Stand-in for the Zucks ad network plug-in: no ad is fetched; shown ads are logged.
using UnityEngine;

public class ZucksAdNetworkInterstitial : MonoBehaviour
{
	public string MediaId;

	public void ShowInterstitial(string objectName, string onShow, string onClose)
	{
		Debug.Log("Zucks: interstitial " + MediaId + " shown");
	}
}

public class ZucksAdNetworkBanner : MonoBehaviour
{
	public void Show(Rect rect, string mediaId) { Debug.Log("Zucks: banner shown at " + rect); }
	public void Hide() { Debug.Log("Zucks: banner hidden"); }
}
