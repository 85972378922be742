/*
 * Plays the ending animation above the UI with a skip button, then fades out and destroys itself.
 * Set puts every other LWF button to sleep and loads the LWF. Its init callback adds the skip
 * button and starts state 0, which waits for the animation to finish, fades and destroys. A skip
 * press switches to state 1, which fades and destroys at once. OnDestroy wakes the buttons again
 * and removes the LWF.
 */
using UnityEngine;
using System;
using System.Collections;

//一番外側のウィンドウ
//LWF有り

public class UIEnding : HasFiber
{
    //============  ユーザ定義ここから  ==================


    private LWFObjectWrap mLwf;

    
    /// <summary>
    /// Buttons are put to sleep when the ending is set up, so the pop in OnDestroy always has its
    /// push, even if loading never finished.
    /// </summary>
    private void LwfInitCallback(int id)
    {
        if (id == mLwf.LwfId)
        {
            mLwf.AddButton("ins_btn_skip", "ins_btn_skip_rect", ButtonCallback);

            SetExec(0, ExecMoveAndDestroy());
            mLwf.SetLayerId(Const.cGUIUpperLayer);
        }
    }

    /// <summary>
    /// Both the sound on RELEASE and the close on RELEASE_PLAYEND require state 0, so a second skip
    /// press during the fade is ignored.
    /// </summary>
    void ButtonCallback(string instanceName, LWFObjectWrap.ButtonCallbackType type)
    {
        if (type == LWFObjectWrap.ButtonCallbackType.RELEASE)
        {
            switch (instanceName)
            {
            case "ins_btn_skip":
                if (GetStateId() == 0)
                {
                    SoundMan.Play(SndId.SE_decision);
                }
                break;
            }
        }
        if ((int)LWFObjectWrap.ButtonCallbackType.RELEASE_PLAYEND == (int)type)
        {
            switch (instanceName)
            {
            case "ins_btn_skip":
                if (GetStateId() == 0)
                {
                    SetExec(1, ExecClose());
                }
                break;
            }
        }
    }

    IEnumerator ExecClose()
    {
        FadeManager.SetFadeOut(Const.cFADE_DEFAULT_SEC, false);
        while (FadeManager.IsExec()) { yield return null; }
        DestroyAll();
    }

    /// <summary>
    /// Both paths end in DestroyAll, which destroys the shared object and this component with it.
    /// </summary>
    IEnumerator ExecMoveAndDestroy()
    {
        IEnumerator wait = UIUtil.WaitPlaying(mLwf, "center_middle", -1);
        while (wait.MoveNext()) yield return null;
        FadeManager.SetFadeOut(Const.cFADE_DEFAULT_SEC, false);
        while (FadeManager.IsExec()) { yield return null; }
        DestroyAll();
    }

    private void Set(string path_dir)
    {
        LWFObjectWrap.PushButtonSleepAllLWF();
        mLwf = LWFObjectWrap.AddGUI(path_dir, String.Empty, "UI/Font/", 0.0f, 1.0f, renderQueueOffset: 0, initCallback: LwfInitCallback);
        mLwf.SetLayerId(Const.cGUIUpperLayer);
    }

    
    private void OnDestroy()
    {
        LWFObjectWrap.PopButtonSleepAllLWF();
        LWFObjectWrap.Remove(mLwf);
    }

    //============  メインLoop  ==================




    void Update()
    {
        UpdateFiber();
    }

    //============  パブリック変数、関数  ==================


    private static GameObject sGameObject = null;

    public static bool IsExec()
    {
        return sGameObject != null;
    }

    public static UIEnding Instance
    {
        get
        {
            return sGameObject == null ?
                                  null : sGameObject.GetComponent<UIEnding>();
        }
    }

    //============  生成  ==================


    private static void Create(string path)
    {
        if (sGameObject == null)
        {
            sGameObject = new GameObject("UIEnding");

            UIEnding script = sGameObject.AddComponent<UIEnding>();
            script.Set(path);
        }
    }

    /// <summary>
    /// Only the first call builds an ending; further calls while one exists do nothing.
    /// </summary>
    public static void Create()
    {
        Create("UI/ending/ending");
    }

    /// <summary>
    /// sGameObject is not reset, but once Unity destroys the object it compares equal to null, so
    /// IsExec turns false.
    /// </summary>
    public static void DestroyAll()
    {
        Destroy(sGameObject);
    }



}
