// Stand-in for the AID ad plug-in: no ad is fetched; shown ads are logged.
using UnityEngine;

public class AidManager
{
}

public static class AIDPlugin
{
	static string sMediaCode;

	public static void SetMediaCode(string mediaCode) { sMediaCode = mediaCode; }
	public static void StartPreloading() { }
	public static void StopPreLoading() { }
	public static void ShowInterstitial() { Debug.Log("AID: interstitial " + sMediaCode + " shown"); }
	public static void ShowExit() { Debug.Log("AID: exit ad " + sMediaCode + " shown"); }
}
