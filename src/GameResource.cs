/*
 * Holds game-wide static resources and friend-derived lists. ExecSetupResource is a coroutine that
 * loads the texture atlases into atlas and groups map-chip UV data into mapChipUVData.
 * LoadUserData queues ExecLoadUserData on Main's sequencer under one hash id, so only one load
 * runs at a time. That load fetches the player's icon and friend data, rebuilds the friend index
 * lists, then fires the friend-data and my-data callbacks. ClearUserData empties the lists and
 * fires the clear callbacks. The friend lists hold indices into PrefsMan.snsFriends, so they only
 * stay valid while that list is unchanged.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class GameResource  {

	/// <summary>
	/// Sequence id for ExecLoadUserData in Main; IsExecLoadUserData and LoadUserData must use the
	/// same value.
	/// </summary>
	private static int cLoadUserData = "ExecLoadUserData".GetHashCode();
	
	public static InvokeLoadUserDataEnd sInvokeLoadFriendData = null;
	public static InvokeLoadUserDataEnd sInvokeLoadMyData     = null;
	public static InvokeLoadUserDataEnd sInvokeClearData      = null;
	
	public delegate void InvokeLoadUserDataEnd();
	public static Texture2D friendNoTexture = null;
	public static Texture2D userTexture 	= null;

	
	public static Texture2D shadowTexture	 = null;
	
	/// <summary>
	/// Live view of PrefsMan.snsFriends; every friend index in the lists below points into this
	/// list.
	/// </summary>
	public static List<ServerData.Friend> friendList {
		get {
			return PrefsMan.snsFriends;
		}
	}
	
	/// <summary>
	/// Key is StringUtil.GetBaseFileName of each UV's pngName. Entries are only appended here,
	/// never cleared, so running setup again adds duplicates.
	/// </summary>
	public static Dictionary<string, List<UVData>> mapChipUVData = new Dictionary<string, List<UVData>>();
	public static Dictionary<string, AtlasLoader>  atlas = new Dictionary<string, AtlasLoader>();
	/// <summary>
	/// One inner list per entry in Params.areaList, each holding indices of friends whose
	/// clear_stage equals that area index.
	/// </summary>
	public static List< List<int> > clearStageFriendList = new List < List<int> >();
	public static List<int> 		gameClearFriendList  = new List<int>();
	
	public static AtlasLoader icon2d {
		get {
			return atlas["icon2d"];
		}
	}
	
	public static AtlasLoader field {
		get {
			return atlas["field"];
		}
	}
	
	public static AtlasLoader tieBattle {
		get {
			return atlas["tieBattle"];
		}
	}
	
	public static AtlasLoader tieBattleBack {
		get {
			return atlas["tieBattleBack"];
		}
	}
	
	public static AtlasLoader loginBonus {
		get {
			return atlas["tieBattle"];
		}
	}
	
	public static AtlasLoader laser {
		get {
			return atlas["laser"];
		}
	}
	
	/// <summary>
	/// Drives each nested loader enumerator to completion, yielding one frame per step, so it must
	/// itself run as a coroutine. Each atlas key is stored only after its load ends, and the
	/// getters above throw KeyNotFoundException if read before then.
	/// </summary>
	public static IEnumerator ExecSetupResource() {
		friendNoTexture = ResourceManager.Load("UI/no_icon") as Texture2D;
		shadowTexture   = ResourceManager.Load("rock") as Texture2D;
		
		AtlasLoader icon_2d = new AtlasLoader();
		{
			IEnumerator load = icon_2d.LoadFromResourceAsync("icon2d/icon2d.json");
			while (load.MoveNext()) {
				yield return null;
			}
		}
		atlas["icon2d"] = icon_2d;
		
		AtlasLoader tie_battle = new AtlasLoader();
		{
			IEnumerator load = tie_battle.LoadFromResourceAsync("tie_battle/tie_battle.json");
			while (load.MoveNext()) {
				yield return null;
			}
		}
		atlas["tieBattle"] = tie_battle;
		
		AtlasLoader tie_battle_back = new AtlasLoader();
		{
			IEnumerator load = tie_battle_back.LoadFromResourceAsync("tie_battle_back/tie_battle_back.json");
			while (load.MoveNext()) {
				yield return null;
			}
		}
		atlas["tieBattleBack"] = tie_battle_back;
		
		string load_json_path = "map/map_chip.json";
		IEnumerator l = ResourceManager.LoadAsync(load_json_path, typeof(TextAsset));
		while (l.MoveNext()) {
			yield return null;
		}
		TextAsset json = (TextAsset)l.Current;
		D.Assert (json != null, "Cannot Load Json From Resource:" + load_json_path);
		JSONNode node = JSON.Parse(json.text);
		// Only the first element's "uv" array is read; any further entries under "uv" are ignored.
		JSONNode array = node["uv"][0]["uv"];
		UVData[] datas = UVData.CreateUVData(array);
		foreach (UVData uv in datas) {
			string png_name = StringUtil.GetBaseFileName(uv.pngName);
			if (!mapChipUVData.ContainsKey(png_name)) {
				mapChipUVData[png_name] = new List<UVData>();
			}
			mapChipUVData[png_name].Add(uv);
		}
		AtlasLoader laser = new AtlasLoader();
		{
			IEnumerator load = laser.LoadFromResourceAsync("laser/laser.json");
			while (load.MoveNext()) {
				yield return null;
			}
		}
		atlas["laser"] = laser;
	}
	
	/// <summary>
	/// Maps a map id string to its FieldObject. An unknown id fails the assert and returns
	/// FieldObject.Empty.
	/// </summary>
	public static FieldObject GetFieldObjectId(string id) {
		switch (id) {
		case "rock" 	: return FieldObject.Rock;
		case "igarock"  : return FieldObject.SpikeRock;
		case "hole"		: return FieldObject.Hole ;
		case "firemt"   : return FieldObject.FireMountain;
		case "rail82"   : return FieldObject.Rail82;
		case "rail46"   : return FieldObject.Rail46;
		case "rail84"   : return FieldObject.Rail84;
		case "rail42"   : return FieldObject.Rail42;
		case "rail26"   : return FieldObject.Rail26;
		case "rail86"   : return FieldObject.Rail86;
		}
		D.Assert(false, "Id[" + id + "] is not recognize.");
		return FieldObject.Empty;
	}
	
	/// <summary>
	/// When no icon URL is stored, it first requests the player's own data and waits one frame
	/// before polling SNSManager.IsEnd.
	/// </summary>
	public static IEnumerator ExecLoadUserData() {
		if (string.IsNullOrEmpty(PrefsMan.snsMe.image_url)){
			SNSManager.Instance.GetMyData();
			yield return null;
			while(!SNSManager.Instance.IsEnd) {
				yield return null;
			}
		}
		
		if (!string.IsNullOrEmpty(PrefsMan.snsMe.image_url)){
			using (WWW www = new WWW(PrefsMan.snsMe.image_url)) {
				// Roughly 30 seconds of frame time; the loop also ends on completion or on the
				// first error.
				float timeOutCountDown = 30;
				while(!www.isDone && www.error == null && timeOutCountDown >= 0){
					timeOutCountDown -= Time.deltaTime;
					yield return null;
				}
				
				// userTexture keeps its previous value on timeout or error.
				// The texture it replaces is freed.
				if (timeOutCountDown >= 0 && string.IsNullOrEmpty(www.error)) {
					if (userTexture != null) Object.Destroy(userTexture);
					userTexture = www.textureNonReadable;
				}
			}
		}
		
		SNSManager.Instance.GetFriendsData();
		yield return null;
		while(!SNSManager.Instance.IsEnd) {
			yield return null;
		}
		// Lists are rebuilt only on ErrorCode 0; on failure the previous lists stay, but both
		// callbacks below still run.
		if (SNSManager.Instance.ErrorCode == 0) {
			clearStageFriendList = new List<List<int> >();
			for (int i = 0; i < Params.areaList.Count; i++) {
				clearStageFriendList.Add(new List<int>());
			}
			gameClearFriendList = new List<int>();
			
			int friend_count = PrefsMan.snsFriends.Count;
			for (int i = 0; i < friend_count; i++) { 
				int  clearStage = PrefsMan.snsFriends[i].clear_stage;
				bool isClear    = PrefsMan.snsFriends[i].is_clear;
				// A friend with is_clear goes only to gameClearFriendList. Otherwise an in-range
				// clear_stage files it under that area, and an out-of-range one (such as -1) drops
				// it. Example: with 5 areas, friend 3 with clear_stage 2 goes into
				// clearStageFriendList[2].
				if (isClear) {
					gameClearFriendList.Add(i);
				}
				else if (clearStage >= 0 && clearStage < Params.areaList.Count) {
					clearStageFriendList[clearStage].Add(i);
				}
			}
		}
		// The friend-data callback always fires before the my-data callback.
		if (sInvokeLoadFriendData != null) {
			sInvokeLoadFriendData();
		}
		if (sInvokeLoadMyData != null) {
			sInvokeLoadMyData();
		}
	}
	
	public static bool IsExecLoadUserData() {
		return Main.IsExec(cLoadUserData);
	}
	
	/// <summary>
	/// Calls made while a load is already queued or running are ignored.
	/// </summary>
	public static void LoadUserData() {
		if( !Main.IsExec( cLoadUserData ) )
			Main.AddSeq( cLoadUserData, ExecLoadUserData() );
	}
	
	public static void ClearUserData() {
		// The friend lists index PrefsMan.snsFriends, which the logout has emptied.
		clearStageFriendList = new List<List<int> >();
		gameClearFriendList = new List<int>();
		if (sInvokeClearData != null) {
			sInvokeClearData();
		}
	}
	
	/// <summary>
	/// Delegates combine, so adding the same handler twice makes it run twice per event.
	/// </summary>
	public static void AddInvokeLoadFriendDataEnd(InvokeLoadUserDataEnd load_user_data_invoker) {
		if (sInvokeLoadFriendData == null) {
			sInvokeLoadFriendData = load_user_data_invoker;
		}
		else {
			sInvokeLoadFriendData += load_user_data_invoker;
		}
	}
	
	/// <summary>
	/// Removes the last matching subscription; removing a handler that was never added changes
	/// nothing.
	/// </summary>
	public static void RemoveInvokeLoadFriendDataEnd(InvokeLoadUserDataEnd load_user_data_invoker) {
		
		sInvokeLoadFriendData -= load_user_data_invoker;
	}
	
	public static void AddInvokeLoadMyDataEnd(InvokeLoadUserDataEnd load_user_data_invoker) {
		if (sInvokeLoadMyData == null) {
			sInvokeLoadMyData = load_user_data_invoker;
		}
		else {
			sInvokeLoadMyData += load_user_data_invoker;
		}
	}
	
	/// <summary>
	/// Key 1 when a heart has been sent to this friend, else 0.
	/// </summary>
	static int GetSortKey( int friend_list_id ){
		ServerData.Friend f;
		f = friendList[friend_list_id];
		return f.is_heart_send ? 1 : 0;
	}
	
	public static void SortClearStageFriendList( List<int> friend_list ){
		friend_list.Sort( delegate( int a, int b ){
			// Comparing b before a gives a descending sort, so heart-sent friends come first.
			// List.Sort is unstable, so equal keys may be reordered.
			return GetSortKey(b) - GetSortKey(a);
		});
	}
	
	/// <summary>
	/// index is a position in friend_list, whose value is the friend's index in friendList.
	/// </summary>
	public static string GetStageFriendFacebookId( List<int> friend_list, int index ) {
		int i;
		ServerData.Friend f;
		
		i = friend_list[index];
		f = friendList[i];
		
		return f.facebook_id;
	}
	
	/// <summary>
	/// Resolves the friend the same way and sets is_heart_send, the flag that GetSortKey orders by.
	/// </summary>
	public static void SetStageFriendIsHeartSend( List<int> friend_list, int index, bool on ) {
		int i;
		ServerData.Friend f;
		
		i = friend_list[index];
		f = friendList[i];
		f.is_heart_send = on;
	}
	
	public static void RemoveInvokeLoadMyDataEnd(InvokeLoadUserDataEnd load_user_data_invoker) {
		sInvokeLoadMyData -= load_user_data_invoker;
	}
	
	public static void AddInvokeClearFriendDataEnd(InvokeLoadUserDataEnd load_user_data_invoker) {
		if (sInvokeClearData == null) {
			sInvokeClearData = load_user_data_invoker;
		}
		else {
			sInvokeClearData += load_user_data_invoker;
		}
	}
	
	public static void RemoveInvokeClearFriendDataEnd(InvokeLoadUserDataEnd load_user_data_invoker) {
		sInvokeClearData -= load_user_data_invoker;
	}
}
