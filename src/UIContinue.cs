/*
 * Runs the continue prompt. Start picks one of three UIWindow4 variants according to whether any
 * player is alive and whether stamina is left, then waits for the window to close. On recovery it
 * revives every dead player, adds stamina, or does both. The outcome is left in state, and callers
 * poll it through IsRunning, IsYes and IsNo. A single instance is kept in sGameObject, and the
 * buttons of all LWF objects sleep from Start until OnDestroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static GameEngine;


//一番外側のウィンドウ
public class UIContinue : HasFiber
{
    bool mIsContinueWin;
    bool mIsChoosePlace;
    bool mIsCancel;

    enum State
    {
        Running,

        //復活させるメンバーを選択
        ChoosePlace,
        Yes,
        No
    }

    /// <summary>
    /// Defaults to Running, the first enum member, so IsRunning stays true until a branch sets Yes
    /// or No.
    /// </summary>
    State state;

    Field mField;

    //============  ユーザ定義ここから  ==================


    private static GameObject sGameObject = null;

    /// <summary>
    /// Start runs after Set, so mField is already assigned. With no live players, stamina of 0 or
    /// less picks the combined window and anything more picks the revive window. If any player is
    /// alive, the stamina window is used regardless of stamina.
    /// </summary>
    void Start()
    {
        LWFObjectWrap.PushButtonSleepAllLWF();

        if (mField.livePlayer.Count == 0)
        {
            if (mField.stamina <= 0)
            {
                SetExec((int)State.Running, ExecPlayerAllDeadAndStamina0());
            }
            else
            {
                SetExec((int)State.Running, ExecPlayerAllDead());
            }
        }
        else
        {
            SetExec((int)State.Running, ExecPlayerStamina0());
        }
    }

    IEnumerator ExecPlayerAllDead()
    {
        Actor act = mField.GetMaxHpDeadPlayer();
        UIWindow4.Create41(act);

        while (UIWindow4.IsExec()) { yield return null; }

        if (UIWindow4.isRecover)
        {
            mIsCancel = false;
            int num = mField.deadPlayer.Count;
            SoundMan.Play(SndId.SE_toujou_animal);
            // The loop ends only once RebirthPlayer takes the actor out of deadPlayer. Each pass
            // revives entry 0 into an id from CreateIdEmpty.
            while (mField.deadPlayer.Count > 0)
            {
                int id = mField.CreateIdEmpty(NotPlaceState.Chara);
                mField.RebirthPlayer(id, mField.deadPlayer[0]);
            }

            state = State.Yes;
        }
        else
        {
            state = State.No;
        }

        yield break;
    }

    IEnumerator ExecPlayerStamina0()
    {
        Actor act = mField.GetMaxHpDeadPlayer();
        UIWindow4.Create42(act);

        while (UIWindow4.IsExec()) { yield return null; }

        if (UIWindow4.isRecover)
        {
            // Adds the DataMan amount to the current stamina rather than setting it.
            mField.stamina += DataMan.GetI(EId.ContinueRecoverStamina);

            UIMain1.PlayFlashEffect();

            state = State.Yes;

            while (true) { yield return null; };
        }
        else
        {
            state = State.No;
        }

        yield break;
    }

    IEnumerator ExecPlayerAllDeadAndStamina0()
    {
        Actor act = mField.GetMaxHpDeadPlayer();
        UIWindow4.Create43(act);

        while (UIWindow4.IsExec()) { yield return null; }

        if (UIWindow4.isRecover)
        {
            mIsCancel = false;

            int num = mField.deadPlayer.Count;
            // Uses the same revive loop as the revive-only branch, then plays the flash and adds
            // stamina.
            while (mField.deadPlayer.Count > 0)
            {
                int id = mField.CreateIdEmpty(NotPlaceState.Chara);
                mField.RebirthPlayer(id, mField.deadPlayer[0]);
            }

            UIMain1.PlayFlashEffect();

            mField.stamina += DataMan.GetI(EId.ContinueRecoverStamina);

            state = State.Yes;
        }
        else
        {
            state = State.No;
        }

        yield break;
    }

    //============  メインLoop  ==================



    void Update()
    {
        UpdateFiber();
    }

    void OnDestroy()
    {
        LWFObjectWrap.PopButtonSleepAllLWF();
    }

    IEnumerator ExecContinueCheck()
    {
        mIsChoosePlace = false;
        yield return null;
        yield break;
    }

    //============  パブリック変数、関数  ==================


    public bool IsRunning()
    {
        return state == State.Running || state == State.ChoosePlace;
    }

    public bool IsYes()
    {
        return state == State.Yes;
    }

    public bool IsNo()
    {
        return state == State.No;
    }

    //============  生成して初期化  ==================



    void Set(Field field)
    {
        mField = field;

        mIsContinueWin = true;

        SetExec((int)State.Running, ExecContinueCheck());
    }


    public static UIContinue Instance
    {
        get
        {
            return sGameObject == null ? null : sGameObject.GetComponent<UIContinue>();
        }
    }

    /// <summary>
    /// The reference is not cleared, but a destroyed Unity object compares equal to null, so Create
    /// can build a new instance afterwards.
    /// </summary>
    public static void DestroyAll()
    {
        if (sGameObject != null) Destroy(sGameObject);
    }

    /// <summary>
    /// While an instance is alive this returns it unchanged, so a second call keeps the first field
    /// and the first result.
    /// </summary>
    public static GameObject Create(Field field)
    {
        if (sGameObject == null)
        {
            sGameObject = new GameObject("UIContinue");

            sGameObject.AddComponent<UIContinue>().Set(field);

        }

        return sGameObject;
    }

};
