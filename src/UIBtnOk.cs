/*
 * Shows a singleton OK/Cancel popup at a given screen position and records the answer in the
 * static isYes. Create makes the object only if none exists, puts every LWF's buttons to sleep and
 * parks the popup far off-screen. The init callback then moves it under the mouse and registers
 * the two buttons. Either button sets isYes and destroys the object, and OnDestroy wakes the other
 * buttons again. Callers poll IsExec until it turns false and then read isYes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJSON;
using LWFCallbackObjData = System.Action<int>;

public class UIBtnOk : HasFiber
{
	Vector3 mMousePos;
	LWFObjectWrap mLwf;
	static GameObject sGameObject = null;

	/// <summary>
	/// The result of the last popup; it is only meaningful after IsExec turns false.
	/// </summary>
	public static bool isYes = false;

	void OnDestroy()
	{
		// Pairs with PushButtonSleepAllLWF in Set, so each popup must be destroyed exactly once to
		// restore the buttons.
		LWFObjectWrap.PopButtonSleepAllLWF();
		LWFObjectWrap.Remove(mLwf);
	}
	void ButtonCallback(string instanceName, LWFObjectWrap.ButtonCallbackType type)
	{
		if(type == LWFObjectWrap.ButtonCallbackType.RELEASE)
		{
		}
		if(type == LWFObjectWrap.ButtonCallbackType.RELEASE_PLAYEND)
		{
			switch(instanceName)
			{
				case "ins_btn_ok":
					isYes = true;
					DestroyAll();
					break;
				case "ins_btn_cancel":
					isYes = false;
					DestroyAll();
					break;
			}
		}
	}

	void Set(Vector3 mouse_pos)
	{
		LWFObjectWrap.PushButtonSleepAllLWF();
		mMousePos	= mouse_pos;
		LWFCallbackObjData init = LwfInitCallback;
		mLwf = LWFObjectWrap.AddGUI("UI/btn_ok/btn_ok", "", "UI/Font/", 0f, 1f, 0, null, null,null,init);
		mLwf.SetLayerId(Const.cGUIUpperLayer);
		// Parked far away so it is not seen before the init callback positions it.
		mLwf.transform.position = new Vector3(1000000f,1000000f,1000000f);
	}

	void LwfInitCallback(int id)
	{
		if(id == mLwf.LwfId)
		{
			//マウス座標をLWF座標に変換
			Vector3 ret = mLwf.MouseCoordinate2LwfCoordinate(mMousePos);
			//座標のキー（MovieClip名（"ins_btn_tweet"などでさだ），X座標（float），Y座標
			mLwf.MoveToMovie("center_middle",ret.x,ret.y);
			//登録＆属性決定
			mLwf.AddButton("ins_btn_ok","ins_btn_ok_rect", ButtonCallback);
			mLwf.AddButton("ins_btn_cancel","ins_btn_cancel_rect", ButtonCallback);
		}
	}

	void Update()
	{
		UpdateFiber();
	}

	/// <summary>
	/// Unity's overloaded == reports a destroyed object as null, so this turns false once
	/// DestroyAll's destruction completes.
	/// </summary>
	public static bool IsExec()
	{
		return (sGameObject != null);
	}
	public static UIBtnOk Instance
	{
		get
		{
			if(sGameObject != null)
			{
				return sGameObject.GetComponent<UIBtnOk>();
			}
			return null;
		}
	}
	public static void Create(Vector3 mouse_pos)
	{
		if(sGameObject == null)
		{
			sGameObject = new GameObject("UIBtnOk");
			sGameObject.AddComponent<UIBtnOk>().Set(mouse_pos);
		}
	}

	public static void DestroyAll()
	{
		UnityEngine.GameObject.Destroy(sGameObject);
	}
}
