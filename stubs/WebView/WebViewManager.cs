// Stand-in for the device's web view plug-in: no page is shown; the URL and margins are logged
// and no message ever comes from a page.
using UnityEngine;

public static class WebViewManager
{
	public static void StartWebView(string url, int left, int top, int right, int bottom)
	{
		Debug.Log("WebView: " + url + " margins " + left + "," + top + "," + right + "," + bottom);
	}

	public static void EndWebView() { Debug.Log("WebView: closed"); }
	public static string GetMessage() { return string.Empty; }
}
