/*
 * Plays the damage effect LWF once at a given point and then destroys itself. Set loads the
 * animation and starts the fiber, Exec steps UIUtil.WaitPlaying until it ends, and OnDestroy
 * removes the LWF.
 */
using UnityEngine;
using System;
using System.Collections;

//一番外側のウィンドウ
//LWF有り

public class UIEffDamage : HasFiber
{
    //============  ユーザ定義ここから  ==================
    Vector3 mWorldPos;

    private LWFObjectWrap mLwf;

    
    private void OnDestroy()
    {
        LWFObjectWrap.Remove(mLwf);
    }

    private void Set(Vector3 pos)
    {
        mWorldPos = pos;
        mLwf = LWFObjectWrap.AddGUI("UI/eff_damage/eff_damage", String.Empty, "UI/Font/", 0.0f, 1.0f, renderQueueOffset: 0, initCallback: LwfInitCallback);
        // mWorldPos stays as passed, while the LWF is offset by (-320, +568). For example, (0,0)
        // lands at (-320,568).
        pos.x += -320;
        pos.y += 568;
        mLwf.SetLayerId(Const.cDefaultLayer);
        mLwf.transform.position = pos;
        SetExec(0, Exec());
    }

    IEnumerator Exec()
    {
        IEnumerator exec = UIUtil.WaitPlaying(mLwf, "center_middle", -1);
        while (exec.MoveNext()) yield return null;
        Destroy(gameObject);
    }

    void LwfInitCallback(int id)
    {
        if (id == mLwf.LwfId)
        {
        }
    }

    //============  メインLoop  ==================




    void Update()
    {
        UpdateFiber();
    }

    //============  生成して初期化  ==================


    public static GameObject Create(Vector3 world_pos)
    {
        GameObject gameObject = new GameObject("UIEffDamage");

        UIEffDamage script = gameObject.AddComponent<UIEffDamage>();
        script.Set(world_pos);

        return gameObject;
    }
}
