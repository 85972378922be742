/*
 * A singleton component that creates one child GameObject with an HttpRequester for each HTTP call
 * and destroys it if sending fails or once a coroutine sees it finish. Instance is set only in
 * CreateInstance, so that must run before Instance is used. Request builds the URL from the fixed
 * scheme, the current host and an endpoint, while RequestWithURL takes a full URL.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Specialized;

public class HttpRequestManager : MonoBehaviour {
	//*************************************************************** 서버 설정 ******
	private const string scheme = "http";
	/// <summary>
	/// When this is null or empty, GetHostServer falls back to Const.Host. Awake turns null into
	/// empty, which still falls back.
	/// </summary>
	private static string hostServer = null;
	
	//*********************************************************************************
	/// <summary>
	/// 싱글톤 인스턴스
	/// </summary>
	private static HttpRequestManager sInstance = null;
	/// <summary>
	/// 싱글톤 인스턴스 참조 프로퍼티
	/// </summary>
	public static HttpRequestManager Instance { get { return sInstance; } }
	
	private static GameObject sGameObject = null;
	
	public static bool IsExist()
	{
		return Instance != null;
	}
	
	/// <summary>
	/// Builds the object only once; later calls return the same GameObject.
	/// </summary>
	public static GameObject CreateInstance()
	{
		// 싱글톤 오브젝트 생성
		if (sGameObject == null) {
			sGameObject = new GameObject ("HttpRequestManager");
			sGameObject.AddComponent<HttpRequestManager> ();
			// 인스턴스 얻기
			sInstance = sGameObject.GetComponent<HttpRequestManager> ();
		}
		
		return sGameObject;
	}

	void Awake() {
		if (hostServer == null) {
			hostServer = string.Empty;
		}
	}

	public static void SetHostServer(string newHost) {
		D.DTLog("SetHostServer:" + newHost);
		hostServer = newHost;
	}

	public static string GetHostServer() {
		// For example, before any SetHostServer call, or after SetHostServer(""), the Const.Host
		// value is used.
		return (string.IsNullOrEmpty(hostServer))? Const.Host : hostServer;
	}
	
	HttpRequester CreateRequester() {
		GameObject httpRequeterObject = new GameObject("HttpRequester");
		
		httpRequeterObject.AddComponent<HttpRequester>();
		
		if (httpRequeterObject == null) {
			ServerManager.Instance.HttpErrorString = "REQUESTER_CREATE_FAILED";
			return null;
		}
		
		HttpRequester httpRequester = httpRequeterObject.GetComponent<HttpRequester>();
		if (httpRequester == null) {
			ServerManager.Instance.HttpErrorString = "REQUESTER_CREATE_FAILED";
			return null;
		}
		
		// Parenting under the manager means Unity destroys the requester along with the manager.
		httpRequeterObject.transform.parent = this.transform;
		
		return httpRequester;
	}
	
	void DestroyRequester(HttpRequester httpRequester) {
		Destroy (httpRequester.gameObject);
	}
	
	public HttpRequester Request(HttpRequester.HttpResultDelegate httpResultDeleate, string endPoint, NameValueCollection parameters = null, bool isGetMethod = true, bool addUuidToken = true, bool isPlain = false) {
		string host = GetHostServer();
		
		HttpRequester httpRequester = CreateRequester();
		
		if (httpRequester != null) {
			bool isRequestSent = httpRequester.Request(httpResultDeleate, scheme + "://" + host + endPoint, parameters != null ? parameters : new NameValueCollection(), isGetMethod, addUuidToken, isPlain);
			
			if (!isRequestSent) {
				DestroyRequester(httpRequester);
				httpRequester = null;
			}
		}
			
		return httpRequester;
	}
	
	public HttpRequester RequestWithURL(HttpRequester.HttpResultDelegate httpResultDeleate, string url, NameValueCollection parameters = null, bool isGetMethod = true, bool addUuidToken = true, bool isPlain = false)
	{
		HttpRequester httpRequester = CreateRequester();
		
		if (httpRequester != null) {
			bool isRequestSent = httpRequester.Request(httpResultDeleate, url, parameters != null ? parameters : new NameValueCollection(), isGetMethod, addUuidToken, isPlain);
			
			if (!isRequestSent) {
				DestroyRequester(httpRequester);
				httpRequester = null;
			}
		}
		
		return httpRequester;
	}
	
	public IEnumerator WaitRequestWithRelease(HttpRequester requester)
	{
		// Checks once per frame until the requester is no longer busy, then destroys it. It must
		// be started as a coroutine, and the caller must not use the requester afterwards.
		while (requester.IsBusy()) {
			yield return new WaitForEndOfFrame();
		}
		
		DestroyRequester(requester);
	}
}
