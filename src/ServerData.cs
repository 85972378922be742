/*
 * Defines the server endpoints as WebAPI records. Each record pairs a path and three flags with an
 * argument builder, which reads PrefsMan or this object's lists to build form fields, and a
 * parser, which writes the JSON reply back into PrefsMan. WebAPI only stores these; the field
 * building and parsing happen when its delegates are invoked. One static instance is created when
 * the type is first used and is reached through Instance. The nested Friend type is also used by
 * SNSManager for the player and for each friend.
 */
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;



public class ServerData
{
    public bool isDebug = false;
    public bool isDebugPush = false;


    /// <summary>
    /// One record per endpoint, all built in the constructor.
    /// </summary>
    public WebAPI webAPI_login;
    public WebAPI webAPI_sns;
    public WebAPI webAPI_save;
    public WebAPI webAPI_friends_stage;
    public WebAPI webAPI_heart_send;
    public WebAPI webAPI_heart_receive;


    public ServerData()
    {
        // The positional flags are, in order, isGetMethod, addUuidToken and isPlain. Login is the
        // only endpoint with isGetMethod true and addUuidToken false.
        webAPI_login = new WebAPI("/login/", true, false, false, Arg_login, Parse_login);
        // The sns and save replies go to ParseDefaultDebug, which changes no state.
        webAPI_sns = new WebAPI("/sns/", false, true, false, Arg_sns, ParseDefaultDebug);
        webAPI_save = new WebAPI("/save/", false, true, false, Arg_save, ParseDefaultDebug);
        webAPI_friends_stage = new WebAPI("/friends/stage/", false, true, false, Arg_friends_stage, Parse_friends_stage);
        webAPI_heart_send = new WebAPI("/heart/send/", false, true, false, Arg_heart_send, Parse_heart_send);
        webAPI_heart_receive = new WebAPI("/heart/receive/", false, true, false, Arg_heart_receive, Parse_heart_receive);
    }

    /// <summary>
    /// Built by the static initializer, so the constructor's delegates are bound to this one
    /// object.
    /// </summary>
    private static ServerData instance = new ServerData();
    public static int noLoginHammerPk = 0;

    /// <summary>
    /// インスタンスを取得する
    /// </summary>
    public static ServerData Instance
    {
        get
        {
            return instance;
        }
    }



    #region Write Members.
    public string token = string.Empty;

    public List<String> bombSenders = new List<String>();
    public  Dictionary<int,int> hammerInfluence = new Dictionary<int, int>();   //key=hammerPk,value=ダウンロードしてきたアイテムの数を格納


    /// <summary>
    /// srv.accessのAUTO_LOGINのイベントが有効か
    /// </summary>
    public bool isLoginStart = true;
    #endregion

    #region Read Members.
    public class MembersApnsRegist
    {
        public string apns_register_id = string.Empty;
    }
    public MembersApnsRegist apns_regist = new MembersApnsRegist();

    #endregion

    #region Read Members.
    public class MembersGcmRegist
    {
        public string gcm_register_id = string.Empty;
    }
    public MembersGcmRegist gcm_regist = new MembersGcmRegist();

    #endregion

    

    /// <summary>
    /// Builds a single field from the stored APNs register id; the GCM builder below does the same
    /// with the GCM id.
    /// </summary>
    NameValueCollection Arg_members_apns_regist()
    {
        NameValueCollection postData = new NameValueCollection();
        postData.Add("apns_register_id", apns_regist.apns_register_id);
        return postData;
    }
    NameValueCollection Arg_members_gcm_regist()
    {
        NameValueCollection postData = new NameValueCollection();
        postData.Add("gcm_register_id", gcm_regist.gcm_register_id);
        return postData;
    }

    void ParseDefaultDebug(JSONNode json)
    {
        D.DTLog("json:" + json.ToString());
    }
    void ParseDefault(JSONNode json)
    {
    }
    /// <summary>
    /// Returns an empty collection, for endpoints that send no fields.
    /// </summary>
    NameValueCollection ArgumentDefault()
    {
        NameValueCollection postData = new NameValueCollection();
        return postData;
    }


