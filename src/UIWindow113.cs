/*
 * Shows a position and a total as counters and cycles the position with left and right arrows over
 * an int list. Create builds the window and stores the list, and Start loads the LWF and enters
 * the Start state. The init callback builds two sets of digit counters, shows 1 of Count and
 * registers the arrows. Other code reads the position with GetNowIndex and ends the window with
 * SetClose, and the fiber runs Start, Wait and Close like the other windows.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class UIWindow113 : HasFiber
{
	enum State
	{
		Start,
		Wait,
		Close,
	}
	
	LWFObjectWrap mLwf;
	/// <summary>
	/// Three counters per value, for one, two and three digits; SetNum and SetMax show the one that
	/// fits and hide the other two.
	/// </summary>
	UICounter[] mNum;
	UICounter[] mMax;

	int mIndex;

	List<int> mFriendList;

	private static GameObject sGameObject = null;
	/// <summary>
	/// Called by Create right after AddComponent and before Unity calls Start, so the list is in
	/// place when LwfInitCallback reads its Count.
	/// </summary>
	void Set(List<int> list)
	{
		mFriendList = list;
	}

	// Use this for initialization
	void Start () 
	{
		this.mLwf = LWFObjectWrap.AddGUI("UI/window_11_3/window_11_3", string.Empty, "UI/Font/", 0f, 1f, 0, null, null, null, new Action<int>(this.LwfInitCallback), false);
		this.mLwf.SetLayerId(Const.cGUIUpperLayer);

		SetExec((int)State.Start, ExecStart());
	}

	IEnumerator ExecStart()
	{
		var exec = mLwf.WaitPlaying("center_middle");
		while(exec.MoveNext())
		{
			yield return null;
		}

		SetExec((int)State.Wait, ExecWait());
	}
	
	IEnumerator ExecWait()
	{
		while (true)
		{
			yield return null;
		}
	}
	
	IEnumerator ExecClose()
	{
		mLwf.GotoAndPlayMovie("center_middle", "close");
		
		var exec = mLwf.WaitPlaying("center_middle");
		while(exec.MoveNext())
		{
			yield return null;
		}
		
		DestroyAll();
	}

	void OnDestroy()
	{
		LWFObjectWrap.Remove(mLwf);
	}
	
	void Update () 
	{
		UpdateFiber();
	}

	/// <summary>
	/// Picks the counter by digit count: 7 uses mNum[0], 42 uses mNum[1], and 100 or more uses
	/// mNum[2].
	/// </summary>
	void SetNum(int num)
	{
		if (num < 10)
		{
			mNum[0].SetVisible(true);
			mNum[1].SetVisible(false);
			mNum[2].SetVisible(false);
			
			mNum[0].SetNum(num, true);
		}
		else if (num < 100)
		{
			mNum[0].SetVisible(false);
			mNum[1].SetVisible(true);
			mNum[2].SetVisible(false);
			
			mNum[1].SetNum(num, true);
		}
		else
		{
			mNum[0].SetVisible(false);
			mNum[1].SetVisible(false);
			mNum[2].SetVisible(true);
			
			mNum[2].SetNum(num, true);
		}
	}
	
	/// <summary>
	/// Same digit selection as SetNum, applied to the total.
	/// </summary>
	void SetMax(int num)
	{
		if (num < 10)
		{
			mMax[0].SetVisible(true);
			mMax[1].SetVisible(false);
			mMax[2].SetVisible(false);
			
			mMax[0].SetNum(num, true);
		}
		else if (num < 100)
		{
			mMax[0].SetVisible(false);
			mMax[1].SetVisible(true);
			mMax[2].SetVisible(false);
			
			mMax[1].SetNum(num, true);
		}
		else
		{
			mMax[0].SetVisible(false);
			mMax[1].SetVisible(false);
			mMax[2].SetVisible(true);
			
			mMax[2].SetNum(num, true);
		}
	}

	protected void LwfInitCallback(int id)
	{
		if (id == this.mLwf.LwfId)
		{
			mNum = new UICounter[3];
			string[] key1 = { "position_friend1_point_1keta_01" };
			mNum[0] = new UICounter(mLwf, key1);
			string[] key2 = { "position_friend1_point_2keta_01", "position_friend1_point_2keta_02" };
			mNum[1] = new UICounter(mLwf, key2);
			string[] key3 = { "position_friend1_point_3keta_01", "position_friend1_point_3keta_02",  "position_friend1_point_3keta_03" };
			mNum[2] = new UICounter(mLwf, key3);

			mMax = new UICounter[3];
			string[] key4 = { "position_friend2_point_1keta_01" };
			mMax[0] = new UICounter(mLwf, key4);
			string[] key5 = { "position_friend2_point_2keta_01", "position_friend2_point_2keta_02" };
			mMax[1] = new UICounter(mLwf, key5);
			string[] key6 = { "position_friend2_point_3keta_01", "position_friend2_point_3keta_02",  "position_friend2_point_3keta_03" };
			mMax[2] = new UICounter(mLwf, key6);
			
			// The index is 0-based and is shown as index+1, so the window opens at 1 of Count.
			mIndex = 0;
			SetNum(mIndex+1);
			
			SetMax(mFriendList.Count);
			
			this.mLwf.AddButton("ins_btn_arrow_l", "ins_btn_arrow_l_rect", ButtonCallback);
			this.mLwf.AddButton("ins_btn_arrow_r", "ins_btn_arrow_r_rect", ButtonCallback);
		}
	}

	/// <summary>
	/// Returns -1 when no window exists.
	/// </summary>
	public static int GetNowIndex()
	{
		if (Instance != null)
		{
			return Instance.mIndex;
		}
		return -1;
	}

	public static void SetClose()
	{
		if (Instance != null)
		{
			Instance.SetExec((int)State.Close, Instance.ExecClose());
		}
	}
	
	/// <summary>
	/// Only RELEASE_PLAYEND in Wait moves the index; no sound is played.
	/// </summary>
	void ButtonCallback(string instanceName, LWFObjectWrap.ButtonCallbackType type)
	{
		if (type == LWFObjectWrap.ButtonCallbackType.RELEASE_PLAYEND)
		{
			if (GetStateId() == (int)State.Wait)
			{
				switch(instanceName)
				{
				case "ins_btn_arrow_l":
					// Wraps around: with 5 entries, index 0 becomes (0+5-1)%5 = 4. Adding Count
					// first keeps the left operand non-negative. With an empty list, Count is 0
					// and the modulo throws.
					mIndex = (mIndex + mFriendList.Count - 1) % mFriendList.Count;
					SetNum(mIndex+1);
					break;
				case "ins_btn_arrow_r":
					// Index 4 of 5 becomes (4+5+1)%5 = 0.
					mIndex = (mIndex + mFriendList.Count + 1) % mFriendList.Count;
					SetNum(mIndex+1);
					break;
				}
			}
		}
	}

	
	public static bool IsClosing()
	{
		if (Instance != null)
		{
			return Instance.GetStateId() == (int)State.Close;
		}
		return false;
	}
	
	
	public static bool IsExec()
	{
		return sGameObject != null;
	}
	public static UIWindow113 Instance
	{
		get
		{
			if (sGameObject != null)
			{
				return sGameObject.GetComponent<UIWindow113>();
			}
			return null;
		}
	}

	/// <summary>
	/// Ignored while a window exists; sGameObject is set here, not in Awake.
	/// </summary>
	public static void Create(List<int> list)
	{
		if (sGameObject == null)
		{
			sGameObject = new GameObject("UIWindow113");
			sGameObject.AddComponent<UIWindow113>().Set(list);
		}
	}

	public static void DestroyAll()
	{
		Destroy(sGameObject);
	}
}
