/*
 * Downloads asset bundles listed in a version file on a CDN, keeps them in Unity's cache, and
 * loads assets from them or from Resources through one singleton component. Setup stores the
 * bundle name, base URL and resources-first flag. LoadVersion then fetches version.ini, fills
 * sVersion with name-to-version numbers, and groups those names by top name into sLoadingSplit.
 * LoadAssetBundle or DownloadAssetBundleAll fetch each name in a group and store the bundles in
 * mAssetBundle under the top name, where Load and LoadAsync look for them. All load coroutines
 * wait on and set the shared mIsLoading flag, so only one download runs at a time, and every
 * failed attempt writes sErrorCode.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// アセットバンドルの管理を行う
/// </summary>
public class ResourceManager : MonoBehaviour {
	private static string		sName;
	private static string		sCDNUrl;
	/// <summary>
	/// When true, Load, Load_ and LoadAsync_ try Resources before any bundle.
	/// </summary>
	private static bool			sIsLoadResourcesFirst = false;
	private static ResourceManager		sInstance;
	private static GameObject		sGameObject = null;
	/// <summary>
	/// Null means no failed attempt since the last LoadVersion_ or LoadAssetBundle_ call, which
	/// reset it. IsSuccess reads it.
	/// </summary>
	public	static string		sErrorCode = null;
	/// <summary>
	/// Entries accumulate across version loads; Setup clears only sLoadingSplit.
	/// </summary>
	private static Dictionary<string, int>	sVersion = new Dictionary<string, int>();
	/// <summary>
	/// Maps each top name to the full names that share it; ExecLoadAssetBundle and
	/// DownloadAssetBundleAll download them in list order.
	/// </summary>
	private static Dictionary<string, List<string>>	sLoadingSplit = new Dictionary<string, List<string>>();

	/// <summary>
	/// Maps a top name to its loaded bundles, each tagged with its full name, so Load_ can rewrite
	/// a path's first segment.
	/// </summary>
	private Dictionary<string, List< AssetBundlePair >> mAssetBundle;

	/// <summary>
	/// Set by whichever load coroutine holds the download; the others spin until it is false again.
	/// CancelDownLoad also clears it.
	/// </summary>
	private bool	mIsLoading;

	// 構成を分割してロードする
	private static void	CreateLoagingSplit()
	{
		// Nothing is cleared here, so a second call without Setup appends every name to its list
		// again. Names whose first StringUtil.SplitVersion part is equal end up in one list.
		foreach( KeyValuePair<string, int> pair in sVersion)
		{
			string s = pair.Key;
			string[] d = StringUtil.SplitVersion( s, '_');
			string top_name = d[0];
			if( sLoadingSplit.ContainsKey( top_name) == false)
			{
				sLoadingSplit[top_name] = new List<string>();
			}
			sLoadingSplit[top_name].Add(s);
		}
	}
	private static int	GetVersionId(string asset_name)
	{
		if( sVersion.ContainsKey(asset_name) == false)
		{
			// Unlisted names get version 0, which is also what LoadFromCacheOrDownload and
			// IsVersionCached then receive.
			return 0;	// Asset　Bundleの場合、バージョンをつけない
		}
		return sVersion[asset_name];
	}
	public static string  GetLocalCachePath()
	{
		string path = Application.persistentDataPath;
		return path;
	}

	public static ResourceManager	Instance { get{ return sInstance; } }

	public static bool	IsExist() { return Instance != null; }

	/// <summary>
	/// CreateInstance
	/// </summary>
	public static GameObject CreateInstance()
	{
		// Only the first call creates the object; later calls return the same one.
		if( sGameObject == null)
		{
			sGameObject = new GameObject("ResourceManager");
			sGameObject.AddComponent<ResourceManager>();
			sInstance = sGameObject.GetComponent<ResourceManager>();
		}
		return sGameObject;
	}

	public class	AssetBundlePair
	{
		public string		realTop = string.Empty;
		public AssetBundle	asset;
		public AssetBundlePair( string real_top="", AssetBundle asset_bundle=null)
		{
			realTop	= real_top;
			asset	= asset_bundle;
		}
	}

	void Awake()
	{
		mAssetBundle = new Dictionary<string, List< AssetBundlePair >>();
		mIsLoading = false;
	}

	/// <summary>
	/// Setup
	/// </summary>
	public static void Setup(string name,  string url, bool is_load_resources_first)
	{
		sName = name;
		sCDNUrl = url;
		sIsLoadResourcesFirst = is_load_resources_first;
		sLoadingSplit.Clear();
	}

	private IEnumerator ExecLoadVersion()
	{
		while(IsLoading())
		{
			yield return null;
		}

		mIsLoading = true;

		string url = GetVersionURL();
		D.Log( url );
		bool	is_success = false;
		// Retries without limit and without delay until one response has no error.
		while( !is_success )
		{
			using (WWW www = new WWW (url))
			{
				yield return www;
				
				if( !string.IsNullOrEmpty(www.error) || www.text == null )
				{
					sErrorCode = www.error;
					D.Log("www error:" + www.error );
				}
				// アセットバンドル取得成功
				else if( www.text != null )
				{
					D.DTLog("Version:" + www.text );
					is_success = true;
// バージョン分割
					foreach( string s in www.text.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
					{
						// Lines starting with '#' are skipped, as are lines without '='. For
						// "Sound_1=3", sVersion["Sound_1"] becomes 3; int.Parse accepts a trailing
						// '\r' as white space, so CRLF files parse too.
						if( s[0] != '#')
						{
							string[]	split_data = s.Split(new char[] { '=' });
							if( split_data.Length >= 2 )
							{
								sVersion[split_data[0]] = int.Parse( split_data[1] );
								D.Log( split_data[0] + "=>" + GetVersionId( split_data[0] ) );
							}
						}
					}
				}
			}
		}
		// 分割したバージョン情報をつくる
		CreateLoagingSplit();
		yield return null;

		// Released only after the grouping step has run, so waiting loaders see a complete
		// sLoadingSplit.
		mIsLoading = false;

	}
	
	static Dictionary<string, int>		GetVersionDictionary()
	{
		return sVersion;
	}
	public static List<string>	GetDownLoadAssetBundle()
	{
		List<string> assets = new List<string>();
		foreach( KeyValuePair<string, List<string>> pair in sLoadingSplit)
		{
			string s = pair.Key;
			assets.Add(s);
		}
		return assets;
	}


	/// <summary>
	/// LoadVersionのシーケンス作成
	/// </summary>
	private void LoadVersion_()
	{
		// Cleared before starting so IsSuccess reflects only this request.
		sErrorCode = null;
		StartCoroutine("ExecLoadVersion");
	}

	/// <summary>
	/// バージョンのロード
	/// </summary>
	public static void LoadVersion()
	{
		if( IsExist() )
			Instance.LoadVersion_();
	}

	/// <summary>
	/// OnDestroy
	/// </summary>
	void OnDestroy()
	{
	}
	
	private bool ContainsAsset(string top_name, string name)
	{
		if (!mAssetBundle.ContainsKey(top_name)) { return false; }
		
		foreach( AssetBundlePair pair in mAssetBundle[top_name] )
		{
			if (pair.realTop == name) { return true; }
		}
		
		return false;
	}

	/// <summary>
	/// Every value yielded here is a float from 0 to 1, which DownloadAssetBundleAll needs because
	/// it casts Current to float. Nothing is done if the full name is already loaded under this top
	/// name.
	/// </summary>
	private IEnumerator ExecLoadAssetBundleOne( string top_name, string name, bool is_cache_skip )
	{
		while(IsLoading())
		{
			yield return 0f;
		}

		if (!ContainsAsset(top_name, name))
		{
			mIsLoading = true;
			
			string url = GetAssetBundleURL( name );

			if( Caching.enabled )
			{
				while (!Caching.ready) { yield return 0f; }
			}

			// Stall timer: it resets whenever progress changes. If progress stays the same for the
			// whole limit, the attempt is dropped and retried with a limit 60 seconds longer (60,
			// 120, 180...). It counts down by TimeMan's Sound-level delta time.
			float	wait_max_sec = 60f;

			bool	is_success = false;
			while( !is_success )
			{
				using(WWW www = WWW.LoadFromCacheOrDownload (url, GetVersionId( name )))
				{
					Caching.MarkAsUsed(url,  GetVersionId( name ));
					www.threadPriority = ThreadPriority.Low;

					float	wait_sec = wait_max_sec;

					float prev_progress = www.progress;
					while( !www.isDone && wait_sec > 0f)
					{
						float now_progress = www.progress;
						if( now_progress != prev_progress)
						{
							wait_sec      = wait_max_sec;
							prev_progress = now_progress;
						}
						wait_sec -= TimeMan.GetDeltaTime( TimeMan.ELevel.Sound );

						yield return www.progress;
					}

					// Only a countdown that went below zero counts as a timeout; every other
					// ending falls to the error check.
					if( wait_sec < 0f )
					{
						sErrorCode = "time out:" + www.error;
						wait_max_sec	+= 60f;
						D.Log("www error:" + sErrorCode + ":" + url);
					}
					else if( !string.IsNullOrEmpty(www.error) || www.assetBundle == null )
					{
						sErrorCode = www.error;
						D.Log("www error:" + www.error + ":" + url);
					}
					else
					{
						is_success = true;
						D.Log("LoadAsset:" + name +",Ver:" + GetVersionId(name) );
						// 取得したアセットバンドルを保存
						if (!mAssetBundle.ContainsKey(top_name))
						{
							mAssetBundle[top_name] = new List<AssetBundlePair>();
						}
						// Stored under the top name with the full name as realTop, which
						// ContainsAsset and Load_ match against.
						mAssetBundle[top_name].Add(new AssetBundlePair( name, www.assetBundle ));
					}
				}
			}
			yield return 1.0f;

			mIsLoading = false;
		}
	}
	

	/// <summary>
	/// If the name is not a key, every group is logged. The lookup below then throws
	/// KeyNotFoundException, which ends the coroutine.
	/// </summary>
	private IEnumerator ExecLoadAssetBundle(string name, bool is_cache_skip )
	{
		if( sLoadingSplit.ContainsKey(name) == false)
		{
			D.Log("Name InList:" + name);
			foreach( KeyValuePair<string, List<string>> pair in sLoadingSplit)
			{
				string	val = string.Empty;
				foreach( string s in pair.Value)
				{
					val += s;
				}
				D.DTLog("Key[" + pair.Key + "]=" + val);
			}
		}
		// Each inner coroutine is stepped by hand, one frame per step, so the full names load in
		// order and not in parallel.
		foreach( string name2 in sLoadingSplit[name])
		{
			IEnumerator exec = ExecLoadAssetBundleOne(name, name2, is_cache_skip );
			while( exec.MoveNext())
			{
				yield return null;
			}
		}
	}
	private static string	GetAddfix()
	{
		return ".Android.unity3d";
	}
	public static string	GetVersionURL()
	{
		string url =	sCDNUrl + "/" + "version.ini";
		return url;
	}
	private static string	GetAssetBundleURL(string file_name="Sound")
	{
		// With sName "Game" and file "Sound_1", this gives the base URL +
		// "/Game.Sound_1.Android.unity3d".
		string url =	sCDNUrl + "/" + sName + "." + file_name;
		return url + GetAddfix();
	}

	private bool	IsCached_(string top_path)
	{
		// True only when every full name in the group is cached at its listed version; an empty
		// group gives true.
		foreach( string name in sLoadingSplit[top_path])
		{
			string url = GetAssetBundleURL(name);
			if( Caching.IsVersionCached(url, GetVersionId( name )) == false)
			{
				return false;
			}
		}
		return true;
	}
	public static bool	IsCached(string name)
	{
		if( IsExist())
		{
			return Instance.IsCached_( name );
		}
		return false;
	}
	public static bool	IsCached()
	{
		if( IsExist())
		{
			// With an instance but no groups, this returns true.
			foreach( KeyValuePair<string, List<string>> pair in sLoadingSplit)
			{
				if( IsCached( pair.Key ) == false )
				{
					return false;
				}
			}
			return true;
		}

		return false;
	}

	// 成功したかどうか
	public static bool IsSuccess()
	{
		return sErrorCode == null;
	}
	// エラーコード取得
	// 文字列を返却にすることでデバッグモードでも参照できるように
	private static string GetErrorCode()
	{
		return sErrorCode;
	}
	// 調査をしている内になぜか、LoadAssetBundleが複数回　一つのアセットバンドルで行われる場合がある。
	// おそらく、エラーハンドリングをしっかりしていないことが原因なので。そのあたりを調査して処理するのがベスト
	// しかし、ファイル名、ファイルパス、ファイルハンドル
	// プログラムの処理が多重に走る可能性がある。簡易修正はしている
	private void	LoadAssetBundle_(string name, bool is_cache_skip )
	{
		// Any bundle already loaded under this top name stops the whole group from loading.
		if (mAssetBundle.ContainsKey(name)) return;

		sErrorCode = null;
		StartCoroutine(ExecLoadAssetBundle(name, is_cache_skip ));
	}

	public static void	LoadAssetBundle(string name, bool is_cache_skip = false)
	{
		if( IsExist() )
			Instance.LoadAssetBundle_( name, is_cache_skip );
	}
	static private bool IsExist(string[] pool, string symbol)
	{
		// A null pool is treated as empty.
		if (pool != null)
		{
			for (int i = 0; i < pool.Length; i++)
			{
				if (pool[i] == symbol) return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Fills the cache: each group is unloaded right after its bundles download, so nothing stays
	/// in mAssetBundle. Top names in already_loading are skipped. If all are skipped, only
	/// end_progress is yielded.
	/// </summary>
	public static IEnumerator DownloadAssetBundleAll(float start_progress, float end_progress, string[] already_loading = null)
	{
		if (IsExist())
		{
			int	count = 0;
			// max counts the split entries of the top names that are not skipped.
			int	max   = 0;
			foreach( KeyValuePair<string, List<string>> pair in sLoadingSplit)
			{
				if (!IsExist(already_loading, pair.Key)) { max += pair.Value.Count; }
			}
			float now_progress = start_progress;

			foreach( KeyValuePair<string, List<string>> pair in sLoadingSplit)
			{
				string top_name = pair.Key;

				if (IsExist(already_loading, top_name)) { continue; }

				foreach( string asset_name in pair.Value)
				{
					IEnumerator c = Instance.ExecLoadAssetBundleOne(top_name, asset_name, false);
					while (c.MoveNext())
					{
						// Progress for one bundle is scaled by 1/max of the span and offset from
						// now_progress; e.g. span 0.5, max 10, bundle at 0.4 yields now_progress +
						// 0.02. Only entries counted in max get here, so max is at least 1.
						yield return now_progress + (end_progress - start_progress) / max * (float)c.Current;
					}
					
					count += 1;
					float rate = ((float)count / (float)max);
					// With start 0.5, end 1, max 10 and count 3, progress becomes 0.5 * 0.3 + 0.5
					// = 0.65.
					now_progress = ((end_progress - start_progress) * rate) + (start_progress);
				}
				
				UnloadAll(top_name);
			}
		}
		yield return end_progress;
	}

	public int GetLoadVersionId( string asset_name )
	{
		return GetVersionId( asset_name );
	}
	private bool IsLoading_() { return mIsLoading; }
	public static bool IsLoading() 
	{
		if( IsExist() ) return Instance.IsLoading_();
		return false;
	}



	public void UnloadAll_()
	{
		if (mAssetBundle != null)
		{
			// Takes a fresh enumerator each pass and removes one key, because removing from a
			// dictionary while enumerating it throws. Unload(true) also destroys objects loaded
			// from the bundle.
			while (mAssetBundle.Keys.Count > 0)
			{
				IEnumerator key = mAssetBundle.Keys.GetEnumerator();
				if (key.MoveNext())
				{
					string obj_key = (string)key.Current;
					string name = obj_key;
					D.DTLog("Unload:" + name);
					foreach( AssetBundlePair pair in mAssetBundle[name])
					{
						pair.asset.Unload(true);
					}
					mAssetBundle.Remove(name);
					D.DTLog("Unload Remove:" + name);
				}
			}
		}
	}
	// すべてのバンドルをアンロード
	public static void UnloadAll()
	{
		if (Instance != null)
		{
			Instance.UnloadAll_();
		}
	}

	IEnumerator ExecCacheClean()
	{
		// Turns caching on, then waits until the cache reports ready.
		Caching.enabled = true;
		while(! Caching.enabled )
		{
			yield return null;
		}
		while (!Caching.ready)
		{
			yield return null;
		}
	}
	public static void CleanCache()
	{
		if( IsExist() )
		{
			D.Log("CleanCache");
			// Bundles are unloaded before the cache is cleaned; the result of CleanCache is only
			// logged.
			Instance.UnloadAll_();
		}
		if (!Caching.CleanCache()) 
		{ 
			D.Log("CleanCache Fail: enabled " + Caching.enabled + ",ready:" + Caching.ready);
		}
		else
		{
			D.Log("ClearCache Success");
		}
	}

	// 指定アンロード
	public void UnloadAll_(string bundle_name)
	{
		if (mAssetBundle.ContainsKey(bundle_name))
		{
			D.DTLog("Unload:" + bundle_name);
			foreach( AssetBundlePair pair in mAssetBundle[bundle_name])
			{
				pair.asset.Unload(true);
			}
			mAssetBundle.Remove(bundle_name);
		}
	}
	// 指定アンロード
	public void UnloadRealOneAssetBundle_(string bundle_name, int id=0)
	{
		if (mAssetBundle.ContainsKey(bundle_name))
		{
			// Real names are built as "<top>_<id>"; only the first match is unloaded and taken out of
			// the list, and the top name goes once no bundle is left under it.
			string	real_name = bundle_name + "_" + id;
			D.DTLog("Unload:" + real_name);
			foreach( AssetBundlePair pair in mAssetBundle[bundle_name])
			{
				if( pair.realTop == real_name)
				{
					pair.asset.Unload(true);
					// Removing while iterating is allowed here only because the loop breaks at
					// once.
					mAssetBundle[bundle_name].Remove(pair);
					if (mAssetBundle[bundle_name].Count == 0) mAssetBundle.Remove(bundle_name);
					break;
				}
			}
		}
	}
	public static void UnloadUnusedAssets()
	{
		Resources.UnloadUnusedAssets();
	}
	public static void UnloadAsset(UnityEngine.Object obj )
	{
		Resources.UnloadAsset( obj );
	}
	// 指定アンロード
	public static void UnloadAll(string bundle_name)
	{
		if (IsExist())
		{
			Instance.UnloadAll_(bundle_name);
		}
	}

	// あるアセットバンドルの特定のIDだけをアンロード
	public static void UnloadRealOneAssetBundle(string bundle_name, int id)
	{
		if (IsExist())
		{
			Instance.UnloadRealOneAssetBundle_(bundle_name, id);
		}
	}

	private List<AssetBundlePair> GetAssetBundle_(string name)
	{
		if (!mAssetBundle.ContainsKey(name))
		{
			return null;
		}

		// Returns the stored list itself, so changes by the caller alter what Load_ searches.
		return ( mAssetBundle[name] );
	}
	public static List<AssetBundlePair> GetAssetBundle(string name)
	{
		if (IsExist())
		{
			return Instance.GetAssetBundle_(name);
		}
		return null;
	}
	
	private UnityEngine.Object	Load_(string name)
	{
		if( sIsLoadResourcesFirst )
		{
			UnityEngine.Object obj = Resources.Load(name);
			if( obj != null )
			{
				return obj;
			}
		}
		// Path lookup order: Resources first when flagged, then each bundle under the first path
		// segment, then Resources. For "Sound/se/click" and realTop "Sound_1", the rewritten path
		// is the parts joined by StringUtil.JoinPath with "Sound_1" first; the first bundle that
		// contains it wins.
		string[] split_path = name.Split('/');
		string top_path = split_path[0];

		if (mAssetBundle.ContainsKey(top_path))
		{
			foreach (AssetBundlePair pair in mAssetBundle[top_path])
			{
				// トップパスを置き換える
				split_path[0] = pair.realTop;

				// もう一度結合して
				string path = StringUtil.JoinPath( split_path );

				if (pair.asset.Contains(path))
				{
					return pair.asset.Load(path);
				}
			}
		}
		return Resources.Load(name);
	}
	/// <summary>
	/// Yields null while waiting and then the found asset, so the caller reads the last Current. If
	/// nothing is found, it ends without yielding an asset. type applies only to the bundle branch.
	/// </summary>
	private IEnumerator LoadAsync_(string name, Type type)
	{
		if( sIsLoadResourcesFirst )
		{
			ResourceRequest request = Resources.LoadAsync(name);
			while( !request.isDone )
			{
				yield return null;
			}
			if( request.asset != null )
			{
				yield return request.asset;
				yield break;
			}
		}
		string[] split_path = name.Split('/');
		string top_path = split_path[0];
		
		if (mAssetBundle.ContainsKey(top_path))
		{
			foreach (AssetBundlePair pair in mAssetBundle[top_path])
			{
				// トップパスを置き換える
				split_path[0] = pair.realTop;
				
				// もう一度結合して
				string path = StringUtil.JoinPath( split_path );
				
				if (pair.asset.Contains(path))
				{
					AssetBundleRequest request = pair.asset.LoadAsync(path, type);
					while (!request.isDone)
					{
						yield return null;
					}
					yield return request.asset;
					yield break;
				}
			}
		}

		{
			ResourceRequest request = Resources.LoadAsync(name);
			while( !request.isDone )
			{
				yield return null;
			}
			if( request.asset != null )
			{
				yield return request.asset;
			}
		}

	}
	public static UnityEngine.Object	LoadForceResource(string name)
	{
		return Resources.Load(name);
	}
	/// <summary>
	/// Works without an instance by falling back to Resources.
	/// </summary>
	public static UnityEngine.Object	Load(string name)
	{
		if( sIsLoadResourcesFirst )
		{
			UnityEngine.Object obj = Resources.Load(name);
			if( obj != null )
			{
				return obj;
			}
		}
		if( IsExist() )
		{
			return Instance.Load_( name );
		}
		return Resources.Load(name);
	}

	/// <summary>
	/// Returns the enumerator unstarted; the caller must step it or pass it to StartCoroutine.
	/// </summary>
	public static IEnumerator	LoadAsync( string name, Type type )
	{
		return Instance.LoadAsync_(name, type);
	}

	public static string GetCreateLocalCacheFilePath( string file_name )
	{
		return GetLocalCachePath() + "/" + file_name;
	}

	public static bool Exists( string file_path )
	{
		return System.IO.File.Exists( file_path );
	}
	public static void WriteAllBytes( string file_path, byte[] data )
	{
		// An existing file is deleted before the new content is written.
		if( Exists( file_path ) )
		{
			System.IO.File.Delete(file_path );
		}
		System.IO.File.WriteAllBytes(file_path, data);
	}
	public static void WriteAllText( string file_path, string str )
	{
		if( Exists( file_path ) )
		{
			System.IO.File.Delete(file_path );
		}
		System.IO.File.WriteAllText(file_path, str);
	}
	public static void WritePng( string file_path, Texture2D tex )
	{
		WriteAllBytes( file_path, tex.EncodeToPNG() );
	}

	public static byte[]  ReadAllBytes(string file_path)
	{
		if( Exists( file_path ) )
		{
			return System.IO.File.ReadAllBytes(file_path);
		}
		// Returns null rather than throwing when the file is missing.
		return null;
	}

	public static void CancelDownLoad()
	{
		// Stops every coroutine on the instance, including a version load. mIsLoading is cleared
		// so later loads do not wait forever on a holder that no longer runs.
		sInstance.StopAllCoroutines();
		sInstance.mIsLoading = false;
	}
}
