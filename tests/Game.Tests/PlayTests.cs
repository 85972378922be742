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

	[Fact]
	public void ALossOffersToContinueForGoldAndGivingUpCostsAHeart()
	{
		BootToMap();
		PrefsMan.gold = 100;
		GameEngine.Field f = EnterStage(0);
		f.stamina = 1;
		Swipe(0, -1);
		Until(() => IsOpen("UIWindow42"));
		PressUntil("window_4_2", "ins_btn_move_plus", () => !IsOpen("UIWindow42"));
		Until(() => !UIMain2.isMask);
		Assert.Equal(0, PrefsMan.gold);
		Assert.Equal(5, f.stamina);

		f.stamina = 1;
		Swipe(0, 1);
		Until(() => IsOpen("UIWindow42"));
		// Short of gold, the shop opens; its purchase is not paid.
		PressUntil("window_4_2", "ins_btn_move_plus", UIShop.IsExec);
		PressUntil("shop", "ins_btn_close", () => !UIShop.IsExec());
		Assert.Equal(0, f.stamina);
		PressUntil("window_4_2", "ins_btn_giveup", UIWindow5.IsExec);
		Assert.Equal(4, PrefsMan.heartNum);
		PressUntil("window_5", "ins_btn_retry", () => field != f && field != null);
	}

	[Fact]
	public void RetiringCostsAHeartAndLeadsToTheMap()
	{
		BootToMap();
		EnterStage(0);
		PressUntil("main_1", "ins_btn_retire", UIWindow10.IsExec);
		PressUntil("window_10", "ins_btn_retire", UIWindow5.IsExec);
		Assert.Equal(4, PrefsMan.heartNum);
		PressUntil("window_5", "ins_btn_close", () => Main.GetMode() == Mode.SelectStage);
	}

	[Fact]
	public void AttackAndHealComeFromStockOrElseForGold()
	{
		BootToMap();
		PrefsMan.itemAttack1Num = 1;
		PrefsMan.gold = 30;
		GameEngine.Field f = EnterStage(0);
		PressUntil("main_2", "ins_btn_item_1", UIWindow3.IsExec);
		PressUntil("window_3_1", "ins_btn_item_use", UIWindow2.IsExec);
		Until(() => { TapCell(4, 3); return !UIMain2.IsExecItem(); });
		Assert.Equal(2, f.enemy[f.ConvId(4, 3)].hp);
		Assert.Equal(0, PrefsMan.itemAttack1Num);

		f.player[f.ConvId(2, 3)].hp = 2;
		PressUntil("main_2", "ins_btn_item_2", UIWindow3.IsExec);
		PressUntil("window_3_2", "ins_btn_item_buy", UIWindow2.IsExec);
		Until(() => { TapCell(2, 3); return !UIMain2.IsExecItem(); });
		Assert.Equal(5, f.player[f.ConvId(2, 3)].hp);
		Assert.Equal(0, PrefsMan.gold);

		// With no gold left, buying opens the shop.
		PressUntil("main_2", "ins_btn_item_1", UIWindow3.IsExec);
		PressUntil("window_3_1", "ins_btn_item_buy", UIShop.IsExec);
	}

	[Fact]
	public void TheHintPlaysTheStagesMovesUpToItsWin()
	{
		BootToMap();
		PrefsMan.itemAddStaminaNum = 1;
		// The hint's last move wins with the last of the stamina; the hint shows from the third play.
		Params.stage[0].stamina = 2;
		Params.stage[0].stagePlayNum = 2;
		GameEngine.Field f = EnterStage(0);
		PressUntil("main_2", "ins_btn_item_3", UIWindow3.IsExec);
		PressUntil("window_3_3", "ins_btn_item_use", () => !UIWindow3.IsExec());
		Until(() => GameMain.sState != GameMain.State.Exec);
		Assert.Equal(GameMain.State.Win, GameMain.sState);
		Assert.NotNull(f.player[f.ConvId(4, 3)]);
		Assert.Equal(0, PrefsMan.itemAddStaminaNum);
	}

	[Fact]
	public void RemovingTerrainEmptiesTheCellTapped()
	{
		BootToMap();
		PrefsMan.itemRemoveTerrain1Num = 1;
		GameEngine.Field f = EnterStage(1);
		PressUntil("main_2", "ins_btn_item_4", UIWindow3.IsExec);
		PressUntil("window_3_4", "ins_btn_item_use", UIWindow2.IsExec);
		// A spike rock's view is a model, with no renderer at its root.
		Until(() => { TapCell(3, 3); return !UIMain2.IsExecItem(); });
		Assert.Equal(FieldObject.Empty, f.terrain[f.ConvId(3, 3)]);
		Assert.Equal(0, PrefsMan.itemRemoveTerrain1Num);
	}

	[Fact]
	public void AShortSwipeIsTakenBackAndKeepsTheHPGivenSinceTheLastMove()
	{
		BootToMap();
		// Level 2 adds 1 HP at the start.
		PrefsMan.exp = 1000;
		PrefsMan.gold = 100;
		GameEngine.Field f = EnterStage(0);
		GameEngine.Actor player = f.player[f.ConvId(2, 3)];
		Assert.Equal(6, player.hp);
		Swipe(1, 0, 40f);
		Until(() => !UIMain2.isMask);
		Assert.Equal(10, f.stamina);
		Assert.Equal(6, player.hp);

		// Lost and brought back for gold: back at full HP.
		player.hp = 2;
		GameEngine.Actor enemy = f.enemy[f.ConvId(4, 3)];
		enemy.maxHp = 4;
		enemy.hp = 4;
		Swipe(1, 0);
		Until(() => f.stamina == 9 && !UIMain2.isMask);
		Swipe(1, 0);
		Until(() => IsOpen("UIWindow41"));
		PressUntil("window_4_1", "ins_btn_recovery", () => !IsOpen("UIWindow41"));
		Until(() => f.livePlayer.Count == 1 && !UIMain2.isMask);
		Swipe(0, 1, 40f);
		Until(() => !UIMain2.isMask);
		Assert.Equal(6, f.livePlayer[0].hp);
	}

	[Fact]
	public void ClearingAStageWithAChainPlaysTheNextOneAtOnce()
	{
		BootToMap();
		PrefsMan.itemAttack1Num = 2;
		GameEngine.Field f = EnterStage(1);
		Attack(f, f.ConvId(5, 3));
		Attack(f, f.ConvId(3, 5));
		Until(UIResult.IsExec);
		PressUntil("result", "ins_btn_next_level", () => UIResult.sButtonGoto != UIResult.ButtonGoto.None);
		Until(() => field != null && field != f);
		Assert.Equal(3, PrefsMan.nowStageId);
		Assert.Single(field.fireMt);
	}
}
