/*
 * Builds a tiled terrain from a JSON map: one AtlasLoader and one material per "uv" entry, an
 * optional additive filter material, then one GameObject of tile quads per "graphic_layer" entry,
 * registered in a TerrainLayer. The three loaders (synchronous resource, coroutine resource, and
 * WWW driven through mLoading by Update) all run the same order: DestroyTerrain, parse, atlases
 * and materials, filter, LoadGraphicLayer, SetupEnd, SetLayerDepth. mIsLoading makes a second load
 * assert while one is running. The getters and lookups read whatever the last load left behind.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using SimpleJSON;

public class TerrainLoader
{
	/// <summary>
	/// Shader for the filter material in all three loaders.
	/// </summary>
	const string cFilterShaderName = "Mobile/Particles/Additive";
	/// <summary>
	/// Static, so it applies to every loader and every layer built after it is set.
	/// </summary>
	public static bool isCenter = false;
	/// <summary>
	/// Each "data" entry is [tile x, tile y, 1-based uv index]. One quad per tile goes into the
	/// MeshCreator, and a child object is emitted each time it reports full. Children are named
	/// layer name plus a running index, e.g. "Ground0", "Ground1". The uv index must be between 1
	/// and uv.Length.
	/// </summary>
	static public GameObject CreateOneGraphicLayer( JSONNode layer, Material mat,UVData[] uv )
	{
		GameObject gobj = new GameObject( (string)layer["name"] );
		int id = 0;

		Vector2 startWorld = new Vector2( layer["x"].AsFloat, layer["y"].AsFloat );
		Vector2 tileSize = new Vector2( layer["tilewidth"].AsFloat, layer["tileheight"].AsFloat );
		float width = layer["width"].AsInt * tileSize.x;
		float height = layer["height"].AsInt * tileSize.y;
		JSONArray data = layer["data"].AsArray;
		int num = data.Count;
		MeshCreator mesh_creator = new MeshCreator();
		for( int i = 0; i < num; i++ ) {
			JSONArray tile = data[i].AsArray;
			// Converts the 1-based index in the data to the 0-based index into uv.
			int uv_id = tile[2].AsInt - 1;
			int tile_posx = tile[0].AsInt;
			int tile_posy = tile[1].AsInt;
			var uv_offset = uv[uv_id].offset;
			var uv_real_pixel= uv[uv_id].pixel;
			// A sprite taller than its tile is moved by the excess height. For example, tileheight
			// 32, pixel height 64, tile y 2 and offset 0 give y = 64 - 32 = 32.
			Vector2 tile_real_pos = new Vector2( tile_posx * tileSize.x + uv_offset.x,
					tile_posy * tileSize.y + uv_offset.y + ( -( uv_real_pixel.y - tileSize.y ) ) );
			Vector3 tile_game_pos = TerrainLayer.GetGamePosVector3( tile_real_pos.x, tile_real_pos.y,
					startWorld.x, startWorld.y, 0f );
			// Centers the layer. For 10 tiles of 32 pixels each way, x moves by -160 and y by 160
			// - 32 = 128.
			if( isCenter ) {
				tile_game_pos.x -= width * 0.5f;
				tile_game_pos.y += height * 0.5f - tileSize.y;
			}
			// isDepthZ picks whether the quads lie in the XY or the XZ plane.
			if( TerrainLayer.isDepthZ ) {
				mesh_creator.AddRectangleXY( tile_game_pos, uv[uv_id].pixel.x, uv[uv_id].pixel.y );
			} else {
				mesh_creator.AddRectangleXZ( tile_game_pos, uv[uv_id].pixel.x, uv[uv_id].pixel.y);
			}
			mesh_creator.AddRectangleUV( uv[uv_id].uv,uv[uv_id].uvsize  );
			// Flushes the full mesh into its own child. Clear starts a new mesh, and id keeps the
			// child names unique.
			if( mesh_creator.IsMeshFull() ) {
				GameObject sub = new GameObject( (string)layer["name"] + id );
				mesh_creator.ApplyMeshToGameObject( sub, mat,false );
				sub.transform.parent = gobj.transform;
				sub.AddComponent<MeshDeleter>();
				mesh_creator.Clear();
				id++;
			}
		}

		// Emits the tiles left after the last full mesh. A layer with no tiles returns a parent
		// with no children.
		if( !mesh_creator.IsEmpty() ) {	//Last Mesh
			GameObject sub = new GameObject( (string)layer["name"] + id );
			mesh_creator.ApplyMeshToGameObject( sub, mat,false );
			sub.transform.parent = gobj.transform;
			sub.AddComponent<MeshDeleter>();
			mesh_creator.Clear();
			id++;
		}
		return gobj;
	}
	/// <summary>
	/// A null map loads every layer. Otherwise only names mapped to true load, and names not in the
	/// map are skipped.
	/// </summary>
	public Dictionary<string, bool> loadLayerHash;
	bool CanLayerLoadable(string layer_name)
	{
		if (loadLayerHash == null) {
			return true;
		}
		if (!loadLayerHash.ContainsKey (layer_name)) {
			return false;
		}
		return loadLayerHash[layer_name] ;
	}
	/// <summary>
	/// Requires mMeshMaterial and mTerrainAtlas to be filled, since uvId indexes both. The node
	/// needs at least one graphic layer: mWidth and mHeight come from entry 0 even when that entry
	/// is filtered out. Layers are stored at their JSON index, so skipped layers leave their slots
	/// unset.
	/// </summary>
	public void LoadGraphicLayer(JSONNode node){
		JSONArray gArry= node["graphic_layer"].AsArray;
		mTerrainAABB = new AABB();
		mTerrainLayer = new TerrainLayer();
		mTerrainLayer.Init(gArry.Count);
		bool isCharacter =false;
		mWidth = gArry[0]["width"].AsInt;
		mHeight	= gArry[0]["height"].AsInt;
		int num = gArry.Count;
		for( int i = 0; i < num; i++ ) {
			string layername = (string)gArry[i]["name"];
			if (!CanLayerLoadable(layername)) {
				continue;
			}
			int uvId = gArry[i]["uvId"].AsInt;
			// isCharacter is never reset, so the "Character" layer and every layer after it use
			// the min-z branch below.
			if( (string)gArry[i]["name"]=="Character")
				isCharacter = true;
			GameObject layer_obj= CreateOneGraphicLayer(gArry[i], mMeshMaterial[uvId],mTerrainAtlas[uvId].uvdata);
			int c=0;
			AABB aabb = new AABB();
			// Only the first layer loaded feeds mTerrainAABB, so the bounds of every layer come
			// from its extent, also when layers before it are filtered out.
			bool is_first = mTerrainAABB.min.x > mTerrainAABB.max.x;
			foreach(MeshFilter m in layer_obj.GetComponentsInChildren<MeshFilter>())
			{
				Bounds b = m.mesh.bounds;
				aabb.Add(b.max);
				aabb.Add(b.min);
				if (is_first) {
					mTerrainAABB.Add(b.max);
					mTerrainAABB.Add(b.min);
				}
			}
			float	depth=0;
			// Replaces each sub-mesh's bounds with a box built from the terrain bounds. Its half
			// size equals the terrain size and its center is the terrain's min corner, so the box
			// covers the whole terrain. For example, terrain x from 0 to 100 gives center 0 and
			// size 200, a span of -100 to 100. Each later sub-mesh's center is raised by 0.001 in
			// y.
			foreach(MeshFilter m in layer_obj.GetComponentsInChildren<MeshFilter>())
			{
				float depZ=0;
				if (isCharacter) {
					depZ = mTerrainAABB.min.z;
				} else {
					depZ = mTerrainAABB.max.z;
				}
				var newCenter = new Vector3(mTerrainAABB.min.x,mTerrainAABB.min.y+depth,depZ);
				m.mesh.bounds = new Bounds(newCenter,mTerrainAABB.GetSize()*2);
				c++;
				depth += 0.001f;
			}
			// Slot i matches the JSON index, not a count of loaded layers.
			mTerrainLayer.SetLayerGameObject( i, layer_obj );
		}
	}
	/// <summary>
	/// Destroys the current terrain before loading, so a missing JSON leaves no terrain at all.
	/// Atlases flagged extern load from load_share_path as given, with no fallback when it is
	/// empty.
	/// </summary>
	public void LoadFromResource( string load_json_path, Shader ground_shader, Shader shader,string load_share_path="") {
		D.Assert( !mIsLoading, "Loader IsBusy" );
		mIsLoading = true;
		DestroyTerrain();
		// Folder of the JSON file, used as the base for the atlases and the filter image.
		string  dir_name = StringUtil.GetDirFileName( load_json_path );
		TextAsset json = ResourceManager.Load( load_json_path ) as TextAsset;
		D.Assert((json!= null),"Cannot Load Json From Resource:"+ load_json_path);
		if( json == null ) { mIsLoading = false; return; }
		JSONNode node =JSON.Parse(json.text);
		mNode = node;
		bool is_ground = true;
		JSONArray uv_array = mNode["uv"].AsArray;
		mTerrainAtlas = new AtlasLoader[uv_array.Count];
		mMeshMaterial = new Material[uv_array.Count];
		for( int i = 0; i < uv_array.Count; i++ ) {
			mTerrainAtlas[i] = new AtlasLoader();
			// An atlas is external only when the key exists and is true.
			if( uv_array[i].ContainsKey("extern") && uv_array[i]["extern"].AsBool ) {
				D.Log( "Use Extern Share Png:" +  (string)uv_array[i]["surface"] );
				mTerrainAtlas[i].LoadFromResource( load_share_path, uv_array[i] );
			} else {
				mTerrainAtlas[i].LoadFromResource( dir_name, uv_array[i] );
			}
			D.Log( "LoadMaterial" );
			Material mat = null;
			if( is_ground ) {
				mat =new Material( shader );
				is_ground = false;
			} else {
				mat =new Material( shader );
			}
			mat.mainTexture = mTerrainAtlas[i].texture;
			mat.mainTextureOffset = new Vector2( 0, 0 );
			mat.mainTextureScale = new Vector2( 1, 1 );
			mMeshMaterial[i] = mat;
		}

		//Filter SetUp
		if( node.ContainsKey( "filter" ) && (string)node["filter"] != string.Empty ) {
			D.Assert( Shader.Find(cFilterShaderName) != null,"Shader:Mobile/Particles/Additive is not found");
			mFilterMaterial = new Material( Shader.Find(cFilterShaderName) );
			// Only the base name of the filter entry is used, joined to the JSON's folder.
			string png_file_name = dir_name + "/" + StringUtil.GetBaseFileName( (string)node["filter"] );
			Texture2D tex = ResourceManager.Load( png_file_name ) as Texture2D;
			D.Assert( tex != null, "Cannot Load Filter Png From Resource:" + png_file_name );
			mFilterMaterial.mainTexture = tex;
			mFilterMaterial.mainTextureOffset = new Vector2( 0, 0 );
			mFilterMaterial.mainTextureScale = new Vector2( 1, 1 );
		}

		//Draw Image
		LoadGraphicLayer( node );
		// SetupEnd runs once, after every layer is set. Only then is the layer depth applied.
		mTerrainLayer.SetupEnd();
		mTerrainLayer.SetLayerDepth(0.01f);
		mIsLoading = false;
	}
	/// <summary>
	/// A coroutine: nothing happens until the caller iterates it. Each nested loader is drained by
	/// calling MoveNext, yielding null once per step, and its Current afterwards is taken as the
	/// loaded asset.
	/// </summary>
	public IEnumerator LoadFromResourceAsync( string load_json_path, Shader ground_shader, Shader shader, string load_share_path="" ) {
		D.Assert( !mIsLoading, "Loader IsBusy" );
		mIsLoading = true;
		DestroyTerrain();
		string dir_name = StringUtil.GetDirFileName( load_json_path );

		TextAsset json = null;
		{ // Load Node Json
			IEnumerator exec = ResourceManager.LoadAsync( load_json_path, typeof( TextAsset ) );
			while( exec.MoveNext() ) {
				yield return null;
			}
			json = (TextAsset)exec.Current;
		}
		D.Assert( json != null, "Cannot Load Json From Resource:" + load_json_path );
		if( json == null ) { mIsLoading = false; yield break; }
		
		JSONNode node = JSON.Parse( json.text );
		mNode = node;
		bool is_ground = true;
		JSONArray uv_array = mNode["uv"].AsArray;
		mTerrainAtlas = new AtlasLoader[uv_array.Count];
		mMeshMaterial = new Material[uv_array.Count];
		for( int i = 0; i < uv_array.Count; i++ ) {
			mTerrainAtlas[i] = new AtlasLoader();
			if( uv_array[i].ContainsKey("extern") && uv_array[i]["extern"].AsBool ) {
				// An empty share path falls back to the JSON's folder. The assignment persists, so
				// later extern entries use it too.
				if( string.IsNullOrEmpty( load_share_path ) ) {
					load_share_path = dir_name;
					D.Log( "SharePath  is empty. force dir [" + dir_name + "]" );
				}
				D.Log( "Use Extern Share Png:" + load_share_path + "/"+  (string)uv_array[i]["surface"] );
				IEnumerator exec = mTerrainAtlas[i].LoadFromResourceAsync( load_share_path, uv_array[i] );
				while( exec.MoveNext() ) {
					yield return null;
				}
			} else {
				IEnumerator exec = mTerrainAtlas[i].LoadFromResourceAsync( dir_name, uv_array[i] );
				while( exec.MoveNext() ) {
					yield return null;
				}
			}
			Material mat = null;
			if( is_ground ) {
				mat =new Material( shader );
				is_ground = false;
			} else {
				mat =new Material( shader );
			}
			mat.mainTexture = mTerrainAtlas[i].texture;
			mat.mainTextureOffset = new Vector2( 0, 0 );
			mat.mainTextureScale = new Vector2( 1, 1 );
			mMeshMaterial[i] = mat;
		}

		//Filter SetUp
		if( node.ContainsKey( "filter" ) && (string)node["filter"] != string.Empty ) {
			D.Assert( Shader.Find(cFilterShaderName) != null,"Shader:Mobile/Particles/Additive is not found");  
			mFilterMaterial = new Material( Shader.Find(cFilterShaderName) );
			string png_file_name = dir_name + "/" + StringUtil.GetBaseFileName( (string)node["filter"] );
			Texture2D tex=null;
			IEnumerator exec = ResourceManager.LoadAsync( png_file_name, typeof( Texture2D ) );
			while( exec.MoveNext() ) {
				yield return null;
			}
			tex = (Texture2D)exec.Current;
			D.Assert( tex != null, "Cannot Load Filter Png From Resource:" + png_file_name );
			mFilterMaterial.mainTexture = tex;
			mFilterMaterial.mainTextureOffset = new Vector2( 0, 0 );
			mFilterMaterial.mainTextureScale = new Vector2( 1, 1 );
		}

		//Draw Image
		LoadGraphicLayer( node );
		mTerrainLayer.SetupEnd();
		mTerrainLayer.SetLayerDepth(0.01f);
		mIsLoading = false;
	}

	/// <summary>
	/// Driven through mLoading, not called directly. A null json_str, from a timeout or an
	/// unfinished request, builds nothing, yet the old terrain is already destroyed and mIsLoading
	/// still ends false.
	/// </summary>
	IEnumerator ExecLoad( string load_json_path, Shader ground_shader, Shader shader ) {
		mIsLoading = true;
		string json_str = null;

		D.DTLog( load_json_path );
		DestroyTerrain();
		{ // Original
			using( WWW map_json = new WWW( load_json_path ) ) {
				// Each outer round yields frames until about one second of debug-level delta time
				// has passed. The outer budget drops by 1 per round, so the wait lasts about 60
				// seconds.
				float max_wait_time = 60.0f;
				while( !map_json.isDone && max_wait_time > 0.0f ) 
				{
					float check_wait_time = 1f;
					while( check_wait_time > 0.0f ) {
						yield return null;
						check_wait_time -= TimeMan.GetDeltaTime(TimeMan.ELevel.Debug);
					}
					max_wait_time -= 1f;
				}
				D.Assert( string.IsNullOrEmpty(map_json.error), "loadError:" + load_json_path );
				// The text is read only if the request finished. An error only asserts, so error
				// text can still reach the parser.
				json_str = map_json.isDone ? map_json.text : null;
			}
		}


		if( json_str != null ) {
		
			JSONNode node = JSON.Parse( json_str );
			mNode = node;
			string dir_name = StringUtil.GetDirFileName( load_json_path );
			bool is_ground = true;
			JSONArray uv_array = mNode["uv"].AsArray;
			mTerrainAtlas = new AtlasLoader[uv_array.Count];
			mMeshMaterial = new Material[uv_array.Count];
			for( int i = 0; i < uv_array.Count; i++ ) {
				mTerrainAtlas[i] = new AtlasLoader();
				IEnumerator load_atlas = mTerrainAtlas[i].LoadFromWWW( dir_name, uv_array[i] );
				while( load_atlas.MoveNext() ) {
					yield return null;
				}
				Material mat = null;
				if( is_ground ) {
					mat =new Material( shader );
					is_ground = false;
				} else {
					mat =new Material( shader );
				}
				mat.mainTexture = mTerrainAtlas[i].texture;
				mat.mainTextureOffset = new Vector2( 0, 0 );
				mat.mainTextureScale = new Vector2( 1, 1 );
				mMeshMaterial[i] = mat;
			}
			
			//Filter SetUp
			if( node.ContainsKey( "filter" ) && (string)node["filter"] != string.Empty ) {
				mFilterMaterial = new Material( Shader.Find(cFilterShaderName) );  
				// Unlike the resource loaders, the whole filter entry is appended to the folder,
				// not just its base name.
				string image_url = dir_name + "/" + (string)node["filter"];
				
				using( WWW image_data = new WWW( image_url ) ) {
					float max_wait_time = 60.0f;
					while( !image_data.isDone && max_wait_time > 0.0f )
					{
						float check_wait_time = 1f;
						while( check_wait_time > 0.0f ) {
							yield return null;
							check_wait_time -= TimeMan.GetDeltaTime(TimeMan.ELevel.Debug);
						}
						max_wait_time -= 1f;
					}
					// The offset and scale are set even when the image did not arrive in time.
					if( image_data.isDone ) mFilterMaterial.mainTexture = image_data.texture;
					mFilterMaterial.mainTextureOffset = new Vector2( 0, 0 );
					mFilterMaterial.mainTextureScale = new Vector2( 1, 1 );
				}
			}
			
			//Draw Image
			LoadGraphicLayer( node );
			mTerrainLayer.SetupEnd();
			mTerrainLayer.SetLayerDepth(0.01f);
		}
		mIsLoading = false;
	}
	/// <summary>
	/// Only queues ExecLoad. It advances one step per Update call.
	/// </summary>
	public void LoadFromWWW(  string load_json_path, Shader ground_shader, Shader shader ) {	//Original
		D.Assert( !mIsLoading, "Loader IsBusy" );
		mLoading.SetExec( ExecLoad( load_json_path, ground_shader, shader ) );
	}
	public bool IsLoading() {
		return mIsLoading;
	}
	public TerrainLayer GetTerrainLayer() {
		return mTerrainLayer;
	}
	public JSONNode GetNode() {
		return mNode;
	}
	public AABB GetTerrainAABB() {
		return mTerrainAABB;
	}
	public int GetWidth() {
		return mWidth;
	}
	public int GetHeight() {
		return mHeight;
	}

	/// <summary>
	/// Returns true while a load queued by LoadFromWWW is still running.
	/// </summary>
	public bool Update() {
		mLoading.Update();
		return mIsLoading;
	}

	/// <summary>
	/// Returns the first atlas, in "uv" order, that holds the name, or -1. mTerrainAtlas must
	/// already be loaded.
	/// </summary>
	public int GetContainsId( string uv_name ) {
		for( int i = 0; i < mTerrainAtlas.Length; i++ ) {
			if( mTerrainAtlas[i].ContainsKey(uv_name) ) {
				return i;
			}
		}
		return -1;
	}
	public bool ContainsAtlas( string uv_name ) {
		return GetContainsId( uv_name ) >= 0;
	}

	public UVData GetUV( string uv_name ) {
		int id = GetContainsId( uv_name );
		if( id >= 0 ) {
			return mTerrainAtlas[id].GetUV( uv_name );
		}
		return null;
	}

	public AtlasLoader GetAtlas( string uv_name ) {
		int id = GetContainsId( uv_name );
		if( id >= 0 ) {
			return mTerrainAtlas[id];
		}
		return null;
	}
	public AtlasLoader[] terrainAtlas {
		get {
			return mTerrainAtlas;
		}
	}

	/// <summary>
	/// Shares the texture of the material found by name, but uses the given shader. The name must
	/// exist in some atlas, because GetMeshMaterial returns null otherwise.
	/// </summary>
	public Material CreateMeshMaterial( string uv_name, Shader shader ) {
		Material mat = GetMeshMaterial( uv_name );
		return new Material( shader ) { mainTexture=mat.mainTexture, mainTextureOffset = new Vector2( 0, 0 ), mainTextureScale = new Vector2( 1, 1 ) };
	}

	public Material GetMeshMaterial( string uv_name ) {
		int id = GetContainsId( uv_name );
		if( id >= 0 ) {
			return mMeshMaterial[id];
		}
		return null;
	}

	public Material[] GetMeshMaterial() {
		return mMeshMaterial;
	}

	public Material GetFilterMaterial() {
		return mFilterMaterial;
	}

	/// <summary>
	/// Acts only once a TerrainLayer exists, that is after at least one LoadGraphicLayer. The
	/// filter texture is destroyed as an asset, not just the material.
	/// </summary>
	public void DestroyTerrain() {
		if( mTerrainLayer != null ) {
			mTerrainLayer.DestroyAll();
			for( int i = 0; i < mMeshMaterial.Length; i++ ) {
				if( mMeshMaterial[i] != null ) {
					GameObject.DestroyImmediate( mMeshMaterial[i] );
				}
			}
			if( mFilterMaterial != null ) {
				GameObject.DestroyImmediate( mFilterMaterial.mainTexture, true );
				GameObject.DestroyImmediate( mFilterMaterial );
			}
			for( int i = 0; i < mTerrainAtlas.Length; i++ ) {
				if( mTerrainAtlas[i] != null ) {
					mTerrainAtlas[i].Destroy();
				}
			}
		}
	}
	/// <summary>
	/// Runs the ExecLoad coroutine started by LoadFromWWW.
	/// </summary>
	private FiberExec mLoading = new FiberExec( null );

	private SimpleJSON.JSONNode mNode;
	private TerrainLayer mTerrainLayer;
	private bool mIsLoading;
	/// <summary>
	/// Replaced at the start of each LoadGraphicLayer and grown only from the first loaded layer.
	/// </summary>
	private AABB mTerrainAABB = new AABB();
	/// <summary>
	/// Overwritten by the first graphic layer's size in tiles on each load.
	/// </summary>
	private int mWidth = 1;
	private int mHeight = 1;
	private AtlasLoader[] mTerrainAtlas;

	private Material[] mMeshMaterial;
	private Material mFilterMaterial;

}
