/*
 * Builds one stage button on the stage-select map from a JSON node, with its round number, star
 * icon and a child friend badge. Set picks the LWF asset from the stage's star count. The LWF init
 * callback draws the number, sets the star frame and registers buttons through
 * SyncActiveAddButton, which can be called again later and registers at most once. A tap on an
 * unlocked stage forwards this object to the caller's callback. Update culls the button and its
 * friend badge against the screen.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using SimpleJSON;

public class UIBtnStage : HasFiber
{
	public delegate void OnCallButtonOn(UIBtnStage stage);

	int mSyncId		= SyncIdManager.CreateSyncId();

	public static Vector3 sObjScale = Vector3.one;

	GameObject mFriend;
	/// <summary>
	/// Set once buttons are registered, so SyncActiveAddButton does nothing after the first
	/// success.
	/// </summary>
	bool mIsStageButton		= false;
	Texture2D mLoadTex		= null;
	Params.Stage mStage;
	/// <summary>
	/// True for unplayed stages (star -1 or 0), which use btn_stage_1 and swap between the
	/// ins_btn_stage and ins_btn_stage2 movies.
	/// </summary>
	bool mIsStage1;
	LWFObjectWrap mLwf;
	OnCallButtonOn mButtonCallback;
	Vector3 mRawPosition;
	Vector3 mIconSize;

	void OnDestroy()
	{
		GameObject.Destroy(mFriend);
		LWFObjectWrap.Remove(mLwf);
	}

	void ButtonCallback(string instanceName, LWFObjectWrap.ButtonCallbackType type)
	{
		if(type == LWFObjectWrap.ButtonCallbackType.RELEASE)
		{
			SoundMan.Play(SndId.SE_decision);
		}
		if(type == LWFObjectWrap.ButtonCallbackType.RELEASE_PLAYEND)
		{
			switch(instanceName)
			{
				case "ins_btn_stage":		
				case "ins_btn_stage2":		
					D.DTLog("AreaId:"+mStage.areaListId+",TopP:"+PrefsMan.playerAreaTop);
					if(PrefsMan.IsActiveAreaListId(mStage.areaListId) == true)
					{
						// The lock is checked again on tap, so a stage that became inactive does
						// not fire the callback.
						mButtonCallback(this);
					}
					break;
			}
		}
	}
	/// <summary>
	/// All three counters are built and filled, and only the one matching the digit count is shown.
	/// Example: 7 uses the 1-digit slot, 42 the 2-digit slot, and 123 (or more) the 3-digit slot.
	/// </summary>
	void InitStageNum(int num)
	{
		UICounter[] uic = new UICounter[3];
		string[] param1 = {"position_stage_point_1keta_01"};
		uic[0]	= new UICounter(mLwf,param1);
		uic[0].SetNum(num,true);
		string[] param2 = {"position_stage_point_2keta_01","position_stage_point_2keta_02"};
		uic[1]	= new UICounter(mLwf,param2);
		uic[1].SetNum(num,true);

		string[] param3 = {"position_stage_point_3keta_01","position_stage_point_3keta_02","position_stage_point_3keta_03"};
		uic[2]	= new UICounter(mLwf,param3);
		uic[2].SetNum(num,true);

		if(num < 10)
		{
			uic[0].SetVisible(true);
			uic[1].SetVisible(false);
			uic[2].SetVisible(false);
		}
		else if(num < 100)
		{
			uic[0].SetVisible(false);
			uic[1].SetVisible(true);
			uic[2].SetVisible(false);
		}
		else
		{
			uic[0].SetVisible(false);
			uic[1].SetVisible(false);
			uic[2].SetVisible(true);
		}
	}

	/// <summary>
	/// Same scheme as InitStageNum for the ins_btn_stage2 movie's number positions.
	/// </summary>
	void InitStage2Num(int num)
	{
		UICounter[] uic = new UICounter[3];
		string[] param1 = {"position_stage2_point_1keta_01"};
		uic[0]	= new UICounter(mLwf,param1);
		uic[0].SetNum(num,true);

		string[] param2 = {"position_stage2_point_2keta_01","position_stage2_point_2keta_02"};
		uic[1]	= new UICounter(mLwf,param2);
		uic[1].SetNum(num,true);

		string[] param3 = {"position_stage2_point_3keta_01","position_stage2_point_3keta_02","position_stage2_point_3keta_03"};
		uic[2]	= new UICounter(mLwf,param3);
		uic[2].SetNum(num,true);

		if(num < 10)
		{
			uic[0].SetVisible(true);
			uic[1].SetVisible(false);
			uic[2].SetVisible(false);
		}
		else if(num < 100)
		{
			uic[0].SetVisible(false);
			uic[1].SetVisible(true);
			uic[2].SetVisible(false);
		}
		else
		{
			uic[0].SetVisible(false);
			uic[1].SetVisible(false);
			uic[2].SetVisible(true);
		}
	}

	void Set(JSONNode node, Vector3 local_scale, OnCallButtonOn button_callback)
	{
		mButtonCallback		= button_callback;
		// roundId is 1-based; the first entry of that round is used.
		mStage				= Params.areaList[node["roundId"].AsInt-1][0];

		string lwf;
		string lwf2;
		// Only the asset choice and mIsStage1 differ between cases: stars 1–3 share btn_stage_2,
		// and lwf/lwf2 are assigned but not used after the switch.
		switch(mStage.stageStar)
		{
			case -1:
			case 0:
				lwf		= "UI/btn_stage_1/btn_stage_1";	mIsStage1 = true;
				lwf2	= "UI/btn_stage_2/btn_stage_2";
				mLwf = LWFObjectWrap.Add(lwf, "", "", 0f, 1f, 0, null, null,null,null,null,null,null,LwfInitCallback);
				break;		
			case 1:
				mIsStage1 = false;
				lwf		= "UI/btn_stage_1/btn_stage_1";
				lwf2	= "UI/btn_stage_2/btn_stage_2";
				mLwf = LWFObjectWrap.Add(lwf2, "", "", 0f, 1f, 0, null, null,null,null,null,null,null,LwfInitCallback);
				break;		
			case 2:		
				mIsStage1 = false;
				lwf		= "UI/btn_stage_1/btn_stage_1";
				lwf2	= "UI/btn_stage_2/btn_stage_2";
				mLwf = LWFObjectWrap.Add(lwf2, "", "", 0f, 1f, 0, null, null,null,null,null,null,null,LwfInitCallback);
				break;		
			case 3:		
				mIsStage1 = false;
				lwf		= "UI/btn_stage_1/btn_stage_1";
				lwf2	= "UI/btn_stage_2/btn_stage_2";
				mLwf = LWFObjectWrap.Add(lwf2, "", "", 0f, 1f, 0, null, null,null,null,null,null,null,LwfInitCallback);
				break;		
			default:
				D.Assert(false, "Stage:"+mStage.roundId+" is star ("+mStage.stageStar+") invalid.");
				break;		
		}
		mLwf.SetLayerId(Const.cDefaultLayer);

		Vector3 position;
		position = new Vector3(node["x"].AsFloat * local_scale.x,node["y"].AsFloat * local_scale.y,0.0f);
		mRawPosition = position;
		transform.position = position;
		position.x += -320.0f * sObjScale.x;
		position.y +=  568.0f * sObjScale.y;
		mLwf.transform.position = position;
		mLwf.transform.localScale = sObjScale;

		// The friend badge uses the same node and shows this stage's list. It is parented here,
		// and OnDestroy destroys it.
		mFriend = UIBtnFriend.Create(node, local_scale);
		mFriend.transform.parent = transform;
	}

	/// <summary>
	/// Example: a data offset of (10,20) with LWF scale (2,2) returns the LWF position plus
	/// (20,40,0).
	/// </summary>
	public Vector3 GetPlayerPosition()
	{
		Vector3 ofsPos	= (Vector3)DataMan.GetVec2(EId.SelectStagePlayerIconOffset_Stage);
		ofsPos.x *= mLwf.transform.localScale.x;
		ofsPos.y *= mLwf.transform.localScale.y;
		return mLwf.transform.position + ofsPos;
	}
	public Vector3 GetPlayerPositionRaw()
	{
		return mRawPosition;
	}
	/// <summary>
	/// Same screen-margin cull as UIBtnFriend.IsEnabled, using this stage's raw position and icon
	/// size.
	/// </summary>
	public bool IsEnabled()
	{
		Vector3 screenPos = Const.mainCamera.WorldToScreenPoint(GetPlayerPositionRaw());
		float size_x = mIconSize.x;
		float size_y = mIconSize.y;
		if(screenPos.x + size_x < 0.0f)
		{
			return false;
		}
		if(screenPos.x - size_x > Screen.width)
		{
			return false;
		}
		if(screenPos.y + size_y < 0.0f)
		{
			return false;
		}
		if(screenPos.y - size_y > Screen.height)
		{
			return false;
		}
		return true;
	}

	public void SetButtonNone()
	{
		if(mIsStage1 == true)
		{
			mLwf.SetVisibleMovie("ins_btn_stage",true);
			mLwf.SetVisibleMovie("ins_btn_stage2",false);
		}
	}
	public void SetButtonActive()
	{
		if(mIsStage1 == true)
		{
			mLwf.SetVisibleMovie("ins_btn_stage",false);
			mLwf.SetVisibleMovie("ins_btn_stage2",true);
		}
	}
	public void SyncActiveAddButton()
	{
		if(mIsStageButton == false)
		{
			// Locked stages register no buttons and leave mIsStageButton false, so a later call
			// can still register them.
			if(PrefsMan.IsActiveAreaListId(mStage.areaListId) == true)
			{
				if(mIsStage1 == true)
				{
					// A non-negative playerAreaTop shows the ins_btn_stage2 variant; otherwise
					// ins_btn_stage is shown.
					if(PrefsMan.playerAreaTop >= 0)
					{
						mLwf.AddButton("ins_btn_stage","ins_btn_stage_rect", ButtonCallback);
						mLwf.AddButton("ins_btn_stage2","ins_btn_stage2_rect", ButtonCallback);
						mLwf.SetVisibleMovie("ins_btn_stage", false);
						mLwf.SetVisibleMovie("ins_btn_stage2", true);
					}
					else
					{
						//登録＆属性決定
						mLwf.AddButton("ins_btn_stage","ins_btn_stage_rect", ButtonCallback);
						mLwf.AddButton("ins_btn_stage2","ins_btn_stage2_rect", ButtonCallback);
						mLwf.SetVisibleMovie("ins_btn_stage", true);
						mLwf.SetVisibleMovie("ins_btn_stage2", false);
					}
				}
				else
				{
					//登録＆属性決定
					mLwf.AddButton("ins_btn_stage","ins_btn_stage_rect", ButtonCallback);
				}
				mIsStageButton = true;
			}
			else if(mIsStage1 == true)
			{
				mLwf.SetVisibleMovie("ins_btn_stage2", false);
			}
		}
	}

	void LwfInitCallback(int id)
	{
		if(id == mLwf.LwfId)
		{
			mIconSize	= DataMan.GetVec3(EId.SelectStagePlayerIconSize_Stage);
			InitStageNum(mStage.roundId);
			InitStage2Num(mStage.roundId);

			if(mStage.stageStar > 0)
			{
				// Star counts 1–3 select the matching frame of the star icon; unplayed stages keep
				// the default frame.
				mLwf.GotoAndStopMovie("ins_sym_icon_stage",mStage.stageStar, false);
			}

			SyncActiveAddButton();
		}
	}

	void Update()
	{
		UpdateFiber();
		mLwf.gameObject.SetActive( IsEnabled() );
		// Uses this stage's visibility for the friend badge too, overriding the badge's own cull
		// on the frames this runs.
		mFriend.GetComponent<UIBtnFriend>().SetActive( IsEnabled() );
	}

	public Params.Stage GetStage()
	{
		return mStage;
	}	

	public static GameObject Create(JSONNode node, Vector3 local_scale, OnCallButtonOn button_callback)
	{
		GameObject obj = new GameObject((string)node["name"]);
		UIBtnStage obj_c = obj.AddComponent<UIBtnStage>();
		obj_c.Set(node,local_scale,button_callback);
		return obj;
	}
}
