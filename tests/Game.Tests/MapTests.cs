/*
 * Runs the whole game through boot, the title and the world map using taps, button presses and
 * frame steps, then checks saved state in PrefsMan and Params. The flows are login and saves,
 * friends' cards, map scrolling, and hearts bought, refilled over time or sent between Facebook
 * friends. They also cover barriers opened by stars, the one-time ending, the daily login bonus,
 * settings kept across a restart, video ads and the back key. Most steps press a button, then wait
 * with Until for the state that press should lead to.
 */
using System;
using UnityEngine;
using Xunit;

// Boot and the world map, as Main and SelectStage run them.
public class MapTests : GameTest
{
	// Back on the map after a stage, as the player comes back: the map leaves its overlay behind.
	static void BackToMap()
	{
		// The map's UI is destroyed before the mode change, so SelectStage builds it anew. The
		// wait also outlasts the fade.
		UIWorld.DestroyAll();
		EngineRunner.Frame();
		Main.ChangeMode(Mode.SelectStage);
		Until(() => IsOpen("UIWorld") && Main.GetMode() == Mode.SelectStage && !FadeManager.IsExec());
	}

	[Fact]
	public void BootLogsInAndWaitsAtTheTitleForATap()
	{
		// Boot is done once the map mode is reached and no server request is still running.
		Until(() => Main.GetMode() == Mode.SelectStage && !ServerManager.Instance.HttpRequestIsBusy());
		Assert.True(PrefsMan.isLoginOK);
		// The login left at least one save on the server under this device's UUID.
		Assert.NotEmpty(mServer.SavesOf(PrefsMan.GetUUID()));
		Assert.True(IsOpen("UIPartsGold") && IsOpen("UIPartsLife"));
		// With no input, the title is still showing after 120 frames.
		EngineRunner.Run(120);
		Assert.True(UITitle.IsExec());
		Tap(320f, 568f);
		Until(() => !UITitle.IsExec());
	}

	// The picture a friend's card shows, as the card's movie has it.
	static Texture Face()
	{
		// Looks up the card's bitmap by name in LWF's shared texture cache. Face is null until a
		// texture is cached under that name.
		LWF.UnityRenderer.TextureCache cache = LWF.UnityRenderer.ResourceCache.SharedInstance().textureCache;
		string name = "window_11_2/UI/window_11_2/bitmap_icon_user_pic_2_l";
		return cache.ContainsKey(name) ? cache[name].Entity().material.mainTexture : null;
	}

	[Fact]
	public void AFriendsCardShowsThatFriendsFaceOrNone()
	{
		BootToMap();
		PressUntil("window_8", "ins_btn_close", () => !IsOpen("UIWindow8"));
		// The friend's image_url is a file URI to a picture next to the test binaries.
		string picture = new Uri(System.IO.Path.Combine(AppContext.BaseDirectory, "Facebook", "picture.png")).AbsoluteUri;
		UIWindow112.Create(new ServerData.Friend { facebook_id = "1", image_url = picture });
		Until(() => Face() != null);
		PressUntil("window_11_2", "ins_btn_close", () => !UIWindow112.IsExec());
		// A friend with no picture after it: the card's own picture, not the friend before.
		UIWindow112.Create(new ServerData.Friend { facebook_id = "2" });
		// Waiting until the close button takes a press ensures the second card is built before its
		// picture is read.
		Until(() => LWFObject.PressButton("UI/window_11_2/window_11_2", "ins_btn_close_rect"));
		Assert.Null(Face());
	}

	[Fact]
	public void TheMapShowsTheStagesBarriersAndAvatarAndADragScrollsItWithinItsBounds()
	{
		BootToMap();
		PressUntil("window_8", "ins_btn_close", () => !IsOpen("UIWindow8"));
		// Three stage buttons and two barrier buttons are live on the map.
		Assert.Equal(3, Array.FindAll(EngineRunner.LiveObjects(), o => o.GetComponent<UIBtnStage>() != null).Length);
		Assert.Equal(2, Array.FindAll(EngineRunner.LiveObjects(), o => o.GetComponent<UIBtnBarrier>() != null).Length);
		Assert.True(IsOpen("BtnUserPic") && SelectStageBG.IsVisible());
		float start = Const.mainCamera.transform.position.y;
		// Five upward drags from y 200 to 1000 carry the view further than the map reaches.
		for (int i = 0; i < 5; i++)
		{
			Press(320f, 200f);
			EngineRunner.Frame();
			for (int y = 200; y <= 1000; y += 100)
			{
				Input.mousePosition = new Vector3(320f, y, 0f);
				EngineRunner.Frame();
			}
			Release();
			EngineRunner.Run(30);
		}
		// Dragged on past the map's end, the view stays at its edge.
		float edge = Const.mainCamera.transform.position.y;
		// With precision 0 the values are rounded to whole units before comparing, so the view
		// must have moved.
		Assert.NotEqual(start, edge, 0);
		EngineRunner.Run(60);
		// Sixty more frames leave the view at the edge to one decimal place.
		Assert.Equal(edge, Const.mainCamera.transform.position.y, 1);
	}

