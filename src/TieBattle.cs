/*
 * Runs a one-off tie-break mini-game between a player actor and an enemy actor. Create makes a
 * single TieBattle object, and Set stores the actors and win rate, starts the bar sequences and
 * enters ExecBattleStart. Control then passes through ExecBattleStart, ExecBattleSlot and
 * ExecBattleExecute to ExecBattleWin or ExecBattleLose, each stage handing over with SetExec.
 * ExecBattleSlot builds a TieBattleBack bar and a TieBattleSlot reel as children, spins the reel,
 * waits for the UIBtnStop press and for the reel to settle, and the reel's IsWin picks the ending.
 * Shared fields hold the bar target, read by SeqMoveBar and SeqMoveBarRandom, and mLerpActorRate,
 * read by the actor movers; either ending fades everything out and destroys the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class TieBattle : HasFiber
{
	TieBattleSlot mSlot = null;
	TieBattleBack mBack = null;
	UIBtnStop mBtnStop = null;
	/// <summary>
	/// Blend weight from 0 to 1 between mStartPos and each actor's bar-relative spot; it stays 0
	/// until ExecLerpActorRate raises it.
	/// </summary>
	float mLerpActorRate = 0f;

	GameEngine.Actor mPlayer = null;
	GameEngine.Actor mEnemy = null;

	/// <summary>
	/// Enemy's view position, captured in Set; both actors blend out from here, and at the end the
	/// winning actor is slid to this spot.
	/// </summary>
	Vector3 mStartPos = new Vector3();

	/// <summary>
	/// mMoveBarRate is the bar position that is drawn; it chases mMoveBarTargetRate, which
	/// SeqMoveBarRandom sways around mMoveBarTargetCenter by up to mMoveBarTargetRange.
	/// </summary>
	float mWinRate = 0.5f;
	float mMoveBarRate = 0.5f;
	float mMoveBarTargetRate = 0.5f;
	float mMoveBarTargetCenter = 0.5f;
	float mMoveBarTargetRange = 0.05f;
	float mMoveBarLerpSpeed = 15f;
	
	#region Static Params
	/// <summary>
	/// Shared key for the two actor movers and ExecLerpActorRate, so a single RemoveSequence call
	/// stops all of them.
	/// </summary>
	static int cCharacterMover = "cCharacterMover".GetHashCode();

	static float cBarCenterOffsetY
	{get{return DataMan.GetF(EId.TieBattle_BarCenterOffsetY);} }
	
	static int cSlotPosOffsetY
	{get{return DataMan.GetI(EId.TieBattle_SlotPosOffsetY);} }
	
	public static int cSlotUIStopOffsetY
	{get{return DataMan.GetI(EId.TieBattle_UIStopOffsetY);} }
	
	static int cCharaPosOffsetX
	{get{return DataMan.GetI(EId.TieBattle_CharaPosOffsetX);}}

	static int cCharaPosOffsetY
	{get{return DataMan.GetI(EId.TieBattle_CharaPosOffsetY);}}

	#endregion

	#region BarSequence
	
	IEnumerator SeqMoveBar()
	{
		for(;;)
		{
			// Each frame closes the fraction speed × deltaGameTime of the remaining gap; at 60 fps
			// that is about 15 × 0.0167 = 0.25, a quarter of the gap.
			mMoveBarRate += ((mMoveBarTargetRate - mMoveBarRate) * mMoveBarLerpSpeed * TimeMan.deltaGameTime);
			if(mBack != null)
			{
				// mBack stays null until ExecBattleSlot creates it, so the value keeps updating
				// with nothing drawn.
				mBack.SetCenterRate(mMoveBarRate);
			}
			yield return null;
		}
	}
	
	IEnumerator SeqMoveBarRandom()
	{
		float angle = MathUtil.GetRandFRange(0f, Mathf.PI*2f);
		
		float accel = 0.1f;
		
		for(;;)
		{
			yield return null;
			
			// With center 0.5 and range 0.05 the target stays between 0.45 and 0.55; a range of 0
			// pins it to the center.
			mMoveBarTargetRate = Mathf.Sin(angle)*mMoveBarTargetRange + mMoveBarTargetCenter;
			
			// Advances five full sine cycles per second of game time.
			angle += Mathf.PI*2f*TimeMan.deltaGameTime*5f;
		}
	}
	

	/// <summary>
	/// Range 0 stops the sway and pins the target at 1, where TieBattleBack draws no enemy bar;
	/// SetLoseBar pins it at 0 instead.
	/// </summary>
	void SetWinBar()
	{
		mMoveBarTargetRate			= 1f;
		mMoveBarTargetCenter		= 1f;
		mMoveBarTargetRange			= 0f;
	}

	void SetLoseBar()
	{
		mMoveBarTargetRate			= 0f;
		mMoveBarTargetCenter		= 0f;
		mMoveBarTargetRange			= 0f;
	}

	IEnumerator SeqMoveActorWithBarCenter(GameEngine.Actor actor, float offset_from_center_bar)
	{
		for(;;)
		{
			if(mBack != null)
			{
				// The target X follows the bar center every frame, so the actors track the bar as
				// it slides; the offset is +cCharaPosOffsetX for the player and its negative for
				// the enemy.
				Vector3 target_pos = new Vector3(mBack.GetCenterPosX() + offset_from_center_bar, cBarCenterOffsetY + cCharaPosOffsetY, Const.cSLOT_CHARA_OFFSET_Z);
				Vector3 pos = Vector3.Lerp(mStartPos, target_pos, mLerpActorRate);
				// Lerp would also blend in mStartPos.z, so the depth is reset to the slot
				// character layer.
				pos.z = Const.cSLOT_CHARA_OFFSET_Z;
				actor.viewObject.transform.position = pos;
			}

			yield return null;
		}
	}
	#endregion

	IEnumerator ExecLerpActorRate()
	{
		MathUtil.RateChanger rate = new MathUtil.RateChanger(0f, 1f, 0.5f);
		
		while(rate.Execute(TimeMan.deltaGameTime))
		{
			mLerpActorRate = MathUtil.Get1IsSlowSlow(rate.Get());
			yield return null;
		}
		// The loop can end before the eased value reaches 1, so the blend is set to exactly 1 to
		// leave the actors on their bar spots.
		mLerpActorRate = 1f;
	}
	enum State
	{
		BattleStart,
		BattleSlot,
		BattleExecute,
		BattleWin,
		BattleLose,
	}
	IEnumerator ExecBattleStart()
	{
		System.GC.Collect();

		yield return null;

		AddSequence(cCharacterMover, SeqMoveActorWithBarCenter(mPlayer, cCharaPosOffsetX));
		AddSequence(cCharacterMover, SeqMoveActorWithBarCenter(mEnemy, -cCharaPosOffsetX));

		// The movers run from here on, but while mBack is null they leave the actors where they
		// are.
		SetExec((int)State.BattleSlot, ExecBattleSlot());
	}

	IEnumerator ExecBattleExecute()
	{
		yield return null;
		
		// ExecBattleSlot hands over only once the slot is back in Wait, so the centered symbol is
		// final here.
		if(mSlot.IsWin())
		{
			SetExec((int)State.BattleSlot, ExecBattleWin());
		}
		else
		{
			SetExec((int)State.BattleSlot, ExecBattleLose());
		}
		
	}
	IEnumerator ExecBattleWin()
	{
		// Holds the bar at the middle during the first half-second pause before the result is
		// shown.
		mMoveBarTargetRate			= 0.5f;
		mMoveBarTargetCenter		= mMoveBarTargetRate;
		mMoveBarTargetRange			= 0.0f;
		
		{
			IEnumerator wait = TimeMan.Wait(0.5f, TimeMan.ELevel.GameTime);
			while(wait.MoveNext())
			{
				yield return null;
			}
		}
		
		// Sets both HP values but syncs only the winner's.
		mPlayer.hp = 1;
		mEnemy.hp = 0;
		mPlayer.SyncHP();
		
		SoundMan.Play(SndId.SE_win, false, 0f,0.031f);
		
		SetWinBar();
		{
			IEnumerator wait = TimeMan.Wait(0.5f, TimeMan.ELevel.GameTime);
			while(wait.MoveNext())
			{
				yield return null;
			}
		}
		
		// The same 1-to-0 rate fades the bar and slot and serves as the lerp weight: at 1 the
		// player stays at its current spot, at 0 it reaches mStartPos.
		MathUtil.RateChanger rate = new MathUtil.RateChanger(1f, 0f, 0.5f);

		// Stops the bar-following movers so they no longer overwrite the player position set in
		// the loop below.
		RemoveSequence(cCharacterMover);
		
		Vector3 start_pos = mStartPos;
		Vector3 target_pos = mPlayer.viewObject.transform.position;
		if(mBtnStop != null)
		{
			mBtnStop.DestroyAll();
		}
		while(rate.Execute(TimeMan.deltaGameTime))
		{
			mPlayer.viewObject.transform.position = Vector3.Lerp(start_pos, target_pos, MathUtil.Get1IsSlowSlow(rate.Get()));
			mBack.SetAlphaRate(rate.Get());
			mSlot.SetAlphaRate(rate.Get());
			yield return null;
		}
		if(mPlayer != null)
		{
			mPlayer.SetAnim(Character.Anim.Idol);
		}
		// Destroying the object runs OnDestroy. Afterward sGameObject compares equal to null, so
		// IsExec turns false and Create can start a new battle.
		Destroy(gameObject);
		yield return null;
	}
	
	
	/// <summary>
	/// Mirror of ExecBattleWin with the roles swapped: the enemy gets HP 1, the bar goes to 0, and
	/// the enemy slides back to mStartPos.
	/// </summary>
	IEnumerator ExecBattleLose()
	{
		mMoveBarTargetRate			= 0.5f;
		mMoveBarTargetCenter		= mMoveBarTargetRate;
		mMoveBarTargetRange			= 0.0f;

		{
			IEnumerator wait = TimeMan.Wait(0.5f, TimeMan.ELevel.GameTime);
			while(wait.MoveNext())
			{
				yield return null;
			}
		}

		mPlayer.hp = 0;
		mEnemy.hp = 1;
		mEnemy.SyncHP();

		SetLoseBar();
		SoundMan.Play(SndId.SE_lose, false, 0f,0.031f);
		{
			IEnumerator wait = TimeMan.Wait(0.5f, TimeMan.ELevel.GameTime);
			while(wait.MoveNext())
			{
				yield return null;
			}
		}
		
		MathUtil.RateChanger rate = new MathUtil.RateChanger(1f, 0f, 0.5f);

		RemoveSequence(cCharacterMover);
		
		Vector3 start_pos = mStartPos;
		Vector3 target_pos = mEnemy.viewObject.transform.position;
		if(mBtnStop != null)
		{
			mBtnStop.DestroyAll();
		}
		while(rate.Execute(TimeMan.deltaGameTime))
		{
			mEnemy.viewObject.transform.position = Vector3.Lerp(start_pos, target_pos, MathUtil.Get1IsSlowSlow(rate.Get()));
			mBack.SetAlphaRate(rate.Get());
			mSlot.SetAlphaRate(rate.Get());
			yield return null;
		}
		if(mEnemy != null)
		{
			mEnemy.SetAnim(Character.Anim.Idol);
		}
		Destroy(gameObject);
		yield return null;

	}
	
	IEnumerator ExecBattleSlot()
	{
		{
			GameObject obj = new GameObject("TieBattleBack");
			mBack = obj.AddComponent<TieBattleBack>();
		}
		mBack.transform.parent = transform;
		// The bar and slot are children placed in local space, so they take the z that Create gave
		// the root.
		mBack.transform.localPosition = new Vector3(0f, cBarCenterOffsetY, 0f);
		mBack.SetAlphaRate(0.0f);
		mBack.SetCenterRate(mWinRate);
		// The sway centers on mWinRate until the reel has been stopped.
		mMoveBarTargetCenter		= mWinRate;

		{
			GameObject obj = new GameObject("TieBattleSlot");
			mSlot = obj.AddComponent<TieBattleSlot>();
			mSlot.SetAlphaRate(0f);	
			obj.transform.parent = transform;
		}
		mSlot.transform.localPosition = new Vector3(0f,cSlotPosOffsetY, -1f);

		// Added under cCharacterMover, so the RemoveSequence call in either ending also stops it
		// if it is still running.
		AddSequence(cCharacterMover, ExecLerpActorRate());
		
		// Intro timing: a 0.25 s pause, a 0.25 s fade-in of bar and slot, then another 0.25 s
		// before the reel starts.
		float wait_sec = 0.25f;
		while(wait_sec > 0)
		{
			wait_sec -= TimeMan.deltaGameTime;
			yield return null;
		}
		
		{
			MathUtil.RateChanger rate = new MathUtil.RateChanger(0f, 1f, 0.25f);
			while(rate.Execute(TimeMan.deltaGameTime))
			{
				mBack.SetAlphaRate(rate.Get());
				mSlot.SetAlphaRate(rate.Get());
				yield return null;
			}
		}
		{
			IEnumerator wait = TimeMan.Wait(0.25f, TimeMan.ELevel.GameTime);
			while(wait.MoveNext())
			{
				yield return null;
			}
		}

		// Looping sound; it is stopped when the button is pressed, or in OnDestroy if the object
		// is destroyed first.
		SoundMan.Play(SndId.SE_slot_loop, true, 0f, 0.031f);
		mSlot.StartSlot();
		// The slot reaches MoveWait after its speed-up phase, so the stop button appears only once
		// the reel runs at full speed.
		while(!mSlot.IsMoveWait())
		{
			yield return null;
		}
		
		
		mBtnStop = UIBtnStop.Create();

		while(!mBtnStop.isStop)
		{
			yield return null;
		}
		
		SoundMan.StopAll(SndId.SE_slot_loop);
		
		// Stop only raises the slot's flag; the slot then settles and blinks by itself, and the
		// waits below track those states.
		mSlot.Stop();
		
		while(!mSlot.IsBlinkWait())
		{
			yield return null;
		}
		
		// The sway now centers on 0.5 while the result blinks.
		mMoveBarTargetCenter		= 0.5f;
		mMoveBarTargetRate			= MathUtil.Clamp(MathUtil.GetRandFHalf(mMoveBarTargetCenter, mMoveBarTargetRange), 0f, 1f);
		
		while(!mSlot.IsWait())
		{
			yield return null;
		}
		SetExec((int)State.BattleExecute, ExecBattleExecute());
	}
	IEnumerator ExecCenterMove()
	{
		float scale = 1f;
		for(;;)
		{
			scale -= TimeMan.deltaGameTime;
			if(scale < 0f){scale = 1f;}
			mBack.SetAlphaRate(scale);
			mBack.SetCenterRate(scale);
			
			yield return null;
		}
	}
	
	/// <summary>
	/// tie_win_rate seeds the drawn bar, its target and its center, so the bar starts at rest
	/// there. The enemy and its viewObject must be set, because mStartPos is read from them.
	/// </summary>
	void Set(GameEngine.Actor player, GameEngine.Actor enemy, float tie_win_rate)
	{
		mWinRate = tie_win_rate;
		mMoveBarRate = tie_win_rate;
		mMoveBarTargetRate = tie_win_rate;
		mMoveBarTargetCenter = tie_win_rate;
		AddSequence(SeqMoveBar());
		AddSequence(SeqMoveBarRandom());
		mPlayer = player;
		mEnemy = enemy;
		
		mStartPos = mEnemy.viewObject.transform.position;

		SetExec((int) State.BattleSlot, ExecBattleStart());
	}
	// Use this for initialization
	void Start () {
	}
	
	/// <summary>
	/// Covers every exit path, DestroyAll included, for the looping slot sound and the stop button.
	/// </summary>
	void OnDestroy()
	{
		SoundMan.StopAll(SndId.SE_slot_loop);
		if(mBtnStop != null)
		{
			mBtnStop.DestroyAll();
		}
	}

	// Update is called once per frame
	void Update () {
		UpdateFiber();
	}

	/// <summary>
	/// The running battle. Create ignores calls while this is set, so actors passed in the meantime
	/// are dropped.
	/// </summary>
	static GameObject sGameObject = null;
	
	public static bool IsExec()
	{
		return sGameObject != null;
	}
	
	public static TieBattle Instance
	{
		get
		{
			if(sGameObject != null)
			{
				return sGameObject.GetComponent<TieBattle>();
			}
			return null;
		}
	}
	
	public static void Create(GameEngine.Actor player, GameEngine.Actor enemy, float tie_win_rate)
	{
		if(sGameObject == null)
		{
			sGameObject = new GameObject("TieBattle");
			sGameObject.transform.position = new Vector3(0f, 0f, Const.cSLOT_BASE_OFFSET_Z);
			sGameObject.AddComponent<TieBattle>().Set(player, enemy, tie_win_rate);
		}
		
	}
	
	public static void DestroyAll()
	{
		Destroy(sGameObject);
	}
	
}
