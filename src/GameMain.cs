/*
 * Runs one play session of a stage as a chain of coroutines. Start hands ExecSetupStage to
 * SetExec, which loads the terrain, fits the camera, builds the Field and the two main UIs, then
 * starts either the interactive ExecMoveTurn loop or, in solver mode, the ExecCheckField search.
 * Update advances the running coroutine through UpdateFiber and then ticks the field. ExecMoveTurn
 * turns SlideMove4 swipes into player moves until the field ends, then takes the win path or hands
 * over to ExecLoseContinue, and ExecRetire can cut in at each of its wait points. The static
 * sState carries the current outcome, and UIMain2.isMask is raised while a phase runs its own
 * animation or dialog.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using static GameEngine;

public class GameMain : ModeBase
{ 
	/// <summary>
	/// Set once the tutorial has been shown, so a continue that re-enters ExecMoveTurn on this
	/// instance does not show it again.
	/// </summary>
	bool isShowTutorial = false;
	/// <summary>
	/// Accumulates the solver report; ExecCheckField writes it to a file and appends it to
	/// PrefsMan.solverModeSolvedString.
	/// </summary>
	string solvedString;
	/// <summary>
	/// Assigned only at the end of LoadStage, so it is null during loading, which is why Update
	/// checks it.
	/// </summary>
	GameEngine.Field mField;
	
	/// <summary>
	/// Swipe tracker polled by ExecMoveTurn; Start wires its cancel callback to IsMoveCancel.
	/// </summary>
	SlideMove4 mSlideMover = new SlideMove4();

	/// <summary>
	/// ExecMoveTurn resets this to Exec at its start; the win, lose and retire paths set Win or
	/// Lose.
	/// </summary>
	public static State sState = State.Exec;
	public enum State {
		Exec,
		Win,
		Lose,
	};

	/// <summary>
	/// Runs the retire confirmation raised through UIMain1.Instance.isRetire. On cancel it clears
	/// the flag and returns so the caller's loop resumes; on confirm it marks a loss, uses a heart,
	/// reports the retire, and after the retry window changes mode and then yields forever, so the
	/// calling turn loop never takes another step.
	/// </summary>
	IEnumerator ExecRetire()
	{
		UIMain2.isMask = true;

		// Presets result navigation to Close on the current stage, the same values
		// ExecLoseContinue sets.
		UIResult.sButtonGoto = UIResult.ButtonGoto.Close;
		UIResult.nextStartStageId = PrefsMan.nowStageId;
		UIWindow10.Create();

		while(UIWindow10.IsExec())
		{
			yield return null;
		}

		if( UIWindow10.IsCancel() )
		{
			UIMain2.isMask = false;
			UIMain1.Instance.isRetire = false;
			// yield break ends only this coroutine; the ExecMoveTurn loop that drives it carries
			// on.
			yield break;
		}

		sState = State.Lose;
		mField.SetAnimLose();

		PrefsMan.UseHeart(1);
		SoundMan.StopBGM();
		SoundMan.PlayBGM(SndId.BGM_gameover, true);
		ServerManager.Instance.GamesRetire();

		UIWindow5.Create();
		
		while(UIWindow5.IsExec())
		{
			yield return null;
		}

		SoundMan.StopBGM();

		if( UIWindow5.isRetry )
		{
			FadeManager.SetFadeOut( Const.cFADE_DEFAULT_SEC );
			while( FadeManager.IsExec() )
			{
				yield return null;
			}

			UIMain2.isMask = false;
			ServerManager.Instance.GamesRetry();
			// The endless yield after ChangeMode keeps this coroutine, and the ExecMoveTurn loop
			// driving it, from running any further.
			Main.ChangeMode(Mode.Game);
			while(true) yield return null;
		}
		else
		{
			FadeManager.SetFadeOut( Const.cFADE_DEFAULT_SEC );
			while( FadeManager.IsExec() )
			{
				yield return null;
			}

			UIMain2.isMask = false;
			Main.ChangeMode(Mode.SelectStage);
			while(true) yield return null;
		}

	}

	/// <summary>
	/// Given to mSlideMover in Start as its cancel check; it is true while a UIMain2 item flow
	/// runs.
	/// </summary>
	public bool IsMoveCancel()
	{
		return UIMain2.IsExecItem();
	}
	
	/// <summary>
	/// Offers a continue after a loss. Yes restores the idle animation and restarts ExecMoveTurn
	/// with is_continue true, which skips the HP top-up; No uses a heart, plays the lose telop and
	/// sound, shows the retry window, and reports retry or game over to the server before changing
	/// mode.
	/// </summary>
	IEnumerator ExecLoseContinue()
	{
		UIResult.sButtonGoto = UIResult.ButtonGoto.Close;
		UIResult.nextStartStageId = PrefsMan.nowStageId;
		UIMain2.isMask = true;

		UIContinue.Create(mField);
		yield return null;

		while(UIContinue.Instance.IsRunning())
		{
			yield return null;
		}

		// The answer is read before DestroyAll tears the continue UI down.
		bool is_yes = UIContinue.Instance.IsYes();

		UIContinue.DestroyAll();

		if( is_yes )
		{
			mField.SetAnimIdol();
			UIMain2.isMask = false;
			SetExec(ExecMoveTurn(true));
		}
		else
		{
			SoundMan.StopBGM();
			
			PrefsMan.UseHeart(1);
			SoundMan.Play( SndId.SE_zannen );
			UITelop.CreateLose();
			while( UITelop.IsExec() )
			{
				yield return null;
			}
			// Waits for the sound as well as the telop, so the game-over BGM starts only after
			// both end.
			while( SoundMan.IsPlaying( SndId.SE_zannen ) )
			{
				yield return null;
			}
			
			SoundMan.PlayBGM(SndId.BGM_gameover, true);
			

			UIWindow5.Create();
			
			while(UIWindow5.IsExec())
			{
				yield return null;
			}

			FadeManager.SetFadeOut( Const.cFADE_DEFAULT_SEC );
			while( FadeManager.IsExec() )
			{
				yield return null;
			}

			SoundMan.StopBGM();
			UIMain2.isMask = false;

			if( UIWindow5.isRetry )
			{
				ServerManager.Instance.GamesRetry();
				Main.ChangeMode(Mode.Game);
			}
			else
			{
				ServerManager.Instance.GamesOver();
				Main.ChangeMode(Mode.SelectStage);
			}


		}
	}
	
	/// <summary>
	/// Steps the solver in batches of 100 Update calls, logging the best leaf and yielding the
	/// running count after each batch, until Update returns false. The last value yielded is the
	/// total, which ExecCheckField reads from Current. Example: if Update returns false on call
	/// 250, it yields 100, 200, then 250.
	/// </summary>
	IEnumerator EvalSolver( TurnSolver solver )
	{
		int update_count = 0;
		bool is_solved = false;
		while( is_solved == false )
		{
			for( int i = 0 ; i < 100 ; i++ )
			{
				update_count++;
				if( solver.Update() == false )
				{
					is_solved = true;
					break;
				}
			}
			FieldTurn now_max = solver.maxLeafTurn as FieldTurn;

			D.Log( "["+update_count+"]"+
			       "Rate:"+now_max.GetRate()+
			       ",Stamina:"+now_max.field.stamina+
			       now_max.field.DebugLog() );

			yield return update_count;
		}
	}

	/// <summary>
	/// Same batching as EvalSolver, but the limit is checked only between batches, so the count can
	/// pass max_check by up to 99 when max_check is not a multiple of 100; with 20000 it stops
	/// exactly there.
	/// </summary>
	IEnumerator EvalSolverWithLimited( TurnSolver solver, int max_check = 50000 )
	{
		int update_count = 0;
		bool is_solved = false;
		while( is_solved == false && update_count < max_check )
		{
			for( int i = 0 ; i < 100 ; i++ )
			{
				update_count++;
				if( solver.Update() == false )
				{
					is_solved = true;
					break;
				}
			}

			FieldTurn now_max = solver.maxLeafTurn as FieldTurn;
			D.Log( "["+update_count+"]"+
			       "Rate:"+now_max.GetRate()+
			       ",Stamina:"+now_max.field.stamina+
			       now_max.field.DebugLog() );

			yield return update_count;
		}
	}

	/// <summary>
	/// Checks X before Y, so a turn with both set reports only the horizontal move; a turn with no
	/// movement gives an empty string.
	/// </summary>
	static string GetMoveStr( FieldTurn t )
	{
		if( t.movX > 0 ){  return "R"; }
		if( t.movX < 0 ){  return "L"; }
		if( t.movY > 0 ){  return "D"; }
		if( t.movY < 0 ){  return "U"; }

		return string.Empty;
	}

	void PrintTurnList( List<TurnSolver.TurnBase> solve_data )
	{
		// The last entry is the final state: its rate picks the Win or Lose prefix and its stamina
		// the End value.
		FieldTurn tmp_top = solve_data[solve_data.Count-1] as FieldTurn;
		
		string move_str = "Win:";
		// A rate at float.MinValue marks a losing line, as float.MaxValue marks a win in
		// ExecRepeatSolved.
		if( tmp_top.GetRate() <= float.MinValue )
		{
			move_str = "Lose:";
		}

		foreach( FieldTurn t in solve_data  )
		{
			move_str += GetMoveStr(t);
			move_str += ",";
		}
		// Example: entries with no move, R, then D give Move:Win:,R,D, followed by the end stamina
		// and the current staminaEval.
		solvedString += "Move:"+move_str+",End:"+tmp_top.field.stamina+"(Rate:"+FieldTurn.staminaEval+")\n";

		// Then appends every step with its index over the total and the field dump after it.
		for( int i = 0; i < solve_data.Count ; i++ )
		{
			FieldTurn t = solve_data[i] as FieldTurn;
			solvedString += "Step["+i+"/"+solve_data.Count+"]:"+ GetMoveStr(t)+
				"\n"+t.field.DebugLog()+"\n";
		}


		D.DTLog( "Move:"+move_str+",End:"+tmp_top.field.stamina+"\n"+tmp_top.field.DebugLog()+"\n" );
	}

	/// <summary>
	/// Asks the solver for its turn list and prints it through PrintTurnList.
	/// </summary>
	void PrintSolveData( TurnSolver solver )
	{
		FieldTurn tmp_top = solver.maxLeafTurn as FieldTurn;
		List<TurnSolver.TurnBase> solve_data = solver.CreateTurnList();
		PrintTurnList(solve_data);
	}
	
	/// <summary>
	/// Repeats a full search from the current field, raising FieldTurn.limitStamina after each win,
	/// until a pass finds no winning line; the last winning list is printed. Each pass resets
	/// serial ids, builds a new TurnSolver and runs at most 20000 updates.
	/// </summary>
	IEnumerator ExecRepeatSolved( int stamina_check_start = 0, int stamina_check_step = 1 )
	{
		DateTime date_time = DateTime.Now;

		FieldTurn.limitStamina = stamina_check_start;
		FieldTurn.staminaEval = 1.0f;

		bool is_check_end = false;
		List<TurnSolver.TurnBase> solve_data = null;
		int check_max = 20000;
		do
		{
			FieldTurn.ResetFieldTurnSerialId();
			TurnSolver solver = new TurnSolver( new FieldTurn(mField) );
			IEnumerator exec_solve = EvalSolverWithLimited(solver,check_max);
			while( exec_solve.MoveNext() )
			{
				yield return null;
			}
			FieldTurn now_solve = solver.maxLeafTurn as FieldTurn;
			if( now_solve.GetRate() >= float.MaxValue  )
			{
				solve_data = solver.CreateTurnList();
				{
 					// The limit always ends above the stamina the win finished with. Example:
 					// limit 0, step 1, win ending at stamina 3: the limit becomes 1, then, since 3
 					// >= 1, it jumps to 4.
 					FieldTurn.limitStamina += stamina_check_step;
					if( now_solve.field.stamina >= FieldTurn.limitStamina )
					{
						FieldTurn.limitStamina = now_solve.field.stamina+1;
					}
				}
			}
			else
			{
				is_check_end = true;
			}
		}while( is_check_end == false );

		// solve_data stays null if the first pass finds no win, and then nothing is printed.
		if( solve_data != null ) PrintTurnList(solve_data);
	}

	/// <summary>
	/// Solver-mode entry. A negative PrefsMan.solvedLimitStamina first runs a pass with no limit
	/// and the pre rate, and its best leaf's stamina becomes the limit; otherwise the stored limit
	/// is used. The second pass reuses the same solver with solvedStaminaRate, then the report is
	/// written to a file and appended to the saved string before a fade and mode change.
	/// </summary>
	IEnumerator ExecCheckField()
	{
		yield return null;
		Field.isSimulation = true;

		DateTime date_time = DateTime.Now;

		// Serial ids are reset before the root FieldTurn is built, so this search numbers its
		// turns from the start.
		FieldTurn.ResetFieldTurnSerialId();
		FieldTurn.limitStamina = PrefsMan.solvedLimitStamina;
		TurnSolver solver = new TurnSolver( new FieldTurn(mField) );

		solvedString += "**** Stage["+(PrefsMan.nowStageId+1)+"]****:Stamina:"+mField.stamina+"\n" + mField.DebugLog() + "\n";

		if( PrefsMan.solvedLimitStamina < 0 )
		{
			FieldTurn.limitStamina = -1;
			FieldTurn.staminaEval = PrefsMan.solvedPreStaminaRate;
			IEnumerator exec_solve = EvalSolver(solver);
			while( exec_solve.MoveNext() )
			{
				yield return null;
			}

			solvedString += "Depth First Mode:\n";
			PrintSolveData(solver);
		}

		//基準となる数値を求める
		int update_count = 0;
		// With no stored limit, the first pass's best stamina becomes the limit for the second
		// pass.
		FieldTurn solve = solver.maxLeafTurn as FieldTurn;
		if( PrefsMan.solvedLimitStamina < 0 )
		{
			FieldTurn.limitStamina = solve.field.stamina;
		}
		else
		{
			FieldTurn.limitStamina = PrefsMan.solvedLimitStamina;
		}
		solvedString += "LimitStamina:"+FieldTurn.limitStamina;
		D.DTLog( "LimveStamina:"+FieldTurn.limitStamina );

		FieldTurn.staminaEval = PrefsMan.solvedStaminaRate;
		// RecalcTurnRate applies the new staminaEval and limit to the turns the solver already
		// holds before the search continues on it.
		solver.RecalcTurnRate();
		{
			IEnumerator exec_solve = EvalSolver(solver);
			while( exec_solve.MoveNext() )
			{
				yield return null;
			}
			// Current holds the last yielded count, which is this pass's total update count.
			update_count = (int)exec_solve.Current;
		}
		solvedString += "Width-First Mode( DateTime:"+(DateTime.Now - date_time) + ",Times:"+update_count+")\n";
		PrintSolveData(solver);

		solvedString += "\n\n";
		// The name carries the one-based stage number and the rate, so runs with different rates
		// write different files.
		ResourceManager.WriteAllText( "solvedstage_"+(PrefsMan.nowStageId+1)+"_"+PrefsMan.solvedStaminaRate+".txt", solvedString );
		FadeManager.SetFadeOut( Const.cFADE_DEFAULT_SEC );
		while( FadeManager.IsExec() )
		{
			yield return null;
		}
		PrefsMan.solverModeSolvedString += solvedString;
		if( PrefsMan.isInstantDungeon )
		{
			Main.ChangeMode(Mode.NextInstant);
		}
		else{
			Main.ChangeMode(Mode.NextInstant);
		}

	}

	/// <summary>
	/// Main play loop. After the intro waits, optional tutorial and start telop, it repeats: wait
	/// for a fixed swipe direction, apply it to the field with the animation tied to the swipe,
	/// then commit the move through mField.Sync or cancel it. Retire requests are checked at each
	/// wait point. When the field ends it runs the lose path into ExecLoseContinue, or the win path
	/// that saves progress, shows the result and changes mode.
	/// </summary>
	IEnumerator ExecMoveTurn( bool is_continue = false )
	{
		UIMain2.isMask = true;

		//メモリゴミ箱
		System.GC.Collect();

		sState = State.Exec;
		PrefsMan.isReserveHeart = true;
		TieBattleSlot.ResetTieWinRate();
		
		{
			IEnumerator wait = TimeMan.Wait(0.5f);
			while( wait.MoveNext() )
			{
				yield return null;
			}
		}

		if( is_continue == false )
		{
			// HP is only topped up on a fresh start; a continue skips it.
			mField.AddPlayerHp();
		}
		{
			IEnumerator wait = TimeMan.Wait(0.5f);
			while( wait.MoveNext() )
			{
				yield return null;
			}
		}

		SoundMan.PlayBGM(SndId.BGM_game);

		// The tutorial is skipped when coming from another game or an instant-mode transition, and
		// shown at most once per instance.
		if( Main.GetPrevMode() != Mode.Game 
		   && Main.GetPrevMode() != Mode.NextInstant
		   && isShowTutorial==false )
		{
			isShowTutorial = true;
			UITutorial.Create(mField.stage.roundId);
			while( UITutorial.IsExec() )
			{
				yield return null;
			}
		}

		UITelop.CreateGameStart();
		while(UITelop.IsExec())
		{
			yield return null;
		}

		mField.SyncAllDeckRefPlayer();
		
		UIMain2.isMask = false;
		UIMain1.Instance.isRetire = false;

		
		// An item flow (the hint) resolves its own moves, so the end is only taken once it is over.
		while( mField.IsEnd() == false || UIMain2.IsExecItem() )
		{
			//滑走更新・移動方向が確定していなければ待ち
			mSlideMover.Update();

			if( UIMain1.Instance.isRetire )
			{
				IEnumerator exec = ExecRetire();
				while( exec.MoveNext() )
				{
					yield return null;
				}
			}
			
			// Polls until the direction is fixed; it also stops once the field has ended and no
			// item flow runs.
			while( mSlideMover.IsDirFix() == false && (mField.IsEnd()==false || UIMain2.IsExecItem()) )
			{
				yield return null;
				if( UIMain1.Instance.isRetire )
				{
					IEnumerator exec = ExecRetire();
					while( exec.MoveNext() )
					{
						yield return null;
					}
				}
				mSlideMover.Update();
			}
			
			if( mField.IsEnd()==false )
			{
				//移動方向が確定している
				Vector3 move_dir = mSlideMover.moveNoRate;
				// Swipe Y is negated before it reaches the field, so the two Y axes run in
				// opposite directions.
				mField.MovePlayer( (int)move_dir.x, -(int)move_dir.y );
				
				SlideMove4.Move now_move_state = SlideMove4.Move.None;
				//同じゆびで滑ったのであれば、続けてsliderMoveを取る。(中央でわずかに迷いが生じてもいいように);
				if( mSlideMover.IsDirFix() ) now_move_state = mSlideMover.state;
				// While the direction holds, the field animation follows the swipe progress
				// through SyncAnimationRate.
				while( mSlideMover.IsDirFix() && now_move_state == mSlideMover.state)
				{
					if( UIMain1.Instance.isRetire )
					{
						IEnumerator exec = ExecRetire();
						while( exec.MoveNext() )
						{
							yield return null;
						}
					}
					yield return null;
					mSlideMover.Update();
					mField.SyncAnimationRate(mSlideMover.moveRate);
				}
				//方向が決まって、なぞり終わったのならば、その方向で移動決定
				if( mSlideMover.IsDirFixEnd() )
				{
					if( UIMain1.Instance.isRetire )
					{
						IEnumerator exec = ExecRetire();
						while( exec.MoveNext() )
						{
							yield return null;
						}
					}


					// isMask stays raised for the whole of Sync and is lowered once the move has
					// played out.
					mField.isMovePlayer = true;
					UIMain2.SetVisibleHint(false);
					SoundMan.Play( SndId.SE_move );
					if( mField.IsSoundOnRailEnemy() )
					{
						SoundMan.Play( SndId.SE_rail );
					}
					UIMain2.isMask = true;



					IEnumerator exec_sync = mField.Sync();
					while( exec_sync.MoveNext() )
					{
						yield return null;
					}
					UIMain2.isMask = false;
				}
				else
				{
					//キャンセル;
					mField.ResetMovePlayer();
				}

				//ムーブ値をリセット
				mSlideMover.Reset();
				// One frame passes after Reset before the retire check and the next swipe is read.
				yield return null;
				if( UIMain1.Instance.isRetire )
				{
					IEnumerator exec = ExecRetire();
					while( exec.MoveNext() )
					{
						yield return null;
					}
				}
			}
			
		}
		
		// The loop exits only when the field has ended and no item flow runs; IsLose then picks
		// the branch.
		UIMain2.isMask = true;
		if( mField.IsLose() )
		{
			UIMain2.isMask = true;
			mField.SetAnimLose();
			sState = State.Lose;

			IEnumerator wait = TimeMan.Wait(1.0f);
			while( wait.MoveNext() )
			{
				yield return null;
			}
			// The lose path hands over to ExecLoseContinue through SetExec instead of running it
			// inline.
			SetExec( ExecLoseContinue() );
		}
		else
		{
			PrefsMan.isReserveHeart = false;

			// Unlocks the next stage only from the furthest open stage, clamped to the last index.
			// Example: with 10 stages, clearing stage 9 with openStageTop 9 gives 10, clamped to
			// 9.
			if( PrefsMan.openStageTop <= PrefsMan.nowStageId )
			{
				PrefsMan.openStageTop = PrefsMan.nowStageId+1;
				if( Params.stage.Count <= PrefsMan.openStageTop )
				{
					PrefsMan.openStageTop = Params.stage.Count - 1;
				}
			}


			UIMain2.SetVisibleHint(false);
			SoundMan.StopBGM();
			
			sState = State.Win;
			mField.SetAnimWin();
			
			IEnumerator wait = TimeMan.Wait(1.0f);
			while( wait.MoveNext() )
			{
				yield return null;
			}
			SoundMan.Play( SndId.SE_yattane );
			UITelop.CreateWin();
			while( UITelop.IsExec() )
			{
				yield return null;
			}
			
			while( SoundMan.IsPlaying( SndId.SE_yattane ) )
			{
				yield return null;
			}

			SoundMan.PlayBGM(SndId.BGM_clear, false);
			
			// Stars are set only outside instant-dungeon play.
			bool is_set_star = !PrefsMan.isInstantDungeon;
			IEnumerator exec = mField.ExecApplyWinData(is_set_star);

			while( exec.MoveNext() )
			{
				yield return null;
			}

			// After the win data flow, Retry restarts this mode at once, while NextStage and Close
			// set the stage the next mode starts from.
			UIResult.nextStartStageId = -1;
			if( UIResult.sButtonGoto == UIResult.ButtonGoto.Retry )
			{
				FadeManager.SetFadeOut( Const.cFADE_DEFAULT_SEC );
				while( FadeManager.IsExec() )
				{
					yield return null;
				}

				SoundMan.StopBGM();

				ServerManager.Instance.GamesRetry();
				UIMain2.isMask = false;
				Main.ChangeMode(Mode.Game);
				while(true) yield return null;
			}
			else if( UIResult.sButtonGoto == UIResult.ButtonGoto.NextStage )
			{
				UIResult.nextStartStageId = PrefsMan.nowStageId+1;
			}
			else if( UIResult.sButtonGoto == UIResult.ButtonGoto.Close )
			{
				UIResult.nextStartStageId = PrefsMan.nowStageId;
			}

			UIMain2.isMask = false;
			ServerManager.Instance.GamesClear();
			SoundMan.StopBGM();
			FadeManager.SetFadeOut( Const.cFADE_DEFAULT_SEC );
			while( FadeManager.IsExec() )
			{
				yield return null;
			}
			
			if( PrefsMan.isInstantDungeon )
			{
				Main.ChangeMode(Mode.NextInstant);
			}
			else{
				Main.ChangeMode(Mode.NextInstant);
			}
		}
	}
	
	/// <summary>
	/// Tears down both main UIs that ExecSetupStage created.
	/// </summary>
	void OnDestroy()
	{
		UIMain1.DestroyAll();
		UIMain2.DestroyAll();
	}
	
	GameEngine.Field CreateField( TerrainLoader terrain, int stage_id )
	{
		GameEngine.Field field = new GameEngine.Field(terrain,stage_id);
		return field;
	}
	
	/// <summary>
	/// Loads the ground and rail layers asynchronously, fits the camera to the screen aspect,
	/// measures the visible world area from the four screen corners, and places the camera over the
	/// terrain bounds with a bottom margin.
	/// </summary>
	IEnumerator LoadStage(int stage_id)
	{
		TerrainLayer.isDepthZ = true;
		TerrainLoader.isCenter = true;
		
		GameObject bg = BG.Create("BG/bg");
		bg.transform.parent = this.transform;
		bg.transform.position = new Vector3( 0, DataMan.GetF( EId.InGameFieldBGBottomOffsetY ), Const.cBaseStageBGOffsetZ );
		
		TerrainLoader terrain = new TerrainLoader();
		
		Shader shader = ResourceManager.Load("Unlit-Transparent-Alpha") as Shader;
		terrain.loadLayerHash = new Dictionary<string, bool>();
		terrain.loadLayerHash["Ground"] = true;
		terrain.loadLayerHash["Rails"] = true;
		IEnumerator exec = terrain.LoadFromResourceAsync( Params.stage[stage_id].map+".json", shader, shader, string.Empty );
		while( exec.MoveNext() )
		{
			yield return null;
		}
		terrain.GetTerrainLayer().SetLayerDepth(-0.1f);
		terrain.GetTerrainLayer().GetTop().transform.position = new Vector3(0,0,999798.0f);
		terrain.GetTerrainLayer().GetTop().transform.parent = this.transform;
		
		
		AABB aabb = terrain.GetTerrainAABB();

		float field_size = DataMan.GetF(EId.InGameFieldWidth);
		float screen_pixel_height = 0.0f;
		const float NORMAL_ASPECT = Const.cLWF_SCREEN_WIDTH / Const.cLWF_SCREEN_HEIGHT;
		float aspect = (float)Screen.width / (float)Screen.height;
		// At or below the threshold the field fits by width and the pixel height is derived from
		// it; wider screens scale the field size by the ratio to NORMAL_ASPECT and keep the base
		// height.
		if( aspect <= 0.6672227f )
		{
			Const.SetFitScreen(Const.mainCameraObject, true, field_size, 1000000, 0.1f );		
			screen_pixel_height = Const.cLWF_SCREEN_WIDTH / aspect;
		}
		else
		{
			float scale = aspect / NORMAL_ASPECT;
			Const.SetFitScreen(Const.mainCameraObject, true, field_size * scale, 1000000, 0.1f );	
			screen_pixel_height = Const.cLWF_SCREEN_HEIGHT;
		}
		
		//カメラの上下を求める;
		//補正用の上マージン;
		float up_height = 0.0f;

		//現在のカメラの上下左右の世界座標を求める;
		Vector3 cam_size = Vector3.zero;
		AABB cam_aabb = new AABB();
		cam_aabb.Add( InputMan.GetLocalMousePosition( Vector3.zero ) );
		cam_aabb.Add( InputMan.GetLocalMousePosition( new Vector3(Screen.width ,0 ,0) ) );
		cam_aabb.Add( InputMan.GetLocalMousePosition( new Vector3(Screen.width ,Screen.height,0 ) ) );
		cam_aabb.Add( InputMan.GetLocalMousePosition( new Vector3(0 ,Screen.height,0 ) ) );
		// The corner points bound the visible world area; its height converts the DataMan pixel
		// offset into world units for up_height.
		cam_size = cam_aabb.size;

		//画面のアスペクト比に対する上マージンを求める
		up_height = cam_size.y / screen_pixel_height * DataMan.GetF(EId.InGameFieldBottomOffsetY);

		GameEngine.Field field = CreateField(terrain,stage_id);

		Vector3 aabb_size = aabb.size;
		float pos_z = Const.cameraObject.transform.position.z;
		// Centres X on the terrain and puts the terrain bottom up_height above the view bottom.
		// Example: view height 20, terrain height 12, centre y 5, up_height 1 gives y = 5 + 4 - 1
		// = 8.
		Const.mainCameraObject.transform.position = new Vector3(aabb.center.x , aabb.center.y + 0.5f*(cam_size.y - aabb.size.y)-up_height, pos_z );
		field.SetFieldAABB( aabb );
		mField = field;
	}
	
	IEnumerator ExecSetupStage()
	{
		// Counts the play before loading; the for(;;) body always ends in yield break, so it runs
		// once.
		Params.stage[PrefsMan.nowStageId].stagePlayNum++;
		IEnumerator exec = null;
		for(;;)
		{
			exec = LoadStage(PrefsMan.nowStageId);
			while( exec.MoveNext() )
			{
				yield return null;
			}
			
			UIMain1.Create(mField);
			UIMain2.Create(mField);
			yield return null;
			
			UIMain2.SetVisibleHint(mField.isShowHint);
			
			mField.ExpandInstantItemStack();
			mField.CreateImmidiate();

			yield return null;
			FadeManager.SetFadeIn(Const.cFADE_DEFAULT_SEC);
			yield return null;
			
			// Solver mode replaces play with ExecCheckField; either one is started after the
			// fade-in has been requested.
			if( PrefsMan.isSolverMode )
			{
				SetExec( ExecCheckField() );
			}
			else
			{
				SetExec( ExecMoveTurn(false) );					
			}
			yield break;
		}
	}
	
	void Start()
	{
		// A game out of the solver's range is played for real, also after a solver run.
		Field.isSimulation = PrefsMan.isSolverMode;

		UIResult.sButtonGoto = UIResult.ButtonGoto.None;

		PrefsMan.isReserveHeart = true;
		AdManager.Instance.HideBannerAd();
		
		// The cancel check is wired before setup starts, so it is in place by the first swipe.
		mSlideMover.isMoveCancel = new SlideMove4.IsMoveCancel(this.IsMoveCancel);

		SetExec( ExecSetupStage() );
	}
	
	void Update()
	{
		// The coroutine step runs before the field update each frame.
		UpdateFiber();

		if( mField != null )
		{
			mField.Update();
		}
	}
}
