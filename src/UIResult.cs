/*
 * Runs the stage-result popup. It shows the round number and a one-to-three star badge, replays
 * the collected items as icons that fly to the main UI or the gold counter, and then waits for a
 * button. Create stores the star count and the caller's item GameObjects; Awake puts every other
 * LWF's buttons to sleep and loads the result movie; the LWF init callback hides the buttons and
 * starts ExecStart. ExecStart ends in ResultEnd, the only state in which a button or the back key
 * writes the public static sButtonGoto for other code to read. Close plays the close movie and
 * destroys the object, and OnDestroy wakes the other buttons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIResult : UIHasBack {
    public enum ButtonGoto {
        None, Close, Retry, NextStage,
    };

    enum State {
        ResultRunning, ResultEnd, Closing,
    }

    const string cBtnClose = "ins_btn_close";
    const string cBtnRetry = "ins_btn_retry";
    const string cBtnNextStage = "ins_btn_next_level";

    static int cExecIconAdd = "cExecIconAdd".GetHashCode();

    UICounter mAddGold;
    UICounter mStage;

    LWFObjectWrap mLwf;
    int mStarNum;
    List<GameObject> mItemObj;

    void AddBtn(string btn_name) {
        mLwf.AddButton(btn_name, btn_name + "_rect", ButtonCallback);
    }

    void SetupLwf(string path) {
        LWFObjectWrap.PushButtonSleepAllLWF();
        mLwf = LWFObjectWrap.AddGUI(path, string.Empty, "UI/Font/", 0f, 1f, 0, null, null, null, LwfInitCallback, true);
        mLwf.SetLayerId(Const.cGUIUpperLayer);
    }

    void ButtonCallback(string instanceName, LWFObjectWrap.ButtonCallbackType type) {
        // RELEASE only plays the button sound. The choice is taken on RELEASE_PLAYEND and only in
        // ResultEnd, so presses during the item animation make a sound but change nothing.
        if (type == LWFObjectWrap.ButtonCallbackType.RELEASE) {
            switch (instanceName) {
            case cBtnClose: SoundMan.Play(SndId.SE_cancel); break;
            case cBtnRetry: SoundMan.Play(SndId.SE_decision); break;
            case cBtnNextStage: SoundMan.Play(SndId.SE_decision); break;
            }
        }
        if (type == LWFObjectWrap.ButtonCallbackType.RELEASE_PLAYEND) {
            if (GetStateId() == (int)State.ResultEnd) {
                switch (instanceName) {
                case cBtnClose:
                    sButtonGoto = ButtonGoto.Close;
                    break;
                case cBtnRetry:
                    sButtonGoto = ButtonGoto.Retry;
                    break;
                case cBtnNextStage:
                    sButtonGoto = ButtonGoto.NextStage;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Back-key path: it has the same effect as the close button and is likewise ignored until
    /// ResultEnd.
    /// </summary>
    public override void CallBack() {
        if (GetStateId() == (int)State.ResultEnd) {
            sButtonGoto = ButtonGoto.Close;
        }
    }

    /// <summary>
    /// Only Item.Coin is worth gold, read from data as EId.ItemCoinGold; every other item gives 0.
    /// </summary>
    int GetGoldNum(ItemIcon icon) {
        Item item_id = icon.itemId;
        switch (item_id) {
        case Item.Coin:
            return DataMan.GetI(EId.ItemCoinGold);
        }
        return 0;
    }

    Vector3 GetCoordPos(string instance_name) {
        // Converts an LWF instance position to screen coordinates, casts a ray from the GUI
        // camera, and intersects it with the world plane z = 0, so the returned point lies on that
        // plane. A ray parallel to the plane trips the assert and returns Vector3.zero.
        Vector3 mouse_pos = mLwf.LwfCoordinate2MouseCoordinate(mLwf.GetPosition(instance_name));
        var result_plane = new Plane(-Vector3.forward, Vector3.zero);
        var result_ray = Const.guiCamera.ScreenPointToRay(mouse_pos);
        float result_distance;
        if (result_plane.Raycast(result_ray, out result_distance)) {
            return result_ray.GetPoint(result_distance);
        } else {
            D.Assert(false, "Cannot Get ScreenPoint");
            return Vector3.zero;
        }
    }

    Vector3 GetPositionIntoGold() {
        return GetCoordPos("position_gold_point_01");
    }

    Vector3 GetPositionItemLine(int line_index, int line_max, float icon_size = 160) {
        // y is the midpoint between position_gold_point_04 and the next-level button. x is shifted
        // by icon_size times (line_index - line_max / 2) / line_max. With line_max 4 and the
        // default 160, index 0 moves -80, index 2 stays put and index 3 moves +40.
        Vector3 a = GetCoordPos("position_gold_point_04");
        Vector3 b = GetCoordPos("ins_btn_next_level");
        a.y = (a.y + b.y) * 0.5f;
        float adj_width = (line_index - line_max * 0.5f);
        a.x += icon_size * (adj_width / line_max);
        return a;
    }

    /// <summary>
    /// Flies the icon into the gold slot over 0.5 s of game time, then adds its gold value to both
    /// the mAddGold counter and UIPartsGold.
    /// </summary>
    IEnumerator SeqAddGold(ItemIcon icon) {
        const float cSec = 0.5f;
        icon.SetMoveToSlowHigh(GetPositionIntoGold(), cSec);
        IEnumerator exec = TimeMan.Wait(cSec, TimeMan.ELevel.GameTime);
        while(exec.MoveNext()) {
            yield return null;
        }
        int gold = GetGoldNum(icon);
        mAddGold.SetNum(gold + mAddGold.GetNum(), true);
        UIPartsGold.AddForceGoldNum(gold);
    }

    /// <summary>
    /// Moves the icon to its slot in the item line over 0.5 s of game time; no value is added.
    /// </summary>
    IEnumerator SeqMoveResultIcon(ItemIcon icon, int no_gold_index, int no_gold_num) {
        const float cSec = 0.5f;
        icon.SetMoveToHighSlow(GetPositionItemLine(no_gold_index, no_gold_num), cSec);
        IEnumerator exec = TimeMan.Wait(cSec, TimeMan.ELevel.GameTime);
        while (exec.MoveNext()) {
            yield return null;
        }
    }

    /// <summary>
    /// Flies the icon to its UIMain2 item slot and adds the item there after the 0.5 s game-time
    /// wait.
    /// </summary>
    IEnumerator SeqAddItem(ItemIcon icon) {
        const float cSec = 0.5f;
        icon.SetMoveToSlowHigh(UIMain2.GetItemPos(icon.itemId), cSec);
        IEnumerator exec = TimeMan.Wait(cSec, TimeMan.ELevel.GameTime);
        while (exec.MoveNext()) {
            yield return null;
        }
        UIMain2.AddItem(icon.itemId);
    }

    Vector3 GetObjectPos(bool is_start, int item_index) {
        // Rows are centred on the x of ins_item_pos_0 (start) or ins_item_pos_1 (end) and spaced
        // by the vector from pos_1 to pos_2. For 3 items with a spacing x of 100, the row is
        // shifted left by 100, giving offsets -100, 0 and +100. The whole spacing vector is added
        // per index, so y and z step as well.
        Vector3 start = GetCoordPos("ins_item_pos_0");
        Vector3 end1 = GetCoordPos("ins_item_pos_1");
        Vector3 end2 = GetCoordPos("ins_item_pos_2");
        Vector3 dir = (end2 - end1);
        float half_width = dir.x * (mItemObj.Count - 1);
        Vector3 start_pos = start;
        if (!is_start) {
            start_pos = end1;
        }
        start_pos.x -= half_width * 0.5f;
        return start_pos + dir * item_index;
    }

    IEnumerator SeqFadeOutTopIcon() {
        const float cSec = 0.25f;
        var rate = new MathUtil.RateChanger(0, 1, cSec);
        // Start positions are captured once, so each lerp runs from a fixed point rather than from
        // a position already moved.
        Vector3[] start_pos = new Vector3[mItemObj.Count];
        for (int i = 0; i < mItemObj.Count; i++) {
            start_pos[i] = mItemObj[i].transform.position;
        }
        while (rate.Execute(TimeMan.deltaGameTime)) {
            for (int i = 0; i < mItemObj.Count; i++) {
                float now_rate = MathUtil.Get1IsSlowHigh(rate.Get());
                mItemObj[i].GetComponent<ItemIcon>().SetAlpha(1 - now_rate);
                Vector3 start = start_pos[i];
                Vector3 end = start;
                // Each object rises to world y 100 while its alpha eases from 1 to 0 over 0.25 s
                // of game time.
                end.y = 100;
                mItemObj[i].transform.position = Vector3.Lerp(start, end, now_rate);
            }
            yield return null;
        }
    }

    IEnumerator ExecStart() {
        {
            IEnumerator exec = UIUtil.WaitPlaying(mLwf, "center_middle");
            while (exec.MoveNext()) {
                yield return null;
            }
        }
        //アイテム画面上にいるモノをフェードアウト
        {
            // The fade is handed to AddSequence while this coroutine waits 0.5 s of game time,
            // twice the fade's length.
            AddSequence(SeqFadeOutTopIcon());
            IEnumerator exec = TimeMan.Wait(0.5f, TimeMan.ELevel.GameTime);
            while (exec.MoveNext()) {
                yield return null;
            }
        }
        // Plays ins_item_pos from 0 and waits one frame before GetObjectPos reads its positions.
        mLwf.GotoAndPlayMovie("ins_item_pos", 0);
        yield return null;
        List<ItemIcon> item_icon_list = new List<ItemIcon>();
        List<Item> item_list = new List<Item>();
        for (int i = 0; i < mItemObj.Count; i++) {
            item_list.Add(mItemObj[i].GetComponent<ItemIcon>().itemId);
        }
        // Result icons are created in ascending Item order, not in the order of the passed
        // objects. The faded originals are left in place.
        item_list.Sort(delegate(Item a, Item b) {
            return (int)a - (int)b;
        });
        for (int i = 0; i < item_list.Count; i++) {
            Item item_id = item_list[i];
            GameObject obj = ItemIcon.CreateImmidiateResult(this.transform, item_id, GetObjectPos(true, i));
            item_icon_list.Add(obj.GetComponent<ItemIcon>());
        }
        // Both curves share one RateChanger over 0.5 s. Alpha completes within the first quarter,
        // and the position curve has breakpoints at 0.5 and 0.75 before ending at 1.
        const float cResultSec = 0.5f;
        var rate = new MathUtil.RateChanger(0, 1, cResultSec);
        var alpha_param = new MathUtil.FunctionCurveHasParam();
        alpha_param.SetRateChanger(rate);
        alpha_param.AddHermite(0, 0.25f, 0, 0, 1, 0);
        alpha_param.AddHermite(0.25f, 1, 1, 0, 1, 0);
        var pos_rate_param = new MathUtil.FunctionCurveHasParam();
        pos_rate_param.SetRateChanger(rate);
        pos_rate_param.AddHermite(0, 0.5f, 0, 0, 1.0f, 0);
        pos_rate_param.AddHermite(0.5f, 0.75f, 1f, 0, 0.9f, 0);
        pos_rate_param.AddHermite(0.75f, 1, 0.9f, 0, 1.0f, 0);

        if (item_list.Count > 0) {
            SoundMan.Play(SndId.SE_item_appear);
        }

        // Positions are recomputed from GetObjectPos every frame, so the icons follow the LWF
        // layout as they slide from the start row to the end row.
        while (rate.Execute(TimeMan.deltaGameTime)) {
            for (int i = 0; i < item_icon_list.Count; i++) {
                item_icon_list[i].SetAlpha(alpha_param.Get());
                float now_rate = MathUtil.Get1IsSlowHigh(pos_rate_param.Get());
                Vector3 start = GetObjectPos(true, i);
                Vector3 end = GetObjectPos(false, i);
                item_icon_list[i].transform.position = Vector3.Lerp(start, end, now_rate);
            }
            yield return null;
        }
        //もうちょっと見せてから吸い込まれる
        {
            // Holds the arranged row for 0.5 s of game time before the icons fly off.
            float wait_sec = 0.5f;
            while (wait_sec > 0) {
                wait_sec -= TimeMan.deltaGameTime;
                yield return null;
            }
        }

        // Icons go one after another, each taking 0.5 s, so n items take about n half-seconds. An
        // item id below 5 flies to its UIMain2 slot, flashes and is added there. Any other item
        // flies to the gold icon and adds GetGoldNum, which is 0 unless the item is a coin.
        for (int i = 0; i < item_icon_list.Count; i++) {
            ItemIcon icon = item_icon_list[i];
            if ((int)icon.itemId < 5) {
                float wait_sec = 0.5f;
                icon.SetMoveToSlowHigh(UIMain2.GetItemPos(icon.itemId), wait_sec);
                while (wait_sec > 0) {
                    wait_sec -= TimeMan.deltaGameTime;
                    yield return null;
                }
                UIMain2.StartFlash(icon.itemId);
                UIMain2.AddItem(icon.itemId);
            } else {
                float wait_sec = 0.5f;
                icon.SetMoveToSlowHigh(UIPartsGold.GetIconEndPos(), wait_sec);
                while (wait_sec > 0) {
                    wait_sec -= TimeMan.deltaGameTime;
                    yield return null;
                }
                int gold = GetGoldNum(icon);
                UIPartsGold.AddForceGoldNum(gold);
                UIPartsGold.StartAddEffect(gold);
            }
        }
        // The buttons appear only now, just before ResultEnd lets their presses count.
        mLwf.SetVisibleMovie(cBtnClose, true);
        mLwf.SetVisibleMovie(cBtnRetry, true);
        mLwf.SetVisibleMovie(cBtnNextStage, true);
        SetExec((int)State.ResultEnd, ExecResultEnd());
    }

    IEnumerator ExecResultEnd() {
        yield return null;
    }

    /// <summary>
    /// DestroyAll after the close movie leads to OnDestroy, which wakes the other LWF buttons and
    /// clears sGameObject so Create can run again.
    /// </summary>
    IEnumerator ExecClose() {
        mLwf.GotoAndPlayMovie("center_middle", "close");
        IEnumerator exec = UIUtil.WaitPlaying(mLwf, "center_middle");
        while (exec.MoveNext()) {
            yield return null;
        }
        DestroyAll();
    }

    public static void Close() {
        if (Instance != null) {
            Instance.SetExec((int)State.Closing, Instance.ExecClose());
        }
    }

    void LwfInitCallback(int id) {
        if (id == mLwf.LwfId) {
            // Buttons are registered hidden, so they stay out of sight until the end of ExecStart
            // reveals them.
            AddBtn(cBtnClose);
            AddBtn(cBtnRetry);
            AddBtn(cBtnNextStage);
            mLwf.SetVisibleMovie(cBtnClose, false);
            mLwf.SetVisibleMovie(cBtnRetry, false);
            mLwf.SetVisibleMovie(cBtnNextStage, false);

            var number = new UICounter(
                mLwf,
                new string[] {
                    "position_stage_point_01",
                    "position_stage_point_02",
                    "position_stage_point_03" },
                10); 
            // Three digit positions show the roundId of the current stage from Params.stage.
            number.SetNum(Params.stage[PrefsMan.nowStageId].roundId, true);

            mLwf.SetVisibleMovie("ins_clear_star_1", false);
            mLwf.SetVisibleMovie("ins_clear_star_2", false);
            mLwf.SetVisibleMovie("ins_clear_star_3", false);
            // All three star movies are hidden first, and then only the one matching mStarNum is
            // shown; a count outside 1 to 3 shows none.
            switch (mStarNum) {
            case 1: mLwf.SetVisibleMovie("ins_clear_star_1", true); break;
            case 2: mLwf.SetVisibleMovie("ins_clear_star_2", true); break;
            case 3: mLwf.SetVisibleMovie("ins_clear_star_3", true); break;
            }
            // Resetting the choice here and in Awake keeps a value left over from an earlier
            // result from being read as a new press.
            sButtonGoto = ButtonGoto.None;
            SetExec((int)State.ResultRunning, ExecStart());
        }
    }

	// Use this for initialization

	void Awake () {
        // Registers for back-key handling through CallBack.
        UIHasBackList.Add(this);
        SetupLwf("UI/result/result");
        sButtonGoto = ButtonGoto.None;
        sGameObject = this.gameObject;
    }

    void OnDestroy() {
        // Pops the button sleep pushed in SetupLwf, and clearing sGameObject makes IsExec and
        // Instance report no popup.
        LWFObjectWrap.PopButtonSleepAllLWF();
        LWFObjectWrap.Remove(mLwf);
        sGameObject = null;
    }
	
    IEnumerator Exec() {
        while (true) {
            yield return null;
        }
    }

    void Start() {
	}
	
	// Update is called once per frame
	void Update () {
        UpdateFiber ();
	}

    /// <summary>
    /// Set by a button or the back key, and only in ResultEnd; None means no choice has been made
    /// yet.
    /// </summary>
    public static ButtonGoto sButtonGoto = ButtonGoto.None;
    public static int nextStartStageId = -1;

    public static UIResult Instance {
        get {
            if (sGameObject != null) {
                return sGameObject.GetComponent<UIResult>();
            }
            return null;
        }
    }

    private static GameObject sGameObject = null;
    public static bool IsExec() {
        return sGameObject != null;
    }
    public static void Create(int star_num, List<GameObject> item_obj) {
        // Does nothing if a result is already up, in which case star_num and item_obj are dropped.
        // Awake runs inside AddComponent, before mStarNum and mItemObj are assigned here.
        if (sGameObject == null) {
            sGameObject = new GameObject("UIResult");
            sGameObject.AddComponent<UIResult>().mStarNum = star_num;
            sGameObject.GetComponent<UIResult>().mItemObj = item_obj;
        }
    }
    public static void DestroyAll() {
        GameObject.Destroy(sGameObject);
    }
}
