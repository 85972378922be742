/*
 * Builds a slot reel as one mesh, rebuilt each frame from an atlas: a black backdrop, a title, a
 * column of pictures clipped to a window, and a frame. mNameList and mUVList hold the pictures in
 * parallel, bottom first, and mDrawOffsetY is where the bottom one starts. Spinning lowers that
 * offset, and SyncSlot appends a random picture and drops the bottom one to keep four. StartSlot
 * runs the sequence accelerate, full speed until Stop, ease onto the centre, four blinks, then
 * Wait; callers follow it through IsMoveWait, IsBlinkWait and IsWait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//データはログインボーナスのデータを	流用

public class LoginSlot : HasFiber
{
	enum State
	{
		Move,
		MoveWait,
		Wait,
		BlinkWait,
	}

	public enum Name
	{
		txt_login_bonus_1,
		txt_login_bonus_2,
		txt_login_bonus_3,

		Max
	}

	const float cFadeSec	= 0.25f;
	const float cSpeedMax	= 1200f;

	bool					mIsSpecialSlot = false;
	bool					mIsStop = false;

	/// <summary>
	/// This is the tint of every quad. Its alpha starts at 0 and SetAlphaRate drives it; a rate of
	/// 0.5 gives 127, since the cast truncates 127.5.
	/// </summary>
	Color32					mColor			= new Color32(255,255,255,0);
	List<Name>				mNameList = new List<Name>();
	List<UVData>			mUVList = new List<UVData>();
	float					mDrawOffsetY = -48;

	public static float sTieWinRate = 0.5f;

	//UIの上下端で、UV情報だけをクリップしたスロット絵を配置し、それ以外は頂点情報をクリップはせずコーナー付近で非表示となるようにする
	static int ApplyClippingSlotPicture(MeshCreator mesh, AtlasLoader atlas, Vector3 center_offset, List<UVData> slot_list, float slot_offset, Color32 col, float clip_window_half_height = 40f)
	{
		// Pictures are laid upward from slot_offset, each starting where the previous one ends. A
		// picture is drawn when its span touches the window from -clip_window_half_height to
		// +clip_window_half_height. The method returns the last drawn index, or -1 if none shows.
		int slot_max = slot_list.Count;
		float begin_offset = slot_offset;

		int slot_hit_id = -1;

		for (int i = 0; i < slot_max; i++)
		{
			//注目しているスロット絵のクリップ前の上端と下端位置
			float now_slot_clip_begin_offset = begin_offset;
			float now_slot_clip_end_offset = begin_offset + slot_list[i].pixel.y;

			begin_offset += slot_list[i].pixel.y;

			//スロット絵が見えているとき
			if (now_slot_clip_begin_offset <= clip_window_half_height && now_slot_clip_end_offset >= -clip_window_half_height)
			{
				//最後に見えていたスロット絵を覚えておく。
				slot_hit_id = i;

				UVData uv_clip = new UVData(slot_list[i]);

				Vector3 add_pos = new Vector3(uv_clip.pixel.x * -0.5f, now_slot_clip_begin_offset, 0f) + center_offset;

				//上に飛び出している分のクリップ
				if (now_slot_clip_end_offset > clip_window_half_height)
				{
					// With half-height 40, a picture 80 high spanning 20 to 100 overflows by 60,
					// so 0.25 of it is kept.
					float over_pixel_num = now_slot_clip_end_offset - clip_window_half_height;
					float clip_ratio = (uv_clip.pixel.y - over_pixel_num) / uv_clip.pixel.y;
					uv_clip.ClipAnchorBottom(clip_ratio);
				}

				//下に飛び出している分のクリップ
				if (now_slot_clip_begin_offset < -clip_window_half_height)
				{
					// A span from -100 to -20 lies 60 below the window, so 0.25 is kept and the
					// quad starts at -40.
					float under_pixel_num = -clip_window_half_height - now_slot_clip_begin_offset;
					float clip_ratio = (uv_clip.pixel.y - under_pixel_num) / uv_clip.pixel.y;
					add_pos.y += under_pixel_num;
					uv_clip.ClipAnchorTop(clip_ratio);
				}

				mesh.AddRectangleXY(add_pos, uv_clip.pixel.x, uv_clip.pixel.y);
				mesh.AddRectangleUV(uv_clip);
				mesh.AddRectangleColor(col);
			}
			//見えていない状態がになったので終了
			else if (slot_hit_id > 0)
			{
				break;
			}
		}

		return slot_hit_id;
	}

	int Apply(bool is_win, MeshCreator mesh, AtlasLoader atlas, bool is_light=false)
	{
		UVData black = atlas.GetUV("black");

		UVData bg_name = atlas.GetUV("bg_login_bonus");

		if(mIsSpecialSlot)
		{
			bg_name = atlas.GetUV("bg_special_bonus");
		}

		UVData base_mask_01 = atlas.GetUV("base_login_bonus_frame_0");
		UVData base_mask_bg = atlas.GetUV("base_login_bonus_bg_1");

		if(is_light)
		{
			base_mask_01 = atlas.GetUV("base_login_bonus_frame_1");
			base_mask_bg = atlas.GetUV("base_login_bonus_bg_2");
		}

		mesh.AddRectangleXY(new Vector3(-2048f, -2048f, 10f), 4096f, 4096f);
		mesh.AddRectangleUV(black);
		mesh.AddRectangleColor(mColor);

		// Puts the title just above the frame. A frame 100 high and a title 60 high give an offset
		// of 80, so the title's lower edge sits at 80 - 30 = 50, the frame's top.
		float bg_offset = (base_mask_01.pixel.y + bg_name.pixel.y) * 0.5f;

		mesh.AddRectangleXY(new Vector3(bg_name.pixel.x * -0.5f, bg_offset + bg_name.pixel.y * -0.5f, 0.1f), bg_name.pixel.x, bg_name.pixel.y);
		mesh.AddRectangleUV(bg_name);
		mesh.AddRectangleColor(mColor);

		//見えないけど、目印用
		mesh.AddRectangleXY(new Vector3(base_mask_bg.pixel.x * -0.5f, base_mask_bg.pixel.y * -0.5f, 0.1f), base_mask_bg.pixel.x, base_mask_bg.pixel.y);
		mesh.AddRectangleUV(base_mask_bg);
		mesh.AddRectangleColor(mColor);

		int res = ApplyClippingSlotPicture(mesh, atlas, Vector3.zero, mUVList, mDrawOffsetY, mColor);

		//枠外側
		mesh.AddRectangleXY(new Vector3(base_mask_01.pixel.x * -0.5f, base_mask_01.pixel.y * -0.5f, -0.1f), base_mask_01.pixel.x, base_mask_01.pixel.y);
		mesh.AddRectangleUV(base_mask_01);
		mesh.AddRectangleColor(mColor);

		return res;
	}

	void CreateMesh()
	{

		MeshCreator mesh = new MeshCreator();
		AtlasLoader atlas = GameResource.loginBonus;

		mesh.AddRectangleXY(Vector2.zero, 1f, 1f);
		mesh.AddRectangleUV(Vector2.zero, Vector2.one);
		mesh.AddRectangleColor(new Color32(255, 255, 255, 0));

		Shader shader = ResourceManager.Load("Unlit-Transparent-Alpha") as Shader;
		Material material   = new Material( shader );
		material.mainTexture = atlas.GetTexture();
		material.mainTextureOffset = Vector2.zero;
		material.mainTextureScale = Vector2.one;

		mesh.ApplyMeshToGameObject(this.gameObject, material, true);

		// Rotation keeps the count at four afterwards, so the hit entry is always index 1.
		for( int i=0; i<4; ++i )
		{
			AddSlotRandom();
		}

		mDrawOffsetY = GetCenterSlotOffset();
	}

	void SyncSlot( bool is_win, bool is_light, bool is_add_slot_object=true )
	{
		MeshCreator mesh = new MeshCreator();
		AtlasLoader atlas = GameResource.loginBonus;

		int hit_id = Apply( is_win, mesh, atlas, is_light );

		if( is_add_slot_object )
		{
			// Rotates when the last picture has come into view or the offset has fallen below the
			// centring value. RemoveTop raises the offset by the removed height, so the remaining
			// pictures stay in place.
			if (hit_id >= mUVList.Count - 1 || mDrawOffsetY < GetCenterSlotOffset() )
			{
				AddSlotRandom();
				RemoveTop();
			}
		}

		mesh.ApplyMeshToMeshFilter( this.gameObject.GetComponent<MeshFilter>(), false );
	}


	float GetCenterSlotOffset()
	{
		// Returns the negated distance from the bottom picture's lower edge to the middle of entry
		// Count-3. Four pictures 80 high give 40 + 80 = 120, and -120 places picture 1 over
		// -40..40, centred in the window.
		float center_offset = mUVList[0].pixel.y * 0.5f;
		for (int i = 1; i <= mUVList.Count - 3; i++)
		{
			center_offset += (mUVList[i - 1].pixel.y + mUVList[i].pixel.y) * 0.5f;
		}
		return -center_offset;
	}

	IEnumerator ExecSlotMoveWait()
	{
		// The flag is cleared on entry, so a Stop made before this state is dropped.
		mIsStop = false;
		while(!mIsStop)
		{
			mDrawOffsetY -= cSpeedMax * TimeMan.deltaGameTime;
			SyncSlot( false, false );
			yield return null;
		}

		// Only SyncSlot's rotation lifts the offset above the centring value, so this loop ends on
		// the next picture.
		while( mDrawOffsetY < GetCenterSlotOffset() )
		{
			mDrawOffsetY -= cSpeedMax * TimeMan.deltaGameTime;
			SyncSlot( false, false );
			yield return null;
		}

		float start_offset = mDrawOffsetY;
		float end_offset = GetCenterSlotOffset();

		// Each frame closes 10 × deltaGameTime of the gap, about a sixth at 60 fps, until within
		// 0.5. Rotation is off here, so the chosen picture stays put.
		while (!MathUtil.IsEqualF(mDrawOffsetY, end_offset, 0.5f))
		{
			mDrawOffsetY += (end_offset - mDrawOffsetY) * TimeMan.deltaGameTime * 10f;
			SyncSlot(false, false, false);
			yield return null;
		}
		SyncSlot( true, true, false );

		D.Log("--->Ans:" + GetNowSlotHit());

		yield return null;

		SetExec((int)State.BlinkWait, ExecBlinkWait());
	}

	IEnumerator ExecSlotMove()
	{
		MathUtil.RateChanger rate = new MathUtil.RateChanger(0f, 1f, 0.5f);
		MathUtil.FunctionCurveHasParam speed_rate = new MathUtil.FunctionCurveHasParam();

		//0.0~0.1区間を0.0~1.0でイージングかけて、それ以降を一定
		speed_rate.AddHermite(0f, 0.1f, 0f, 0f, -0.1f, 0f);
		speed_rate.AddHermite(0.1f, 1f, -0.1f, 0f, 1f, 0f);

		speed_rate.SetRateChanger(rate);

		while (rate.Execute(TimeMan.deltaGameTime))
		{
			// Speed is the curve value times 1200 over the 0.5 s ramp; full speed then continues
			// in ExecSlotMoveWait.
			mDrawOffsetY -= speed_rate.Get() * cSpeedMax * TimeMan.deltaGameTime;
			SyncSlot( true, false );
			yield return null;
		}

		SetExec((int)State.MoveWait, ExecSlotMoveWait());
	}

	IEnumerator ExecBlinkWait()
	{
		float blink_sec = 0.06f;

		for (int i = 0; i < 4; i++ )
		{
			SyncSlot( true, true );

			//光らせる
			for (float sec = blink_sec; sec > 0f; )
			{
				sec -= TimeMan.deltaGameTime;
				yield return null;
			}

			SyncSlot( true, false );

			//通常状態
			for (float sec = blink_sec; sec > 0f; )
			{
				sec -= TimeMan.deltaGameTime;
				yield return null;
			}
		}

		SetExec((int)State.Wait, ExecWait(true));
	}

	IEnumerator ExecWait(bool is_light=false)
	{
		while (true)
		{
			SyncSlot( true, is_light );
			yield return null;
		}
	}

	public void StartSlot()
	{
		D.Assert(IsWait(), "Slot not ready");
		SetExec((int)State.Move, ExecSlotMove());
	}

	public void Stop()
	{
		mIsStop = true;
	}

	public bool IsWait()
	{
		return GetStateId() == (int)(State.Wait);
	}

	public bool IsBlinkWait()
	{
		return GetStateId() == (int)(State.BlinkWait);
	}

	public bool IsMoveWait()
	{
		return GetStateId() == (int)(State.MoveWait);
	}

	public Name GetNowSlotHit()
	{
		// With four pictures this is index 1, the one centred in the window; with fewer than three
		// entries it falls back to 0.
		int hit_num = mNameList.Count - 3;
		if( hit_num < 0 )	hit_num = 0;
		return mNameList[hit_num];
	}

	public int GetGold()
	{
		float[] gold_data = DataMan.GetFArray(EId.LoginBonus_Slot_Gold);
        D.Assert(gold_data.Length == (int)Name.Max, "Slot ProbArray is over or under flow");

		int slot_hit_id = (int)GetNowSlotHit();

		return (int)gold_data[slot_hit_id];
	}

	public void SetAlphaRate( float rate )
	{
		mColor.a = (byte)(255f * rate);
	}

	int GetLoginSlotRandId()
	{
		float rand = MathUtil.GetRandF();
		float[] prob_data = DataMan.GetFArray(EId.LoginBonus_Slot_Prob);
        D.Assert( prob_data.Length == (int) Name.Max,"Slot ProbArray is over or under flow");

		// Subtracts each probability from the roll. With [0.5, 0.3, 0.2], a roll of 0.7 passes
		// 0.5, leaves 0.2 and picks index 1; a roll beyond the total gives 0.
		for (int i = 0; i < prob_data.Length; ++i)
		{
			if (rand <= prob_data[i])
			{
				return i;
			}
			rand -= prob_data[i];
		}

		return 0;
	}

	void AddSlotRandom()
	{
		int random_id = GetLoginSlotRandId();
		AddSlot((Name)random_id);
	}

	void AddSlot(Name name_data)
	{
		mNameList.Add(name_data);
		// The sprite is looked up by the enum member's name, so these names must match atlas
		// sprite names.
		mUVList.Add( new UVData(GameResource.loginBonus.GetUV(name_data.ToString())) );
	}

	void RemoveTop()
	{
		if (mUVList.Count > 0)
		{
			mDrawOffsetY += mUVList[0].pixel.y;
			mNameList.RemoveAt(0);
			mUVList.RemoveAt(0);
		}
	}

	public void Set(bool is_special)
	{
		mIsSpecialSlot = is_special;
	}

	public static void ResetTieWinRate()
	{
		sTieWinRate = 0.5f;
	}

	public static void UpdateTieWinRate()
	{
		sTieWinRate *= 0.5f;
	}

	void Awake()
	{
		//データの読み込み
		CreateMesh();
	}

	void Start()
	{
		SetExec((int)State.Wait, ExecWait());
	}

	void OnDestroy()
	{
	}

	void Update()
	{
		UpdateFiber();
	}
}