    #region For Login.
    NameValueCollection Arg_login()
    {
        NameValueCollection postData = new NameValueCollection();
        D.DTLog("PrefsMan.GetUUID():"+PrefsMan.GetUUID());
        // PrefsMan.GetUUID is called twice here, once for the debug output and once for the field.
        postData.Add("uuid", PrefsMan.GetUUID());
        return postData;
    }
    /// <summary>
    /// Sets isLoginOK only when _sys.result is exactly 1. A missing key or any other value, such as
    /// {"_sys":{"result":0}}, leaves it unchanged; it is never set back to false.
    /// </summary>
    void Parse_login(JSONNode json)
    {
        if (json.ContainsKey("_sys"))
        {
            if (json["_sys"].ContainsKey("result"))
            {
                int result = json["_sys"]["result"].AsInt;

                if (result == 1)
                {
                    PrefsMan.isLoginOK = true;
                }
            }
        }


    }
    #endregion

    /// <summary>
    /// Used both for the player and for each friend. New objects start with empty strings, zero
    /// counts, false flags and a DateTime of zero ticks.
    /// </summary>
    public class Friend
    {
        public int clear_stage = 0;
        public bool is_heart_send = false;
        public int receive_heart_count = 0;

        public string facebook_id = string.Empty;
        public string twitter_id = string.Empty;
        public string name = string.Empty;
        public string image_url = string.Empty;

        public bool is_clear = false;
        public DateTime recieveHeartDateTime = new DateTime(0);



    }

    /// <summary>
    /// Sends the player's id from PrefsMan.snsMe, not from the SNSMe field below.
    /// </summary>
    NameValueCollection Arg_sns()
    {
        NameValueCollection postData = new NameValueCollection();
        postData.Add("facebook_id", PrefsMan.snsMe.facebook_id);
        return postData;
    }

    /// <summary>
    /// セーブ用
    /// </summary>
    /// <returns></returns>
    NameValueCollection Arg_save()
    {
        // Building the arguments changes PrefsMan: the pending logs are joined into the action*
        // fields and ClearLogs is then called. Each call therefore changes stored state, so it
        // should be made once per request.
        NameValueCollection postData = new NameValueCollection();

        // Pending data is added to the action* fields and then cleared, so the save sends it once
        // only; new play recorded after this accumulates for the next save.
        PrefsMan.actionStageData = PrefsMan.JoinLog(PrefsMan.actionStageData, PrefsMan.stageData);
        PrefsMan.actionPurchaseData = PrefsMan.JoinLog(PrefsMan.actionPurchaseData, PrefsMan.purchaseData);
        PrefsMan.actionGoldGetData = PrefsMan.JoinLog(PrefsMan.actionGoldGetData, PrefsMan.goldGetData);

        // Only the action* copies hold this data now; what a failed request left in them is kept,
        // and the new data goes after it.
        PrefsMan.actionHeartBuyData = PrefsMan.JoinLog(PrefsMan.actionHeartBuyData, PrefsMan.heartBuyData);
       

        D.DTLog("PrefsMan.stageData:" + PrefsMan.stageData);
        D.DTLog("PrefsMan.purchaseData:" + PrefsMan.purchaseData);
        D.DTLog("PrefsMan.goldGetData:" + PrefsMan.goldGetData);

        D.DTLog("PrefsMan.actionStageData:" + PrefsMan.actionStageData);
        D.DTLog("PrefsMan.actionPurchaseData:" + PrefsMan.actionPurchaseData);
        D.DTLog("PrefsMan.actionGoldGetData:" + PrefsMan.actionGoldGetData);
        
        // Runs after all four JoinLog calls and the debug output, so the action* values are
        // complete before it runs.
        PrefsMan.ClearLogs();


        // Empty logs are left out of the post, but clear is always sent. For example, if only
        // stage data is present, the fields are stage and clear=0 or 1.
        if (!string.IsNullOrEmpty(PrefsMan.actionStageData))
        {
            postData.Add("stage", PrefsMan.actionStageData);
        }
        if (!string.IsNullOrEmpty(PrefsMan.actionPurchaseData))
        {
            postData.Add("purchase", PrefsMan.actionPurchaseData);
        }
        if (!string.IsNullOrEmpty(PrefsMan.actionGoldGetData))
        {
            postData.Add("gold", PrefsMan.actionGoldGetData);
        }

        if (!string.IsNullOrEmpty(PrefsMan.actionHeartBuyData))
        {
            postData.Add("heart", PrefsMan.actionHeartBuyData);
        }


        if (PrefsMan.isClear)
        {
            postData.Add("clear", "1");
        }
        else
        {
            postData.Add("clear", "0");
        }

        

        return postData;
    }

