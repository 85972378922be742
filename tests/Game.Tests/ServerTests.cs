/*
 * Runs a local GameServer on a free port and drives the client's ServerManager, HttpRequestManager
 * and SNSManager against it. The constructor starts the server and loads the data. It then points
 * the request manager at the server before creating it, and clears the login and Facebook state,
 * so each test begins logged out with no Facebook ID or friends. Wait steps the engine until the
 * pending request is done, and Become swaps the device's player. Dispose stops the server.
 */
using System;
using System.Reflection;
using UnityEngine;
using Xunit;

public class ServerTests : EngineTest
{
	/// <summary>
	/// xUnit makes a new class instance for each test, so every test gets its own server on its own
	/// port.
	/// </summary>
	readonly GameServer mServer = new GameServer();

	public ServerTests()
	{
		int port = FreePort();
		mServer.Start(port);
		LoadData();
		// The host is set before the manager is made, and holds.
		HttpRequestManager.SetHostServer("127.0.0.1:" + port);
		HttpRequestManager.CreateInstance();
		ServerManager.CreateInstance();
		PrefsMan.isLoginOK = false;
		PrefsMan.snsMe.facebook_id = string.Empty;
		PrefsMan.snsFriends.Clear();
	}

	public override void Dispose()
	{
		mServer.Stop();
		base.Dispose();
	}

	static void Wait()
	{
		// The assert fails the test if the request is still busy when RunUntil reaches its limit
		// of 300.
		Assert.True(EngineRunner.RunUntil(() => !ServerManager.Instance.HttpRequestIsBusy(), 300));
	}

	// Switches the player on this device: another uuid, another Facebook account.
	static void Become(string uuid, string facebook_id, params string[] friends)
	{
		// The login flag and the friend list are reset as well, so nothing from the previous
		// player carries over to the next request.
		PrefsMan.SaveUUID(uuid);
		PrefsMan.isLoginOK = false;
		PrefsMan.snsMe.facebook_id = facebook_id;
		PrefsMan.snsFriends.Clear();
		foreach (string f in friends)
		{
			PrefsMan.snsFriends.Add(new ServerData.Friend { facebook_id = f });
		}
	}

	[Fact]
	public void ARequestDecodesBackAndATamperedOneIsRefused()
	{
		// EncodeUrl and DecodeUrl are private statics, so they are reached by reflection.
		MethodInfo encode = typeof(HttpRequester).GetMethod("EncodeUrl", BindingFlags.Static | BindingFlags.NonPublic);
		MethodInfo decode = typeof(HttpRequester).GetMethod("DecodeUrl", BindingFlags.Static | BindingFlags.NonPublic);
		// The leading null is the key slot: EncodeUrl fills args[0], which is read back after the
		// call.
		object[] args = { null, "POST", "http://" + HttpRequestManager.GetHostServer() + "/save/", "stage=3%3A0%3A2&clear=0" };
		string dat = (string)encode.Invoke(null, args);
		string key = (string)args[0];
		Assert.Equal(49, key.Length);
		// With the same key, method and path, the body decodes back unchanged. The server's Decode
		// also unescapes the form values, so the stage comes out as "3:0:2".
		Assert.Equal("stage=3%3A0%3A2&clear=0", decode.Invoke(null, new object[] { key, "POST", "/save/", dat }));
		Assert.Equal("3:0:2", GameServer.Decode("POST", "/save/", key, dat)["stage"]);

		// The method is part of the check, so the same data sent as GET is refused. Data encoded
		// for another body is also refused under the first key.
		Assert.Throws<UnauthorizedAccessException>(() => GameServer.Decode("GET", "/save/", key, dat));
		string other = (string)encode.Invoke(null, new object[] { null, "POST", "http://" + HttpRequestManager.GetHostServer() + "/save/", "stage=3%3A0%3A3&clear=0" });
		Assert.Throws<UnauthorizedAccessException>(() => GameServer.Decode("POST", "/save/", key, other));
	}

	[Fact]
	public void LoginSavesOnceAndLaterSavesWaitForTheInterval()
	{
		// Login sets isLoginOK and a UUID, and pushes nextServerTime more than 59 minutes ahead.
		ServerManager.Instance.Login();
		Wait();
		Assert.True(PrefsMan.isLoginOK);
		Assert.NotEqual(string.Empty, PrefsMan.GetUUID());
		Assert.True(PrefsMan.nextServerTime > DateTime.Now.AddMinutes(59));

		PrefsMan.nowStageId = 1;
		PrefsMan.stageStar = 2;
		// Starting and clearing a stage adds to the stage log. Because nextServerTime is still in
		// the future, no save goes out and the log stays in stageData.
		ServerManager.Instance.GamesStart();
		ServerManager.Instance.GamesClear();
		Wait();
		// Held back: the log waits for the next save.
		Assert.Equal("2:1,1,1,1,1,1,1,1,3:1:2", PrefsMan.stageData);

		// Moving nextServerTime into the past lets Save go out; once it succeeds, both stageData
		// and the sent actionStageData are empty.
		PrefsMan.nextServerTime = DateTime.Now.AddMinutes(-1);
		ServerManager.Instance.Save();
		Wait();
		Assert.Equal(string.Empty, PrefsMan.stageData);
		Assert.Equal(string.Empty, PrefsMan.actionStageData);
		// The saved clear then comes back from the server as the player's own clear_stage.
		ServerManager.Instance.FriendsStage();
		Wait();
		Assert.Equal(2, PrefsMan.snsMe.clear_stage);
	}

