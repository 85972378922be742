/*
 * Drives the ending button on the stage-select map. Set loads the ending LWF and places it from
 * the JSON coordinates, and once the LWF is ready its arrow is hidden with no button registered.
 * SetActiveButton later shows the arrow, registers the tap area and brings the LWF to the front. A
 * finished release on that button calls the stored callback.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class UIBtnEnding : HasFiber {
	private LWFObjectWrap mLwf;
	public delegate void OnCallButtonOn();
	private OnCallButtonOn mButtonCallback;
	private Vector3 mRawPosition;
	private Vector3 mIconSize;
	/// <summary>
	/// This value is static, so every instance shares it; Set uses it both for the position shift
	/// and for the LWF scale.
	/// </summary>
	public static Vector3 sObjScale = Vector3.one;

	private void OnDestroy() {
		LWFObjectWrap.Remove(mLwf);
	}

	private void ButtonCallback(string instanceName, LWFObjectWrap.ButtonCallbackType type) {
		if (type == LWFObjectWrap.ButtonCallbackType.RELEASE) {
			SoundMan.Play(SndId.SE_decision);
		}
		if (type == LWFObjectWrap.ButtonCallbackType.RELEASE_PLAYEND) {
			switch (instanceName) {
				case "ins_btn_ending":
					mButtonCallback();
					break;
			}
		}
	}

	public static GameObject Create(JSONNode node, Vector3 local_scale, OnCallButtonOn button_callback) {
		GameObject obj = new GameObject(node["name"]);
		UIBtnEnding stage = obj.AddComponent<UIBtnEnding>();
		stage.Set(node, local_scale, button_callback);
		return obj;
	}

	private void Set(JSONNode node, Vector3 local_scale, OnCallButtonOn button_callback) {
		mButtonCallback = button_callback;
		mLwf = LWFObjectWrap.Add("UI/btn_ending/btn_ending", string.Empty, string.Empty, 0.0f, 1.0f, 0, null, null, null, null, null, null, null, LwfInitCallback, false);
		mLwf.SetLayerId(Const.cDefaultLayer); // 表層に持って来る
		Vector3 pos = new Vector3(node["x"].AsFloat * local_scale.x, node["y"].AsFloat * local_scale.y, 0.0f);
		mRawPosition = pos;
		// Unlike the barrier button, this component's own transform is also moved to the raw
		// position, and the (-320, 568) shift is applied only to the LWF.
		transform.position = pos;
		pos.x += -320f * sObjScale.x;
		pos.y += 568f * sObjScale.y;
		mLwf.transform.position = pos;
		mLwf.transform.localScale = sObjScale; // Vector3.one
	}

	public Vector3 GetPlayerPosition() {
		Vector3 offset = DataMan.GetVec2(EId.SelectStagePlayerIconOffset_Stage);
		offset.x *= mLwf.transform.localScale.x;
		offset.y *= mLwf.transform.localScale.y;
		return mLwf.transform.position + offset;
	}

	public Vector3 GetPlayerPositionRaw() {
		return mRawPosition;
	}

	private void LwfInitCallback(int id) {
		if (id == mLwf.LwfId) {
			// 矢印非表示ステージ終了
			mLwf.SetVisibleMovie("ins_arrow", false, false);
			// SelectStageのプレイヤーアイコンのサイズ
			mIconSize = DataMan.GetVec3(EId.SelectStagePlayerIconSize_Stage);
		}
	}

	public void SetActiveButton() {
		// 矢印のみ表示
		mLwf.SetVisibleMovie("ins_arrow", true, false);
		mLwf.AddButton("ins_btn_ending", "ins_btn_ending_rect", ButtonCallback);
		mLwf.ForeFront();
	}

	void Update () {
		UpdateFiber ();
	}
};
