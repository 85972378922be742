/*
 * Runs a one-off login bonus slot on a single static GameObject, offset in z from the GUI camera.
 * Create makes that object and chains coroutines. A frame after a forced garbage collection, a
 * LoginSlot child fades in and spins until the stop button is pressed. The gold for the picture it
 * lands on is then added to PrefsMan.gold, and everything fades out and is destroyed. BGM is
 * paused and LWF buttons sleep while the object exists.
 */
using System.Collections;
using UnityEngine;

public class LoginBonusSlot : HasFiber
{
	enum State
	{
		BattleStart,
		BattleSlot,

		BattleExecute,
		BattleWin,
		BattleLose,
	}

	LoginSlot mSlot;
	UIBtnStop mBtnStop;
	float mLerpActorRate = 0f;
	Vector3 mStartPos = Vector3.zero;

	static GameObject sGameObject = null;
	static int cSlotPosOffsetY { get { return DataMan.GetI(EId.LoginBonus_SlotPosOffsetY, 0); } }
	public static int cSlotUIStopOffsetY { get { return DataMan.GetI(EId.LoginBonus_UIStopOffsetY, 0); } }

	IEnumerator ExecBattleStart(bool is_special)
	{
		System.GC.Collect();
		yield return null;
		SetExec((int) State.BattleSlot, ExecBattleSlot(is_special));
	}

	IEnumerator ExecBattleEnd()
	{
		{
			IEnumerator wait = TimeMan.Wait( 0.5f, TimeMan.ELevel.GameTime );
			while( wait.MoveNext() )		{ yield return null; }
		}

		// The amount depends on the picture the slot has settled on, so this runs only after the
		// slot has reached Wait.
		int gold_num = mSlot.GetGold();

		SoundMan.Play(SndId.SE_item_fly, false, 0f, 0.031f, false, true);
		UIPartsGold.StartAddEffect(gold_num);

		// ゴールドはランダム
		PrefsMan.gold += gold_num;

		{
			IEnumerator wait = TimeMan.Wait(0.5f, TimeMan.ELevel.GameTime);
			while (wait.MoveNext()) { yield return null; }
		}

		MathUtil.RateChanger rate = new MathUtil.RateChanger(1f, 0f, 0.5f);

		if (mBtnStop != null)
		{
			mBtnStop.DestroyAll();
		}

		while (rate.Execute(TimeMan.deltaGameTime))
		{
			mSlot.SetAlphaRate(rate.Get());
			yield return null;
		}

		// This is the object held in sGameObject, so IsExec turns false through Unity's null
		// comparison, and OnDestroy resumes BGM and wakes the buttons.
		Destroy(this.gameObject);

		yield return null;
	}

	IEnumerator ExecBattleSlot(bool is_special)
	{
		GameObject obj = new GameObject("LoginSlot");
		mSlot = obj.AddComponent<LoginSlot>();
		mSlot.Set(is_special);

		Const.SetObjectLayer(mSlot.gameObject, Const.cGUIUpperLayer);

		mSlot.SetAlphaRate(0f);

		obj.transform.parent = this.transform;
		mSlot.transform.localPosition = new Vector3(0f, cSlotPosOffsetY, -1f);

		// These waits span several frames, so LoginSlot.Start has already set the Wait state that
		// StartSlot asserts.
		float wait_sec = 0.25f;
		while (wait_sec > 0f)
		{
			wait_sec -= TimeMan.deltaGameTime;
			yield return null;
		}

		MathUtil.RateChanger rate = new MathUtil.RateChanger( 0f, 1f, 0.25f );

		while( rate.Execute(TimeMan.deltaGameTime) )
		{
			mSlot.SetAlphaRate( rate.Get() );
			yield return null;
		}

		{
			IEnumerator wait = TimeMan.Wait(0.25f, TimeMan.ELevel.GameTime);
			while (wait.MoveNext()) { yield return null; }
		}

		SoundMan.Play(SndId.SE_slot_loop, true, 0f, 0.031f, false, true);

		mSlot.StartSlot();
		while (!mSlot.IsMoveWait())
		{
			yield return null;
		}

		// The button is created only once the slot is in MoveWait, because entering that state
		// clears the slot's stop flag and an earlier Stop would be lost.
		mBtnStop = UIBtnStop.Create(true);
		while (!mBtnStop.isStop)
		{
			yield return null;
		}

		SoundMan.StopAll(SndId.SE_slot_loop);
		mSlot.Stop();

		// Stop only sets a flag; the slot still settles and blinks, so this waits for BlinkWait
		// and then for Wait.
		while (!mSlot.IsBlinkWait())
		{
			yield return null;
		}

		while (!mSlot.IsWait())
		{
			yield return null;
		}

		SetExec((int) State.BattleSlot, ExecBattleEnd());
	}

	void Set(bool is_special=false)
	{
		SetExec((int)State.BattleSlot, ExecBattleStart(is_special));
	}

	void Start()
	{
		SoundMan.PauseBGM(0.5f);
		LWFObjectWrap.PushButtonSleepAllLWF();
	}

    void OnDestroy()
    {
        SoundMan.ResumeBGM(0.5f);
        LWFObjectWrap.PopButtonSleepAllLWF();
    }

	void Update()
	{
		UpdateFiber();
	}

	static public bool IsExec()
	{
		return sGameObject != null;
	}

	static public LoginBonusSlot Instance
	{
		get
		{
			if( sGameObject != null )
				return sGameObject.GetComponent<LoginBonusSlot>();
			else
				return null;
		}
	}

	static public void Create( bool is_special=false )
	{
		if(sGameObject == null)
		{
			sGameObject = new GameObject("LoginBonusSlot");
			sGameObject.transform.position = Const.guiCameraObject.transform.position + new Vector3(0, 0, Const.cSLOT_BASE_OFFSET_Z);
			sGameObject.AddComponent< LoginBonusSlot >().Set(is_special);
		}
	}

	static	public void	DestroyAll()
	{
		Destroy( sGameObject );
	}
}
