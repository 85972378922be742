/*
 * Wraps Facebook SDK calls as coroutines on one shared component: init, login, logout, fetching
 * the player's profile and picture, fetching friends and their pictures, and sending an app
 * request. Each public operation sets IsEnd false and ErrorCode 0, starts a coroutine that makes
 * one SDK call and waits a frame at a time until that call's callback sets isAPIEnd, then sets
 * IsEnd true; callers poll IsEnd and ErrorCode. Results go into PrefsMan.snsMe and
 * PrefsMan.snsFriends, and the login and friends operations then call ServerManager and wait until
 * HttpRequestIsBusy returns false. Create must run first, because Instance returns null until it
 * does.
 */
using Facebook;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// UnityのGameObjectとして動作させる、SNS(Facebook)連携の管理クラス。
/// </summary>
class SNSManager : MonoBehaviour
{
    #region Members.

    /// <summary>
    /// Set false before each SDK call and true by that call's callback. All operations share this
    /// one flag, so operations must not run at the same time.
    /// </summary>
    bool isAPIEnd;

    /// <summary>
    /// Index in PrefsMan.snsFriends of the friend whose picture request is in flight.
    /// FriendsPictureCallback writes the URL at this index, so it must be set before each request.
    /// It is -1 until the first request.
    /// </summary>
    int friendIndex = -1;


    /// <summary>
    /// 処理が完了したかどうかを返す.
    /// 処理中 = false.
    /// 処理が完了 = true.
    /// </summary>
    public bool IsEnd;


    /// <summary>
    /// 処理結果のエラーコード.<br/>
    /// <br />
    /// 0:成功した <br />
    /// 1:Facebookからの応答が空だった <br />
    /// <br />
    /// </summary>
    public int ErrorCode;


    #endregion


    /// <summary>
    /// Holds the single object that carries the component. Create makes it once, and Instance reads
    /// it on every access.
    /// </summary>
    private static GameObject sGameObject;
    /// <summary>
    /// インスタンスをゲームオブジェクトとして生成する
    /// </summary>
    static public GameObject Create()
    {
        // インスタンスをゲームオブジェクトにアタッチしてシーンに追加
        if (sGameObject == null)
        {
            sGameObject = new GameObject("SNSManager");
            sGameObject.AddComponent<SNSManager>();
            // Runs after AddComponent, so that Instance finds the component Init_ needs.
            Init();
        }
        return sGameObject;
    }
    /// <summary>
    /// インスタンスを取得する。
    /// </summary>
    static public SNSManager Instance
    {
        get
        {
            if (sGameObject != null)
            {
                // Calls GetComponent on every access; nothing caches the result.
                return sGameObject.GetComponent<SNSManager>();
            }
            return null;
        }
    }

    



    static private void Init()
    {
        if (Instance != null)
        {
            D.DTLog("!!!!!Init Start");
            Instance.Init_();
        }
        else
        {
            D.DTLog("!!!!!Init Not Start");
        }

    }

    private void Init_()
    {
        Instance.IsEnd = false;
        Instance.ErrorCode = 0;

        // StartCoroutine with a string looks up the method by name, so renaming InitCore would
        // stop this call from finding it.
        StartCoroutine("InitCore");

    }

    private IEnumerator InitCore()
    {
        isAPIEnd = false;

        // The SDK calls OnInitComplete when it is ready; the loop below waits for that callback.
        FB.Init(OnInitComplete);


        while (!isAPIEnd)
        {
            yield return null;
        }

        // ここに処理の終了を格納する
        Instance.IsEnd = true;
    }

    private void OnInitComplete()
    {
        D.DTLog("!!!!!Init Complete");
        isAPIEnd = true;
    }
    /// <summary>
	/// ログアウト
	/// </summary>
	public void Logout()
	{
        //ログアウト
        FB.Logout();

        // Resets the stored profile fields to the same defaults a new ServerData.Friend has,
        // including a DateTime of zero ticks.
        PrefsMan.snsMe.facebook_id = string.Empty;
        PrefsMan.snsMe.name = string.Empty;
        PrefsMan.snsMe.image_url = string.Empty;
        PrefsMan.snsMe.is_heart_send = false;
        PrefsMan.snsMe.receive_heart_count = 0;
        PrefsMan.snsMe.recieveHeartDateTime = new DateTime(0);

        PrefsMan.snsFriends.Clear();

    }
    /// <summary>
    /// Facebookログイン
    /// </summary>
    public void Login()
    {
        if (Instance != null)
        {
            D.DTLog("!!!!!Login Start");
            Instance.Login_();
        }
    }