	[Fact]
	public void AStageStartsWithAHeartLeftElseHeartsAreBoughtForGold()
	{
		BootToMap();
		// With no hearts and no gold, Play opens the heart window.
		PrefsMan.heartNum = 0;
		PrefsMan.gold = 0;
		PressUntil("window_8", "ins_btn_play", () => IsOpen("UIWindow71"));
		// Short of gold: the shop, which is not paid.
		PressUntil("window_7_1", "ins_btn_life_recovery", UIShop.IsExec);
		PressUntil("shop", "ins_btn_close", () => !UIShop.IsExec());
		PrefsMan.gold = 100;
		// With 100 gold the recovery refills to five hearts and spends all of it.
		PressUntil("window_7_1", "ins_btn_life_recovery", () => PrefsMan.heartNum == 5);
		Assert.Equal(0, PrefsMan.gold);
		// Closing the refill window starts the stage.
		PressUntil("window_7_2", "ins_btn_close", () => Main.GetMode() == Mode.Game);
	}

	[Fact]
	public void EnoughStarsBreakABarrierAndTheEndBarrierBringsTheEndingOnceForGood()
	{
		BootToMap();
		// Two stars are short of the barrier's four.
		Params.stage[0].stageStar = 1;
		Params.stage[1].stageStar = 1;
		PrefsMan.nowStageId = 1;
		BackToMap();
		// With too few stars, the barrier's arrow opens a dialog and the barrier stays shut.
		PressUntil("btn_barrier", "ins_btn_arrow", () => IsOpen("UIWindowDialog"));
		PressUntil("window_9_1", "ins_btn_close", () => !IsOpen("UIWindowDialog"));
		Assert.False(Params.barrier["barrier1"].barrierOpen);

		// 1 + 3 stars make four, so on return the barrier window opens without a tap.
		Params.stage[1].stageStar = 3;
		BackToMap();
		PressUntil("window_9_2", "ins_btn_close", () => Params.barrier["barrier1"].barrierOpen);
		// Opening the barrier moves openAreaTop on to area 2.
		Until(() => PrefsMan.openAreaTop == 2);

		// 1 + 3 + 2 stars with stage index 2 current bring up the ending on return.
		Params.stage[2].stageStar = 2;
		PrefsMan.nowStageId = 2;
		BackToMap();
		Until(UIEnding.IsExec);
		Until(() => !UIEnding.IsExec() && !FadeManager.IsExec());
		Assert.True(PrefsMan.isClear && Params.endingBarrier.barrierOpen);

		// The next start keeps both broken: no star dialog, no second ending, the ending's button.
		Reboot();
		// Taps every frame until the title goes away.
		Until(() => { Tap(320f, 568f); return !UITitle.IsExec(); });
		Until(() => IsOpen("UIWorld") && !FadeManager.IsExec());
		EngineRunner.Run(120);
		Assert.False(IsOpen("UIWindowDialog") || IsOpen("UIEnding"));
		Assert.True(Params.barrier["barrier1"].barrierOpen);
		PressUntil("btn_ending", "ins_btn_ending", () => IsOpen("UIEnding"));
	}

	[Fact]
	public void TheLoginBonusPaysGoldOnceADay()
	{
		BootToMap();
		// The first visit of the day pays the login bonus.
		Until(() => PrefsMan.gold > 0);
		int gold = PrefsMan.gold;
		BackToMap();
		// A second visit the same day opens no bonus slot and pays nothing.
		EngineRunner.Run(60);
		Assert.False(IsOpen("LoginBonusSlot"));
		Assert.Equal(gold, PrefsMan.gold);
	}

