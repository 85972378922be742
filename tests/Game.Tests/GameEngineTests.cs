/*
 * Tests GameEngine.Field's rules on a copy of a stage's live field. Board enters the stage through
 * the running game, then copies the field with isSimulation set and can clear its actors and
 * waves. Player and Enemy place actors built from Params, and Move plays one turn to its end. Each
 * test builds its own boards, so one test's changes stay within it, except for the Params edited
 * on purpose; GameTest's Dispose sets isSimulation back to false.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// GameEngine's rules on a stage's field as the solver plays it: a copy in simulation, no views.
public class GameEngineTests : GameTest
{
	static GameEngine.Field Board(int stage, bool clear = true)
	{
		// A board built earlier in the same test left the flag true, and the live stage must be
		// entered with it false so that its actors get their views.
		GameEngine.Field.isSimulation = false;
		Until(() => Main.GetMode() == Mode.SelectStage || Main.GetMode() == Mode.Game);
		GameEngine.Field live = EnterStage(stage);
		// Only the copy made from here on is simulated and changed by the tests; the live field
		// and its views stay as they were, which the solver test checks at its end.
		GameEngine.Field.isSimulation = true;
		GameEngine.Field f = new GameEngine.Field(live);
		if (clear)
		{
			// Terrain, rails and towers stay as the stage has them, so a test places only the
			// actors it needs.
			System.Array.Clear(f.player, 0, f.player.Length);
			System.Array.Clear(f.enemy, 0, f.enemy.Length);
			f.leftEnemySet.Clear();
		}
		return f;
	}

	/// <summary>
	/// A "c1" player whose HP is set directly, 5 unless given.
	/// </summary>
	static GameEngine.Actor Player(GameEngine.Field f, int x, int y, int hp = 5)
	{
		GameEngine.Actor a = new GameEngine.Actor(Params.character["c1"], x, y);
		a.hp = hp;
		f.AddPlayer(a);
		return a;
	}

	static GameEngine.Actor Enemy(GameEngine.Field f, int x, int y, string id = "e1")
	{
		GameEngine.Actor a = new GameEngine.Actor(Params.enemy[id], x, y);
		f.AddEnemy(a, true);
		return a;
	}

	/// <summary>
	/// Sync's enumerator is drained with no engine frames between its steps, so the whole turn has
	/// resolved before the next assertion.
	/// </summary>
	static void Move(GameEngine.Field f, int dx, int dy)
	{
		f.MovePlayer(dx, dy);
		IEnumerator sync = f.Sync();
		while (sync.MoveNext())
		{
		}
	}

	[Fact]
	public void AMoveSlidesEveryPlayerOneCellAndStopsAtRocksWallsAndOtherPlayers()
	{
		GameEngine.Field f = Board(0);
		GameEngine.Actor front = Player(f, 2, 1);
		GameEngine.Actor back = Player(f, 1, 1);
		// With a rock at (4, 1), the front player stops at (3, 1) and the one behind it stops at
		// (2, 1); the second move changes nothing.
		f.terrain[f.ConvId(4, 1)] = FieldObject.Rock;
		Move(f, 1, 0);
		Assert.Same(front, f.player[f.ConvId(3, 1)]);
		Assert.Same(back, f.player[f.ConvId(2, 1)]);
		Move(f, 1, 0);
		Assert.Same(front, f.player[f.ConvId(3, 1)]);
		Assert.Same(back, f.player[f.ConvId(2, 1)]);
		// The outer ring is a wall.
		Move(f, 0, -1);
		Assert.Same(front, f.player[f.ConvId(3, 1)]);
		// Stage 1 starts with 10 moves, and each of the three moves costs one even when nothing
		// moves: 10 - 3 = 7.
		Assert.Equal(7, f.stamina);
	}

	[Fact]
	public void AFightTakesTheWeakerSideDownAndATieIsLostInSimulation()
	{
		GameEngine.Field f = Board(0);
		GameEngine.Actor strong = Player(f, 1, 1);
		GameEngine.Actor weak = Player(f, 1, 3, 2);
		GameEngine.Actor even = Player(f, 1, 5, 3);
		Enemy(f, 2, 1);
		GameEngine.Actor survivor = Enemy(f, 2, 3);
		GameEngine.Actor tied = Enemy(f, 2, 5);
		// Each player hits an e1 with 3 HP: 5 against 3 leaves the player 2 and takes the enemy
		// down; 2 against 3 leaves the enemy 1; a tie at 3 against 3 leaves the enemy 1 and the
		// player dead.
		Move(f, 1, 0);
		Assert.Equal(2, strong.hp);
		Assert.Null(f.enemy[f.ConvId(2, 1)]);
		Assert.Equal(1, survivor.hp);
		Assert.Equal(1, tied.hp);
		Assert.Contains(weak, f.deadPlayer);
		Assert.Contains(even, f.deadPlayer);
	}

	[Fact]
	public void HolesSpikeRocksRailsAndLaserTowersActAsTheirKind()
	{
		GameEngine.Field f = Board(1);
		// Rails on row 5 from the stage, a hole at (4, 2), a spike rock at (3, 3).
		GameEngine.Actor faller = Player(f, 4, 3);
		GameEngine.Actor bumper = Player(f, 2, 3);
		GameEngine.Actor rider = Enemy(f, 3, 5);
		Move(f, 0, -1);
		Assert.Contains(faller, f.deadPlayer);
		// The test accepts either cell, moved or not, for the player at (2, 3).
		Assert.Same(bumper, f.player[f.ConvId(2, 2)] ?? f.player[f.ConvId(2, 3)]);
		int rode = rider.posX;
		// The rider may go either way along the rails, so the later expectations are derived from
		// where it went.
		Assert.True(rode == 2 || rode == 4);
		Move(f, 1, 0);
		// Along the rails the rider keeps its way, and turns at their end.
		Assert.Equal(rode == 2 ? 1 : 5, rider.posX);
		Move(f, 1, 0);
		Assert.Equal(rode == 2 ? 2 : 4, rider.posX);

		// A rider heading into another that stays for the player coming at it takes the other way.
		GameEngine.Field r = Board(1);
		GameEngine.Actor rear = Enemy(r, 2, 5);
		GameEngine.Actor front2 = Enemy(r, 3, 5);
		rear.moveDir = front2.moveDir = Const.MoveDir_Right;
		Player(r, 4, 5, 9);
		Move(r, -1, 0);
		Assert.Same(rear, r.enemy[r.ConvId(1, 5)]);

		GameEngine.Field g = Board(1);
		GameEngine.Actor spiked = Player(g, 2, 3);
		// Bumping the spike rock at (3, 3) keeps the player at (2, 3) and costs it 1 HP: 5 to 4.
		Move(g, 1, 0);
		Assert.Same(spiked, g.player[g.ConvId(2, 3)]);
		Assert.Equal(4, spiked.hp);

		// The tower at (3, 2) fires down every third turn, through everything, at players only.
		GameEngine.Field h = Board(3);
		GameEngine.Actor shot = Player(h, 3, 4);
		GameEngine.Actor beside = Player(h, 4, 4);
		GameEngine.Actor spared = Enemy(h, 3, 5);
		Move(h, 0, -1);
		Move(h, 0, 1);
		// The counter starts at 3 and drops by one each move; it fires when the next move would
		// bring it to 0, and it restarts at turnMax, 3.
		Assert.Equal(1, h.fireMt[0].turnLeft);
		Move(h, 0, -1);
		Assert.Contains(shot, h.deadPlayer);
		Assert.DoesNotContain(beside, h.deadPlayer);
		Assert.Same(spared, h.enemy[h.ConvId(3, 5)]);
		Assert.Equal(3, h.fireMt[0].turnLeft);
	}

	[Fact]
	public void AWaveComesWhenTheBoardIsClearOrEveryFewTurns()
	{
		// Stage 4 (after stage 2) brings its one wave once the board has no enemy.
		GameEngine.Field f = Board(3, false);
		Assert.Single(f.leftEnemySet);
		// At 1 HP this enemy falls to the first player that reaches it, which leaves the board
		// clear for the wave.
		f.enemy[f.ConvId(5, 4)].hp = 1;
		Move(f, 1, 0);
		Move(f, 1, 0);
		Move(f, 1, 0);
		Assert.Single(f.leftEnemySet);
		Move(f, 1, 0);
		Move(f, 0, 1);
		Assert.Empty(f.leftEnemySet);
		Assert.NotNull(f.enemy[f.ConvId(5, 1)]);
		Assert.False(f.IsWin());

		// With a pattern of N, one wave every N turns, enemies on the board or not.
		Params.stage[3].enemyPattern = 2;
		GameEngine.Field g = Board(3, false);
		// The second move brings the wave.
		g.updateLeftTurn = 2;
		Move(g, 0, 1);
		Assert.Single(g.leftEnemySet);
		Move(g, 0, -1);
		Assert.Empty(g.leftEnemySet);
		Assert.NotNull(g.enemy[g.ConvId(5, 1)]);
	}

	[Fact]
	public void TheStageIsWonWithNoEnemyLeftAndLostOutOfMovesOrPlayers()
	{
		GameEngine.Field f = Board(0, false);
		Assert.False(f.IsEnd());
		Move(f, 1, 0);
		// One move is left, and the winning move spends it: the win counts, not the loss.
		f.stamina = 1;
		Move(f, 1, 0);
		// The last enemy falls on the last move: a win.
		Assert.True(f.IsWin());
		Assert.False(f.IsLose());

		GameEngine.Field g = Board(0, false);
		g.stamina = 1;
		Move(g, 0, 1);
		Assert.True(g.IsLose());
		GameEngine.Field h = Board(0, false);
		// At 1 HP the player falls in the fight with the stage's enemy.
		h.player[h.ConvId(2, 3)].hp = 1;
		Move(h, 1, 0);
		Move(h, 1, 0);
		Assert.Empty(System.Array.FindAll(h.player, p => p != null));
		Assert.True(h.IsLose());
	}

	[Fact]
	public void AFieldsSnapshotReadsBackIntoItsUnitsAndTowers()
	{
		GameEngine.Field f = Board(3, false);
		Move(f, 1, 0);
		SimpleJSON.JSONNode data = f.CreateNowData();
		// Stage 4 gives 12 moves; after one move, 11 are left.
		Assert.Equal(11, data["stamina"].AsInt);
		GameEngine.Actor player = new GameEngine.Actor(data["player"][0].ToString());
		Assert.Equal("c1", player.charaId);
		Assert.Equal(new[] { 2, 3, 5 }, new[] { player.posX, player.posY, player.hp });
		GameEngine.Actor wave = new GameEngine.Actor(data["leftEnemySet"][0][0].ToString());
		Assert.Equal("e1", wave.enemyId);
		Assert.Equal(new[] { 5, 1, 3 }, new[] { wave.posX, wave.posY, wave.maxHp });
		GameEngine.Field.FireMountain tower = new GameEngine.Field.FireMountain(data["fireMt"][0].ToString());
		// After one move the tower's counter is one below turnMax.
		Assert.Equal(new[] { f.ConvId(3, 2), 2, 3, 2 }, new[] { tower.terrainId, tower.shotDir, tower.turnMax, tower.turnLeft });
		Assert.Equal("FireMountain", data["terrain"][f.ConvId(3, 2)].Value);
	}

	[Fact]
	public void TheSolverFindsTheMovesThatWinAStage()
	{
		GameEngine.Field f = Board(0, false);
		// A combo high enough that every win would drop an item.
		f.combo = 10;
		Character view = f.player[f.ConvId(2, 3)].viewObject;
		Vector3 at = view.transform.localPosition;
		MeshFilter hp = view.GetComponentsInChildren<Status>()[0].GetComponent<MeshFilter>();
		Vector3[] shown = hp.mesh.vertices;
		string drops = PrefsMan.stageGetItemData;
		GameEngine.FieldTurn.ResetFieldTurnSerialId();
		// Resets the turn serial numbers before the search.
		GameEngine.FieldTurn.limitStamina = -1;
		TurnSolver solver = new TurnSolver(new GameEngine.FieldTurn(f));
		while (solver.Update())
		{
		}
		List<TurnSolver.TurnBase> moves = solver.CreateTurnList();
		Assert.Equal(float.MaxValue, solver.maxLeafTurn.GetRate());
		GameEngine.Field replay = new GameEngine.Field(f);
		// The first entry of the list is the starting turn, so only the entries after it are
		// replayed: two moves out of the three entries.
		foreach (GameEngine.FieldTurn t in moves.GetRange(1, moves.Count - 1))
		{
			Move(replay, t.movX, t.movY);
		}
		Assert.True(replay.IsWin());
		Assert.Equal(3, moves.Count);
		// The search leaves the board on screen and the play log alone.
		EngineRunner.Frame();
		Assert.Equal(at, view.transform.localPosition);
		Assert.Equal(shown, hp.mesh.vertices);
		Assert.True(f.enemy[f.ConvId(4, 3)].viewObject != null);
		Assert.Equal(drops, PrefsMan.stageGetItemData);
	}
}
