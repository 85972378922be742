/*
 * Checks the saved player preferences from the outside. Values stored before SyncStageData survive
 * Restart, and a value changed after it is lost. Hearts are spent and come back as the server time
 * moves on. Stage and purchase logs build up and are handed to the save request. Session-only
 * state such as the item stack, solver mode, area access and the login bonus follows its own
 * rules. Each test begins with LoadData, so it starts from freshly loaded data.
 */
using System;
using System.Collections.Specialized;
using Xunit;

public class PrefsManTests : EngineTest
{
	[Fact]
	public void SavedGameIsReadBackAfterARestart()
	{
		LoadData();
		// A fresh load starts with isGameStart true, so the test sets it false to show that the
		// flag is kept across a restart.
		Assert.True(PrefsMan.isGameStart);
		PrefsMan.gold = 120;
		PrefsMan.itemHeal1Num = 2;
		PrefsMan.nowStageId = 1;
		PrefsMan.isGameStart = false;
		Params.stage[0].SetWinStar(500, 3);
		Params.stage[0].stagePlayNum = 4;
		Params.barrier["barrier1"].barrierOpen = true;
		// Everything assigned up to this call is expected back after Restart, including the stage
		// stars, the play count and the barrier.
		PrefsMan.SyncStageData();
		// Not saved: lost at the restart.
		PrefsMan.gold = 999;

		Restart();
		Assert.Equal(120, PrefsMan.gold);
		Assert.Equal(2, PrefsMan.itemHeal1Num);
		Assert.Equal(1, PrefsMan.nowStageId);
		// nowAreaListId is never set here; after the reload it is expected to follow from
		// nowStageId 1, as stage[1]'s areaListId.
		Assert.Equal(Params.stage[1].areaListId, PrefsMan.nowAreaListId);
		Assert.False(PrefsMan.isGameStart);
		// SetWinStar(500, 3) is expected to leave a stageStar of 3.
		Assert.Equal(3, Params.stage[0].stageStar);
		Assert.Equal(4, Params.stage[0].stagePlayNum);
		Assert.True(Params.barrier["barrier1"].barrierOpen);
		// Only barrier1 was opened, so the ending barrier stays closed after the reload.
		Assert.False(Params.endingBarrier.barrierOpen);
	}

	[Fact]
	public void HeartsAreSpentAndComeBackOverTime()
	{
		LoadData();
		// A fresh load starts with full hearts, equal to HeartAddTimeMaxNum.
		int max = DataMan.GetI(EId.HeartAddTimeMaxNum);
		Assert.Equal(max, PrefsMan.heartNum);
		PrefsMan.UseHeart(2);
		Assert.Equal(max - 2, PrefsMan.heartNum);
		// After a spend, the next heart is about 30 minutes off; the range allows up to 5 seconds
		// for the test to run.
		Assert.InRange(PrefsMan.heartUpLeftSec, 30 * 60 - 5, 30 * 60);

		// After 31 minutes one heart is back, and 31 − 30 leaves 1 minute already spent toward the
		// next one, so about 29 minutes remain.
		TimeMan.SetServerTime(DateTime.Now.AddMinutes(31));
		PrefsMan.SyncHeartNum();
		Assert.Equal(max - 1, PrefsMan.heartNum);
		Assert.InRange(PrefsMan.heartUpLeftSec, 29 * 60 - 5, 29 * 60);
		// No SyncHeartNum call follows this; IsCanUseHeart alone is expected to refill the hearts
		// to max after 5 hours.
		TimeMan.SetServerTime(DateTime.Now.AddHours(5));
		Assert.True(PrefsMan.IsCanUseHeart());
		Assert.Equal(max, PrefsMan.heartNum);

		// Spending every heart leaves none, so no heart can be used.
		PrefsMan.UseHeart(max);
		Assert.False(PrefsMan.IsCanUseHeart());
	}