    private void Login_()
    {
        Instance.IsEnd = false;
        Instance.ErrorCode = 0;

        StartCoroutine("LoginCore");

    }
    private IEnumerator LoginCore()
    {
        D.DTLog("!!!!!FB.IsLoggedIn:" + FB.IsLoggedIn);

        // When already logged in, no login dialog is shown; the SDK's current user id is simply
        // copied.
        if (!FB.IsLoggedIn)
        {
            D.DTLog("!!!!!Login Start");
            //実際にログインさせる
            isAPIEnd = false;
            // Asks for the public_profile and user_friends permissions. LoginCallbck releases the
            // wait below.
            FB.Login("public_profile,user_friends",LoginCallbck);
            while (!isAPIEnd)
            {
                yield return null;
            }
        }
        else 
        {
            PrefsMan.snsMe.facebook_id = FB.UserId;
        }
        

        // Checked again after the login attempt, because the user may have cancelled. ErrorCode is
        // not set on a cancel, so callers should read IsLogin rather than ErrorCode.
        if (FB.IsLoggedIn)
        {
	        //API呼び出し
            ServerManager.Instance.SNSConnect();

            while (ServerManager.Instance.HttpRequestIsBusy())
            {
                yield return null;
            }
        }

        // ここに処理の終了を格納する
        Instance.IsEnd = true;
    }



    /// <summary>
    /// ログイン処理のコールバック
    /// </summary>
    /// <param name="result">result</param>
    private void LoginCallbck (FBResult result)
	{
        D.DTLog("!!!!!LoginCallbck Start");
        D.DTLog("!!!!!FB.IsLoggedIn:" + FB.IsLoggedIn);
        // The id is copied whether or not the login succeeded.
        PrefsMan.snsMe.facebook_id = FB.UserId;
        isAPIEnd = true;
	}

    /// <summary>
    /// 自分のｆｂの情報を取得する
    /// </summary>
    public void GetMyData()
    {
        if (Instance != null)
        {
            Instance.GetMyData_();
        }
    }

    private void GetMyData_()
    {
        Instance.IsEnd = false;
        Instance.ErrorCode = 0;

        StartCoroutine("GetMyDataCore");

    }

    private IEnumerator GetMyDataCore()
    {
        isAPIEnd = false;

        FB.API("/v2.0/me", HttpMethod.GET, MyDataCallback);

        while (!isAPIEnd)
        {
            yield return null;
        }
        // The picture is fetched only if the profile request got a non-empty reply. The enumerator
        // is stepped by hand, one MoveNext per frame, so this coroutine continues only after the
        // picture request has finished.
        if (Instance.ErrorCode == 0)
        {
            IEnumerator exec = GetMyPictureCore();
            while (exec.MoveNext())
            {
                yield return null;
            }
        }

        
        // ここに処理の終了を格納する
        Instance.IsEnd = true;
    }

    /// <summary>
    /// 自分の画像を取得する
    /// </summary>
    public void GetMyPicture()
    {
        if (Instance != null)
        {
            Instance.GetMyPicture_();
        }
    }

    private void GetMyPicture_()
    {
        Instance.IsEnd = false;
        Instance.ErrorCode = 0;

        StartCoroutine("GetMyPictureCore");
    }



    /// <summary>
    /// Runs either on its own or nested inside GetMyDataCore; it only makes the request and waits
    /// for its callback.
    /// </summary>
    private IEnumerator GetMyPictureCore()
    {

        isAPIEnd = false;

        // With redirect=0 the Graph API returns JSON whose data.url holds a 100x100 picture,
        // instead of redirecting to the image.
        FB.API("/v2.2/me/picture?redirect=0&width=100&height=100", HttpMethod.GET, MyPictureCallback);

        while (!isAPIEnd)
        {
            yield return null;
        }

    }

