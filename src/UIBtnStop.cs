/*
 * Shows the slot stop button and sets the public isStop once its press animation finishes; the
 * owner polls isStop and calls DestroyAll. Create sets isLoginBonus before Unity calls Start, so
 * Start can build the LWF parked off-screen. The init callback then places it from the chosen
 * mode: a world point projected to the screen for battles, or the screen centre plus a vertical
 * offset for the login bonus.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJSON;
using LWFCallbackObjData = System.Action<int>;

public class UIBtnStop : HasFiber
{
	LWFObjectWrap mLwf;
	/// <summary>
	/// Read in LwfInitCallback; must be set before Start runs, which Create guarantees.
	/// </summary>
	public bool isLoginBonus;
	/// <summary>
	/// Never reset here; a new button is created per use.
	/// </summary>
	public bool isStop;

	void OnDestroy()
	{
		LWFObjectWrap.Remove(mLwf);
	}
	void ButtonCallback(string instanceName, LWFObjectWrap.ButtonCallbackType type)
	{
		if(type == LWFObjectWrap.ButtonCallbackType.RELEASE)
		{
			switch(instanceName)
			{
				case "ins_btn_stop":		SoundMan.Play(SndId.SE_slot_button);	break;
			}
		}
		if(type == LWFObjectWrap.ButtonCallbackType.RELEASE_PLAYEND)
		{
			switch(instanceName)
			{
				case "ins_btn_stop":		isStop = true;	break;
			}
		}
	}

	public void DestroyAll()
	{
		GameObject.Destroy(gameObject);
	}

	void LwfInitCallback(int id)
	{
		if(id == mLwf.LwfId)
		{
			if(isLoginBonus == false)
			{
				//座標のキー（MovieClip名（"ins_btn_tweet"などでさだ），X座標（float），Y座標
				Vector3 old_mouse_pos = Const.mainCamera.WorldToScreenPoint(new Vector3(0,TieBattle.cSlotUIStopOffsetY,0));
				Vector3 ret = mLwf.MouseCoordinate2LwfCoordinate(old_mouse_pos);
				mLwf.MoveToMovie("center_middle",ret.x,ret.y);
			}
			else
			{
				Vector3 old_mouse_pos = new Vector3(Screen.width*0.5f,Screen.height*0.5f,0);
				Vector3 ret = mLwf.MouseCoordinate2LwfCoordinate(old_mouse_pos);
				// Here the offset is added after conversion, so it is in LWF units, not world
				// units.
				mLwf.MoveToMovie("center_middle",ret.x,ret.y+LoginBonusSlot.cSlotUIStopOffsetY);

			}
			//登録＆属性決定
			mLwf.AddButton("ins_btn_stop","ins_btn_stop_rect", ButtonCallback);
		}
	}

	void Start()
	{
		LWFCallbackObjData init = LwfInitCallback;
		mLwf = LWFObjectWrap.AddGUI("UI/btn_stop/btn_stop", "", "UI/Font/", 0f, 1f, 0, null, null,null,init);
		mLwf.SetLayerId(Const.cGUIUpperLayer);
		mLwf.transform.position = new Vector3(1000000f,1000000f,1000000f);
	}

	void Update()
	{
		UpdateFiber();
	}
	void SetIsLoginBonus(bool on)
	{
		isLoginBonus = on;
	}

	/// <summary>
	/// Start has not run when this returns; the LWF is created on the next frame's Start.
	/// </summary>
	public static UIBtnStop Create(bool is_login_bonus = false)
	{
		GameObject obj = new GameObject("UIBtnStop");
		UIBtnStop obj_c = obj.AddComponent<UIBtnStop>();
		obj_c.SetIsLoginBonus(is_login_bonus);
		return obj_c;
	}
}