	[Fact]
	public void FriendsSeeEachOtherAndAHeartGoesFromOneToTheOther()
	{
		// Player A links fb-a with fb-b as a friend and saves a clear, so the server holds A's
		// progress before B asks for it.
		Become("uuid-a", "fb-a", "fb-b");
		ServerManager.Instance.SNSConnect();
		Wait();
		PrefsMan.stageData = "3:0:3";
		PrefsMan.nextServerTime = DateTime.Now.AddMinutes(-1);
		ServerManager.Instance.Save();
		Wait();
		Become("uuid-b", "fb-b", "fb-a");
		ServerManager.Instance.SNSConnect();
		Wait();
		ServerManager.Instance.FriendsStage();
		Wait();
		// B sees A's clear_stage as 1, and B's own is 0 because B has saved nothing.
		Assert.Equal(1, PrefsMan.snsFriends[0].clear_stage);
		Assert.Equal(0, PrefsMan.snsMe.clear_stage);

		// An empty HttpErrorString after the send means the server took the heart.
		ServerManager.Instance.HeartSend("fb-a");
		Wait();
		Assert.Equal(string.Empty, ServerManager.Instance.HttpErrorString);

		Become("uuid-a", "fb-a", "fb-b");
		ServerManager.Instance.FriendsStage();
		Wait();
		// Back as A, FriendsStage shows one heart waiting and marks fb-b as a sender; HeartReceive
		// takes it and clears both.
		Assert.Equal(1, PrefsMan.snsMe.receive_heart_count);
		Assert.True(PrefsMan.snsFriends[0].is_heart_send);
		ServerManager.Instance.HeartReceive("fb-b");
		Wait();
		Assert.Equal(0, PrefsMan.snsMe.receive_heart_count);
		Assert.False(PrefsMan.snsFriends[0].is_heart_send);
	}

	[Fact]
	public void FailuresGiveTheirErrorStrings()
	{
		// A reply whose result is not 1: the raw reply is the error.
		Become("uuid-c", string.Empty);
		// With no Facebook ID the link fails, and the server's reply contains NoFacebookID.
		ServerManager.Instance.SNSConnect();
		Wait();
		Assert.Contains("NoFacebookID", ServerManager.Instance.HttpErrorString);
		Assert.False(ServerManager.Instance.HttpRequestIsSucceed());
		// Logged in now: a save and a link after a failure still go out.
		PrefsMan.stageData = "3:0:3";
		// Save still goes out after the failed link: the stage log is emptied.
		PrefsMan.nextServerTime = DateTime.Now.AddMinutes(-1);
		ServerManager.Instance.Save();
		Wait();
		Assert.Equal(string.Empty, PrefsMan.stageData);
		ServerManager.Instance.SNSConnect();
		Wait();
		PrefsMan.snsMe.facebook_id = "fb-c";
		// Once a Facebook ID is set the link succeeds, and the earlier error no longer shows in
		// HttpErrorString.
		ServerManager.Instance.SNSConnect();
		Wait();
		Assert.Equal(string.Empty, ServerManager.Instance.HttpErrorString);

		// From here on, requests cannot reach the server.
		mServer.Stop();
		// A heart that does not reach the server can be sent again.
		PrefsMan.snsFriends.Add(new ServerData.Friend { facebook_id = "fb-d" });
		ServerManager.Instance.HeartSend("fb-d");
		Wait();
		// After the failed send, the friend's recieveHeartDateTime passes the HeartSendLimitSec
		// check.
		Assert.True(MathUtil.IsOverCurrentSec(PrefsMan.snsFriends[0].recieveHeartDateTime, DataMan.GetF(EId.HeartSendLimitSec)));
		PrefsMan.isLoginOK = false;
		ServerManager.Instance.Login();
		Wait();
		// A login that cannot reach the server reports "SERVER_ERROR".
		Assert.Equal("SERVER_ERROR", ServerManager.Instance.HttpErrorString);
	}

	[Fact]
	public void FacebookLoginConnectsAndFillsTheFriends()
	{
		Become("uuid-f", string.Empty);
		// RunUntil waits up to 10 for SNSManager's own setup to end before Login is called.
		SNSManager.Create();
		Assert.True(EngineRunner.RunUntil(() => SNSManager.Instance.IsEnd, 10));
		SNSManager.Instance.Login();
		Assert.True(EngineRunner.RunUntil(() => SNSManager.Instance.IsEnd, 300));
		// Facebook login fills snsMe.facebook_id, and the game-server link made with it leaves no
		// error.
		Assert.True(FB.IsLoggedIn);
		Assert.Equal("100001", PrefsMan.snsMe.facebook_id);
		Assert.Equal(string.Empty, ServerManager.Instance.HttpErrorString);

		SNSManager.Instance.GetMyData();
		Assert.True(EngineRunner.RunUntil(() => SNSManager.Instance.IsEnd, 300));
		Assert.Equal("Player", PrefsMan.snsMe.name);
		Assert.StartsWith("file://", PrefsMan.snsMe.image_url);
		SNSManager.Instance.GetFriendsData();
		Assert.True(EngineRunner.RunUntil(() => SNSManager.Instance.IsEnd, 300));
		Assert.Equal(0, SNSManager.Instance.ErrorCode);
		Assert.Equal(new[] { "100002", "100003" }, PrefsMan.snsFriends.ConvertAll(f => f.facebook_id).ToArray());
		Assert.Equal("Friend One", PrefsMan.snsFriends[0].name);
		Assert.Equal(string.Empty, ServerManager.Instance.HttpErrorString);

		// Logout is checked without waiting: the Facebook login and the friend list are cleared at
		// once.
		SNSManager.Instance.Logout();
		Assert.False(FB.IsLoggedIn);
		Assert.Empty(PrefsMan.snsFriends);
	}
}
