using System;
using System.Collections.Generic;
using Xunit;

// The play log (PrefsMan.stageData) reaches the server whole, with the save of the next start.
public class StageLogTests : GameTest
{
	// What the save of the next start sends as the stage log.
	string LogSentAtNextStart()
	{
		int saved = mServer.SavesOf(PrefsMan.GetUUID()).Count;
		Reboot();
		Until(() => Main.GetMode() == Mode.SelectStage && !ServerManager.Instance.HttpRequestIsBusy());
		List<Dictionary<string, string>> saves = mServer.SavesOf(PrefsMan.GetUUID());
		Assert.Equal(saved + 1, saves.Count);
		return saves[saves.Count - 1]["stage"];
	}

	// Stage 2 as the map starts it, won with attacks, and the chained stage after it.
	[Fact]
	public void AChainedStageKeepsTheLogOfTheOneBefore()
	{
		BootToMap();
		PrefsMan.itemAttack1Num = 4;
		PrefsMan.nowStageId = 1;
		ServerManager.Instance.GamesStart();
		GameEngine.Field f = EnterStage(1);
		Attack(f, f.ConvId(5, 3));
		Attack(f, f.ConvId(3, 5));
		Until(UIResult.IsExec);
		PressUntil("result", "ins_btn_next_level", () => UIResult.sButtonGoto != UIResult.ButtonGoto.None);
		Until(() => field != null && field != f);
		f = WaitFirstMove();
		Attack(f, f.ConvId(5, 4));
		// Its wave comes with the next move.
		Swipe(0, 1);
		Until(() => f.enemy[f.ConvId(5, 1)] != null && !UIMain2.isMask);
		Attack(f, f.ConvId(5, 1));
		Until(UIResult.IsExec);
		PressUntil("result", "ins_btn_close", () => UIResult.sButtonGoto == UIResult.ButtonGoto.Close);
		Until(() => Main.GetMode() == Mode.SelectStage);
		Assert.Equal("2:1,1/1/1,1,1,1,1,1,1,3:1:3,/1/1,3:1:3", LogSentAtNextStart());
	}

	[Fact]
	public void ARetireThenARetryAreBothLogged()
	{
		BootToMap();
		GameEngine.Field f = PlayFromMap();
		PressUntil("main_1", "ins_btn_retire", UIWindow10.IsExec);
		PressUntil("window_10", "ins_btn_retire", UIWindow5.IsExec);
		PressUntil("window_5", "ins_btn_retry", () => field != f && field != null);
		Assert.Equal("2:0,0,0,0,0,0,4:0,19:0", LogSentAtNextStart());
	}

	[Fact]
	public void AFailedSaveKeepsItsLogForTheNext()
	{
		BootToMap();
		GameEngine.Field f = PlayFromMap();
		// The clear's save finds no server.
		HttpRequestManager.SetHostServer("127.0.0.1:" + FreePort());
		PrefsMan.nextServerTime = DateTime.Now.AddMinutes(-1);
		Swipe(1, 0);
		Until(() => f.stamina == 9 && !UIMain2.isMask);
		Swipe(1, 0);
		PressUntil("result", "ins_btn_close", () => UIResult.sButtonGoto == UIResult.ButtonGoto.Close);
		Until(() => Main.GetMode() == Mode.SelectStage && !ServerManager.Instance.HttpRequestIsBusy());
		Assert.NotEmpty(PrefsMan.actionStageData);
		Assert.Equal("2:0,0,0,0,0,0,0,0,3:0:3", LogSentAtNextStart());
	}
}
