/*
 * Drives one barrier button on the stage-select map. Set looks up the Params.barrier entry named
 * by the JSON node, loads one of two LWF assets and places it. When that LWF is ready,
 * LwfInitCallback decides from the open state and PrefsMan progress whether the arrow is tappable.
 * A tap either fires the caller's callback or opens a star-shortage dialog. StartBreak plays the
 * break, saves the barrier as open and destroys the object.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;

public class UIBtnBarrier : HasFiber {

    public UIBtnBarrier() { 
    }

	private Params.Barrier mBarrier;
	private LWFObjectWrap mLwf;
	public delegate void OnCallButtonOn(UIBtnBarrier stage);
	private OnCallButtonOn mButtonCallback;
	private Vector3 mRawPosition;
	private Vector3 mIconSize;

	private const string cInsBtn = "ins_btn_arrow";

	/// <summary>
	/// mLwf comes from LWFObjectWrap.Add and is never parented to this object in Set, so it is
	/// removed here explicitly; the Destroy at the end of ExecBreak also leads here.
	/// </summary>
	private void OnDestroy() {
		LWFObjectWrap.Remove(mLwf);
	}

	private void ButtonCallback(string instanceName, LWFObjectWrap.ButtonCallbackType type) {
		if (type == LWFObjectWrap.ButtonCallbackType.RELEASE) {
			SoundMan.Play(SndId.SE_decision);
		}
		// The sound plays on RELEASE, but the star check waits for RELEASE_PLAYEND; needing 30
		// stars with 30 collected calls mButtonCallback.
		if (type == LWFObjectWrap.ButtonCallbackType.RELEASE_PLAYEND) {
			if (instanceName == cInsBtn) {
				if (mBarrier.starNum <= Params.GetAllStarNum()) {
					// 星の数が足りてる
					mButtonCallback(this);
				} else {
					// 星の数が足りない
					AddSequence(UIWindowDialog.ExecWin91(mBarrier.starNum));
				}
			}
		}
	}

	public void StartBreak() {
		AddSequence(ExecBreak());
	}

	/// <summary>
	/// Removing the button first stops a second tap during the break. barrierOpen is set only after
	/// the animation ends and written to the save, and then the object is destroyed.
	/// </summary>
	private IEnumerator ExecBreak() {
		yield return null;
		mLwf.RemoveButton(cInsBtn);
		yield return null;
		SoundMan.Play(SndId.SE_win);
		mLwf.GotoAndPlayMovie(cBarrierLwfName, "break", false);
		IEnumerator exec = UIUtil.WaitPlaying(mLwf, cBarrierLwfName);
		while (exec.MoveNext()) {
			yield return null;
		}
		mBarrier.barrierOpen = true;
		PrefsMan.SyncStageData();
		UnityEngine.Object.Destroy(this.gameObject);
	}

	/// <summary>
	/// All three digit sets get the same number and only the one matching its digit count is shown:
	/// 7 uses the single slot, 45 the two-slot set, and any value of 100 or more the three-slot
	/// set.
	/// </summary>
	private void InitStageNum(int num) {
		// 桁数表示
		UICounter[] numObj = new UICounter[3];
		string[] numObjLwf1 = new string[1] { "position_stage_point_1keta_01" };
		numObj[0] = new UICounter(mLwf, numObjLwf1, 10);
		numObj[0].SetNum(num);
		string[] numObjLwf2 = new string[2] { "position_stage_point_2keta_01", "position_stage_point_2keta_02" };
		numObj[1] = new UICounter(mLwf, numObjLwf2, 10);
		numObj[1].SetNum(num);
		string[] numObjLwf3 = new string[3] { "position_stage_point_3keta_01", "position_stage_point_3keta_02", "position_stage_point_3keta_03" };
		numObj[2] = new UICounter(mLwf, numObjLwf3, 10);
		numObj[2].SetNum(num);

		if (num < 10) {
			// 1桁バリアなので1桁のみ表示
			numObj[0].SetVisible(true);
			numObj[1].SetVisible(false);
			numObj[2].SetVisible(false);
		} else if (num < 100) {
			// 2桁バリアなので2桁のみ表示
			numObj[0].SetVisible(false);
			numObj[1].SetVisible(true);
			numObj[2].SetVisible(false);
		} else {
			// 3桁バリアなので3桁のみ表示
			numObj[0].SetVisible(false);
			numObj[1].SetVisible(false);
			numObj[2].SetVisible(true);
		}
	}

	public static GameObject Create(JSONNode node, Vector3 local_scale, OnCallButtonOn button_callback) {
        GameObject obj = new GameObject(node["name"]);
		UIBtnBarrier stage = obj.AddComponent<UIBtnBarrier>();
		stage.Set(node, local_scale, button_callback);
		return obj;
	}

	private void Set(JSONNode node, Vector3 local_scale, OnCallButtonOn button_callback) {
		string name = node["name"];
		mBarrier = Params.barrier[name];
		string lwf_path = cBarrierLwfPath;
		if (mBarrier.isEndBarrier) {
			lwf_path = cBarrierLwfPath2;
		}
		mLwf = LWFObjectWrap.Add(lwf_path, string.Empty, string.Empty, 0.0f, 1.0f, 0, null, null, null, null, null, null, null, LwfInitCallback, false);
		mLwf.SetLayerId(Const.cDefaultLayer); // 表層に持って来る
		// mRawPosition keeps the JSON coordinates scaled by local_scale, while the LWF is shifted
		// by (-320, 568) times UIBtnStage.sObjScale; with a unit scale a node at (100, -200) is
		// drawn at (-220, 368).
		Vector3 pos = new Vector3(node["x"].AsFloat * local_scale.x, node["y"].AsFloat * local_scale.y, 0.0f);
		mRawPosition = pos;
		pos.x += -320f * UIBtnStage.sObjScale.x;
		pos.y += 568f * UIBtnStage.sObjScale.y;
		mLwf.transform.position = pos;
		mLwf.transform.localScale = UIBtnStage.sObjScale;
		mButtonCallback = button_callback;
	}

	public bool IsEnabled() {
		// Culling uses the raw position, not the shifted LWF position: the button counts as
		// enabled unless its screen point lies more than mIconSize past an edge. mIconSize stays
		// zero until LwfInitCallback sets it.
		Vector3 screen_pos = Const.mainCamera.WorldToScreenPoint(GetPlayerPositionRaw());
		float collider_width = mIconSize.x;
		float collider_height = mIconSize.y;
		if (screen_pos.x + collider_width < 0.0f) {
			return false;
		}
		if (screen_pos.x - collider_width > Screen.width) {
			return false;
		}
		if (screen_pos.y + collider_height < 0.0f) {
			return false;
		}
		if (screen_pos.y - collider_height > Screen.height) {
			return false;
		}
		return true;
	}
	
	private const string cBarrierLwfPath = "UI/btn_barrier/btn_barrier";
	private const string cBarrierLwfName = "ins_btn_barrier";
	private const string cBarrierLwfPath2 = "UI/btn_barrier_2/btn_barrier_2";

	private void LwfInitCallback(int id) {
		if (id == mLwf.LwfId) {
			// SelectStageのプレイヤーアイコンのサイズ
			mIconSize = DataMan.GetVec3(EId.SelectStagePlayerIconSize_Barrier);
			if (mBarrier.barrierOpen) {
				// 開いてるバリア
				mLwf.SetVisibleMovie("center_middle", false, false);
			} else {
				// 閉じてるバリア
				if (mBarrier.isEndBarrier) {
					// An end barrier gets a button only when the last area is open and the end
					// stage is cleared; other barriers get one once their areaListId is at most
					// openAreaTop.
					if (PrefsMan.openAreaTop == (Params.areaList.Count - 1)) {
						if (!PrefsMan.isClearEndStage) {
							// ラストバトルの表示を非表示に
							mLwf.SetVisibleMovie(cInsBtn, false, false);
						} else {
							// ラストバトルの表示を開いた時の表示に変更
							mLwf.AddButton(cInsBtn, "ins_btn_arrow_rect", ButtonCallback);
						}
					} else {
						// ラストバトルの表示を非表示に
						mLwf.SetVisibleMovie(cInsBtn, false, false);
					}
				} else if (mBarrier.areaListId <= PrefsMan.openAreaTop) {
					mLwf.AddButton(cInsBtn, "ins_btn_arrow_rect", ButtonCallback);
				} else {
					mLwf.SetVisibleMovie(cInsBtn, false, false);
				}
			}
		}
	}

	public Vector3 GetPlayerPosition() {
		Vector3 offset = DataMan.GetVec2(EId.SelectStagePlayerIconOffset_Barrier);
		if (mBarrier.isEndBarrier) {
			// ラストバリアはオフセット違う
			offset = DataMan.GetVec2(EId.ClearUserPicOffset);
		}
		// The offset is scaled by the LWF's local scale and added to its world position, so the
		// icon follows the drawn LWF rather than mRawPosition.
		offset.x *= mLwf.transform.localScale.x;
		offset.y *= mLwf.transform.localScale.y;
		return mLwf.transform.position + offset;
	}

	public Vector3 GetPlayerPositionRaw() {
		return mRawPosition;
	}

	public Params.Barrier GetBarrier() {
		return mBarrier;
	}

	public bool isFirstStarFill { get {
		return mBarrier.isFirstStarFill;
	} set {
		mBarrier.isFirstStarFill = value;
	}
	}

	public int starNum { get {
		return mBarrier.starNum;
	}
	}

	public bool isEndBarrier { get {
		return mBarrier.isEndBarrier;
	}
	}

	void Update () {
		UpdateFiber();
		// Because this runs every frame, the LWF is switched on and off as camera movement changes
		// IsEnabled.
		mLwf.gameObject.SetActive(IsEnabled());
	}
};