    /// <summary>
    /// heart送信
    /// </summary>
    /// <returns></returns>
    NameValueCollection Arg_heart_send()
    {
        // With no target id stored, the heart goes to every friend in SNSFriends that has a
        // non-empty id, joined with commas; for ids "a", "" and "b" this gives "a,b". If there are
        // no ids, receive_facebook_id is left out.
        NameValueCollection postData = new NameValueCollection();
        postData.Add("send_facebook_id",PrefsMan.snsMe.facebook_id);
        if (string.IsNullOrEmpty(PrefsMan.heartReceiveFacebookID))
        {
            string fids = string.Empty;
            foreach (ServerData.Friend f in SNSFriends)
            {
                if (!string.IsNullOrEmpty(f.facebook_id))
                {
                    if (string.IsNullOrEmpty(fids))
                    {
                        fids = f.facebook_id;
                    }
                    else 
                    {
                        fids = fids + "," + f.facebook_id;

                    }
                }

            }


            if (!string.IsNullOrEmpty(fids))
            {
                postData.Add("receive_facebook_id", fids);
            }
        }
        else 
        {
            postData.Add("receive_facebook_id", PrefsMan.heartReceiveFacebookID);
            
        }

        return postData;
    }
    /// <summary>
    /// Clears the target after any reply, so the next send goes to all friends again unless a new
    /// target is set.
    /// </summary>
    void Parse_heart_send(JSONNode json)
    {
        PrefsMan.heartReceiveFacebookID = string.Empty;
    }

    /// <summary>
    /// The stored sender id goes in send_facebook_id, and the player is the receiver.
    /// </summary>
    NameValueCollection Arg_heart_receive()
    {
        NameValueCollection postData = new NameValueCollection();
        postData.Add("send_facebook_id", PrefsMan.heartSendFacebookID);
        postData.Add("receive_facebook_id", PrefsMan.snsMe.facebook_id);
        return postData;
    }
    /// <summary>
    /// Updates the player's count, then sets is_heart_send to false only on the first friend in
    /// SNSFriends whose id equals the sender, and clears the sender id afterwards.
    /// </summary>
    void Parse_heart_receive(JSONNode json)
    {
        if (json.ContainsKey("receive_heart_count"))
        {
            PrefsMan.snsMe.receive_heart_count = json["receive_heart_count"].AsInt;
        }


        foreach (ServerData.Friend f in SNSFriends)
        {
            if (PrefsMan.heartSendFacebookID == f.facebook_id)
            {
                f.is_heart_send = false;
                break;
            }
        }
        PrefsMan.heartSendFacebookID = string.Empty;
    }

    #region For Save And Login..
    /// <summary>
    /// SNSMe is kept on this object, while the argument builders and parsers read and write
    /// PrefsMan.snsMe instead.
    /// </summary>
    public ServerData.Friend SNSMe = new ServerData.Friend();

    /// <summary>
    /// Connect時に送るFriends達
    /// </summary>
    public List<ServerData.Friend> SNSFriends = new List<Friend>(); 

    public List<ServerData.Friend> InvitableFriends = new List<Friend>();


    
    /// <summary>
    /// フレンドの数管理とフレンドのステージクリア管理
    /// </summary>
    /// <returns></returns>
    NameValueCollection Arg_friends_stage()
    {
        // Builds the same comma-joined id list as Arg_heart_send, skipping empty ids. When there
        // are no ids, the facebook_id field is left out.
        NameValueCollection postData = new NameValueCollection();
        string fids = string.Empty;
        foreach (ServerData.Friend f in SNSFriends)
        {
            if (!string.IsNullOrEmpty(f.facebook_id))
            {
                if (string.IsNullOrEmpty(fids))
                {
                    fids = f.facebook_id;
                }
                else
                {
                    fids = fids + "," + f.facebook_id;
                    
                }
            }

        }


        if (!string.IsNullOrEmpty(fids))
        {
            postData.Add("facebook_id", fids);
        }
       
        return postData;
    }
    
