using UnityEngine;
using Xunit;

// Playing a stage, as GameMain runs it from the map.
public class PlayTests : GameTest
{
	[Fact]
	public void AStageEntersFromTheMapWithAHeartReserved()
	{
		BootToMap();
		// The first start opens the window of stage 1 by itself.
		Until(() => IsOpen("UIWindow8"));
		Press("window_8", "ins_btn_play");
		Until(UITutorial.IsExec);
		Assert.True(PrefsMan.isReserveHeart);
		PressUntil("tutorial_1", "ins_btn_close", () => UITelop.IsExec());
		GameEngine.Field f = field;
		Assert.Equal(10, f.stamina);
		Assert.Equal("c1", f.player[f.ConvId(2, 3)].charaId);
		Assert.Equal(3, f.enemy[f.ConvId(4, 3)].hp);
		Assert.NotNull(f.player[f.ConvId(2, 3)].viewObject);

		// Quitting in the middle of a stage spends the heart.
		EngineRunner.SendApplicationQuit();
		Assert.Equal(4, PrefsMan.heartNum);
	}

	[Fact]
	public void ASwipeMovesThePlayersAndTheTurnGoesOn()
	{
		BootToMap();
		GameEngine.Field f = EnterStage(1);
		Swipe(1, 0);
		Until(() => f.stamina == 11 && !UIMain2.isMask);
		// The front player bumps the spike rock and is hurt; the one behind it is blocked.
		Assert.Equal(4, f.player[f.ConvId(2, 3)].hp);
		Assert.Equal(5, f.player[f.ConvId(1, 3)].hp);
		// The enemy on the rails rides on.
		Assert.Null(f.enemy[f.ConvId(3, 5)]);
		Assert.True(f.enemy[f.ConvId(2, 5)] != null || f.enemy[f.ConvId(4, 5)] != null);

		Swipe(0, 1);
		Until(() => f.stamina == 10 && !UIMain2.isMask);
		Assert.Equal(5, f.player[f.ConvId(2, 4)].hp);
		Assert.NotNull(f.player[f.ConvId(1, 4)]);
	}

	[Fact]
	public void ATieIsDecidedByTheSlotAndItsStopButton()
	{
		BootToMap();
		GameEngine.Field f = EnterStage(0);
		GameEngine.Actor enemy = f.enemy[f.ConvId(4, 3)];
		enemy.maxHp = 5;
		enemy.hp = 5;
		Swipe(1, 0);
		Until(() => f.stamina == 9 && !UIMain2.isMask);
		Swipe(1, 0);
		Until(TieBattle.IsExec);
		Press("btn_stop", "ins_btn_stop");
		// The slot's symbol decides: the player wins with 1 HP left, or loses to an enemy with 1.
		Until(() => GameMain.sState != GameMain.State.Exec);
		if (GameMain.sState == GameMain.State.Win)
		{
			Assert.Equal(1, f.player[f.ConvId(4, 3)].hp);
		}
		else
		{
			Assert.Equal(1, enemy.hp);
			Assert.Empty(f.livePlayer);
		}
		// The next tie in this play is half as likely to be won.
		Assert.Equal(0.25f, TieBattleSlot.sTieWinRate);
	}

	[Fact]
	public void AWinGivesStarsOpensTheNextAreaAndReachesTheServer()
	{
		BootToMap();
		PrefsMan.nextServerTime = System.DateTime.Now.AddMinutes(-1);
		GameEngine.Field f = PlayFromMap();
		Swipe(1, 0);
		Until(() => f.stamina == 9 && !UIMain2.isMask);
		Swipe(1, 0);
		Until(UITelop.IsExec);
		Until(UIResult.IsExec);
		PressUntil("result", "ins_btn_close", () => UIResult.sButtonGoto == UIResult.ButtonGoto.Close);
		Until(() => IsOpen("UIWorld") && !ServerManager.Instance.HttpRequestIsBusy());
		// One player alive (100) and 8 moves left (8 x 10): 180 reaches both thresholds.
		Assert.Equal(3, Params.stage[0].stageStar);
		Assert.Equal(1, PrefsMan.openAreaTop);
		Assert.Equal(180, PrefsMan.exp);
		Assert.Contains(mServer.SavesOf(PrefsMan.GetUUID()), s => s.ContainsKey("stage") && s["stage"].Contains("3:0:3"));
	}
}