	[Fact]
	public void ServerLogsAddUpAndTheSaveSendsAndClearsThem()
	{
		LoadData();
		// Starting from "0", these two calls together are expected to leave "0/2".
		PrefsMan.stageItemData = "0";
		PrefsMan.AddStageItemData(Item.Heal1);
		PrefsMan.AddStageMoveData();
		Assert.Equal("0/2", PrefsMan.stageItemData);
		// Assigning to stageData appends: the three assignments join with commas into
		// "2:0,0/2,3:0:2".
		PrefsMan.stageData = "2:0";
		PrefsMan.stageData = PrefsMan.stageItemData;
		PrefsMan.stageData = "3:0:2";
		Assert.Equal("2:0,0/2,3:0:2", PrefsMan.stageData);
		PrefsMan.purchaseGold = 85;
		PrefsMan.purchaseData = "85:100";

		// Building the save arguments sends the stage and purchase logs and clear "0", but no
		// gold. It also moves the stage log into actionStageData and empties stageData, so the
		// next entry starts without a leading comma.
		NameValueCollection form = ServerData.Instance.webAPI_save.argumentDelegate();
		Assert.Equal("2:0,0/2,3:0:2", form["stage"]);
		Assert.Equal("85:100", form["purchase"]);
		Assert.Null(form["gold"]);
		Assert.Equal("0", form["clear"]);
		Assert.Equal(string.Empty, PrefsMan.stageData);
		Assert.Equal("2:0,0/2,3:0:2", PrefsMan.actionStageData);
		PrefsMan.stageData = "4:1";
		Assert.Equal("4:1", PrefsMan.stageData);
	}

	[Fact]
	public void SessionStateRules()
	{
		LoadData();
		Assert.NotNull(PrefsMan.itemStack);
		// After being set to null, itemStack still takes Add, so the getter hands back a usable
		// list.
		PrefsMan.itemStack = null;
		PrefsMan.itemStack.Add(Item.Attack1);
		PrefsMan.itemStack.Add(Item.Coin);
		PrefsMan.addExp = 30;
		// The collected Attack1 becomes one itemAttack1Num, the Coin adds ItemCoinGold to gold,
		// addExp moves into exp, and the stack is emptied.
		PrefsMan.ClearGetItemAndAddExp();
		Assert.Equal(1, PrefsMan.itemAttack1Num);
		Assert.Equal(DataMan.GetI(EId.ItemCoinGold), PrefsMan.gold);
		Assert.Equal(30, PrefsMan.exp);
		Assert.Empty(PrefsMan.itemStack);

		// Solver mode holds for stage ids from start to end: 2 is in 1..2, but 3 is not. Both
		// bounds are set back to -1 afterwards.
		PrefsMan.solverModeStart = 1;
		PrefsMan.solverModeEnd = 2;
		PrefsMan.nowStageId = 2;
		Assert.True(PrefsMan.isSolverMode);
		PrefsMan.nowStageId++;
		Assert.False(PrefsMan.isSolverMode);
		PrefsMan.solverModeStart = PrefsMan.solverModeEnd = -1;

		// The frontier area is playable once the player stands on it.
		PrefsMan.openAreaTop = 1;
		PrefsMan.playerAreaTop = -1;
		// With openAreaTop 1 and no player area, only area 0 is active; once playerAreaTop reaches
		// 1, area 1 joins, but area 2 stays out.
		Assert.True(PrefsMan.IsActiveAreaListId(0));
		Assert.False(PrefsMan.IsActiveAreaListId(1));
		PrefsMan.playerAreaTop = 1;
		Assert.True(PrefsMan.IsActiveAreaListId(1));
		Assert.False(PrefsMan.IsActiveAreaListId(2));

		// A fresh load shows the login bonus; stamping the bonus time with now hides it.
		Assert.True(PrefsMan.isShowLoginBonus);
		PrefsMan.loginBonusDateTime = DateTime.Now;
		Assert.False(PrefsMan.isShowLoginBonus);
	}
}
