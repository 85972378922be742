using UnityEngine;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System;
using System.Text;
using System.Security.Cryptography;  
using SimpleJSON;
using BlowFishCS;

//
// 汎用HTTP通信クラス
// 内容によってパースは呼び出し元で行って下さい
//
public class HttpRequester:MonoBehaviour
{
    public enum HttpRequesterState
    {
        WAIT_FOR_REQUEST,       // リクエスト待ち(POSTもしくはGET待ちに分けても良い)
        BUSY,					// リクエスト中
        PROC_DELEGATE,          // コールバック関数内
        DONE,					// リクエスト完了
        ERROR,                  // リクエストにエラーが発生した
    }

    public delegate void HttpResultDelegate(bool isSuccess, NameValueCollection header, string text, WWW www);

    HttpRequesterState  state;
	
    static string rootpath = string.Empty;
    static float timeOut = 30;

    static string GetBlowFishKey() {
        string key = "YOUR_BLOWFISH_KEY";
        return key;
    }

    public static string UnsafeBase64String(string safeBase64String) {
        string unsafeBase64String
            = safeBase64String.Replace('-', '+').Replace('_', '/').Replace('.', '=');
        return unsafeBase64String;
    }

    static string SafeBase64String(string unsafeBase64String) {
        string safeBase64String
            = unsafeBase64String.Replace('+', '-').Replace('/', '_').Replace('=', '.');
        return safeBase64String;
    }

    public static string GetMD5String(byte[] bytes) {
        // MD5CryptoServiceProviderオブジェクトを作成
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        // ハッシュ値を計算する
        byte[] bs = md5.ComputeHash(bytes);
        // byte型配列を16進数の文字列に変換
        string hashedString = BitConverter.ToString(bs).ToLower().Replace("-", string.Empty);
        return hashedString;
    }

    static string DecodeUrl(string apiSignature, string method,
                                 string url, string dataParamString) {
        string md5String = apiSignature.Substring(17);
        string ivString = apiSignature.Substring(0, 16);
        BlowFish blowFish = new BlowFish(GetBlowFishKey());
        blowFish.SetHexIV(ivString);
        string queryString = UnsafeBase64String(dataParamString);
        byte[] encryptedBytes = System.Convert.FromBase64String(queryString);
        byte[] queryBuffer = blowFish.Decrypt_CBC(encryptedBytes);
        string response = Encoding.UTF8.GetString(queryBuffer);
        string md5String2 = response.Substring(0, 32);
        string queryStringOriginal = response.Substring(32);
        string stringToCheck = method + url + queryStringOriginal;
        byte[] stringToCheckBytes = Encoding.UTF8.GetBytes(stringToCheck);
        string md5StringOriginal = GetMD5String(stringToCheckBytes);
        if (md5String2.CompareTo(md5String) != 0 ||
             md5String2.CompareTo(md5StringOriginal) != 0) {
            throw new System.ArgumentException("InvalidSignature");
        }
        return queryStringOriginal;
    }

    static string EncodeUrl(out string apiSignature, string method, string url, string queryString) {
        string urlWithoutQueryString
            = url.Replace("http://", string.Empty).Replace(HttpRequestManager.GetHostServer(), string.Empty);
        string stringToSign = method +
                              urlWithoutQueryString + queryString;
        string md5String = GetMD5String(Encoding.UTF8.GetBytes(stringToSign));
        {
            BlowFish blowFish = new BlowFish(GetBlowFishKey());
            blowFish.SetRandomIV();
            string ivString = blowFish.GetHexIV();
            string fullString = md5String + queryString;
            byte[] fullStringBytes
                = Encoding.UTF8.GetBytes(fullString);
            byte[] encryptedBytes
                = blowFish.Encrypt_CBC(fullStringBytes);
            string base64String
                = System.Convert.ToBase64String(encryptedBytes);
            string dataParam
                = SafeBase64String(base64String);
            apiSignature = ivString + "-" + md5String;
            return dataParam;
        }
    }


