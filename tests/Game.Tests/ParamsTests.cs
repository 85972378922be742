/*
 * Loads the game data and checks Params. It covers stages grouped into three areas with barriers
 * between, stars from stage exp with the best result kept, the game-clear and hint flags, and item
 * drops drawn from the stage's chances and weights. LoadData runs first in each test.
 */
using UnityEngine;
using Xunit;

public class ParamsTests : EngineTest
{
	[Fact]
	public void StagesGroupIntoAreasWithBarriersBetween()
	{
		LoadData();
		Assert.Equal(3, Params.areaList.Count);
		// The stage after stage 2 is played on from it and has no button of its own.
		Assert.Same(Params.stage[3], Params.stage[1].nextStage);
		Assert.Same(Params.stage[3], Params.areaList[1][1]);
		for (int i = 0; i < Params.stage.Count; i++)
		{
			Params.Stage stage = Params.stage[i];
			// Each stage comes first in its area by roundId, except index 3, the stage played on
			// from index 1, which is second.
			Assert.Same(stage, Params.areaList[stage.roundId - 1][i == 3 ? 1 : 0]);
			Assert.Equal(i, stage.stageListId);
			Assert.True(Params.character.ContainsKey(stage.characterFixSet[0].id));
			Assert.True(Params.enemy.ContainsKey(stage.enemyStartFixSet[0].id));
		}
		Params.Barrier barrier = Params.barrier["barrier1"];
		Assert.False(barrier.isEndBarrier);
		Assert.True(barrier.starNum > 0 && barrier.starNum < Params.endingBarrier.starNum);
		Assert.True(Params.endingBarrier.isEndBarrier);
		// Extra HP is 0 with no exp and 1 at 1000 exp.
		Assert.Equal(0, Params.GetAddHp());
		Assert.Equal(50, Params.GetTieWinRate());
		PrefsMan.exp = 1000;
		Assert.Equal(1, Params.GetAddHp());
	}

	[Fact]
	public void StarsComeFromExpAndTheBestResultStays()
	{
		LoadData();
		Params.Stage stage = Params.stage[0];
		// Thresholds 150 and 180: a clear is one star at least.
		Assert.Equal(1, stage.GetStarNum(0));
		Assert.Equal(2, stage.GetStarNum(150));
		Assert.Equal(3, stage.GetStarNum(500));
		stage.SetWinStar(500, 5);
		// The lower later result does not replace three stars.
		stage.SetWinStar(100, 1);
		Assert.Equal(3, stage.stageStar);
		Params.stage[1].SetWinStar(160, 2);
		// Three stars plus two stars over the first two stages make 5.
		Assert.Equal(5, Params.GetAllStarNum());

		Assert.False(Params.IsNowClear());
		// Winning the last area's first stage sets isClearEndStage. IsNowClear then holds only
		// until isClear is set.
		Params.areaList[Params.areaList.Count - 1][0].SetWinStar(0, 0);
		Assert.True(PrefsMan.isClearEndStage);
		Assert.True(Params.IsNowClear());
		PrefsMan.isClear = true;
		Assert.False(Params.IsNowClear());

		// The hint shows once the stage has been played ShowHintPlayNum times.
		Assert.False(stage.isShowHint);
		stage.stagePlayNum = DataMan.GetI(EId.ShowHintPlayNum);
		Assert.True(stage.isShowHint);
	}

	[Fact]
	public void DropsFollowTheChanceAndTheWeights()
	{
		LoadData();
		Params.Stage stage = Params.stage[0];
		// Every drop roll passes and only removeTerrain1 has weight.
		stage.itemProb = 1f;
		stage.attack1DropProb = 0f;
		stage.heal1DropProb = 0f;
		stage.addStaminaDropProb = 0f;
		stage.removeTerrain1DropProb = 1f;
		stage.coinDropProb = 0f;
		// Combo 0 gives no drop even at full chance.
		Assert.Equal(Item.None, stage.GetDropItem(0));
		for (int i = 0; i < 20; i++)
		{
			Assert.Equal(Item.RemoveTerrain1, stage.GetDropItem(1));
		}
		stage.itemProb = 0.3f;
		stage.coinDropProb = 1f;
		// A fixed seed keeps the 2000 draws repeatable.
		Random.seed = 1;
		int drops = 0, coins = 0;
		for (int i = 0; i < 2000; i++)
		{
			Item item = stage.GetDropItem(2);
			drops += item != Item.None ? 1 : 0;
			coins += item == Item.Coin ? 1 : 0;
		}
		// 0.3 x combo 2 = 0.6, half of them coins.
		Assert.InRange(drops, 1100, 1300);
		Assert.InRange(coins, drops / 2 - 100, drops / 2 + 100);
	}
}
