using System;
using System.Reflection;
using UnityEngine;
using Xunit;

// The game as the start runs it: the scene, Main, and the server stand-in on loopback.
public abstract class GameTest : EngineTest
{
	protected readonly GameServer mServer = new GameServer();
	readonly int mPort = FreePort();

	protected GameTest()
	{
		// A new process: signed out of Facebook, with no friends loaded.
		FB.Logout();
		GameResource.ClearUserData();
		mServer.Start(mPort);
		TimeMan.SetPause(false);
		GameStart.CreateScene("127.0.0.1:" + mPort);
	}

	// The application quits and starts again on the same save and server.
	protected void Reboot()
	{
		EngineRunner.SendApplicationQuit();
		Assert.Empty(EngineRunner.exceptions);
		EngineRunner.Reset();
		Application.persistentDataPath = mSaveDir;
		GameStart.CreateScene("127.0.0.1:" + mPort);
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

	// Presses again until the screen has taken it (buttons wait for their window's opening).
	protected static void PressUntil(string movie, string button, Func<bool> taken)
	{
		Until(() =>
		{
			LWFObject.PressButton("UI/" + movie + "/" + movie, button + "_rect");
			EngineRunner.Run(5);
			return taken();
		});
	}

	protected static void Tap(float x, float y)
	{
		Press(x, y);
		EngineRunner.Frame();
		Release();
		EngineRunner.Frame();
	}

	// A tap on a cell of the board in play.
	protected static void TapCell(int x, int y)
	{
		Tap(128f + 64f * x, 516f - 64f * y);
	}

	// A swipe over the board: (1, 0) right, (0, 1) down; a short one is let go before it counts.
	protected static void Swipe(int dx, int dy, float length = 200f)
	{
		Press(320f, 568f);
		EngineRunner.Frame();
		for (int i = 1; i <= 10; i++)
		{
			Input.mousePosition = new Vector3(320f + dx * length * i / 10, 568f - dy * length * i / 10, 0f);
			EngineRunner.Frame();
		}
		Release();
		EngineRunner.Frame();
	}

	// An attack item from stock on the enemy of cell id, brought down to 1 HP first: it falls.
	protected static void Attack(GameEngine.Field f, int id)
	{
		f.enemy[id].hp = 1;
		PressUntil("main_2", "ins_btn_item_1", UIWindow3.IsExec);
		PressUntil("window_3_1", "ins_btn_item_use", UIWindow2.IsExec);
		Until(() => { TapCell(id % 7, id / 7); return !UIMain2.IsExecItem(); });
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
		Until(() => !IsOpen("LoginBonusSlot") && PrefsMan.loginBonusDateTime.Date == DateTime.Now.Date);
	}

	public override void Dispose()
	{
		GameEngine.Field.isSimulation = false;
		mServer.Stop();
		base.Dispose();
	}

	// Into a stage as NextInstant and a retry go, up to the first move; past the tutorial.
	protected static GameEngine.Field EnterStage(int stage_id)
	{
		PrefsMan.nowStageId = stage_id;
		Main.ChangeMode(Mode.Game);
		return WaitFirstMove();
	}

	// From the stage window on the map, as the player starts a stage.
	protected static GameEngine.Field PlayFromMap()
	{
		Until(() => IsOpen("UIWindow8"));
		Press("window_8", "ins_btn_play");
		return WaitFirstMove();
	}

	protected static GameEngine.Field WaitFirstMove()
	{
		Until(() => UITutorial.IsExec() || IsReady());
		if (UITutorial.IsExec())
		{
			PressUntil("tutorial_" + (PrefsMan.nowStageId + 1), "ins_btn_close", () => !UITutorial.IsExec());
		}
		Until(IsReady);
		return field;
	}

	static bool IsReady()
	{
		return field != null && field.livePlayer.Count > 0 && !UIMain2.isMask;
	}
}