	[Fact]
	public void HeartsComeBackOverTimeUpToTheCap()
	{
		BootToMap();
		// Using three of five hearts leaves two.
		PrefsMan.UseHeart(3);
		Assert.Equal(2, PrefsMan.heartNum);
		// Sixty-one minutes on adds two hearts. Five hours on stops at the cap of five.
		TimeMan.SetServerTime(DateTime.Now.AddMinutes(61));
		EngineRunner.Run(10);
		Assert.Equal(4, PrefsMan.heartNum);
		TimeMan.SetServerTime(DateTime.Now.AddHours(5));
		EngineRunner.Run(10);
		Assert.Equal(5, PrefsMan.heartNum);
	}

	static void ServerDone()
	{
		// Waits out any HTTP request the server manager has in flight.
		Until(() => !ServerManager.Instance.HttpRequestIsBusy());
	}

	[Fact]
	public void FacebookBringsFriendsOntoTheMapAndHeartsGoBetweenThem()
	{
		// A friend of the stand-in's user, 100002, has cleared the first area and sent a heart.
		Until(() => Main.GetMode() == Mode.SelectStage);
		ServerDone();
		// The player's UUID is put aside while the game signs in as the friend under another UUID
		// and Facebook id.
		string me = PrefsMan.GetUUID();
		PrefsMan.SaveUUID("uuid-friend");
		PrefsMan.isLoginOK = false;
		PrefsMan.snsMe.facebook_id = "100002";
		ServerManager.Instance.SNSConnect();
		ServerDone();
		PrefsMan.stageData = "3:0:3";
		PrefsMan.nextServerTime = DateTime.Now.AddMinutes(-1);
		ServerManager.Instance.Save();
		ServerDone();
		// The friend sends one heart to 100001, which the player later receives.
		ServerManager.Instance.HeartSend("100001");
		ServerDone();
		// The player's own UUID is restored, logged out and with no Facebook id, so BootToMap
		// signs in as the player.
		PrefsMan.SaveUUID(me);
		PrefsMan.isLoginOK = false;
		PrefsMan.snsMe.facebook_id = string.Empty;

		BootToMap();
		PressUntil("window_8", "ins_btn_close", () => !IsOpen("UIWindow8"));
		PressUntil("world_1", "ins_btn_facebook_connect_off", () => IsOpen("UIWindow131"));
		PressUntil("window_13_1", "ins_btn_login", () => !IsOpen("UIWindow131"));
		// Three per-stage friend lists, with the friend in the second.
		Until(() => GameResource.clearStageFriendList.Count == 3 && GameResource.clearStageFriendList[1].Count == 1);
		Assert.Equal("Player", PrefsMan.snsMe.name);
		Assert.Equal(1, PrefsMan.snsMe.receive_heart_count);

		// The friend's heart, taken at stage 2.
		PrefsMan.heartNum = 4;
		PressUntil("btn_friend_pic", "ins_btn_life", () => PrefsMan.heartNum == 5);
		ServerDone();
		// Taking the heart uses up the received count.
		Assert.Equal(0, PrefsMan.snsMe.receive_heart_count);

		// Hearts to every friend, then not again within the day.
		PressUntil("btn_user_pic", "ins_btn_user_pic", () => IsOpen("UIWindow111"));
		// Sending to every friend stamps heartSendDateTime with today.
		PressUntil("window_11_1", "ins_btn_sent_life", () => PrefsMan.heartSendDateTime.Date == DateTime.Now.Date);
		ServerDone();
		EngineRunner.Run(5);
		// The same day, the send button takes no press.
		Assert.False(LWFObject.PressButton("UI/window_11_1/window_11_1", "ins_btn_sent_life_rect"));
		// Two days back, the limit no longer applies. The window is then closed.
		PrefsMan.heartSendDateTime = DateTime.Now.AddDays(-2);
		EngineRunner.Run(5);
		Assert.True(LWFObject.PressButton("UI/window_11_1/window_11_1", "ins_btn_close_rect"));
		Until(() => !IsOpen("UIWindow111"));

		// Back on the map, the friend is shown again.
		BackToMap();
		// Allows up to 300 frames for a friend's picture to show with its renderer enabled.
		Until(() => Array.Exists(EngineRunner.LiveObjects(), o => o.GetComponent<UIBtnFriend>() != null && o.GetComponent<MeshRenderer>() != null && o.GetComponent<MeshRenderer>().enabled), 300);

		PressUntil("world_1", "ins_btn_facebook_connect_on", () => IsOpen("UIWindow131"));
		PressUntil("window_13_1", "ins_btn_logout", () => !FB.IsLoggedIn);
		// After the logout a dialog opens, and it is closed before the map is rebuilt.
		PressUntil("window_1_1", "ins_btn_close", () => !IsOpen("UIWindowDialog"));
		BackToMap();
		EngineRunner.Run(120);
	}

