/*
 * Draws an immediate-mode GUI that edits saved player and solver values as text. Setup copies each
 * value into the static mStr array, one string per DEId. OnGUI draws one labeled text field per
 * entry and writes edits straight back into mStr. Save parses every string and writes the values
 * back into PrefsMan, Params and DataMan, then syncs the stage data. Until Setup runs, mStr is
 * null and OnGUI draws nothing. A field that does not parse as a number makes Save throw partway
 * through.
 */
using UnityEngine;
using System.Collections;

//　メモ
// 本来ならstringクラスから直接取り出して表示するのがベストだけど、
// デバッグ専用なのでパフォーマンスが落ちるのでCollection型でTable作って置く

public class DebugMenuCore : ModeBase
{
	/// <summary>
	/// The order here sets both the mStr index and the on-screen row of each field, because OnGUI
	/// casts its loop index to DEId.
	/// </summary>
	enum DEId
	{
		openAreaTop,
		clearStarNum,
		heartNum,
		exp,
		gold,
		itemAttack1Num,
		itemHeal1Num,
		itemRemoveTerrain1Num,
		viewAllUIBtnStage,
		showHintPlayNum,
		solverModeStart,
		solverModeEnd,
		solvedStaminaRate,
		solvedPreStaminaRate,
		solvedLimitStamina,
	}

	static string[] mStr = null;
	
	public void Setup()
	{
		mStr = new string[System.Enum.GetNames(typeof(DEId)).Length];
		
		mStr[(int)DEId.openAreaTop] = PrefsMan.openAreaTop.ToString();
		mStr[(int)DEId.heartNum] = PrefsMan.heartNum.ToString();
		mStr[(int)DEId.clearStarNum] = Params.GetAllStarNum().ToString();
		mStr[(int)DEId.exp] = PrefsMan.exp.ToString();
		mStr[(int)DEId.gold] = PrefsMan.gold.ToString();
		mStr[(int)DEId.itemAttack1Num] = PrefsMan.itemAttack1Num.ToString();
		mStr[(int)DEId.itemHeal1Num] = PrefsMan.itemHeal1Num.ToString();
		mStr[(int)DEId.itemRemoveTerrain1Num] = PrefsMan.itemRemoveTerrain1Num.ToString();
		mStr[(int)DEId.viewAllUIBtnStage] = PrefsMan.viewAllUIBtnStage.ToString();
		mStr[(int)DEId.showHintPlayNum] = DataMan.GetI(EId.ShowHintPlayNum, 0).ToString();
		mStr[(int)DEId.solverModeStart] = PrefsMan.solverModeStart.ToString();
		mStr[(int)DEId.solverModeEnd] = PrefsMan.solverModeEnd.ToString();
		mStr[(int)DEId.solvedStaminaRate] = PrefsMan.solvedStaminaRate.ToString();
		mStr[(int)DEId.solvedPreStaminaRate] = PrefsMan.solvedPreStaminaRate.ToString();
		mStr[(int)DEId.solvedLimitStamina] = PrefsMan.solvedLimitStamina.ToString();
		// Records exp at setup time, so Save can turn the edited total back into a difference.
		nowExp = PrefsMan.exp;
	}
	
