/*
 * Keeps the game's saved state in PlayerPrefs, one key per value, behind static properties that
 * read and write the store directly. Values stay in PlayerPrefs memory until Save() writes them
 * out; UseHeart, SyncStageData and SaveUUID do this themselves. Hearts regenerate from a stored
 * start time measured against the server-adjusted TimeMan.now. Stage progress is packed into two
 * comma-separated tables: SyncStageData writes them and ApplyStageData reads them back into
 * Params. Server logs grow through append-only setters until ClearLogs empties them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// 保存データ.
// PlayerPrefsに名前ごとに保存する. Save()でファイルに書き出す.
// サーバーに送るログ(stageData, purchaseData, goldGetData, heartBuyData)は
// 空でない値を入れると後ろに追加され、空の値では変わらない. 消すのはClearLogs().
public static class PrefsMan
{
	/// <summary>
	/// Returned by isVersionUp, which only ever produces NONE.
	/// </summary>
	public enum VersionState
	{
		NONE,	// アップデートなし
		OPTION,	// 任意アップデート
		FORCE,	// 強制アップデート
	}

	/// <summary>
	/// 30 * 60 = 1800 seconds per heart.
	/// </summary>
	const int cHeartUpSec = 30 * 60;				// ハートが1つ回復する秒数
	const double cSequentialAdIntervalMin = 30.0;	// 広告を出す間隔(分)
	const string cLogSeparator = ",";

	/// <summary>
	/// Thin wrappers so every value goes through PlayerPrefs; bools are stored as 1 or 0 ints and
	/// dates as their Ticks count in a string.
	/// </summary>
	static int GetInt(string key, int def = 0) { return PlayerPrefs.GetInt(key, def); }
	static void SetInt(string key, int v) { PlayerPrefs.SetInt(key, v); }
	static bool GetBool(string key, bool def = false) { return PlayerPrefs.GetInt(key, def ? 1 : 0) != 0; }
	static void SetBool(string key, bool v) { PlayerPrefs.SetInt(key, v ? 1 : 0); }
	static string GetStr(string key) { return PlayerPrefs.GetString(key, string.Empty); }
	/// <summary>
	/// A null string is stored as empty, so values written here never read back as null.
	/// </summary>
	static void SetStr(string key, string v) { PlayerPrefs.SetString(key, v ?? string.Empty); }
	/// <summary>
	/// A missing key parses as 0 ticks, which is DateTime.MinValue, so any elapsed-time check
	/// against an unset date sees a huge span.
	/// </summary>
	static DateTime GetDate(string key) { return new DateTime(long.Parse(PlayerPrefs.GetString(key, "0"))); }
	static void SetDate(string key, DateTime v) { PlayerPrefs.SetString(key, v.Ticks.ToString()); }

	// ログに追加する.
	static void AddLog(string key, string v)
	{
		// Reads the current log, appends to it and writes it back, so a log property's setter
		// appends rather than replaces.
		SetStr(key, JoinLog(GetStr(key), v));
	}

	// ログの後ろにつなぐ. 空の値は何も足さない.
	public static string JoinLog(string log, string v)
	{
		// Examples: ("", "a") gives "a"; ("a", "b") gives "a,b"; ("a", "") leaves "a".
		return string.IsNullOrEmpty(v) ? log : (log.Length == 0 ? v : log + cLogSeparator + v);
	}

	// 送信待ちのログを消す.
	public static void ClearLogs()
	{
		// Only the four pending logs are emptied; the action* copies are left as they are.
		foreach (string key in new string[] { "stageData", "purchaseData", "goldGetData", "heartBuyData" })
		{
			SetStr(key, string.Empty);
		}
	}

	public static void Save()
	{
		// The setters only change PlayerPrefs in memory; this writes them out.
		PlayerPrefs.Save();
	}

	//===========================================================================
	// お金・経験値・アイテム
	public static int gold { get { return GetInt("gold"); } set { SetInt("gold", value); } }
	public static int exp { get { return GetInt("exp"); } set { SetInt("exp", value); } }
	public static int addExp { get { return GetInt("addExp"); } set { SetInt("addExp", value); } }
	public static int itemAttack1Num { get { return GetInt("itemAttack1Num"); } set { SetInt("itemAttack1Num", value); } }
	public static int itemHeal1Num { get { return GetInt("itemHeal1Num"); } set { SetInt("itemHeal1Num", value); } }
	public static int itemAddStaminaNum { get { return GetInt("itemAddStaminaNum"); } set { SetInt("itemAddStaminaNum", value); } }
	public static int itemRemoveTerrain1Num { get { return GetInt("itemRemoveTerrain1Num"); } set { SetInt("itemRemoveTerrain1Num", value); } }

	// ステージ中に拾ったアイテム(マップに戻った時に確定する).
	static List<Item> sItemStack = new List<Item>();
	/// <summary>
	/// The setter turns null into a new list, so itemStack is never null.
	/// </summary>
	public static List<Item> itemStack { get { return sItemStack; } set { sItemStack = value ?? new List<Item>(); } }

	// 拾ったアイテムと経験値を確定する.
	public static void ClearGetItemAndAddExp()
	{
		// Each picked-up item adds one to its stock; each coin adds the ItemCoinGold amount to
		// gold, and other Item values are ignored.
		foreach (Item item in sItemStack)
		{
			switch (item)
			{
			case Item.Attack1: itemAttack1Num++; break;
			case Item.Heal1: itemHeal1Num++; break;
			case Item.AddStamina: itemAddStaminaNum++; break;
			case Item.RemoveTerrain1: itemRemoveTerrain1Num++; break;
			case Item.Coin: gold += DataMan.GetI(EId.ItemCoinGold); break;
			}
		}
		// A fresh list is assigned instead of clearing, so a list obtained earlier through
		// itemStack keeps its items.
		sItemStack = new List<Item>();
		// Pending addExp is moved into exp and then reset, so a second call adds nothing more.
		exp += addExp;
		addExp = 0;
	}

	//===========================================================================
	// ハート. HeartAddTimeMaxNum未満の時はcHeartUpSecごとに1つ回復する.
	public static int heartNum { get { return GetInt("heartNum", DataMan.GetI(EId.HeartAddTimeMaxNum)); } set { SetInt("heartNum", value); } }
	/// <summary>
	/// Start of the current recovery period; when unset it reads as DateTime.MinValue.
	/// </summary>
	static DateTime heartUpStartTime { get { return GetDate("heartUpStartTime"); } set { SetDate("heartUpStartTime", value); } }

	// 経過時間の分だけハートを回復する.
	public static void SyncHeartNum()
	{
		// Uses the server-adjusted clock, not the device clock.
		DateTime now = TimeMan.now;
		int max = DataMan.GetI(EId.HeartAddTimeMaxNum);
		int num = heartNum;
		// While hearts are full, the start time keeps moving to now, so recovery counts from the
		// moment hearts drop below max.
		if (num >= max)
		{
			heartUpStartTime = now;
			return;
		}
		// Counts whole periods only; the remainder is kept by moving the start time forward by
		// exactly up periods. Example: max 5, 2 hearts, 3900 s elapsed: up = 2, hearts become 4,
		// the start moves 3600 s, and 300 s carry toward the next heart.
		int up = (int)((now - heartUpStartTime).TotalSeconds / cHeartUpSec);
		if (up > 0)
		{
			// Capped at max; once full, the start time is reset to now instead of being advanced.
			num = Math.Min(num + up, max);
			heartNum = num;
			heartUpStartTime = num >= max ? now : heartUpStartTime.AddSeconds((double)up * cHeartUpSec);
		}
	}

	// 次のハートが回復するまでの秒数.
	public static int heartUpLeftSec
	{
		get
		{
			// Seconds left, clamped to 0..1800; after the example above this gives 1800 - 300 =
			// 1500.
			int left = cHeartUpSec - (int)(TimeMan.now - heartUpStartTime).TotalSeconds;
			return Math.Max(0, Math.Min(cHeartUpSec, left));
		}
	}

	public static void UseHeart(int num)
	{
		// Syncing first applies any recovery earned, and if hearts were full it starts the timer
		// at the moment of use.
		SyncHeartNum();
		// Subtracts with no lower bound and writes the result to disk at once.
		heartNum = heartNum - num;
		Save();
	}

	public static bool IsCanUseHeart()
	{
		// Recovery is applied before the check, so a heart regained while away counts.
		SyncHeartNum();
		return heartNum > 0;
	}

	// 終了時に消費するハートを予約している.
	public static bool isReserveHeart { get; set; }

	public static void AddHeartBuyData()
	{
		// Goes through the log setter, so each call appends one yyyyMMddHHmmss timestamp of the
		// server-adjusted time to heartBuyData.
		heartBuyData = TimeMan.now.ToString("yyyyMMddHHmmss");
	}

	//===========================================================================
	// ステージの進行
	public static int nowStageId { get { return GetInt("nowStageId"); } set { SetInt("nowStageId", value); } }
	/// <summary>
	/// Falls back to area 0 when nowStageId is past the end of Params.stage.
	/// </summary>
	public static int nowAreaListId { get { return Params.stage.Count > nowStageId ? Params.stage[nowStageId].areaListId : 0; } }
	public static int openAreaTop { get { return GetInt("openAreaTop"); } set { SetInt("openAreaTop", value); } }
	public static int playerAreaTop { get { return GetInt("playerAreaTop"); } set { SetInt("playerAreaTop", value); } }
	public static int openStageTop { get { return GetInt("openStageTop"); } set { SetInt("openStageTop", value); } }
	public static int viewAllUIBtnStage { get { return GetInt("viewAllUIBtnStage"); } set { SetInt("viewAllUIBtnStage", value); } }
	public static int stageStar { get { return GetInt("stageStar"); } set { SetInt("stageStar", value); } }
	public static bool isClear { get { return GetBool("isClear"); } set { SetBool("isClear", value); } }
	/// <summary>
	/// Reads true until it has been set.
	/// </summary>
	public static bool isGameStart { get { return GetBool("isGameStart", true); } set { SetBool("isGameStart", value); } }
	/// <summary>
	/// A plain static not kept in PlayerPrefs, so it resets when the app restarts.
	/// </summary>
	public static bool isInstantDungeon { get; set; }
	public static string nowFieldData { get { return GetStr("nowFieldData"); } set { SetStr("nowFieldData", value); } }

	// 最後のエリアのステージをクリアしている.
	public static bool isClearEndStage
	{
		// True when the first entry of the last areaList element has at least one star; false when
		// areaList is empty.
		get { return Params.areaList.Count > 0 && Params.areaList[Params.areaList.Count - 1][0].stageStar > 0; }
	}

	// 遊べるエリア. 開いたエリアの手前までと、プレイヤーが来ている一番先のエリア.
	public static bool IsActiveAreaListId(int area_list_id)
	{
		// Example: openAreaTop 3 and playerAreaTop 2 make areas 0 to 2 active but not 3; with
		// playerAreaTop 3, area 3 is active too. Areas above openAreaTop never are.
		return area_list_id < openAreaTop || (area_list_id == openAreaTop && playerAreaTop >= area_list_id);
	}

	// 続きのステージへ進む.
	public static void UpdateInstantDungeon()
	{
		Params.Stage next = Params.stage[nowStageId].nextStage;
		// With no linked next stage it steps to the following index, clamped to the last stage.
		nowStageId = next != null ? next.stageListId : Math.Min(nowStageId + 1, Params.stage.Count - 1);
	}

	// ステージの星と遊んだ回数、バリアの状態を保存する.
	public static void SyncStageData()
	{
		// One "star:playNum" entry per stage index, e.g. "3:5,0:0" for two stages.
		string[] stars = new string[Params.stage.Count];
		for (int i = 0; i < stars.Length; i++)
		{
			stars[i] = Params.stage[i].stageStar + ":" + Params.stage[i].stagePlayNum;
		}
		SetStr("stageTable", string.Join(",", stars));
		List<string> barriers = new List<string>();
		foreach (KeyValuePair<string, Params.Barrier> pair in Params.barrier)
		{
			// Each barrier becomes "key:open:firstStarFill", with both flags written as 1 or 0.
			barriers.Add(pair.Key + ":" + (pair.Value.barrierOpen ? 1 : 0) + ":" + (pair.Value.isFirstStarFill ? 1 : 0));
		}
		SetStr("barrierTable", string.Join(",", barriers.ToArray()));
		// Written out immediately so progress is on disk.
		Save();
	}

	// 保存してあるステージの状態をParamsに戻す(Params.LoadResourceから).
	internal static void ApplyStageData()
	{
		// RemoveEmptyEntries makes an empty or unset table yield no entries; entries are matched
		// to stages by position, and any beyond Params.stage are ignored.
		string[] stars = GetStr("stageTable").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < stars.Length && i < Params.stage.Count; i++)
		{
			string[] v = stars[i].Split(':');
			Params.stage[i].stageStar = int.Parse(v[0]);
			Params.stage[i].stagePlayNum = int.Parse(v[1]);
		}
		foreach (string b in GetStr("barrierTable").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
		{
			string[] v = b.Split(':');
			Params.Barrier barrier;
			// Barrier keys that are not present in Params.barrier are skipped.
			if (Params.barrier.TryGetValue(v[0], out barrier))
			{
				// Only "1" counts as true, matching the 1/0 flags that SyncStageData writes.
				barrier.barrierOpen = v[1] == "1";
				barrier.isFirstStarFill = v[2] == "1";
			}
		}
	}

	//===========================================================================
	// ボーナスと広告
	public static DateTime loginBonusDateTime { get { return GetDate("loginBonusDateTime"); } set { SetDate("loginBonusDateTime", value); } }
	/// <summary>
	/// The bonus and ad checks below compare these dates with the device clock (DateTime.Now), not
	/// TimeMan.now; an unset date is MinValue, so the first check always passes.
	/// </summary>
	public static DateTime sequentialAdShowDateTime { get { return GetDate("sequentialAdShowDateTime"); } set { SetDate("sequentialAdShowDateTime", value); } }
	public static DateTime specialBonusShowDateTime { get { return GetDate("specialBonusShowDateTime"); } set { SetDate("specialBonusShowDateTime", value); } }
	public static bool specialSlotEnable { get { return GetBool("specialSlotEnable"); } set { SetBool("specialSlotEnable", value); } }

	// ログインボーナスは1日1回.
	public static bool isShowLoginBonus { get { return loginBonusDateTime.Date != DateTime.Now.Date; } }
	// 広告は前に出してから一定時間たってから.
	public static bool isShowSequentialAd { get { return (DateTime.Now - sequentialAdShowDateTime).TotalMinutes >= cSequentialAdIntervalMin; } }
	// スペシャルボーナス(動画広告)は1日1回.
	public static bool isShowSpecialBonus { get { return specialBonusShowDateTime.Date != DateTime.Now.Date; } }

	public static bool CreateIsShowFreeGoldGet()
	{
		// Same result as isShowSpecialBonus: true until specialBonusShowDateTime is set to today.
		return isShowSpecialBonus;
	}

	//===========================================================================
	// サーバー
	public static string GetUUID() { return GetStr("uuid"); }
	/// <summary>
	/// Written to disk at once.
	/// </summary>
	public static void SaveUUID(string uuid) { SetStr("uuid", uuid); Save(); }
	/// <summary>
	/// "D" gives the hyphenated 36-character form and "N" gives 32 hex digits without hyphens.
	/// </summary>
	public static string CreateUUID(bool with_hyphen) { return Guid.NewGuid().ToString(with_hyphen ? "D" : "N"); }

	/// <summary>
	/// Kept in memory only, so it is false again after a restart.
	/// </summary>
	public static bool isLoginOK { get; set; }
	public static DateTime nextServerTime { get { return GetDate("nextServerTime"); } set { SetDate("nextServerTime", value); } }
	public static DateTime heartSendDateTime { get { return GetDate("heartSendDateTime"); } set { SetDate("heartSendDateTime", value); } }
	public static string heartReceiveFacebookID { get { return GetStr("heartReceiveFacebookID"); } set { SetStr("heartReceiveFacebookID", value); } }
	public static string heartSendFacebookID { get { return GetStr("heartSendFacebookID"); } set { SetStr("heartSendFacebookID", value); } }
	/// <summary>
	/// Both read -1 when they have never been set.
	/// </summary>
	public static int purchaseGold { get { return GetInt("purchaseGold", -1); } set { SetInt("purchaseGold", value); } }
	public static int purchaseMoney { get { return GetInt("purchaseMoney", -1); } set { SetInt("purchaseMoney", value); } }

	// 送るログ
	public static string stageData { get { return GetStr("stageData"); } set { AddLog("stageData", value); } }
	public static string purchaseData { get { return GetStr("purchaseData"); } set { AddLog("purchaseData", value); } }
	public static string goldGetData { get { return GetStr("goldGetData"); } set { AddLog("goldGetData", value); } }
	public static string heartBuyData { get { return GetStr("heartBuyData"); } set { AddLog("heartBuyData", value); } }
	// 送信中のログ
	public static string actionStageData { get { return GetStr("actionStageData"); } set { SetStr("actionStageData", value); } }
	public static string actionPurchaseData { get { return GetStr("actionPurchaseData"); } set { SetStr("actionPurchaseData", value); } }
	public static string actionGoldGetData { get { return GetStr("actionGoldGetData"); } set { SetStr("actionGoldGetData", value); } }
	public static string actionHeartBuyData { get { return GetStr("actionHeartBuyData"); } set { SetStr("actionHeartBuyData", value); } }

	// ステージ中のログ. エリアIDで始まり、/値 を追加していく.
	public static string stageItemData { get { return GetStr("stageItemData"); } set { SetStr("stageItemData", value); } }
	public static string stageMoveData { get { return GetStr("stageMoveData"); } set { SetStr("stageMoveData", value); } }
	public static string stageUnitData { get { return GetStr("stageUnitData"); } set { SetStr("stageUnitData", value); } }
	public static string stageGetGoldData { get { return GetStr("stageGetGoldData"); } set { SetStr("stageGetGoldData", value); } }
	public static string stageGetItemData { get { return GetStr("stageGetItemData"); } set { SetStr("stageGetItemData", value); } }
	public static string stageStaminaUnitData { get { return GetStr("stageStaminaUnitData"); } set { SetStr("stageStaminaUnitData", value); } }
	public static string stageBuyItemData { get { return GetStr("stageBuyItemData"); } set { SetStr("stageBuyItemData", value); } }

	/// <summary>
	/// Reads the value, appends "/" and the item's int value, then writes it back; e.g. "7" becomes
	/// "7/3" for an item whose value is 3.
	/// </summary>
	public static void AddStageItemData(Item item) { stageItemData += "/" + (int)item; }
	public static void AddStageBuyItemData(Item item) { stageBuyItemData += "/" + (int)item; }
	public static void AddStageGetItemData(Item item) { stageGetItemData += "/" + (int)item; }
	/// <summary>
	/// Appends a Const action code instead of an item value.
	/// </summary>
	public static void AddStageMoveData() { stageMoveData += "/" + Const.cActionTypeMoveContinue; }
	public static void AddStageUnitData() { stageUnitData += "/" + Const.cActionTypeUnityContinue; }
	public static void AddStageStaminaUnitData() { stageStaminaUnitData += "/" + Const.cActionTypeStageStaminaUnit; }

	// SNS (ServerDataと同じもの)
	public static ServerData.Friend snsMe { get { return ServerData.Instance.SNSMe; } }
	/// <summary>
	/// Read from ServerData.Instance each time; nothing here is kept in PlayerPrefs.
	/// </summary>
	public static List<ServerData.Friend> snsFriends { get { return ServerData.Instance.SNSFriends; } }
	public static string snsOptionMessage { get { return "ステージ%levelまで進みました！"; } }
	public static string snsMessageURL { get { return Const.cRatePopupAndroidURL; } }
	/// <summary>
	/// Built from the Const base address on each read.
	/// </summary>
	public static string webviewHelpURL { get { return Const.cCDNURL + "/help.html"; } }

	// バージョンアップ. バージョンの情報はどこからも来ないので、アップデートなし.
	public static string versionUpTitle { get; set; }
	public static string versionUpMessage { get; set; }
	public static string versionUpStoreURL { get; set; }
	/// <summary>
	/// Always NONE, so the versionUp* strings play no part in this result.
	/// </summary>
	public static VersionState isVersionUp() { return VersionState.NONE; }

	//===========================================================================
	// ソルバー(デバッグ)
	public static int solverModeStart = -1;
	public static int solverModeEnd = -1;
	public static string solverModeSolvedString = string.Empty;
	public static float solvedStaminaRate;
	public static float solvedPreStaminaRate;
	public static int solvedLimitStamina;
	/// <summary>
	/// Example: start 5, end 10 and nowStageId 7 with at least 8 stages gives true; the default
	/// start of -1 keeps it false.
	/// </summary>
	public static bool isSolverMode { get { return solverModeStart >= 0 && solverModeStart <= nowStageId && nowStageId <= solverModeEnd && nowStageId < Params.stage.Count; } }
}