    //---------------------------------------------------
    // HTTP Get形式でHTTPレスポンスを得る
    //---------------------------------------------------
    IEnumerator HttpGet(object[] arguments)
    {
        HttpResultDelegate  httpResultDelegate = (HttpResultDelegate)arguments[0];        // 結果戻りデリゲート
        string url = (string)arguments[1];          // リクエストURL

        D.DTLog("get_url:"+url);

        using (WWW www = new WWW(url))
        {
			// アクセス結果を待つ
            float timeOutCountDown = timeOut;
			bool  httpSuccess = false;
			string httpText = string.Empty;
            NameValueCollection responseHeaders = new NameValueCollection();
			while (!www.isDone && www.error == null && timeOutCountDown>=0 )
			{
                timeOutCountDown -=  (timeOut>0)? Time.deltaTime : 0;
				yield return null;
			}

            try
            { 
                if (!string.IsNullOrEmpty(www.error) )
                {
                    throw new System.Exception(www.error.ToString()+"url="+url);
                }
                if(timeOutCountDown<0){
                    throw new System.Exception("TimeOut");
                }
				httpSuccess = true;
                foreach (var entry in www.responseHeaders) {
                    responseHeaders.Add(entry.Key.ToString().ToLower(), entry.Value.ToString());
                }
                httpText = www.text;
                state = httpSuccess ? HttpRequesterState.DONE : HttpRequesterState.ERROR;
            } catch (System.Exception e) {
                httpText = GetErrorString(e.ToString());
                httpSuccess = false;
				D.DTLog("HttpRequester_Exception:"+e.ToString());
				D.DTLog("HttpRequester_Exception_httpText:"+httpText);
                D.DTLog("HttpRequester_Exception_url:" + url);
			}
   

			state = HttpRequesterState.PROC_DELEGATE;
			httpResultDelegate(httpSuccess, responseHeaders, httpText, www);
			state = httpSuccess ? HttpRequesterState.DONE : HttpRequesterState.ERROR;
		}


    }
    public static string GetErrorString(string s)
    {
        string errorString = string.Empty;
        if (s.ToUpper().IndexOf("TIMEOUT") != -1 ||
            s.ToUpper().IndexOf("TIME OUT") != -1 ||
            s.ToUpper().IndexOf("TIMED OUT") != -1)
        {
            errorString = "TIMEOUT";
        }
        else if (s.ToUpper().IndexOf("OFFLINE") != -1 ||
            s.ToUpper().IndexOf("COULD NOT BE FOUND") != -1 ||
            s.IndexOf("java.net.ConnectException")!=-1 ||
            s.IndexOf("java.net.UnknownHostException") != -1)
        {
            errorString = "CONNECTION_FAILED";
        }
        else
        {
            errorString = "SERVER_ERROR";
        }

        return errorString;
    }

    //---------------------------------------------------
    // HTTP POST形式でHTTPレスポンスを得る
    //---------------------------------------------------
    IEnumerator HttpPost(object[] arguments)
    {
        HttpResultDelegate httpResultDelegate = (HttpResultDelegate)arguments[0];        // 結果戻りデリゲート
        string url = (string)arguments[1];          // リクエストURL
        System.Collections.Hashtable optionalHeaders = (System.Collections.Hashtable)arguments[2];
        byte[] rawData = (byte[])arguments[3];

        WWWForm form = new WWWForm();

        // オプショナルなヘッダ情報を加える
        System.Collections.Hashtable headers = form.headers;
        foreach (DictionaryEntry entry in optionalHeaders)
        {
            headers[entry.Key] = entry.Value;
        }

        D.DTLog("post_url:" + url);

        using (WWW www = new WWW(url, rawData, headers))
        {
            // アクセス結果を待つ
            float timeOutCountDown = timeOut;
            bool httpSuccess = false;
            string httpText = string.Empty;
            NameValueCollection responseHeaders = new NameValueCollection();
            while (!www.isDone && string.IsNullOrEmpty(www.error) && timeOutCountDown >= 0)
            {
                timeOutCountDown -= (timeOut > 0) ? 0.26666668f : 0;

                yield return new WaitForSeconds(0.26666668f);
            }
            try
            {

                if (!string.IsNullOrEmpty(www.error))
                {
                    throw new System.Exception(www.error.ToString());
                }
                if (timeOutCountDown < 0)
                {
                    throw new System.Exception("TimeOut");
                }
                httpSuccess = true;
                foreach (var entry in www.responseHeaders)
                {
                    responseHeaders.Add(entry.Key.ToString().ToLower(), entry.Value.ToString());
                }
                httpText = www.text;
                state = httpSuccess ? HttpRequesterState.DONE : HttpRequesterState.ERROR;
            }
            catch (System.Exception e)
            {
                httpText = GetErrorString(e.ToString());
                httpSuccess = false;
                D.DTLog("HttpRequester_Exception:" + e.ToString());
                D.DTLog("HttpRequester_Exception_httpText:" + httpText);
		    }

            

            state = HttpRequesterState.PROC_DELEGATE;
			httpResultDelegate(httpSuccess, responseHeaders, httpText, www);
            state = httpSuccess ? HttpRequesterState.DONE : HttpRequesterState.ERROR;
		}

    }