	void Save()
	{
		PrefsMan.openAreaTop = int.Parse(mStr[(int)DEId.openAreaTop]);
		PrefsMan.playerAreaTop = PrefsMan.openAreaTop;
		
		int heartNum = int.Parse(mStr[(int)DEId.heartNum]);
		int preHeart = PrefsMan.heartNum;
		PrefsMan.heartNum = heartNum;
		// Lowering the heart count also calls UseHeart(0); raising it only stores the new number.
		if (heartNum < preHeart)
		{
			PrefsMan.UseHeart(0); // 減らした分　ハートを消費する Save時にSyncされて終る
		}
		
		// The stars are handed out again from the first stage, up to 3 per stage. For example, 7
		// gives 3, 3, 1 and then stops. 0 sets only the first stage to 0 and stops, after every
		// stage was already cleared by the loop above.
		int debugStarNum = int.Parse(mStr[(int)DEId.clearStarNum]);
		if(debugStarNum != Params.GetAllStarNum())
		{
			//　入れ直す
			int stageNum = Params.stage.Count;
			for(int i=0;i<stageNum;i++)
			{
				Params.stage[i].stageStar = 0;
			}

			int setStarNum = 0;
			for(int i=0;i<stageNum;i++)
			{
				if(debugStarNum - setStarNum >= 3)
				{
					Params.stage[i].stageStar = 3;	
					setStarNum += Params.stage[i].stageStar;
				}
				else
				{
					Params.stage[i].stageStar = debugStarNum - setStarNum;
					setStarNum += Params.stage[i].stageStar;
				}

				if(debugStarNum <= setStarNum)
					break;
			}
			
			UIWorld.SyncStarNum();
		}
		
		// Only what was added in the field is pending; the rest is already in exp.
		PrefsMan.addExp = int.Parse(mStr[(int)DEId.exp]) - nowExp;
		PrefsMan.gold = int.Parse(mStr[(int)DEId.gold]);
		PrefsMan.itemAttack1Num = int.Parse(mStr[(int)DEId.itemAttack1Num]);
		PrefsMan.itemHeal1Num = int.Parse(mStr[(int)DEId.itemHeal1Num]);
		PrefsMan.itemRemoveTerrain1Num = int.Parse(mStr[(int)DEId.itemRemoveTerrain1Num]);

		PrefsMan.viewAllUIBtnStage = int.Parse(mStr[(int)DEId.viewAllUIBtnStage]);
		
		// This value is saved as a one-element float array through DataMan, not through PrefsMan
		// like the others.
		float[] fArray = new float[1];
		fArray[0] = float.Parse(mStr[(int)DEId.showHintPlayNum]);
		DataMan.SetFArray(EId.ShowHintPlayNum, fArray);
		
		
		PrefsMan.solverModeStart = int.Parse(mStr[(int)DEId.solverModeStart]);
		PrefsMan.solverModeEnd = int.Parse(mStr[(int)DEId.solverModeEnd]);
		PrefsMan.solvedStaminaRate = float.Parse(mStr[(int)DEId.solvedStaminaRate]);
		PrefsMan.solvedPreStaminaRate = float.Parse(mStr[(int)DEId.solvedPreStaminaRate]);
		PrefsMan.solvedLimitStamina = int.Parse(mStr[(int)DEId.solvedLimitStamina]);
		
		if(!string.IsNullOrEmpty(PrefsMan.solverModeSolvedString))
		{
			PrefsMan.solverModeSolvedString = string.Empty;
		}

		PrefsMan.SyncStageData();
	}
	
	bool CreatePropertyTextField(DEId id, Rect label, Rect text_field_size, bool has_update_button = false)
	{
		
		GUIStyle labelStyle = new GUIStyle();
		labelStyle.richText = true;
		
		string labelN = System.Enum.GetName(typeof(DEId), (int)id);
		string rt   = "<color=magenta>";//Property用に識別しやすいように
		string rtsu = "</color>";
		
		GUI.Label(label, rt + labelN + rtsu, labelStyle);
		
		// text_field_size comes in relative to the label, so the label's origin is added here. The
		// Update button sits one field width to the right of the text field.
		text_field_size.x += label.x;
		text_field_size.y += label.y;
		mStr[(int)id] = GUI.TextField(text_field_size, mStr[(int)id]);
		
		if (has_update_button)
		{
			text_field_size.x += text_field_size.width;
			if (GUI.Button(text_field_size, "Update"))
			{
				return true;
			}
		}
		return false;
	}
	
	private int nowExp;

	// 各値の入力欄と、保存(Save)、ソルバーの範囲を解く開始(Start)のボタン.
	void OnGUI()
	{
		if(!isDrawDebug || mStr == null)
		{
			return;
		}
		int num = mStr.Length;
		// One row per DEId, 30 pixels apart, starting at y 10. The Save and Start buttons go just
		// below the last row.
		for(int i = 0; i < num; i++)
		{
			CreatePropertyTextField((DEId)i, new Rect(10, 10 + i * 30, 200, 30), new Rect(200, 0, 200, 30));
		}
		if(GUI.Button(new Rect(10, 10 + num * 30, 190, 40), "Save"))
		{
			Save();
		}
		if(GUI.Button(new Rect(210, 10 + num * 30, 190, 40), "Start"))
		{
			// A negative solverModeStart is clamped to stage 0. isSolverMode then decides whether
			// Start goes straight to the game or to stage select.
			PrefsMan.nowStageId = (PrefsMan.solverModeStart < 0) ? 0 : PrefsMan.solverModeStart;
			Main.ChangeMode(PrefsMan.isSolverMode ? Mode.Game : Mode.SelectStage);
		}
	}

	IEnumerator Exec()
	{
		yield return null;
	}
	
	public static bool isDrawDebug = false;
	
	public static DebugMenuCore Instance;
	
	/// <summary>
	/// Registers this instance a second time, besides the assignment in DebugMenu, and starts the
	/// Exec fiber, which Update then drives.
	/// </summary>
	void Start()
	{
		DebugMenuCore.Instance = this;
		SetExec(Exec());
	}
	
	void Update()
	{
		UpdateFiber();
	}
}
