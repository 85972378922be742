/*
 * Drives the in-game HUD built from the main_1 LWF. Awake loads the LWF and registers the
 * singleton, then Create hands it the Field. Once loading finishes, the init callback wires the
 * retire button and builds the digit counters. From then on Update copies stamina and enemy stock
 * from the Field each frame. Static helpers let other code show the retire button, play the flash
 * and turn HUD anchor points into world positions on the z=0 plane.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using static GameEngine;


public class UIMain1 : HasFiber
{
    //============＊  ユーザ定義ここから   ==================

    static string[] sItemInstancePos = new string[] {
        "ins_pos_item_1",  "ins_pos_item_2",  "ins_pos_item_3",  "ins_pos_item_4",  "ins_pos_item_5",  
                                                    "ins_pos_item_6",  "ins_pos_item_7",  "ins_pos_item_8",  "ins_pos_item_9",  
                                                    "ins_pos_item_10", "ins_pos_item_11", "ins_pos_item_12", "ins_pos_item_13",
                                                    "ins_pos_item_14", "ins_pos_item_15"
                                                  };

    /// <summary>
    /// Ten anchors; GetPlayerPos clamps ids into 0..9 before indexing this array.
    /// </summary>
    static string[] sAnimalInstancePos = new string[] {
        "ins_pos_animal_1", "ins_pos_animal_2", "ins_pos_animal_3", "ins_pos_animal_4", "ins_pos_animal_5",
        "ins_pos_animal_6", "ins_pos_animal_7", "ins_pos_animal_8", "ins_pos_animal_9", "ins_pos_animal_10",
    };

    private static GameObject sGameObject = null;

    const string cComboRank1 = "ins_value_combo_1keta";
    const string cComboRank2 = "ins_value_combo_2keta";

    LWFObjectWrap mLwf;

    /// <summary>
    /// Set to true by the retire button on RELEASE_PLAYEND; only Awake resets it.
    /// </summary>
    public bool isRetire;

    UICounter mStageNum;
    UICounter mStaminaRank1;
    UICounter mStaminaRank2;
    UICounter mComboRank1;
    UICounter mComboRank2;
    UICounter mLeftEnemyNum;
    bool mLeftEnemyVisible;

    Field mField;

    private void SetupLwf(string path)
    {
        mLwf = LWFObjectWrap.AddGUI(path, String.Empty, "UI/Font/", 0.0f, 1.0f, renderQueueOffset: 0, initCallback: LwfInitCallback);
    }

    void ButtonCallback(string instanceName, LWFObjectWrap.ButtonCallbackType type)
    {
        if (type == LWFObjectWrap.ButtonCallbackType.RELEASE)
        {
            switch (instanceName)
            {
                case "ins_btn_retire":
                    SoundMan.Play(SndId.SE_cancel);
                    break;
            }
        }
        if ((int)LWFObjectWrap.ButtonCallbackType.RELEASE_PLAYEND == (int)type)
        {
            switch (instanceName)
            {
            case "ins_btn_retire":
                isRetire = true;
                break;
            }
        }
    }

    public static void SetVisibleRetire(bool on)
    {
        if (Instance != null && Instance.mLwf != null)
        {
            Instance.mLwf.SetVisibleMovie("ins_btn_retire", on);
        }
    }

    /// <summary>
    /// Both static helpers do nothing while no HUD or LWF exists, so UIContinue can call
    /// PlayFlashEffect unconditionally.
    /// </summary>
    public static void PlayFlashEffect()
    {
        if (Instance != null && Instance.mLwf != null)
        {
            Instance.mLwf.SetVisibleMovie("ins_eff_flash", true);
            // Made visible here because LwfInitCallback hides it; restarting from frame 0 replays
            // the flash on every call.
            Instance.mLwf.GotoAndPlayMovie("ins_eff_flash", 0);
        }
    }

    private void LwfInitCallback(int id)
    {
        if (id == mLwf.LwfId)
        {
            mLwf.AddButton("ins_btn_retire", "ins_btn_retire_rect", ButtonCallback);

            mLwf.SetVisibleMovie("ins_eff_flash", false);

            string[] stage_point =
		{
			"position_stage_point_01",
			"position_stage_point_02",
			"position_stage_point_03",
		};
            // Three digits for the round number of the current stage.
            mStageNum = new UICounter(mLwf, stage_point, 10);
            mStageNum.SetNum(Params.stage[PrefsMan.nowStageId].roundId);
            string[] sta_rank1 = { "position_move_point_1keta_01", };
            mStaminaRank1 = new UICounter(mLwf, sta_rank1, 10);
            string[] sta_rank2 = { "position_move_point_2keta_01", "position_move_point_2keta_02", };
            mStaminaRank2 = new UICounter(mLwf, sta_rank2, 10);
            string[] point1 = { "position_combo_point_1keta_01", };
            mComboRank1 = new UICounter(mLwf, point1, 10);
            string[] point2 = { "position_combo_point_2keta_01", "position_combo_point_2keta_02", };
            mComboRank2 = new UICounter(mLwf, point2, 10);
            string[] left_enemy_num = { "position_enemy_stock_point_01", };
            mLeftEnemyNum = new UICounter(mLwf, left_enemy_num, 10);
            // Enemy stock and both combo displays start hidden. SyncField later toggles the stock
            // display from mLeftEnemyVisible.
            mLwf.SetVisibleMovie("ins_base_enemy_stock", false);
            mLwf.SetVisibleMovie("ins_value_enemy_stock", false);

            mLwf.SetVisibleMovie(cComboRank1, false);
            mLwf.SetVisibleMovie(cComboRank2, false);

            mLeftEnemyVisible = false;

            // Fills the counters at once, so the HUD shows current values before the next Update.
            SyncField();
        }
    }

    private void SyncField()
    {
        // The counters exist only after LwfInitCallback, so nothing is synced before then.
        if (mComboRank1 == null)
        {
            return;
        }

        // Stamina below 10 uses the one-digit counter and anything higher uses the two-digit one.
        // For example, 7 shows in the 1keta slot, while 12 fills both 2keta slots.
        if (mField.stamina < 10)
        {
            mStaminaRank1.SetVisible(true);
            mStaminaRank2.SetVisible(false);
            mStaminaRank1.SetNum(mField.stamina);
        }
        else
        {
            mStaminaRank1.SetVisible(false);
            mStaminaRank2.SetVisible(true);
            mStaminaRank2.SetNum(mField.stamina);
        }

        if (mLeftEnemyVisible)
        {
            mLwf.SetVisibleMovie("ins_base_enemy_stock", true);
            mLwf.SetVisibleMovie("ins_value_enemy_stock", true);
            mLeftEnemyNum.SetNum(mField.leftEnemyNum);

        }
        else
        {
            mLwf.SetVisibleMovie("ins_base_enemy_stock", false);
            mLwf.SetVisibleMovie("ins_value_enemy_stock", false);
        }
    }

    /// <summary>
    /// Unity runs Awake inside AddComponent, so the LWF and sGameObject are already set when Create
    /// calls Set_.
    /// </summary>
    void Awake()
    {
        SetupLwf("UI/main_1/main_1");

        sGameObject = gameObject;
        isRetire = false;

        SetExec(0, Exec());
    }

    /// <summary>
    /// Clears sGameObject so that IsExec and Instance report no HUD straight away.
    /// </summary>
    void OnDestroy()
    {
        if (mLwf != null)
        {
            LWFObjectWrap.Remove(mLwf);
        }
        sGameObject = null;
    }

    // Update is called once per frame
    void Update()
    {
        if (mLwf != null)
        {
            SyncField();
        }
    }

    /// <summary>
    /// Converts the LWF anchor to screen coordinates, casts a gui camera ray through that point and
    /// returns where it hits the z=0 plane. id must be 0..14, because there is no clamp here.
    /// </summary>
    Vector3 GetItemPos_(int id)
    {
        D.Assert(mLwf != null, "Lwf is not Set");
        Vector3 vec = mLwf.LwfCoordinate2MouseCoordinate(mLwf.GetPosition(sItemInstancePos[id]));
        Plane plane = new Plane(-Vector3.forward, Vector3.zero);
        var ray = Const.guiCamera.ScreenPointToRay(vec);
        float dist;
        if(plane.Raycast(ray, out dist))
        {
            return ray.GetPoint(dist);
        }
        D.Assert(false, "Cannot Get ScreenPoint");
        return Vector3.zero;
    }

    public static Vector3 GetItemPos(int id)
    {
        Vector3 result = Instance.GetItemPos_(id);
        // Moves the result one unit toward negative z.
        result.z--;
        return result;
    }

    public static Vector3 GetPlayerPos(int id)
    {
        if (Instance != null)
        {
            // Clamps out-of-range ids: -3 uses anchor 0 and 12 uses anchor 9.
            if (id <= 0) id = 0;
            if (id >= sAnimalInstancePos.Length) id = sAnimalInstancePos.Length - 1;

            Vector3 vec = (Vector3) Instance.mLwf.GetPosition(sAnimalInstancePos[id]);

            Vector3 screen_vec = Instance.mLwf.LwfCoordinate2MouseCoordinate(vec);
            Plane plane = new Plane(-Vector3.forward, Vector3.zero);
            var ray = Const.guiCamera.ScreenPointToRay(screen_vec);
            float dist;
            if (plane.Raycast(ray, out dist))
            {
                return ray.GetPoint(dist);
            }
            D.Assert(false, "Cannot Get ScreenPoint");
        }
        // Reached when there is no HUD, or when the ray misses the plane.
        return Vector3.zero;
    }

    IEnumerator Exec()
    {
        while (true) yield return null;
    }


    //============  生成して初期化  ==================

    void Start()
    {
    }

    void Set_(Field field)
    {
        mField = field;
    }

    public static void Set(Field field)
    {
        if (Instance != null)
        {
            Instance.Set_(field);
        }
    }

    public static bool IsExec()
    {
        return sGameObject != null;
    }

    public static UIMain1 Instance
    {
        get
        {
            return sGameObject == null ?
                   null : sGameObject.GetComponent<UIMain1>();
        }
    }

    /// <summary>
    /// Does nothing while a HUD exists, so a new Field has to be passed through Set.
    /// </summary>
    public static void Create(Field field)
    {
        if (sGameObject == null)
        {
            sGameObject = new GameObject("UIMain1");

            sGameObject.AddComponent<UIMain1>().Set_(field);
        }
    }

    public static void DestroyAll()
    {
        Destroy(sGameObject);
    }

}