    string ToQueryString(NameValueCollection nvc)
    {
        if (nvc == null) return string.Empty;
        return string.Join("&", Array.ConvertAll(nvc.AllKeys, key =>
                                 string.Format("{0}={1}",
                                 Uri.EscapeDataString(key), Uri.EscapeDataString(nvc[key]))));
    }

    public bool Request(HttpResultDelegate httpResultDeleate, string endPoint,
                        NameValueCollection parameters, bool isGetMethod, bool addUuidToken, bool isPlain)
    {
        NameValueCollection parameters2 = new NameValueCollection(parameters);
        if (state == HttpRequesterState.BUSY)
        {
            return false;    // リクエスト中はリクエストを受け付けない
        }
        state = HttpRequesterState.BUSY;

        // パラメータ文字列の構築
        bool fileMode = (endPoint.IndexOf("file://") >= 0);
        string osString = string.Empty;
        string dataVerString = string.Empty;
#if UNITY_IOS
        osString = "iOS";
        dataVerString = ServerManager.Instance.GetAppVersion();
#elif UNITY_ANDROID
        osString = "Android";
        dataVerString = ServerManager.Instance.GetAppVersion();
#else
        osString = "Unity";
        dataVerString = ServerManager.Instance.GetAppVersion();
#endif
        if (dataVerString != string.Empty)
        {
            parameters2.Add("ver", osString + "-" + dataVerString);
        }
        if (addUuidToken)
        {
            string uuid = PrefsMan.GetUUID();
            if (uuid != string.Empty)
            {
                parameters2.Add("uuid", uuid);
            }
            string token = ServerData.Instance.token;
            if (token != string.Empty)
            {
                parameters2.Add("token", token);
            }
        }
        string method = isGetMethod ? "GET" : "POST";
        string url = rootpath + endPoint;
        string apiSignature;
        string queryString = ToQueryString(parameters2);
        string dataParam = EncodeUrl(out apiSignature, method, url, queryString);
        {
            System.Collections.Hashtable optionalHeaders = new System.Collections.Hashtable();
            if (fileMode || isPlain)
            {
                dataParam = string.Empty;
            }
            else
            {
                url = url + "?" +
                    "key=" + apiSignature;
            }
            if (isGetMethod)
            {
                    url += (dataParam.Length > 0) ? ("&dat=" + dataParam) : string.Empty;
                    object[] args = { httpResultDeleate, url };
                    StartCoroutine("HttpGet", args);
            }
            else
            {
                    byte[] rawData = System.Text.Encoding.UTF8.GetBytes((dataParam.Length > 0) ? ("dat=" + dataParam) : " ");
                    object[] args = { httpResultDeleate, url, optionalHeaders, rawData };
                    StartCoroutine("HttpPost", args);
            }
        }

        return true;
    }

    public void Setup()
    {
    }

    public bool IsBusy()
    {
        return (state == HttpRequesterState.BUSY || state == HttpRequesterState.PROC_DELEGATE);
    }

    public HttpRequesterState GetHttpRequesterState()
    {
        return state;
    }

	//-------------------------------------------------------
	// サンプルのHTTPレスポンスを受け取るデリゲート
	//-------------------------------------------------------
	public void HttpResultDelegateSample(int status, System.Collections.Specialized.NameValueCollection header, string text){
		// サンプルのJSONデータパース
		if (status == 200) {
			JSONNode json = JSON.Parse(text);
	
			// 戻りのステータス表示
			D.DTLog("Http statis: " + status.ToString());
			// 戻りのヘッダ情報表示（nullのヘッダは無い場合があります）
			foreach (string key in header.AllKeys) {
				D.DTLog("Http header: " + key + "=" + header[key]);
			}
	
			// 戻りのレスポンスボディ（生データ）を表示
			D.DTLog("Http text: " + text);
			// パースした結果
			{
				D.DTLog("Http json: " + json.ToString());
			}
		} else {
			D.DTLog("Http error: " + status.ToString());
			D.DTLog("Http text: " + text);
		}
	}
	void Awake(){
		// デフォルトではリクエスト待ち
		state = HttpRequesterState.WAIT_FOR_REQUEST;
	}
}
