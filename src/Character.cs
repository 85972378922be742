/*
 * Drives one board piece, a model plus a shadow copy, through animator triggers, tile-to-world
 * placement and coroutine sequences run by the HasFiber base in Update. Create builds the piece,
 * sets the terrain, wires both animators in SetShadow and makes the Status gauge; SetAnim depends
 * on that setup. Update also eases the position between two tiles by a rate that SyncAnimationRate
 * sets. The idle phase is shared statically, so every piece entering idle crossfades into the same
 * phase.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class Character : HasFiber
{

	public enum Anim
	{
		Idol,
		Battle,
		Dead,
		Hole,
		Lose,
		Win,
	}

	/// <summary>
	/// Applied to both the model and the shadow animator in SetShadow, so the two play in step.
	/// </summary>
	private const float cAnimatorSpeed = 0.98f;

	private Animator mAnimator;
	private Animator mAnimatorShadow;
	
	private Anim mAnimId;
	private Anim mNextAnimId;

	/// <summary>
	/// Current lerp factor between mStartPos and mNextPos. Update eases it toward mTargetRate.
	/// </summary>
	float mNowRate;

	float mTargetRate;
	
	/// <summary>
	/// Keys for named sequences, used to remove or query them. SetDeadPos reuses cExecDeadIn and
	/// SetEnemyComeIn reuses cExecRebirth, so IsExecDeadIn and IsExecRebirth also report those
	/// sequences.
	/// </summary>
	static int cSeqDelaySetAnim = "cSeqDelaySetAnim".GetHashCode();
	static int cExecDeadIn = "cExecDeadIn".GetHashCode();
	static int cExecRebirth = "cExecRebirth".GetHashCode();

	/// <summary>
	/// Shared by all pieces: the fractional phase of the idle state, which is written in Update and
	/// read when SetAnim crossfades into idle.
	/// </summary>
	static float sMaxIdolNormalizedTime = 0.0f;
	static int sIdolingName = Animator.StringToHash("Base Layer.idoling");

	Vector3 mStartPos = Vector3.zero;
	Vector3 mNextPos = Vector3.zero;

	GameObject mShadow = null;

	Status mStatus;

	TerrainLoader mTerrain;

	public Anim GetAnimId()
	{
		return mAnimId;
	}

	/// <summary>
	/// Trigger hashes indexed by the Anim ordinal, so the names in InitAnimId must follow the enum
	/// order.
	/// </summary>
	static int[] sAnimId = null;

	void InitAnimId()
	{
		if(sAnimId == null)
		{
			int len = System.Enum.GetNames(typeof(Anim)).Length;

			string[] name = new string[]
			{
				"idoling",
				"battle",
				"dead",
				"hole",
				"lose",
				"win",
			};

			// Keeps the name table the same length as the enum, because each index maps
			// one-to-one.
			D.Assert(len == name.Length, "AnimData Mismath");

			sAnimId = new int[len];

			for(int i=0; i<sAnimId.Length; i++)
			{
				sAnimId[i] = Animator.StringToHash(name[i]);
			}
		}
	}

	/// <summary>
	/// Counts down in game time. A delay of zero or less calls SetAnim on the sequence's first
	/// step.
	/// </summary>
	IEnumerator SeqDelaySetAnim(Anim aid, float delay_sec)
	{
		while(delay_sec > 0)
		{
			delay_sec -= TimeMan.deltaGameTime;
			yield return null;
		}

		SetAnim(aid);
	}

	public void SetAnimWithDelay(Anim aid, float delay_sec)
	{
		AddSequence(cSeqDelaySetAnim, SeqDelaySetAnim(aid, delay_sec));
	}

	/// <summary>
	/// Removing the delayed sequence first lets a direct call override a pending SetAnimWithDelay.
	/// The previous trigger is reset so it cannot fire again later. Idle also crossfades over 0.1 s
	/// into the idoling state at the shared phase.
	/// </summary>
	public void SetAnim(Anim aid)
	{
		RemoveSequence(cSeqDelaySetAnim);
		
		InitAnimId();
		
		mAnimator.ResetTrigger(sAnimId[(int)mAnimId]);
		mAnimatorShadow.ResetTrigger(sAnimId[(int)mAnimId]);
		
		if(aid == Anim.Idol)
		{
			mAnimator.SetTrigger(sAnimId[(int)aid]);
			mAnimatorShadow.SetTrigger(sAnimId[(int)aid]);
			
			mAnimator.CrossFade(sIdolingName, 0.1f, 0, sMaxIdolNormalizedTime);
			mAnimatorShadow.CrossFade(sIdolingName, 0.1f, 0, sMaxIdolNormalizedTime);
		}
		else
		{
			mAnimator.SetTrigger(sAnimId[(int)aid]);
			mAnimatorShadow.SetTrigger(sAnimId[(int)aid]);
		}
		
		mAnimId = aid;
	}

	/// <summary>
	/// Maps a tile to its world center, with rows running downward from the top of the terrain
	/// bounds. For example, with width 10, bounds size.x 100 and min.x -50, ix 2 gives px 10*2.5 =
	/// 25, so x = -25. z is iy*-10, so rows with larger iy get smaller z.
	/// </summary>
	public static Vector3 ConvCenterPosFromId(TerrainLoader terrain, int ix, int iy, bool is_clamp = true)
	{
		if(is_clamp)
		{
			ix = MathUtil.ClampI(ix, 0, terrain.GetWidth());
			iy = MathUtil.ClampI(iy, 0, terrain.GetHeight());
		}

		Vector3 size = terrain.GetTerrainAABB().size;
		Vector3 min = terrain.GetTerrainAABB().min;
		Vector3 max = terrain.GetTerrainAABB().max;

		float px = size.x / terrain.GetWidth() * (ix + 0.5f);
		float py = size.y / terrain.GetHeight() * (iy + 0.5f);

		float pz = iy * -10;

		return new Vector3(px + min.x, -py + max.y, pz);
	}

	public void CallDead()
	{
		Destroy(gameObject);
	}

	/// <summary>
	/// Waits one frame so the trigger can take effect, then waits until the hole state is active.
	/// It fades the status alpha as 1 minus the clip's normalized time and destroys the piece once
	/// the clip reaches 1.
	/// </summary>
	IEnumerator ExecHoleIn()
	{
		SetAnim(Anim.Hole);

		yield return null;

		while(mAnimator.GetCurrentAnimatorStateInfo(0).nameHash!=Animator.StringToHash("Base Layer.hole"))
		{
			yield return null;
		}
		
		while(mAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
		{
			mStatus.SetAlpha(1.0f - mAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime);
			yield return null;
		}
		
		CallDead();
	}

	public void SetHoleIn()
	{
		AddSequence(ExecHoleIn());
	}
	
	void Start()
	{

	}
	
	void UpdateRatePos()
	{
		transform.localPosition = Vector3.Lerp(mStartPos, mNextPos, mNowRate);
	}

	void Update()
    {
		UpdateFiber();

		AnimatorStateInfo animatorStateInfo = mAnimator.GetCurrentAnimatorStateInfo(0);

		if
		(
			animatorStateInfo.nameHash == sIdolingName &&
			sMaxIdolNormalizedTime < animatorStateInfo.normalizedTime
		)
		{
			// Stores only the fractional part. For example, a time of 2.3 against a stored 0.9
			// stores 0.3.
			sMaxIdolNormalizedTime = animatorStateInfo.normalizedTime % 1;
		}

		if(mTargetRate != mNowRate)
		{
			// Exponential ease: each frame closes deltaGameTime*15 of the gap, so about 25% of it
			// at 60 fps. Only a zero target gets an epsilon snap, which ends the updates once the
			// rate is close to zero.
			mNowRate = (mTargetRate - mNowRate) * TimeMan.deltaGameTime * 15.0f + mNowRate;

			if(mTargetRate==0.0f)
			{
				if(MathUtil.IsEqualF(mNowRate, 0.0f, MathUtil.cEPS))
				{
					mNowRate = 0.0f;
				}
			}

			UpdateRatePos();
		}
    }

	/// <summary>
	/// Jumps straight to the target instead of easing.
	/// </summary>
	public void SetLerpEnd()
	{
		mNowRate = mTargetRate;

		transform.localPosition = Vector3.Lerp(mStartPos, mNextPos, mNowRate);
	}
	
	public void ResetRateMover()
	{
		mTargetRate = 0.0f;
	}

	/// <summary>
	/// Sets the start and end tiles for the step. A blocked move, where the next tile equals the
	/// current one, gets a partial endpoint toward the player's unclamped tile, sized by
	/// AnimRateWithBlocked. A changed endpoint restarts the rate at 0, but a positive rate then
	/// overrides that.
	/// </summary>
	public void SyncAnimationRate(float rate, 
	                              int ix, int iy, 
								  int next_ix, int next_iy,
								  int player_move_ix, int player_move_iy)
	{
		Vector3 pos = ConvCenterPosFromId(mTerrain, ix, iy);
		Vector3 next = ConvCenterPosFromId(mTerrain, next_ix, next_iy);
		Vector3 player = ConvCenterPosFromId(mTerrain, player_move_ix, player_move_iy, false);

		mTargetRate = rate;

		mStartPos = pos;

		if(next == pos)
		{
			next = Vector3.Lerp(pos, player, DataMan.GetF(EId.AnimRateWithBlocked));
		}

		if((mNextPos - next).sqrMagnitude > MathUtil.cEPS)
		{
			mNowRate = 0;
		}

		if(rate > 0.0f)
		{
			mNowRate = rate;
		}

		mNextPos = next;

		UpdateRatePos();
	}

	/// <summary>
	/// Hides the status and moves the piece onto the GUI layer. It then rolls the piece in from
	/// just off the right edge, at its UI slot's height, to the slot over DeadRollSec. The z
	/// rotation unwinds from DeadRollRotateMax to 0.
	/// </summary>
	IEnumerator ExecDeadIn(int id, int hp)
	{
		mStatus.SetAlpha(0.0f);

		Vector3 end_pos = UIMain1.GetPlayerPos(id);
		Vector3 gui_scr_pos = UIUtil.GetGuiCameraPos(new Vector3(Screen.width+10, 0.0f, 0.0f));
		Vector3 start_pos = end_pos;
		start_pos.x = gui_scr_pos.x;

		float rotate_max = DataMan.GetF(EId.DeadRollRotateMax);

		Const.SetObjectLayer(gameObject, Const.cGUILayer);

		MathUtil.RateChanger rate = new MathUtil.RateChanger(0, 1, DataMan.GetF(EId.DeadRollSec));

		MathUtil.FunctionCurveHasParam param = new MathUtil.FunctionCurveHasParam();
		param.SetRateChanger(rate);
		param.AddHermite(0, 0.9f, 0,1,1.001f,0);
		param.AddHermite(0.9f, 1, 1.001f,0,1,0);

		transform.position = start_pos;


		SetAnim(Anim.Dead);
		
		Vector3 euler_rot = transform.rotation.eulerAngles;

		while(rate.Execute(TimeMan.deltaGameTime))
		{
			float t = param.Get();
	
			transform.position = Vector3.Lerp(start_pos, end_pos, t);
			transform.rotation = Quaternion.Euler(euler_rot.x, euler_rot.y, rotate_max * (1.0f - t));

			yield return null;
		}
		
		// Steps the wait by hand so it ends early if the game leaves Exec. Afterwards, Exec
		// restores full HP and idle, Win restores full HP and plays win, and any other state keeps
		// the dead pose.
		IEnumerator exec = TimeMan.Wait(1);

		while(exec.MoveNext() && GameMain.sState==GameMain.State.Exec) yield return null;


		switch(GameMain.sState)
		{
			case GameMain.State.Exec:
			{
				SetHP(hp, hp);
				SetAnim(Anim.Idol);
				break;
			}
				
			case GameMain.State.Win:
			{
				SetHP(hp, hp);
				SetAnim(Anim.Win);				
				break;
			}
		}


		yield return null;
	}

	public void SetDeadIn(int id, int hp)
	{
		AddSequence(cExecDeadIn, ExecDeadIn(id, hp));
	}

	/// <summary>
	/// Runs under the cExecDeadIn key. It slides the piece from its current position to the UI slot
	/// over 1 s along an eased curve.
	/// </summary>
	IEnumerator ExecSetDeadId(int id)
	{
		SetAnim(Anim.Idol);

		Vector3 start_pos = transform.position;
		Vector3 end_pos = UIMain1.GetPlayerPos(id);
		
		MathUtil.RateChanger rate = new MathUtil.RateChanger(0, 1, 1);
		
		while(rate.Execute(TimeMan.deltaGameTime))
		{
			float t = MathUtil.Get1IsSlowSlow(rate.Get());
			transform.position = Vector3.Lerp(start_pos, end_pos, t);
			yield return null;
		}
	}
	
	public void SetDeadPos(int id)
	{
		AddSequence(cExecDeadIn, ExecSetDeadId(id));
	}
	
	IEnumerator SeqStatusAlpha(float start, float end, float sec = 0.2f)
	{
		MathUtil.RateChanger rate = new MathUtil.RateChanger(start, end, sec);
		
		while(rate.Execute(TimeMan.deltaGameTime))
		{
			mStatus.SetAlpha(rate.Get());
			yield return null;
		}
	}

	/// <summary>
	/// The status fade-in runs as a separate unnamed sequence. The piece arcs in GUI space from its
	/// current spot to its tile, peaking 80 units above the start. It then returns to the default
	/// layer and snaps to the world tile.
	/// </summary>
	IEnumerator ExecRebirth(int ix, int iy, int hp)
	{
		SetAnim(Anim.Idol);

		AddSequence(SeqStatusAlpha(0.0f, 1.0f, 0.2f));

		SetHP(hp, hp);

		Const.SetObjectLayer(gameObject, Const.cGUITopLayer);

		Vector3 world_pos = ConvCenterPosFromId(mTerrain, ix, iy);
		// Projects the world tile through the main camera into GUI camera space, so the arc uses
		// the same coordinates as the GUI layer.
		Vector3 screen_pos = Const.mainCamera.WorldToScreenPoint(world_pos);
		Vector3 gui_pos = UIUtil.GetGuiCameraPos(screen_pos);
		Vector3 start_pos = transform.position;

		MathUtil.RateChanger rate = new MathUtil.RateChanger(0, 1, 1);

		MathUtil.ParabolaFunc parabola = new MathUtil.ParabolaFunc();
		parabola.SetupMaxHeight(start_pos.y, gui_pos.y, start_pos.y + 80.0f);

		Vector3 now_pos = transform.position;

		while(rate.Execute(TimeMan.deltaGameTime))
		{
			now_pos.x = (gui_pos.x - start_pos.x) * rate.Get() + start_pos.x;
			now_pos.y = parabola.Get(rate.Get());
			transform.position = now_pos;

			yield return null;
		}

		Const.SetObjectLayer(gameObject, Const.cDefaultLayer);

		transform.localPosition = world_pos;

		yield return null;
	}

	public void Rebirth(int ix, int iy, int hp)
	{
		AddSequence(cExecRebirth, ExecRebirth(ix, iy, hp));
	}

	/// <summary>
	/// Drops the piece from 100 pixels above the screen top at the tile's x. The peak equals the
	/// start height, so it only falls. It then plays a sound, goes idle and snaps to the world
	/// tile.
	/// </summary>
	IEnumerator ExecEnemyComeIn(int ix, int iy)
	{
		SetAnim(Anim.Battle);

		Const.SetObjectLayer(gameObject, Const.cGUITopLayer);

		Vector3 world_pos = ConvCenterPosFromId(mTerrain, ix, iy);
		Vector3 screen_pos = Const.mainCamera.WorldToScreenPoint(world_pos);
		Vector3 gui_pos = UIUtil.GetGuiCameraPos(screen_pos);
		Vector3 gui_top_pos = UIUtil.GetGuiCameraPos(new Vector3(0, Screen.height + 100.0f, 0));
		Vector3 start_pos = new Vector3(gui_pos.x, gui_top_pos.y, gui_pos.z);

		MathUtil.RateChanger rate = new MathUtil.RateChanger(0, 1, 1);
		
		MathUtil.ParabolaFunc parabola = new MathUtil.ParabolaFunc();
		parabola.SetupMaxHeight(start_pos.y, gui_pos.y, start_pos.y);
		
		Vector3 now_pos = transform.position;
		
		while(rate.Execute(TimeMan.deltaGameTime))
		{
			now_pos.x = (gui_pos.x - start_pos.x) * rate.Get() + start_pos.x;
			now_pos.y = parabola.Get(rate.Get());
			transform.position = now_pos;
			
			yield return null;
		}
		
		Const.SetObjectLayer(gameObject, Const.cDefaultLayer);

		SoundMan.Play(SndId.SE_toujou_robot, false, 0.0f, 0.031f, false, true);

		SetAnim(Anim.Idol);
		
		transform.localPosition = world_pos;
	}
	
	public void SetEnemyComeIn(int ix, int iy)
	{
		AddSequence(cExecRebirth, ExecEnemyComeIn(ix, iy));
	}
	
	public bool IsExecRebirth()
	{
		return IsExecSequence(cExecRebirth);
	}

	public bool IsExecDeadIn()
	{
		return IsExecSequence(cExecDeadIn);
	}

	/// <summary>
	/// mStatus is null until Create assigns it.
	/// </summary>
	public void SetHP(int hp, int max_hp)
	{
		if(mStatus != null)
		{
			mStatus.SetHP(hp, max_hp);
		}
	}

	public void UpdatePosition(int ix, int iy)
	{
		transform.localPosition = ConvCenterPosFromId(mTerrain, ix, iy);
	}

	/// <summary>
	/// Takes the first Animator under each object. The offset is divided by the parent's scale so
	/// it lands at the intended spacing; for example, offset (4,-2,0) with parent scale 2 gives
	/// (2,-1,0). The shadow must already have a parent.
	/// </summary>
	public void SetShadow(GameObject shadow)
	{
		mAnimator = gameObject.GetComponentsInChildren<Animator>()[0];
		mAnimatorShadow = shadow.GetComponentsInChildren<Animator>()[0];

		mAnimator.speed = cAnimatorSpeed;
		mAnimatorShadow.speed = cAnimatorSpeed;

		mShadow = shadow;

		Vector3 offset = DataMan.GetVec3(EId.ShadowOffset);
		Vector3 par_scale = shadow.transform.parent.transform.localScale;

		offset.x /= par_scale.x;
		offset.y /= par_scale.y;
		offset.z /= par_scale.z;

		mShadow.transform.localPosition = offset;
	}
	
	/// <summary>
	/// Loads the resource and its "_shadow" twin. The piece faces 180° unless is_rotate is set, and
	/// its z is taken from the parent transform.
	/// </summary>
	public static GameObject Create(Transform trans, string resource, TerrainLoader terrain, int ix, int iy, bool is_rotate, int now_hp, int max_hp, string num_prefix, string gauge_addfix)
	{
		string res = resource;

		Vector3 pos = ConvCenterPosFromId(terrain, ix, iy);
		pos.z = trans.position.z;
		
		GameObject prefab = ResourceManager.Load(res) as GameObject;
		GameObject prefab_shadow = ResourceManager.Load(res + "_shadow") as GameObject;

		float rot = 180.0f;

		if (is_rotate)
		{
			rot = 0.0f;
		}

		GameObject obj = Instantiate(prefab, pos, Quaternion.Euler(0, rot, 0)) as GameObject;

		GameObject obj_s = Instantiate(prefab_shadow, pos, Quaternion.Euler(0, rot, 0)) as GameObject;
		
		// Lowers each child of the model, and the shadow's child at the same index, to y -4.
		for(int i=0; i<obj.transform.childCount; i++)
		{
			obj.transform.GetChild(i).localPosition = new Vector3(0, -4, 0);
			obj_s.transform.GetChild(i).localPosition = new Vector3(0, -4, 0);
		}

		obj.transform.parent = trans;
		
		Character character = obj.AddComponent<Character>();

		character.mTerrain = terrain;

		// Parenting comes before SetShadow because SetShadow reads the parent's scale.
		obj_s.transform.parent = obj.transform;
		character.SetShadow(obj_s);

		if (is_rotate)
		{
			// The gauge z offset depends on facing: -2 when rotated, 1 otherwise.
			character.mStatus = Status.Create(obj.transform, new Vector3(0, 0, -2), now_hp, max_hp, num_prefix, gauge_addfix);
		}
		else
		{
			character.mStatus = Status.Create(obj.transform, new Vector3(0, 0, 1), now_hp, max_hp, num_prefix, gauge_addfix);
		}

		return obj;
	}
	
}
