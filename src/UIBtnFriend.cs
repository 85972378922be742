/*
 * Shows one friend avatar badge on a stage-select map, with a heart (life) button and a tap target
 * that opens the friend viewer. Set builds the LWF button, and the LWF init callback installs a
 * placeholder texture quad and registers the buttons. GameResource's friend-data invokers then
 * call InvokeLoadUserDataEnd, which queues SeqLoadTex to download the first friend's picture and
 * swap it into the quad. Tapping the heart runs SeqLifeGet, and tapping the picture runs
 * SeqViewFriendViewer. Both end by replaying the heart's close animation and refreshing through
 * InvokeLoadUserDataEnd. isExecNet keeps a second heart request from starting while one is
 * running.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using LWFCallbackObjData = System.Action<int>;

public class UIBtnFriend : HasFiber
{
	/// <summary>
	/// Layout of the avatar quad in LWF units, scaled by the LWF's localScale in CreateTex. Z is
	/// added to the LWF's z in LwfInitCallback and Update to keep the quad at a fixed depth offset
	/// from it.
	/// </summary>
	const float cTexOffsZ	= 10f;
	const float cTexOffsX	= -48f;
	const float cTexOffsY	= 26f;
	const float cTexSizeX	= 32f;
	const float cTexSizeY	= 32f;

	/// <summary>
	/// The fiber is updated only while SyncIdManager reports this id active.
	/// </summary>
	int mSyncId		= SyncIdManager.CreateSyncId();

	public static Vector3 sObjScale = Vector3.one;

	/// <summary>
	/// Sequence key for AddSequence/IsExecSequence; the friend-viewer sequence is registered under
	/// it.
	/// </summary>
	static int cSeqLifeGet	= "cSeqLifeGet".GetHashCode();
	static int cSeqLifeSend	= "cSeqLifeSend".GetHashCode();
	static int cSeqLoadTex	= "cSeqLoadTex".GetHashCode();

	bool isExecNet			= false;
	bool mIsStageButton		= false;
	Texture2D mLoadTex		= null;
	/// <summary>
	/// Null means this badge shows the game-clear friend list; otherwise it shows the list for
	/// mStage.areaListId (see isGameClearList).
	/// </summary>
	Params.Stage mStage;
	LWFObjectWrap mLwf;
	Vector3 mRawPosition;
	Vector3 mIconSize;

	void OnDestroy()
	{
		// Unhooks the invokers added in Set so GameResource stops calling into a destroyed
		// component.
		LWFObjectWrap.Remove(mLwf);
		GameResource.RemoveInvokeLoadFriendDataEnd(InvokeLoadUserDataEnd);
		GameResource.RemoveInvokeClearFriendDataEnd(InvokeClearUserDataEnd);
	}
	void ClearTex()
	{
		// Only hides the mesh; the texture in mLoadTex is kept for the next load.
		MeshRenderer mr	= GetComponent<MeshRenderer>();
		if(mr != null)mr.enabled = false;
	}
	void CreateTex()
	{
		// Builds the textured quad once on this GameObject. Later loads in SeqLoadTex swap the
		// material texture instead of rebuilding. Example: with LWF scale (2,2), the quad sits at
		// (-96,52) and measures 64x64.
		if(mLoadTex != null)
		{
			MeshCreator mc = new MeshCreator();
			Material material = new Material(ResourceManager.Load("Unlit-Transparent-Alpha") as Shader);
			material.mainTexture	= mLoadTex;
			material.mainTextureOffset	= Vector2.zero;
			material.mainTextureScale	= Vector2.one;
			// Requires mLwf to exist, because the offset and size follow the LWF button's scale.
			Vector3 ofsPos = new Vector3(cTexOffsX*mLwf.transform.localScale.x,cTexOffsY*mLwf.transform.localScale.y,0f);
			mc.AddRectangleXY(ofsPos,(cTexSizeX*mLwf.transform.localScale.x),(cTexSizeY*mLwf.transform.localScale.y));
			mc.AddRectangleUV(Vector2.zero, Vector2.one);
			mc.ApplyMeshToGameObject(gameObject,material);
		}
	}

	List<int> GetFriendList()
	{
		// Never returns null. Example: with 3 per-area lists and areaListId 5, the index check
		// fails and an empty list is returned.
		List<int> friendList;
		friendList = GameResource.gameClearFriendList;
		if(isGameClearList == false)
		{
			if(GameResource.clearStageFriendList.Count > mStage.areaListId)
			{
				friendList = GameResource.clearStageFriendList[mStage.areaListId];
			}
			else
			{
				friendList = new List<int>();
			}
		}
		return friendList;
	}

	/// <summary>
	/// Shows the frame only when friends exist, loads the first friend's picture after sorting, and
	/// shows the heart button only if that friend's is_heart_send is set.
	/// </summary>
	IEnumerator SeqLoadTex()
	{
		List<int> friendList;
		friendList	= GetFriendList();
		int texCount = friendList.Count;
		if(texCount <= 0)
		{
			mLwf.SetVisibleMovie("ins_frame",false);
			ClearTex();
		}
		else
		{
			mLwf.SetVisibleMovie("ins_frame",true);

			GameResource.SortClearStageFriendList(friendList);
			int loadFriendId	= friendList[0];
			ServerData.Friend friend = GameResource.friendList[loadFriendId];
			if(friend.is_heart_send)
			{
				mLwf.SetVisibleMovie("ins_btn_life",true);
			}
			else
			{
				mLwf.SetVisibleMovie("ins_btn_life",false);
			}

			D.DTLog("FriendUrl:"+friend.image_url);
			using (WWW www = new WWW(friend.image_url))
			{
				// The 30 s timeout is counted down by frame time, so the loop stops on completion,
				// error or timeout, whichever comes first. On error or timeout the current texture
				// stays.
				float timeOutCountDown = 30f;
				while (!www.isDone && www.error == null && timeOutCountDown >= 0.0f)
				{
					timeOutCountDown -= Time.deltaTime;
					yield return null;
				}
				if (www.isDone && string.IsNullOrEmpty(www.error))
				{
					// Normally not taken, since LwfInitCallback already set the placeholder
					// texture.
					if(mLoadTex == null)
					{
						mLoadTex	= www.textureNonReadable;
						CreateTex();
					}
					else
					{
						// The placeholder is GameResource's shared texture, so only textures
						// downloaded here are destroyed.
						if(mLoadTex != GameResource.friendNoTexture)
						{
							Destroy(mLoadTex);
						}
						mLoadTex	= www.textureNonReadable;
						MeshRenderer render	= GetComponent<MeshRenderer>();
						render.enabled = true;
						render.material.mainTexture = mLoadTex;
					}
				}
			}
		}
	}
	/// <summary>
	/// Entry point for GameResource's friend-data-loaded invoker. It is also called directly after
	/// init and after the heart and viewer sequences. It syncs visibility with the current list,
	/// then queues a low-priority reload of the picture.
	/// </summary>
	void InvokeLoadUserDataEnd()
	{
		List<int> friendList;
		friendList	= GetFriendList();
		int texCount = friendList.Count;
		if(texCount <= 0)
		{
			mLwf.SetVisibleMovie("ins_frame",false);
			ClearTex();
			MeshRenderer render	= GetComponent<MeshRenderer>();
			render.enabled = false;
		}else
		{
			mLwf.SetVisibleMovie("ins_frame",true);
			MeshRenderer render	= GetComponent<MeshRenderer>();
			render.enabled = true;
		}

		Main.AddExecList(SeqLoadTex(),Main.SeqListPriority.Low);
	}
	/// <summary>
	/// Hides the frame, the heart and the quad without touching mLoadTex; a later load refreshes
	/// them.
	/// </summary>
	void InvokeClearUserDataEnd()
	{
		D.Log("=====>Clear!");
		mLwf.SetVisibleMovie("ins_frame",false);
		mLwf.SetVisibleMovie("ins_btn_life",false);
		ClearTex();
	}
	void ButtonCallback(string instanceName, LWFObjectWrap.ButtonCallbackType type)
	{
		// RELEASE only plays the sound; actions run on RELEASE_PLAYEND, after the button's press
		// animation ends.
		if(type == LWFObjectWrap.ButtonCallbackType.RELEASE)
		{
			SoundMan.Play(SndId.SE_decision);
		}
		if(type == LWFObjectWrap.ButtonCallbackType.RELEASE_PLAYEND)
		{
			switch(instanceName)
			{
				case "ins_btn_life":
					// isExecNet is reset only at the end of SeqLifeGet, so repeated taps queue a
					// single request.
					if(isExecNet == false)
					{
						isExecNet = true;
						Main.AddExecList(SeqLifeGet(),Main.SeqListPriority.High);
					}
					break;
				case "ins_btn_user_pic":
					// Blocked while a heart request or a previous viewer sequence is running; an
					// empty list opens nothing.
					if(isExecNet == false && IsExecSequence(cSeqLifeGet) == false)
					{
						List<int> friendList = GetFriendList();
						if(friendList != null && friendList.Count > 0)
						{
							AddSequence(cSeqLifeGet, SeqViewFriendViewer(friendList));
						}
					}
					break;
			}
		}
	}
	/// <summary>
	/// Waits for the viewer to close, then plays the heart's close animation with its button
	/// removed so it cannot be tapped mid-animation. It then re-adds the button hidden and
	/// refreshes the badge.
	/// </summary>
	private IEnumerator SeqViewFriendViewer(List<int> friend_list)
	{
		UIFriendViewer.Create(friend_list);
		while(UIFriendViewer.IsExec() == true)
		{
			yield return null;
		}
		mLwf.RemoveButton("ins_btn_life");
		yield return null;
		mLwf.GotoAndPlayMovie("ins_btn_life","close", false);
		yield return null;
		
		IEnumerator wait;
		wait = UIUtil.WaitPlaying(mLwf,"ins_btn_life");
		while(wait.MoveNext()) yield return null;
		
		mLwf.AddButton("ins_btn_life", "ins_btn_life_rect", ButtonCallback);
		mLwf.SetVisibleMovie("ins_btn_life",false);

		InvokeLoadUserDataEnd();
	}

	/// <summary>
	/// Waits until no HTTP request is busy. A negative id sends one HeartSend(null); otherwise it
	/// sends a heart to each friend in that area's list in turn. After each send it yields a frame,
	/// then waits until the request is no longer busy.
	/// </summary>
	public static IEnumerator SeqLifeSend(int area_list_id = -1)
	{
		yield return null;
		while(ServerManager.Instance.HttpRequestIsBusy())
		{
			yield return null;
		}
		if(area_list_id < 0)
		{
			ServerManager.Instance.HeartSend(null);
		}
		else
		{
			D.DTLog("area_list_id:"+area_list_id);
			for(int i=0;i<GameResource.clearStageFriendList[area_list_id].Count;++i)
			{
				int sendFriendId = GameResource.clearStageFriendList[area_list_id][i];
				ServerData.Friend friend = GameResource.friendList[sendFriendId];
				ServerManager.Instance.HeartSend(friend.facebook_id);
				yield return null;
				while(ServerManager.Instance.HttpRequestIsBusy())
				{
					yield return null;
				}
			}
		}
	}

	/// <summary>
	/// The heart count is checked again after waiting for the HTTP queue, and a heart is added only
	/// if it is still below the cap. At the cap, a message dialog runs instead. Both paths clear
	/// isExecNet at the end.
	/// </summary>
	IEnumerator SeqLifeGet()
	{
		if(PrefsMan.heartNum < DataMan.GetI(EId.HeartAddTimeMaxNum))
		{
			//GetHeartFriendが必要な時だけHErartを取りに行く
			yield return null;

			while(ServerManager.Instance.HttpRequestIsBusy())
			{
				yield return null;
			}

			if(PrefsMan.heartNum < DataMan.GetI(EId.HeartAddTimeMaxNum))
			{
				PrefsMan.heartNum++;
				PrefsMan.SyncHeartNum();

				List<int> friendList = GetFriendList();
				if(friendList.Count > 0)
				{
					// Clears the first friend's heart flag before reporting the receive, so the
					// refresh at the end hides the heart button.
					GameResource.SetStageFriendIsHeartSend(friendList,0,false);
					ServerManager.Instance.HeartReceive(GameResource.GetStageFriendFacebookId(friendList,0));
				}

				mLwf.RemoveButton("ins_btn_life");
				yield return null;
				mLwf.GotoAndPlayMovie("ins_btn_life","close", false);
				yield return null;
				
				IEnumerator wait;
				wait = UIUtil.WaitPlaying(mLwf,"ins_btn_life");
				while(wait.MoveNext()) yield return null;
				
				mLwf.AddButton("ins_btn_life", "ins_btn_life_rect", ButtonCallback);
				mLwf.SetVisibleMovie("ins_btn_life",false);

				InvokeLoadUserDataEnd();
			}
		}
		else
		{
			IEnumerator exec;
			exec = UIWindowDialog.ExecWin(DataMan.GetS(SId.HeartMax_Message));

			while(exec.MoveNext())yield return null;
		}
		isExecNet = false;
	}

	void Set(JSONNode node, Vector3 local_scale, bool is_clear)
	{
		if(is_clear == true)
		{
			mStage		= null;
		}
		else
		{
			// roundId is 1-based, so roundId 1 maps to areaList[0].
			mStage		= Params.areaList[node["roundId"].AsInt-1][0];
		}

		LWFCallbackObjData init = LwfInitCallback;
		mLwf = LWFObjectWrap.Add("UI/btn_friend_pic/btn_friend_pic", "", "", 0f, 1f, 0, null, null,null,null,null,null,null,init);
		mLwf.SetLayerId(Const.cDefaultLayer);

		float setX	= node["x"].AsFloat;
		float setY	= node["y"].AsFloat;
		Vector3 position;
		if(is_clear == true)
		{
			Vector2 clearOffset = DataMan.GetVec2(EId.ClearFriendListOffset);
			setX	+= clearOffset.x;
			setY	+= clearOffset.y;
		}
		// Example: node (100,200), local_scale 1, UIBtnStage.sObjScale 1, not clear. The raw
		// position is (100,200,0) and the LWF goes to (-220,768,0). The LWF uses UIBtnStage's
		// scale, not this class's sObjScale.
		position = new Vector3(setX * local_scale.x,setY * local_scale.y,0.0f);
		mRawPosition = position;
		transform.position = position;

		position.x += -320.0f * UIBtnStage.sObjScale.x;
		position.y +=  568.0f * UIBtnStage.sObjScale.y;
		mLwf.transform.position = position;
		mLwf.transform.localScale = UIBtnStage.sObjScale;

		GameResource.AddInvokeLoadFriendDataEnd(InvokeLoadUserDataEnd);
		GameResource.AddInvokeClearFriendDataEnd(InvokeClearUserDataEnd);
	}

	public Vector3 GetPlayerPositionRaw()
	{
		return mRawPosition;
	}
	/// <summary>
	/// Culls against the screen with a margin of the icon size. Example: with Screen.width 640 and
	/// size_x 50, screenPos.x 680 stays enabled because 630 ≤ 640, while 700 is culled because 650
	/// &gt; 640.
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

	void LwfInitCallback(int id)
	{
		// The callback can fire for other LWF instances, so only this button's id is handled.
		if(id == mLwf.LwfId)
		{
			mIconSize	= DataMan.GetVec3(EId.SelectStagePlayerIconSize_Stage);
			//登録＆属性決定
			mLwf.AddButton("ins_btn_life","ins_btn_life_rect", ButtonCallback);
			mLwf.SetVisibleMovie("ins_btn_life", false);
			mLwf.SetVisibleMovie("ins_frame", false);
			mLwf.SetVisibleMovie("ins_icon_user", false);
			mLwf.AddButton("ins_btn_user_pic","ins_btn_user_pic_rect", ButtonCallback);
			
			// The placeholder gives CreateTex a texture to build the quad with. The quad stays
			// hidden until friend data arrives.
			mLoadTex	= GameResource.friendNoTexture;

			CreateTex();
			MeshRenderer render	= GetComponent<MeshRenderer>();
			render.enabled = false;

			Vector3 on = transform.position;
			on.z	= mLwf.transform.position.z + cTexOffsZ;
			transform.position	= on;

			// Debug-style override that shows the frame and heart regardless of the data.
			if(PrefsMan.viewAllUIBtnStage > 0)
			{
				mLwf.SetVisibleMovie("ins_frame",true);
				mLwf.SetVisibleMovie("ins_btn_life",true);
			}
			// Friend data that finished loading before this button was made fires no invoker.
			if(!GameResource.IsExecLoadUserData())
			{
				InvokeLoadUserDataEnd();
			}
		}
	}
	void Update()
	{
		Vector3 on = transform.position;
		on.z	= mLwf.transform.position.z + cTexOffsZ;
		transform.position	= on;

		if(SyncIdManager.IsActive(mSyncId,1))
		{
			UpdateFiber();
		}

		// Toggles only the LWF object; this GameObject and its quad stay active.
		SetActive(IsEnabled());
	}
	public void SetActive(bool on)
	{
		mLwf.gameObject.SetActive(on);
	}

	public void ForeFront()
	{
		mLwf.ForeFront();
	}

	public Params.Stage GetStage()
	{
		return mStage;
	}
	bool isGameClearList
	{
		get
		{
			return (mStage == null);
		}
	}

	/// <summary>
	/// The GameObject is named from node["name"], and is_clear selects the game-clear list instead
	/// of a stage list.
	/// </summary>
	public static GameObject Create(JSONNode node, Vector3 local_scale,bool is_clear = false)
	{
		GameObject obj = new GameObject((string)node["name"]);
		UIBtnFriend obj_c = obj.AddComponent<UIBtnFriend>();
		obj_c.Set(node,local_scale,is_clear);
		return obj;
	}
}