    private void MyDataCallback(FBResult result)
	{
        D.DTLog("MyDataCallback_result.Text:"+result.Text);
        // Only an empty reply counts as an error. A reply without id or name leaves those fields
        // unchanged and still counts as success.
        if (!string.IsNullOrEmpty(result.Text))
        {
            JSONNode json = JSON.Parse(result.Text);

            if (json.ContainsKey("id"))
            {
                PrefsMan.snsMe.facebook_id = json["id"].Value;
            }
            if (json.ContainsKey("name"))
            {
                PrefsMan.snsMe.name = json["name"].Value;
            }
           
           
        }
        else
        {
            Instance.ErrorCode = 1;
        }
        isAPIEnd = true;

	}

    private void MyPictureCallback(FBResult result)
    {

        D.DTLog("MyPictureCallback_result.Text:" + result.Text);
        if (!string.IsNullOrEmpty(result.Text))
        {
            JSONNode json = JSON.Parse(result.Text);


            if (json.ContainsKey("data"))
            {
                if (json["data"].ContainsKey("url"))
                {
                    PrefsMan.snsMe.image_url = json["data"]["url"].Value;
                }
            }
        }
        else
        {
            Instance.ErrorCode = 1;
        }
        D.DTLog("PrefsMan.snsMe.facebook_id:" + PrefsMan.snsMe.facebook_id);
        D.DTLog("PrefsMan.snsMe.name:" + PrefsMan.snsMe.name);
        D.DTLog("PrefsMan.snsMe.image_url:" + PrefsMan.snsMe.image_url);
        isAPIEnd = true;
    }

    /// <summary>
    /// フレンドのｆｂの情報を取得する
    /// </summary>
    public void GetFriendsData()
    {
        if (Instance != null)
        {
            Instance.GetFriendsData_();
        }
    }

    private void GetFriendsData_()
    {
        Instance.IsEnd = false;
        Instance.ErrorCode = 0;

        // Reset so that no earlier index is left over when the friend list is rebuilt.
        friendIndex = -1;

        StartCoroutine("GetFriendsDataCore");

    }

    private IEnumerator GetFriendsDataCore()
    {
        isAPIEnd = false;

        FB.API("/v2.0/me/friends", HttpMethod.GET, MyFriendsCallback);

        while (!isAPIEnd)
        {
            yield return null;
        }
        // Each later stage runs only if every stage before it left ErrorCode at 0; the server call
        // happens after the pictures are fetched.
        if (Instance.ErrorCode == 0)
        {
            IEnumerator exec = GetFriendsPictureCore();
            while (exec.MoveNext())
            {
                yield return null;
            }
        }

        if (Instance.ErrorCode == 0)
        {
            ServerManager.Instance.FriendsStage();
            while (ServerManager.Instance.HttpRequestIsBusy())
            {
                yield return null;
            }
        }

        
        // ここに処理の終了を格納する
        Instance.IsEnd = true;

        D.DTLog("GetFriendsDataCore End!!");

    }

    /// <summary>
    /// Goes through every entry in PrefsMan.snsFriends, including entries stored before this fetch.
    /// After any failure the remaining friends are skipped, but i still advances. For example, with
    /// three friends, if the second request fails, the third is never requested.
    /// </summary>
    private IEnumerator GetFriendsPictureCore()
    {
        int i = 0;
        foreach (ServerData.Friend f in PrefsMan.snsFriends)
        {
            if (Instance.ErrorCode == 0)
            {
                isAPIEnd = false;
                friendIndex = i;
                FB.API("/v2.2/" + f.facebook_id + "/picture?redirect=0&width=100&height=100", HttpMethod.GET, FriendsPictureCallback);

                while (!isAPIEnd)
                {
                    yield return null;
                }
            }
            i++;
            

        }

    }

