using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;

// The game as the start runs it: the scene, Main, and the server stand-in on loopback.
public abstract class GameTest : EngineTest
{
	protected readonly GameServer mServer = new GameServer();

	protected GameTest()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		mServer.Start(port);
		GameStart.CreateScene("127.0.0.1:" + port);
	}

	public override void Dispose()
	{
		mServer.Stop();
		base.Dispose();
	}

	protected static void Until(Func<bool> condition, int frames = 900)
	{
		Assert.True(EngineRunner.RunUntil(condition, frames));
	}

	protected static bool IsOpen(string name)
	{
		return GameObject.Find(name) != null;
	}

	// A button of the movie UI/NAME/NAME, once it is live, as a finger presses it.
	protected static void Press(string movie, string button)
	{
		Until(() => LWFObject.PressButton("UI/" + movie + "/" + movie, button + "_rect"), 300);
	}

	protected static void Tap(float x, float y)
	{
		Press(x, y);
		EngineRunner.Frame();
		Release();
		EngineRunner.Frame();
	}

	// A swipe over the board: (1, 0) right, (0, 1) down.
	protected static void Swipe(int dx, int dy)
	{
		Press(320f, 568f);
		EngineRunner.Frame();
		for (int i = 1; i <= 10; i++)
		{
			Input.mousePosition = new Vector3(320f + dx * 20f * i, 568f - dy * 20f * i, 0f);
			EngineRunner.Frame();
		}
		Release();
		EngineRunner.Frame();
	}

	protected static GameEngine.Field field
	{
		get
		{
			GameObject game = GameObject.Find("Game");
			return game ? (GameEngine.Field)typeof(GameMain).GetField("mField", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game.GetComponent<GameMain>()) : null;
		}
	}

	// Past the title and the day's login bonus, to the map.
	protected static void BootToMap()
	{
		Until(() => { Tap(320f, 568f); return !UITitle.IsExec(); });
		Until(() => IsOpen("UIBtnStop"));
		Press("btn_stop", "ins_btn_stop");
		Until(() => !IsOpen("LoginBonusSlot"));
	}

	// From the map into the stage of that button, until the first move can be made.
	protected static void PlayStage(string button_movie)
	{
		Press(button_movie, "ins_btn_stage");
		Until(() => IsOpen("UIWindow8"));
		Press("window_8", "ins_btn_play");
		Until(() => field != null && !UITelop.IsExec() && !UIMain2.isMask || UITutorial.IsExec());
	}
}
