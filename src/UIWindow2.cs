/*
 * Shows a confirmation window for an item and holds a static table describing each item.
 * GetItemData builds the table on first use and returns an item's icon frame, gold id, texts and
 * window path. Awake loads the LWF and starts an idle fiber. The init callback fills the icon and
 * texts and adds a cancel button for every item except AddStamina. Callers poll IsCancel and end
 * the window with StartClose, which plays the closing frame and destroys the object.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
    
public class UIWindow2 : HasFiber
{
    /// <summary>
    /// One row of the item table; name, info and message are stored as read from DataMan when the
    /// table is built.
    /// </summary>
    public class ItemData
    {
        public Item itemId;
        public int frameId;
        public EId goldNumId;
        public string name;
        public string info;
        public string message;
        public string windowPath;
        
        public ItemData(Item item_id, int frame_id, EId gold_num_id, string window_path, string item_name, string item_explanation, string item_message)
        {
            itemId = item_id;
            goldNumId = gold_num_id;
            windowPath = window_path;

            frameId = frame_id;
            name = item_name;
            info = item_explanation;
            message = item_message;
        }

        /// <summary>
        /// Reads DataMan through goldNumId on every access instead of storing the amount.
        /// </summary>
        public int goldNum
        {
            get
            {
                return DataMan.GetI(goldNumId);
            }
        }
    }
        
    private Item mItemId;
    
    /// <summary>
    /// Set only by the cancel button; stays false when StartClose ends the window.
    /// </summary>
    private bool mIsCancel = false;
    
	private LWFObjectWrap mLwf;
	
	private static GameObject sGameObject;

	private static Dictionary<Item, ItemData> sItemData = null;

	void Set(Item item_id)
	{
		mItemId = item_id;
	}
	
    public static void StartClose()
    {
		if (Instance != null)
		{
			// State id 1 here against 0 for Exec in Awake; this class has no State enum.
			Instance.SetExec(1, Instance.ExecClose());
		}
    }
	
	/// <summary>
	/// Also returns true when no window exists.
	/// </summary>
	public static bool IsCancel()
	{
		if (Instance != null)
		{
			return Instance.mIsCancel;
		}
		return true;
	}
	
	IEnumerator ExecClose()
	{
        // Jumps center_top to frame 8 and plays it; the loop below waits one frame, then until the
        // movie stops.
        mLwf.GotoAndPlayMovie("center_top", 8, false);
        
        var movie = mLwf.SearchMovieInstance("center_top");
        yield return null;
		while (movie.playing)
		{
			yield return null;
		}
		// Destroys this object directly; OnDestroy clears sGameObject as with DestroyAll.
		Destroy(gameObject);
	}

	protected void SetupLwf(string path)
	{
		this.mLwf = LWFObjectWrap.AddGUI(path, string.Empty, "UI/Font/", 0f, 1f, 0, null, null, null, new Action<int>(this.LwfInitCallback), false);
		this.mLwf.SetLayerId(Const.cGUIUpperLayer);
	}
	
	/// <summary>
	/// The cancel press only plays a sound and sets mIsCancel; closing is left to StartClose.
	/// </summary>
	void ButtonCallback(string instanceName, LWFObjectWrap.ButtonCallbackType type)
	{
        if (instanceName == "ins_btn_cancel")
        {
            if (type == LWFObjectWrap.ButtonCallbackType.RELEASE)
            {
                SoundMan.Play(SndId.SE_cancel, false, 0.0f, 0.031f, false, true);
            }
            
			if (type == LWFObjectWrap.ButtonCallbackType.RELEASE_PLAYEND)
			{
                if (instanceName == "ins_btn_cancel")
                {
                    mIsCancel = true;
                }
			}
        }
	}

	private static void InitItemData()
	{
		// Built once and kept for the rest of the run; only these four items have rows.
		sItemData = new Dictionary<Item, ItemData>();
		sItemData[Item.Attack1] = new ItemData(Item.Attack1, 1, EId.ItemAttack1Gold, "UI/window_3_1/window_3_1", DataMan.GetS(SId.ItemAttack1_Name), DataMan.GetS(SId.ItemAttack1_Info), DataMan.GetS(SId.ItemAttack1_Message));
		sItemData[Item.AddStamina] = new ItemData(Item.AddStamina, 3, EId.ItemAddStaminaGold, "UI/window_3_3/window_3_3", DataMan.GetS(SId.ItemAddStamina_Name), DataMan.GetS(SId.ItemAddStamina_Info), DataMan.GetS(SId.ItemAddStamina_Message));
		sItemData[Item.Heal1] = new ItemData(Item.Heal1, 2, EId.ItemHeal1Gold, "UI/window_3_2/window_3_2", DataMan.GetS(SId.ItemHeal1_Name), DataMan.GetS(SId.ItemHeal1_Info), DataMan.GetS(SId.ItemHeal1_Message));
		sItemData[Item.RemoveTerrain1] = new ItemData(Item.RemoveTerrain1, 4, EId.ItemRemoveTerrain1Gold, "UI/window_3_4/window_3_4", DataMan.GetS(SId.ItemRemoveTerrain1_Name), DataMan.GetS(SId.ItemRemoveTerrain1_Info), DataMan.GetS(SId.ItemRemoveTerrain1_Message));
	}
	
	public static ItemData GetItemData(Item item_id)
	{
		if (sItemData == null)
		{
			InitItemData();
		}
		// Throws KeyNotFoundException for an item with no row.
		return sItemData[item_id];
	}

	protected void LwfInitCallback(int id)
	{
        if (id == this.mLwf.LwfId)
        {
            // ボタン登録
            if (mItemId == Item.AddStamina)
            {
                // スタミナ回復の場合、キャンセルボタンは消しておく
                mLwf.SetVisibleMovie("ins_btn_cancel", false);
            }
            else
            {
                // それ以外はキャンセルできるようにしておく
                mLwf.AddButton("ins_btn_cancel", "ins_btn_cancel_rect", ButtonCallback);
            }
			ItemData data = GetItemData(mItemId);
            mLwf.GotoAndStopMovie("position_item_icon", data.frameId);
			mLwf.SetText("txt_item_name", data.name);
			mLwf.SetText("txt_messege", data.message);
        }
	}

	/// <summary>
	/// Runs inside AddComponent, before Create calls Set.
	/// </summary>
	void Awake()
	{
        SetupLwf("UI/window_2/window_2");
		sGameObject = this.gameObject;

		// State 0 idles until StartClose replaces it.
		SetExec(0, Exec());
	}

	void OnDestroy()
    {
        LWFObjectWrap.Remove(mLwf);

		sGameObject = null;
    }
	
	IEnumerator Exec()
	{
		while (true)
		{
			yield return null;
		}
	}

	void Start () 
	{
		
	}
	
	void Update () 
	{
		UpdateFiber();
	}

	public static bool IsExec()
	{
		return sGameObject != null;
	}
	public static UIWindow2 Instance
	{
		get
		{
			if (sGameObject != null)
			{
				return sGameObject.GetComponent<UIWindow2>();
			}
			return null;
		}
	}

    /// <summary>
    /// Ignored while a window exists.
    /// </summary>
    public static void Create(Item item_id)
    {
		if (sGameObject == null)
		{
			sGameObject = new GameObject("UIWindow2");
			var com = sGameObject.AddComponent<UIWindow2>();
			com.Set(item_id);
		}
    }

	public static void DestroyAll()
	{
		Destroy(sGameObject);
	}
}
