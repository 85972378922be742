/*
 * Runs a two-symbol slot reel drawn as a single mesh. mNameList and mUVList hold the same symbols
 * in parallel, stacked upward from mDrawOffsetY, and scrolling lowers that offset. When the last
 * symbol comes into view or the offset passes the center position, SyncSlot appends a random
 * symbol and drops the first, shifting the offset so nothing jumps. States run Wait, then Move
 * (0.5 s speed-up) after StartSlot, MoveWait (full speed until Stop, then settling), BlinkWait and
 * Wait again, and TieBattle polls them through IsMoveWait, IsBlinkWait and IsWait. The symbol at
 * index Count-3 sits centered in the window and decides IsWin.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class TieBattleSlot : HasFiber
{
	public enum Name
	{
		txt_tie_slot_1=0,
		txt_tie_slot_2,
		Max,
	}
	/// <summary>
	/// Static, so it persists across battles: the chance that AddSlotRandom adds txt_tie_slot_1. It
	/// is unrelated to the tie_win_rate passed to TieBattle.Create.
	/// </summary>
	public static float sTieWinRate = 0.5f;
	#region define

	const float cFadeSec = 0.25f;
	/// <summary>
	/// Full scroll speed, in units per second of game time.
	/// </summary>
	const float cSpeedMax = 1200f;
	#endregion

	#region private functions
	
	/// <summary>
	/// Lays symbols upward from slot_offset and draws only what overlaps ±clip_window_half_height.
	/// Example with 80-high symbols, offset -100 and half height 40: symbol 0 spans -100..-20,
	/// loses 60 at the bottom (visible 0.25) and is drawn from -40. Symbol 1 spans -20..60 and
	/// loses 20 at the top (visible 0.75). Symbol 2 is outside, so the call returns 1, the last
	/// index drawn; it returns -1 if none is drawn.
	/// </summary>
	static int ApplyClippingSlotPicture(MeshCreator mesh, AtlasLoader atlas, Vector3 center_offset, List<UVData> slot_list, float slot_offset, Color32 col, float clip_window_half_height = 40f)
	{
		int num = slot_list.Count;
		float offset = slot_offset;
		int center_slot = -1;
		for(int i=0;i<num;++i)
		{
			float bottom_of_slot = offset;
			float top_of_slot = offset + slot_list[i].pixel.y;
			offset += slot_list[i].pixel.y;
			if(bottom_of_slot > clip_window_half_height || top_of_slot < -clip_window_half_height)
			{
				// Once a symbol above index 0 has been drawn, the first symbol past the window
				// ends the scan.
				if(center_slot > 0){return center_slot;}
				continue;
			}
			center_slot = i;
			UVData uv = new UVData(slot_list[i]);
			Vector3 pos = new Vector3(uv.pixel.x * -0.5f, bottom_of_slot, 0f) + center_offset;
			if(clip_window_half_height < top_of_slot)
			{
				//上にはみ出した
				float hang_out = top_of_slot - clip_window_half_height;
				float visible_rate = (uv.pixel.y - hang_out) / uv.pixel.y;
				uv.ClipAnchorBottom(visible_rate);
			}
			if(-clip_window_half_height > bottom_of_slot)
			{
				//下にはみ出した
				float hang_out = -clip_window_half_height - bottom_of_slot;
				float visible_rate = (uv.pixel.y - hang_out) / uv.pixel.y;
				pos.y += hang_out;
				uv.ClipAnchorTop(visible_rate);
			}
			
			
			mesh.AddRectangleXY(pos, uv.pixel.x, uv.pixel.y);
			mesh.AddRectangleUV(uv);
			mesh.AddRectangleColor(col);
			
		}
		
		return center_slot;
	}
	
	/// <summary>
	/// Draws the background at z 0.1, the symbols at 0 and the frame at -0.1. is_light swaps in the
	/// win or lose variants of the frame and background.
	/// </summary>
	int Apply(bool is_win, MeshCreator mesh, AtlasLoader atlas,  bool is_light = false)
	{
		
		UVData window_frame = atlas.GetUV("base_tie_slot_frame_0");
		UVData window_frame_bg = atlas.GetUV("base_tie_slot_bg_1");

		if(is_light)
		{
			if(is_win)
			{
				window_frame = atlas.GetUV("base_tie_slot_frame_1");
				window_frame_bg = atlas.GetUV("base_tie_slot_bg_2");
			}
			else
			{
				window_frame = atlas.GetUV("base_tie_slot_frame_2");
				window_frame_bg = atlas.GetUV("base_tie_slot_bg_2");
			}
		}
		else
		{
			window_frame = atlas.GetUV("base_tie_slot_frame_0");
			window_frame_bg = atlas.GetUV("base_tie_slot_bg_1");
		}
		
		
		mesh.AddRectangleXY(new Vector3(window_frame_bg.pixel.x * -0.5f, window_frame_bg.pixel.y * -0.5f, 0.1f)
							,window_frame_bg.pixel.x				, window_frame_bg.pixel.y								);
		mesh.AddRectangleUV(window_frame_bg);
		mesh.AddRectangleColor(mColor);

		// Everything uses mColor, so an alpha set by SetAlphaRate shows on the next SyncSlot.
		int center_slot = ApplyClippingSlotPicture(mesh, atlas, Vector3.zero, mUVList, mDrawOffsetY, mColor);
		
		mesh.AddRectangleXY(new Vector3(window_frame.pixel.x * -0.5f, window_frame.pixel.y * -0.5f, -0.1f)
							,window_frame.pixel.x,window_frame.pixel.y);
		mesh.AddRectangleUV(window_frame);
		mesh.AddRectangleColor(mColor);

		
		return center_slot;
	}
	
	
	void CreateMesh()
	{
		MeshCreator mesh = new MeshCreator();
		
		AtlasLoader atlas = GameResource.tieBattle;
		
		mesh.AddRectangleXY(Vector2.zero, 1f, 1f);
		mesh.AddRectangleUV(Vector2.zero, Vector2.one);
		mesh.AddRectangleColor(new Color32(255,255,255,0));
		
		Shader shader = ResourceManager.Load("Unlit-Transparent-Alpha") as Shader;		
		Material mat = new Material(shader);
		
		mat.mainTexture = atlas.GetTexture();
		mat.mainTextureOffset	= Vector2.zero;
		mat.mainTextureScale	= Vector2.one;
		
		mesh.ApplyMeshToGameObject(gameObject, mat);		
		
		// Four random symbols, with the offset chosen so the symbol at index 1 starts centered.
		for(int i=0;i<4;++i)
		{
			AddSlotRandom();
		}
		mDrawOffsetY = GetCenterSlotOffset();
	}
	
	void SyncSlot(bool is_win, bool is_light, bool is_add_slot_object = true)
	{
		MeshCreator mesh = new MeshCreator();
		AtlasLoader atlas = GameResource.tieBattle;
		int slot = Apply(is_win, mesh, atlas, is_light);
		
		
		//間際が見えたら更新
		if(is_add_slot_object)
		{
			// Refreshes when the last symbol is drawn or the scroll has passed the center offset;
			// RemoveTop adds the removed height back to the offset, so the visible symbols keep
			// their screen positions.
			if(slot >= mUVList.Count-1 || mDrawOffsetY < GetCenterSlotOffset())
			{
				AddSlotRandom();
				RemoveTop();
			}
		}
		
		mesh.ApplyMeshToMeshFilter(gameObject.GetComponent<MeshFilter>(),false);
	}
	
	/// <summary>
	/// The sum telescopes to the heights of symbols 0..Count-4 plus half of symbol Count-3, so this
	/// offset centers symbol Count-3 at 0. With four 80-high symbols: 40 + 80 = 120, which returns
	/// -120, and symbol 1 spans -40..40.
	/// </summary>
	float GetCenterSlotOffset()
	{
		float center_offset = mUVList[0].pixel.y * 0.5f;
		
		for(int i = 1;i <= mUVList.Count-3;++i)
		{
			center_offset +=  (mUVList[i-1].pixel.y + mUVList[i].pixel.y) * 0.5f;
		}
		return -center_offset;
	}
	
	IEnumerator ExecSlotMoveWait()
	{
		mIsStop = false;
		while(!mIsStop)
		{
			mDrawOffsetY -= cSpeedMax * TimeMan.deltaGameTime;
			SyncSlot(false, false, true);
			yield return null;
		}
		// After Stop, keeps full speed until a refresh lifts the offset back to or above the
		// center offset, so the next loop always eases downward onto it.
		while(mDrawOffsetY < GetCenterSlotOffset())
		{
			mDrawOffsetY -= cSpeedMax * TimeMan.deltaGameTime;
			SyncSlot(false, false, true);
			yield return null;
		}
		
		float start_offset = mDrawOffsetY;
		float end_offset = GetCenterSlotOffset();
		// Closes 10 × deltaGameTime of the gap per frame until within 0.5 units; refreshes are off
		// here so the list does not shift during the settle.
		while(!MathUtil.IsEqualF(mDrawOffsetY, end_offset, 0.5f))
		{
			mDrawOffsetY +=  (end_offset - mDrawOffsetY) * TimeMan.deltaGameTime * 10f;
			SyncSlot(false, false, false);
			yield return null;
		}

		SyncSlot(IsWin(), true, false);
		
		D.Log("--->Ans:" + GetNowSlotHit());

		yield return null;
		
		// BlinkWait is the state TieBattle waits for after pressing Stop.
		SetExec((int)State.BlinkWait, ExecBlinkWait());
		
	}
	
	IEnumerator ExecSlotMove()
	{
		MathUtil.RateChanger rate = new MathUtil.RateChanger(0f, 1f, 0.5f);
		MathUtil.FunctionCurveHasParam speed_rate = new MathUtil.FunctionCurveHasParam();
		
		speed_rate.AddHermite(0f, 0.1f, 0f, 0f, -0.1f, 0f);
		speed_rate.AddHermite(0.1f, 1f, -0.1f, 0f, 1f, 0f);
		speed_rate.SetRateChanger(rate);
		
		while(rate.Execute(TimeMan.deltaGameTime))
		{
			mDrawOffsetY -= speed_rate.Get() * cSpeedMax * TimeMan.deltaGameTime;
			
			SyncSlot(IsWin(), false, true);
			yield return null;
		}
		
		// Entering MoveWait is what lets TieBattle create the stop button.
		SetExec((int)State.MoveWait, ExecSlotMoveWait());

	}
	
	IEnumerator ExecBlinkWait()
	{
		// Four lit/unlit pairs of 0.06 s each, about 0.48 s of blinking.
		float blink_sec = 0.06f;
		
		for(int i=0;i<4;++i)
		{
			SyncSlot(IsWin(), true, true);
			for(float sec = blink_sec;sec > 0;)
			{
				sec -= TimeMan.deltaGameTime;
				yield return null;
			}
			SyncSlot(IsWin(), false, true);
			for(float sec = blink_sec;sec > 0;)
			{
				sec -= TimeMan.deltaGameTime;
				yield return null;
			}
		}
		
		// Ends in Wait with the lit frame kept on; TieBattle's IsWait check then moves on to the
		// result.
		SetExec((int)State.Wait, ExecWait(true));
	}
	
	IEnumerator ExecWait(bool is_light = false)
	{
		for(;;)
		{
			SyncSlot(IsWin(), is_light, true);
			yield return null;
		}
	}
	#endregion

	#region member variables
	bool mIsStop = false;
	Color32 mColor = new Color32(255, 255, 255, 0);
	enum State
	{
		Move,
		MoveWait,
		Wait,
		BlinkWait,
	}
	List<Name> mNameList = new List<Name>(); 
	List<UVData> mUVList = new List<UVData>();
	/// <summary>
	/// Replaced in CreateMesh by GetCenterSlotOffset.
	/// </summary>
	float mDrawOffsetY = -48f;
	#endregion
	#region public functions
	
	
	public void StartSlot()
	{
		// Needs the Wait state that Start sets, so call it only after Start has run.
		D.Assert(IsWait(), "Slot not ready");
		SetExec((int)State.Move, ExecSlotMove());
	}
	
	public void Stop()
	{
		mIsStop = true;
	}
	
	public bool IsWait()
	{
		return (int)State.Wait == GetStateId();
	}
	public bool IsBlinkWait()
	{
		return (int)State.BlinkWait == GetStateId();
	}
	
	public bool IsMoveWait()
	{
		return (int)State.MoveWait == GetStateId();
	}
	
	public Name GetNowSlotHit()
	{
		// Count-3 is the symbol GetCenterSlotOffset centers; the index is clamped to 0 when the
		// list has fewer than three entries.
		int index = mNameList.Count - 3;
		if(index < 0){index = 0;}
		return mNameList[index];
	}
	
	public bool IsWin()
	{
		return GetNowSlotHit() == Name.txt_tie_slot_1;
	}
	
	public void SetAlphaRate(float rate)
	{
		// Not drawn here; ExecWait syncs every frame, so the new alpha appears on the next frame.
		mColor.a = (byte)(255f * rate);
	}
	#endregion

	#region system functions
	/// <summary>
	/// 初期化
	/// </summary>
	void Awake ()
	{
		CreateMesh();
	}
	
	void Start ()
	{
		SetExec((int)State.Wait, ExecWait());
	}
	
	void OnDestroy ()
	{
		
	}
	
	void Update ()
	{
		UpdateFiber();
	}
	#endregion
	void AddSlotRandom()
	{
		int add_slot = 0;
		if(MathUtil.GetRandF() < sTieWinRate)
		{
			add_slot = (int)Name.txt_tie_slot_1;
		}
		else
		{
			add_slot = (int)Name.txt_tie_slot_2;
		}
		
		AddSlot((Name)add_slot);
			
	}
	
	void AddSlot(Name name_data)
	{
		mNameList.Add(name_data);
		// The UV is looked up by the enum member's name, so the atlas entries must carry exactly
		// the Name member names.
		mUVList.Add(new UVData(GameResource.tieBattle.GetUV(Enum.GetName(typeof(Name), name_data))));
	}
	
	void RemoveTop()
	{
		if(mUVList.Count > 0)
		{
			mDrawOffsetY += mUVList[0].pixel.y;
			mNameList.RemoveAt(0);
			mUVList.RemoveAt(0);
		}
	}
	public static void ResetTieWinRate()
	{
		sTieWinRate = 0.5f;
	}
	
	/// <summary>
	/// Each call halves the chance: 0.5, 0.25, 0.125 and so on until ResetTieWinRate.
	/// </summary>
	public static void UpdateTieWinRate()
	{
		sTieWinRate *= 0.5f;
	}
	
}
