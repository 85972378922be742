/*
 * Static helpers around WebViewManager: local file paths and URIs, writing a UTF-8 cache file, and
 * opening a web view inside an LWF button's rectangle.
 */
using UnityEngine;

public class UIWebViewBase : MonoBehaviour
{
	//=========================================================
	public static string GetLocalURI(string file_name){
		string path = ResourceManager.GetCreateLocalCacheFilePath(file_name);
		return "file://" + path;
	}
	
	public static string GetLocalFilePath(string file_name){
		return System.IO.Path.Combine(Application.streamingAssetsPath, file_name);
	}

	public static void CreateFile(string file_name, string text){
		// 書き込むファイルのエンコーディングを設定する。
		var encoding = System.Text.Encoding.GetEncoding("UTF-8");
		
		var path = ResourceManager.GetCreateLocalCacheFilePath(file_name);
		System.IO.File.WriteAllText(path, text, encoding);
	}

	public static void StartWebView(LWFObjectWrap lwf, string instance_name, string url, int bottom_margin = 0){
		// Turns the rectangle into margins from each screen edge. On a 1080x1920 screen, a rect
		// from y 200 to 1700 gives top 220 and bottom 200; negative margins become 0, and bottom
		// is at least bottom_margin.
		var rect = lwf.GetButtonRect_MouseCoordinate(instance_name);
        int left = (int)rect.xMin;
        int top = (int)(Screen.height - rect.yMax);
        int right = (int)(Screen.width - rect.xMax);
        int bottom = (int)rect.yMin;
		if(left < 0){ left = 0; }
		if(top < 0){ top = 0; }
		if(right < 0){ right = 0; }
		if(bottom < bottom_margin){ bottom = bottom_margin; }

		WebViewManager.StartWebView(url, left, top, right, bottom);
	}

	public static void EndWebView(){
		WebViewManager.EndWebView();
	}
	
	public static string GetMessage(){
		// The message is URL-unescaped before it is returned.
		return WWW.UnEscapeURL(WebViewManager.GetMessage());
	}
	
	// 以降雛形.
	//=========================================================
	private void Start(){
		StartCoroutine("ExecWebView");
	}
	
	private void Update(){
	}
}