    /// <summary>
    /// Merges the reply into PrefsMan.snsFriends by facebook_id. A match gets its name updated; an
    /// entry with no match is appended. An entry with no id never matches, so it is appended with
    /// an empty facebook_id. Stored friends missing from the reply are kept.
    /// </summary>
    private void MyFriendsCallback(FBResult result)
	{
        D.DTLog("MyFriendsCallback_result.Text:" + result.Text);
        if (!string.IsNullOrEmpty(result.Text))
        {

            JSONNode json = JSON.Parse(result.Text);


            if (json.ContainsKey("data"))
            {
                JSONArray jsonDatas = json["data"].AsArray;

                for (int i = 0; i < jsonDatas.Count; i++)
                {
                    bool nameflag = false;
                    foreach (ServerData.Friend f in PrefsMan.snsFriends)
                    {
                        if (jsonDatas[i].ContainsKey("id"))
                        {
                            string id = jsonDatas[i]["id"].Value;

                            if (f.facebook_id == id)
                            {
                                //名前の更新
                                if (jsonDatas[i].ContainsKey("name"))
                                {
                                    f.name = jsonDatas[i]["name"].Value;
                                }


                                nameflag = true;
                                break;
                            }
                        }
                    }
                    if (!nameflag)
                    {
                        //サーバーに登録がないフレンドだったので新たに登録
                        ServerData.Friend newFriend = new ServerData.Friend();
                        if (jsonDatas[i].ContainsKey("id"))
                        {
                            newFriend.facebook_id = jsonDatas[i]["id"].Value;
                        }
                        if (jsonDatas[i].ContainsKey("name"))
                        {
                            newFriend.name = jsonDatas[i]["name"].Value;
                            
                        }

                        PrefsMan.snsFriends.Add(newFriend);

                    }

                }


            }

        }
        else
        {
            Instance.ErrorCode = 1;
        }
        isAPIEnd = true;

	}

    private void FriendsPictureCallback(FBResult result)
    {
        D.DTLog("FriendsPictureCallback_result.Text:" + result.Text);
        if (!string.IsNullOrEmpty(result.Text))
        {

            JSONNode json = JSON.Parse(result.Text);


            if (json.ContainsKey("data"))
            {
                if (json["data"].ContainsKey("url"))
                {
                    // Writes to the entry chosen by friendIndex, which GetFriendsPictureCore set
                    // before making the request.
                    PrefsMan.snsFriends[friendIndex].image_url = json["data"]["url"].Value;
                }

            }

        }
        else
        {
            Instance.ErrorCode = 1;
        }

        // Runs once per picture reply and goes over the whole list each time.
        foreach (ServerData.Friend f in PrefsMan.snsFriends)
        {
            D.DTLog("f.facebook_id:" + f.facebook_id);
            D.DTLog("f.name:" + f.name);
            D.DTLog("f.image_url:" + f.image_url);
        }

            isAPIEnd = true;

        
    }


    /// <summary>
    /// フレンドでないLogin中のフレンド招待画面
    /// </summary>

    public void InvitableFriends()
    {
        Instance.InvitableFriends_();
    }    
    private void InvitableFriends_()
    {
        Instance.IsEnd = false;
        Instance.ErrorCode = 0;

        StartCoroutine("InvitableFriendsCore");


    }

    private IEnumerator InvitableFriendsCore()
    {

        isAPIEnd = false;

        FacebookDelegate callback = InvitableFriendsCallback;
        // Sends an app request with only a message; the other arguments are left null or empty.
        // The callback only reads the reply text, so ErrorCode stays 0.
        FB.AppRequest(
            "招待されました！！",
            null,
            null,
            null,
            null,
            string.Empty,
            string.Empty,
            callback
        );

        while (!isAPIEnd)
        {
            yield return null;
        }

        // ここに処理の終了を格納する
        Instance.IsEnd = true;
    }



    private void InvitableFriendsCallback(FBResult result)
    {
        if (!string.IsNullOrEmpty(result.Text))
        {
            D.DTLog("InvitableFriendsCallback Response:" + result.Text);
        }
        isAPIEnd = true;
    }
    #region Event Functions.
    // Use this for initialization
    void Start()
    {
       
    }



    #endregion

    /// <summary>
    /// ログインしているかどうか
    /// </summary>
    public bool IsLogin {
        get {
            // Reads the SDK's state directly on every access; nothing is cached.
            return FB.IsLoggedIn;

        }
    }
}
