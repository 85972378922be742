/*
 * Shows the heart panel: the heart count, and either a full marker or a minutes:seconds countdown
 * to the next heart, all read from PrefsMan. Create builds one GameObject holding this component,
 * Awake loads the LWF, and the LWF init callback creates and fills the three digit counters.
 * Static SetVisible drives a four-state fiber: Opening and Closing play the left_top open or close
 * movie while refreshing each frame, then hand over to Visible, which keeps refreshing, or to
 * UnVisible, which idles. The layer last applied through SetVisible or SetLayer is kept in
 * sLayerId for GetNowLayer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIPartsLife : HasFiber {
    private enum State {
        UnVisible,
        Opening,
        Visible,
        Closing,
    };

    /// <summary>
    /// Sync id passed to SyncIdManager.IsActive to gate the periodic refresh in SyncData.
    /// </summary>
    const int cSyncId = 1;

    LWFObjectWrap mLwf = null;
    UICounter mHeartNum = null;
    UICounter mHeartMin = null;
    UICounter mHeartSec = null;

    void Awake() {
        mLwf = LWFObjectWrap.AddGUI("UI/parts_life/parts_life", string.Empty, "UI/Font/", 0f, 1f, 0, null, null, null, LwfInitCallback);
        mLwf.SetLayerId(Const.cGUIUpperLayer);
    }

    void OnDestroy() {
        LWFObjectWrap.Remove(mLwf);
    }

    /// <summary>
    /// Opening counts as visible and Closing does not, so the answer flips as soon as a transition
    /// starts; with no instance it is false.
    /// </summary>
    public static bool IsVisible() {
        if (Instance != null) {
            switch ((State)Instance.GetStateId()) {
            case State.UnVisible: return false;
            case State.Opening: return true;
            case State.Visible: return true;
            case State.Closing: return false;
            }
        }
        return false;
    }

    //--------------------------------
    // 共通処理群
    //--------------------------------
    //描画のＺ座標の操作
    protected static int sLayerId = 9; 
    /// <summary>
    /// sLayerId is updated only when an instance with an LWF exists; with none the call does
    /// nothing. In any state but UnVisible the LWF is also brought to the front after the layer
    /// change.
    /// </summary>
    public static void SetLayer(int layer_id = Const.cGUIUpperLayer) {
        if (Instance != null && Instance.mLwf != null) {
            sLayerId = layer_id;
            Instance.mLwf.SetLayerId(layer_id);
            switch ((State)Instance.GetStateId()) {
            case State.Opening:
            case State.Visible:
            case State.Closing:
                Instance.mLwf.ForeFront();
                break;
            }
        }
    }
    // 表示非表示の制御
    public static void SetVisible(bool on, int layer_id = Const.cGUIUpperLayer) {
        if (Instance != null) {
            // Only a request opposite to the current direction acts: on from UnVisible or Closing
            // restarts ExecOpen at the given layer, off from Opening or Visible starts ExecClose.
            // Repeating the current direction leaves the running coroutine alone.
            switch ((State)Instance.GetStateId()) {
            case State.UnVisible:
                if (on) {
                    Instance.mLwf.SetLayerId(layer_id);
                    sLayerId = layer_id;
                    Instance.SetExec((int)State.Opening, Instance.ExecOpen());
                }
                break;
            case State.Opening:
                if (!on) {
                    Instance.SetExec((int)State.Closing, Instance.ExecClose());
                }
                break;
            case State.Visible:
                if (!on) {
                    Instance.SetExec((int)State.Closing, Instance.ExecClose());
                }
                break;
            case State.Closing:
                if (on) {
                    Instance.mLwf.SetLayerId(layer_id);
                    sLayerId = layer_id;
                    Instance.SetExec((int)State.Opening, Instance.ExecOpen());
                }
                break;
            }
        }
    }

    IEnumerator ExecUnVisible() {
        yield return null;
    }

    IEnumerator ExecOpen() {
        mLwf.GotoAndPlayMovie("left_top", "open");
        yield return null;

        // WaitPlaying is stepped by hand instead of yielded so the counters can refresh every
        // frame while the movie plays.
        IEnumerator wait = UIUtil.WaitPlaying(mLwf, "left_top");
        while (wait.MoveNext()) {
            SyncData();
            yield return null;
        }
        SetExec((int)State.Visible, ExecVisible());
    }

    IEnumerator ExecClose() {
        mLwf.GotoAndPlayMovie("left_top", "close");
        yield return null;

        IEnumerator wait = UIUtil.WaitPlaying(mLwf, "left_top");
        while (wait.MoveNext()) {
            SyncData();
            yield return null;
        }
        SetExec((int)State.UnVisible, ExecUnVisible());
    }

    IEnumerator ExecVisible() {
        while (true) {
            // Yields before syncing, so the first refresh in Visible lands one frame after the
            // switch.
            yield return null;
            SyncData();
        }
    }

    void Update() {
        UpdateFiber();
    }

    private void SyncData(bool is_force = false) {
        // Unless forced, the refresh only runs on frames where SyncIdManager reports cSyncId as
        // active.
        if (is_force || SyncIdManager.IsActive(cSyncId, 3)) {
            if (mLwf != null) {
                PrefsMan.SyncHeartNum();
                mHeartNum.SetNum(PrefsMan.heartNum, true);
                // Below EId.HeartAddTimeMaxNum hearts the countdown is shown; at or above it the
                // full marker replaces the countdown.
                if (PrefsMan.heartNum < DataMan.GetI(EId.HeartAddTimeMaxNum)) {
                    mLwf.SetVisibleMovie("ins_life_full", false);
                    mLwf.SetVisibleMovie("ins_value_life_time", true);
                    // One second is added before splitting. For example, heartUpLeftSec 89 becomes
                    // 90 and shows 1 minute 30 seconds, and 59 shows 1:00.
                    int left_sec = PrefsMan.heartUpLeftSec + 1;
                    int min = left_sec / 60;
                    int sec = left_sec % 60;
                    mHeartMin.SetNum(min, true);
                    mHeartSec.SetNum(sec, false);
                } else {
                    mLwf.SetVisibleMovie("ins_life_full", true);
                    mLwf.SetVisibleMovie("ins_value_life_time", false);
                }
            }
        }
    }

    void LwfInitCallback(int id) {
        if (id == mLwf.LwfId) {
            // Counters are created only here, once the LWF reports its own id, and the forced sync
            // fills them straight away.
            mHeartNum = new UICounter(mLwf, new string[] { "position_life_point_01" }, 10);
            mHeartMin = new UICounter(mLwf, new string[] { "position_life_time_point_03", "position_life_time_point_04" }, 10);
            mHeartSec = new UICounter(mLwf, new string[] { "position_life_time_point_01", "position_life_time_point_02" }, 10);
            SyncData(true);
        }
    }

    // Z方向のオフセット値を取得
    public static float GetOffsetZ() {
        if (Instance != null) {
            return Instance.mLwf.transform.position.z;
        } else {
            return 0;
        }
    }
    //最後に描画したレイヤーＩＤ取得
    public static int GetNowLayer() {
        return sLayerId;
    }

    public static UIPartsLife Instance {
        get {
            // Awake does not set sGameObject; only Create does. After DestroyAll takes effect,
            // Unity's destroyed-object comparison makes this check fail, so null is returned.
            if (sGameObject != null) {
                return sGameObject.GetComponent<UIPartsLife>();
            }
            return null;
        }
    }

    private static GameObject sGameObject = null;
    public static bool IsExec() {
        return sGameObject != null;
    }
    public static void Create() {
        if (sGameObject == null) {
            sGameObject = new GameObject("UIPartsLife");
            sGameObject.AddComponent<UIPartsLife>();
        }
    }
    public static void DestroyAll() {
        GameObject.Destroy(sGameObject);
    }
}
