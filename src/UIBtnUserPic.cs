/*
 * Shows a user-picture button that can be moved. Create calls Set, which loads the LWF, places it
 * and registers for the end of user data loading so the user's texture can be swapped into a
 * cached material. A two-state fiber stays in Wait until StartMove runs ExecMove, which glides the
 * button to a target and then returns to Wait. Tapping the button opens UIWindow111 through a
 * keyed sequence. OnDestroy reloads the cached material, removes the LWF and unregisters the load
 * callback.
 */
using UnityEngine;
using System.Collections;

public class UIBtnUserPic : HasFiber
{
    private enum State
    {
        Wait,
        Move
    }

    /// <summary>
    /// The same key is passed to SaveMaterial, ReplaceTexture and LoadMaterial, so all three act on
    /// one cached material.
    /// </summary>
    private const string  cCacheName = "btn_user_pic/UI/btn_user_pic/bitmap_icon_user_pic_1";

    private Vector3 mStartPosition;
    private int cWindow111 = "cWindow111".GetHashCode();

    private LWFObjectWrap mLwf;

    
    private void OnDestroy()
    {
        LWFObjectWrap.LoadMaterial(cCacheName, false);
        LWFObjectWrap.Remove(mLwf);
        GameResource.RemoveInvokeLoadMyDataEnd(InvokeLoadUserDataEnd);
    }

    /// <summary>
    /// Brings the button to the front, then after one frame records its position as the start point
    /// for the next move.
    /// </summary>
    IEnumerator ExecWait()
    {
        mLwf.ForeFront();
        yield return null;
        mStartPosition = mLwf.transform.position;
        yield break;
    }

    IEnumerator ExecMove(Vector3 next_position)
    {
        // Both ends take the current z, so only x and y are interpolated and the draw depth does
        // not change.
        next_position.z = mLwf.transform.position.z;
        mStartPosition.z = mLwf.transform.position.z;

        MathUtil.RateChanger rate = new MathUtil.RateChanger(0.0f, 1.0f, DataMan.GetF(EId.SelectStagePlayerIcon_MoveSec, 0));

        while (rate.Execute(TimeMan.deltaGameTime))
        {
            mLwf.transform.position = Vector3.Lerp(mStartPosition, next_position, MathUtil.Get1IsSlowSlow(rate.Get()));
            yield return null;
        }

        // The last eased frame may stop short of the target, so the button is snapped onto it and
        // that point becomes the new start before returning to Wait.
        mLwf.transform.position = next_position;
        mStartPosition = next_position;
        SetExec((int)State.Wait, ExecWait());
        yield break;
    }

    private void InvokeLoadUserDataEnd()
    {
        D.DTLog("UserTex:" + GameResource.userTexture);
        if (GameResource.userTexture != null)
        {
            LWFObjectWrap.ReplaceTexture(cCacheName, GameResource.userTexture);
        }
    }

    /// <summary>
    /// Shifts the world position by amounts divided by the shared scale: x gains 320/scale.x and y
    /// loses 568/scale.y. With scale (2,2,1) and position (0,0,0) the result is (160,-284,0).
    /// </summary>
    public Vector3 GetPosition()
    {
        Vector3 pos = mLwf.transform.position;
        Vector3 scale = UIBtnStage.sObjScale;
        pos.x -= -320f / scale.x;
        pos.y -= 568f / scale.y;
        return pos;
    }
    /// <summary>
    /// Create calls this right after AddComponent, so mLwf exists before the first Update drives
    /// the fiber.
    /// </summary>
    private void Set(Vector3 position, Vector3 local_scale)
    {
        mLwf = LWFObjectWrap.Add("UI/btn_user_pic/btn_user_pic", string.Empty, string.Empty, 0.0f, 1.0f, renderQueueOffset: 0, initCallback: LwfInitCallback);
        mLwf.SetLayerId(Const.cDefaultLayer);
        mStartPosition = position;
        mLwf.transform.position = position;
        mLwf.transform.localScale = UIBtnStage.sObjScale;
        D.DTLog("Load Invoker");
        GameResource.AddInvokeLoadMyDataEnd(InvokeLoadUserDataEnd);

        SetExec((int)State.Wait, ExecWait());
    }

    /// <summary>
    /// Only acts while waiting, so a call during a move does not restart the move from its
    /// midpoint.
    /// </summary>
    public void StartMove(Vector3 target)
    {
        if (GetStateId() == (int)State.Wait)
        {
            SetExec((int)State.Move, ExecMove(target));
        }
    }

    public bool IsMoving()
    {
        return GetStateId() == (int)State.Move;
    }

    /// <summary>
    /// RELEASE only plays the sound. The window opens on RELEASE_PLAYEND, and the keyed check stops
    /// repeated taps from starting a second window sequence.
    /// </summary>
    void ButtonCallback(string instanceName, LWFObjectWrap.ButtonCallbackType type)
    {
        if (type == LWFObjectWrap.ButtonCallbackType.RELEASE)
        {
            SoundMan.Play(SndId.SE_decision);
        }
        if ((int)LWFObjectWrap.ButtonCallbackType.RELEASE_PLAYEND == (int)type)
        {
            switch (instanceName)
            {
            case "ins_btn_user_pic":
                if (!IsExecSequence(cWindow111))
                {
                    AddSequence(cWindow111, SeqWindow111());
                }
                break;
            }
        }
    }

    IEnumerator SeqWindow111()
    {
        UIWindow111.Create();
        while (UIWindow111.IsExec())
            yield return null;
    }

    /// <summary>
    /// Init callbacks arrive for other LWF loads too, so only this button's id is handled. The
    /// material is saved before any texture swap, and if no user data load is running the texture
    /// is applied here at once.
    /// </summary>
    private void LwfInitCallback(int id)
    {
        if (id == mLwf.LwfId)
        {
            mLwf.AddButton("ins_btn_user_pic", "ins_btn_user_pic_rect", ButtonCallback);
            LWFObjectWrap.SaveMaterial(cCacheName, false);
            if (!GameResource.IsExecLoadUserData())
            {
                InvokeLoadUserDataEnd();
            }
        }
    }
    //============  メインLoop  ==================
    void Update()
    {
        UpdateFiber();
    }

    public void ForeFront()
    {
        mLwf.ForeFront();
    }

    //============  生成して初期化  ==================
    public static GameObject Create(Vector3 position, Vector3 local_scale)
    {
        GameObject gameObject = new GameObject("BtnUserPic");

        UIBtnUserPic script = gameObject.AddComponent<UIBtnUserPic>();
        script.Set(position, local_scale);

        return gameObject;
    }

}
