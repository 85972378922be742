/*
 * Runs the settings popup with close, help and a sound toggle. Create adds the component; its
 * Awake registers for the back key, puts every other LWF's buttons to sleep and records the
 * object, and Set then loads the setting LWF. Once the LWF init callback fires, the buttons are
 * registered and ExecStart waits for the right_top movie before entering Wait, the only state that
 * acts on input. Help runs the full-screen web help to its end and returns to Wait. Close plays
 * the close movie and destroys the object, and OnDestroy wakes the other buttons again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UISetting : UIHasBack {

    enum State {
        Start, Wait, Help, Close,
    }
    
    LWFObjectWrap mLwf;

    void SetupLwf(string path) {
        mLwf = LWFObjectWrap.AddGUI(path, string.Empty, "UI/Font/", 0f, 1f, 0, null, null, null, LwfInitCallback, true);
        mLwf.SetLayerId(Const.cGUIUpperLayer);
    }

    public override void CallBack() {
        // The back key closes only from Wait; during opening, help or closing it is ignored.
        if (GetStateId() == (int)State.Wait) {
            SetExec((int)State.Close, ExecClose());
        }
    }

    void ButtonCallback(string instanceName, LWFObjectWrap.ButtonCallbackType type) {
        if (type == LWFObjectWrap.ButtonCallbackType.RELEASE) {
            switch (instanceName) {
            case "ins_btn_close": SoundMan.Play(SndId.SE_cancel); break;
            case "ins_btn_help":  SoundMan.Play(SndId.SE_decision); break;
            case "ins_btn_sound_on": SoundMan.Play(SndId.SE_decision); break;
            case "ins_btn_sound_off": SoundMan.Play(SndId.SE_decision); break;
            }
        }

        // Input acts on RELEASE_PLAYEND and only in Wait. The on button is the one shown while
        // volume is above 0, so pressing it mutes; the next SyncData then shows the off button,
        // whose press sets the volume back to 1.
        if (type == LWFObjectWrap.ButtonCallbackType.RELEASE_PLAYEND) {
            if (GetStateId() == (int)State.Wait) {
                switch (instanceName) {
                case "ins_btn_close": SetExec((int)State.Close, ExecClose()); break;
                case "ins_btn_help": SetExec((int)State.Help, ExecHelp()); break;
                case "ins_btn_sound_on": SoundMan.masterVolume = 0; break;
                case "ins_btn_sound_off": SoundMan.masterVolume = 1; break;
                }
            }
        }
    }

    void LwfInitCallback(int id) {
        if (id == mLwf.LwfId) {
            mLwf.AddButton("ins_btn_close", "ins_btn_close_rect", ButtonCallback);
            mLwf.AddButton("ins_btn_help", "ins_btn_help_rect", ButtonCallback);
            mLwf.AddButton("ins_btn_sound_off", "ins_btn_sound_off_rect", ButtonCallback);
            mLwf.AddButton("ins_btn_sound_on", "ins_btn_sound_on_rect", ButtonCallback);
            SyncData();
            SetExec((int)State.Start, ExecStart());
        }
    }

    void SyncData() {
        if (mLwf != null) {
            bool sound_on = SoundMan.masterVolume > 0;
            mLwf.SetVisibleMovie("ins_btn_sound_on", sound_on);
            mLwf.SetVisibleMovie("ins_btn_sound_off", !sound_on);
        }
    }
    void Awake() {
        UIHasBackList.Add(this);
        // Pushed here and popped in OnDestroy, so the two calls stay paired for the lifetime of
        // the popup.
        LWFObjectWrap.PushButtonSleepAllLWF();
        sGameObject = this.gameObject;
    }

    void Set(string lwf_path) {
        SetupLwf(lwf_path);
    }
    
    void OnDestroy() {
        LWFObjectWrap.PopButtonSleepAllLWF();
        LWFObjectWrap.Remove(mLwf);
        sGameObject = null;
    }

    IEnumerator ExecStart() {
        IEnumerator exec = UIUtil.WaitPlaying(mLwf, "right_top");
        while (exec.MoveNext()) {
            yield return null;
        }
        SetExec((int)State.Wait, ExecWait());
    }

    IEnumerator ExecWait() {
        while (true) {
            yield return null;
        }
    }

    IEnumerator ExecHelp() {
        IEnumerator exec = UIWebFullScreen.ExecHelp();
        while (exec.MoveNext()) {
            yield return null;
        }
        SetExec((int)State.Wait, ExecWait());
    }

    IEnumerator ExecClose() {
        mLwf.GotoAndPlayMovie("right_top", "close");
        IEnumerator exec = UIUtil.WaitPlaying(mLwf, "right_top");
        while (exec.MoveNext()) {
            yield return null;
        }
        DestroyAll();
    }
    
    void Update() {
        UpdateFiber();
        // SyncData runs every frame after the fiber, so the toggle also follows volume changes
        // made elsewhere.
        SyncData();
    }

    public static UISetting Instance {
        get {
            if (sGameObject != null) {
                return sGameObject.GetComponent<UISetting>();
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
            string lwf_path = "UI/setting/setting";
            sGameObject = new GameObject("UISetting");
            // Set runs right after AddComponent returns, so the LWF is loaded after Awake has
            // already pushed the button sleep.
            sGameObject.AddComponent<UISetting>().Set(lwf_path);
        }
    }
    public static void DestroyAll() {
        GameObject.Destroy(sGameObject);
    }
}