    /// <summary>
    /// サーバーから貰った情報をキャッシュデータに格納する
    /// </summary>
    /// <param name="json"></param>
    void Parse_friends_stage(JSONNode json)
    {

        // Copies the player's stage, heart count and is_clear from the top level. Any non-zero
        // is_clear counts as cleared; for example, 2 gives true.
        if (json.ContainsKey("my_clear_stage"))
        {
            PrefsMan.snsMe.clear_stage = json["my_clear_stage"].AsInt;

        }
        if (json.ContainsKey("receive_heart_count"))
        {
            PrefsMan.snsMe.receive_heart_count = json["receive_heart_count"].AsInt;

        }

        
        int clear_int = 0;
        

        //クリアしたかどうか
        if (json.ContainsKey("is_clear"))
        {
            clear_int = json["is_clear"].AsInt;

            if (clear_int == 0)
            {
                PrefsMan.snsMe.is_clear = false;
            }
            else
            {
                PrefsMan.snsMe.is_clear = true;
            }


        }
        clear_int = 0;

        

        D.DTLog("PrefsMan.snsMe.is_clear:" + PrefsMan.snsMe.is_clear);



     

        // Matches each friend_stage entry to PrefsMan.snsFriends by id. This parser updates
        // PrefsMan.snsFriends, not the SNSFriends list that Arg_friends_stage reads. Entries with
        // no matching friend are ignored, and friends missing from the reply keep their old
        // values.
        if (json.ContainsKey("friend_stage"))
        {
            JSONArray jsonlist = json["friend_stage"].AsArray;

            //クリアデータの格納
            for (int i = 0; i < jsonlist.Count; i++)
            {
                foreach (ServerData.Friend f in PrefsMan.snsFriends)
                {
                    //facebook_id is_heart_send clear_stage

                    if (jsonlist[i].ContainsKey("facebook_id"))
                    {
                        // Relies on SimpleJSON's implicit conversion of a node to its string
                        // value.
                        string f_id = jsonlist[i]["facebook_id"];

                        if (f_id == f.facebook_id)
                        {
                            if (jsonlist[i].ContainsKey("clear_stage"))
                            {
                                f.clear_stage = jsonlist[i]["clear_stage"].AsInt;
                            }
                            
                            if (jsonlist[i].ContainsKey("is_heart_send"))
                            {
                                
                                f.is_heart_send = jsonlist[i]["is_heart_send"].AsBool;

                            }

                            if (jsonlist[i].ContainsKey("is_clear"))
                            {
                                clear_int = jsonlist[i]["is_clear"].AsInt;

                                if (clear_int == 0)
                                {
                                    f.is_clear = false;
                                }
                                else
                                {

                                    f.is_clear = true;
                                }
                                clear_int = 0;

                                D.DTLog("f.is_clear:" + f.is_clear);
                            }

                            
                            // Only the first friend with a matching id is updated.
                            break;
                        }

                    }


                }


                
            }

            
        }

       
        
    }
    




    #endregion

    /// <summary>
    /// A plain holder. The parser is wrapped in a new delegate of the same type, while the argument
    /// builder is stored as it was passed.
    /// </summary>
    public class WebAPI
    {
        public WebAPI(string endpoint,bool isGetMethod,bool addUuidToken,bool isPlain, ArgumentDelegate argumentDelegate, JsonPaserDelegate parserDelegate)
        {
            this.endpoint = endpoint;
            this.isGetMethod = isGetMethod;

            this.addUuidToken = addUuidToken;
            this.isPlain = isPlain;
            this.parserDelegate = new JsonPaserDelegate(parserDelegate);
            this.argumentDelegate = argumentDelegate;
        }

        public string endpoint;
        public bool isGetMethod;
        public bool addUuidToken;
        public bool isPlain;
        public JsonPaserDelegate parserDelegate;
        public ArgumentDelegate argumentDelegate;
    }

    /// <summary>
    /// Returns the form fields for one request; the parser delegate below receives the parsed
    /// reply.
    /// </summary>
    public delegate NameValueCollection ArgumentDelegate();

    public delegate void JsonPaserDelegate(JSONNode json);
}