	[Fact]
	public void FacebookLoginFromTheProfileWindowLoadsFriendsAndTheWindowCloses()
	{
		BootToMap();
		PressUntil("window_8", "ins_btn_close", () => !IsOpen("UIWindow8"));
		PressUntil("btn_user_pic", "ins_btn_user_pic", () => IsOpen("UIWindow111"));
		PressUntil("window_11_1", "ins_btn_facebook_login", () => IsOpen("UIWindow131"));
		PressUntil("window_13_1", "ins_btn_login", () => !IsOpen("UIWindow131"));
		// Two friends are loaded and UIWindow132 is no longer running.
		Until(() => PrefsMan.snsFriends.Count == 2 && !UIWindow132.IsExec());
		ServerDone();
		PressUntil("window_11_1", "ins_btn_close", () => !IsOpen("UIWindow111"));
	}

	[Fact]
	public void SettingsKeepTheSoundChoiceAndOpenTheHelp()
	{
		BootToMap();
		PressUntil("window_8", "ins_btn_close", () => !IsOpen("UIWindow8"));
		PressUntil("world_1", "ins_btn_setting", () => IsOpen("UISetting"));
		// Pressing sound-on turns sound off, setting master volume to 0.
		PressUntil("setting", "ins_btn_sound_on", () => SoundMan.masterVolume == 0);
		PressUntil("setting", "ins_btn_help", () => IsOpen("UIWebFullScreen"));
		PressUntil("web_full_screen", "ins_btn_close", () => !IsOpen("UIWebFullScreen"));
		PressUntil("setting", "ins_btn_close", () => !IsOpen("UISetting"));
		// The quit event comes before the restart, so the volume choice is kept and read back.
		EngineRunner.SendApplicationQuit();
		Restart();
		Assert.Equal(0, SoundMan.masterVolume);
	}

	[Fact]
	public void OnlyAVideoAdWatchedToTheEndOpensTheSpecialRoulette()
	{
		BootToMap();
		PressUntil("window_8", "ins_btn_close", () => !IsOpen("UIWindow8"));
		// The next video ad fails, so no roulette opens.
		UnityEngine.Advertisements.Advertisement.nextResultForTest = UnityEngine.Advertisements.ShowResult.Failed;
		PressUntil("world_1", "ins_btn_wall_ads", () => AdManager.Instance.UnityAdsStatus != orca_ad_manager.Status.NONE);
		EngineRunner.Run(90);
		Assert.False(IsOpen("LoginBonusSlot"));

		// One try a day: the button is back the next day.
		PrefsMan.specialBonusShowDateTime = DateTime.Now.AddDays(-1);
		BackToMap();
		int gold = PrefsMan.gold;
		PressUntil("world_1", "ins_btn_wall_ads", () => IsOpen("LoginBonusSlot"));
		// Stopping the roulette uses up the day's special slot and pays gold.
		Press("btn_stop", "ins_btn_stop");
		Until(() => !PrefsMan.specialSlotEnable);
		Until(() => PrefsMan.gold > gold);
	}

	[Fact]
	public void TheBackKeyClosesTheNewestWindowThenAsksToQuit()
	{
		BootToMap();
		Until(() => IsOpen("UIWindow8"));
		// Presses back until the first window closes.
		Until(() => { Back(); return !IsOpen("UIWindow8"); });
		// A dialog over another: the back key closes the newest, and only it.
		UIWindowDialog.CreateWin("shared");
		GameObject local = UIWindowDialog.CreateWinLocal("local");
		Until(() => { Back(); return local == null; });
		Assert.True(UIWindowDialog.IsExec());
		Until(() => { Back(); return !UIWindowDialog.IsExec(); });
		// With no window left, back raises the native dialog. Answering with button 0 leads to a
		// quit request.
		Back();
		Until(() => NativeDialogObject.Answer(0));
		Until(() => EngineRunner.isQuitRequested);
	}

	/// <summary>
	/// Holds escape for one frame, releases it, then gives the game five frames to react.
	/// </summary>
	static void Back()
	{
		Input.SetKey("escape", true);
		EngineRunner.Frame();
		Input.SetKey("escape", false);
		EngineRunner.Run(5);
	}
}
