using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

// UV情報(TextureのUVとスクリーンに描画するときのピクセルサイズ)
public class UVData
{
  public string     pngName;  // pngファイル名
	public string			name;
	public Vector2		uv;	// uv座標 左上
	public Vector2		uvsize; // uvsize
	public Vector2		offset; // ピクセルあたりのオフセット[2D]右下の原点
	public Vector2		pixel;	// ピクセルサイズ
	
	public UVData( JSONNode uv_data )
	{
		uv = new Vector2( (float)uv_data[ "u" ].AsFloat, (float)uv_data[ "v" ].AsFloat );
		uvsize = new Vector2( (float)uv_data[ "w" ].AsFloat, (float)uv_data[ "h" ].AsFloat );
		offset = new Vector2( (float)uv_data[ "x" ].AsFloat, (float)uv_data[ "y" ].AsFloat );
		pixel = new Vector2( (float)uv_data[ "pw" ].AsFloat, (float)uv_data[ "ph" ].AsFloat );
    pngName = string.Empty;
    if ( uv_data.ContainsKey( "pngName" ) )
    {
      pngName = (string)uv_data[ "pngName" ];
    }
		name = (string)uv_data[ "name" ];
	}

  /// <summary>
  /// Vector2 is a struct, so the copy owns its own rect values and clipping it leaves orig
  /// unchanged; the Create* helpers rely on this.
  /// </summary>
  public UVData( UVData orig )
  {
    pngName = orig.pngName;
    name   = orig.name;
    uv     = orig.uv;
    uvsize = orig.uvsize;
    offset = orig.offset;
    pixel  = orig.pixel; 
  }

  /// <summary>
  /// Keeps the far end of the vertical range, uv.y + uvsize.y, fixed and scales the height and the
  /// pixel height. Example: uv.y 0.2, uvsize.y 0.4, pixel.y 100 and scale 0.5 give nuv 0.2, so uv.y
  /// becomes 0.4, uvsize.y 0.2 and pixel.y 50, and the range still ends at 0.6.
  /// </summary>
  public void ClipAnchorTop( float scale )
  {
    pixel.y *= scale;
    float nuv = uvsize.y * (1.0f-scale);
    uv.y += nuv; // 上座標を伸ばす
    uvsize.y *= scale;
  }
  /// <summary>
  /// Keeps the start uv.y fixed and shortens the range from the other end.
  /// </summary>
  public void ClipAnchorBottom( float scale )
  {
    pixel.y *= scale;
    uvsize.y *= scale;
  }
  /// <summary>
  /// Horizontal counterpart of ClipAnchorTop: the end at uv.x + uvsize.x stays fixed, and uv.x
  /// moves forward by the removed width.
  /// </summary>
  public void ClipAnchorRight( float scale )
  {
    pixel.x *= scale;
    float nuv = uvsize.x * (1.0f-scale);
    uv.x += nuv; // uv座標をずらしていき
    uvsize.x *= scale;
  }
  public void ClipAnchorLeft( float scale )
  {
    pixel.x *= scale;
    uvsize.x *= scale;
  }

  public static UVData CreateClipAnchorTop(  UVData orig, float scale )
  {
    UVData result = new UVData( orig );
    result.ClipAnchorTop( scale );
    return result; 
  }
  public static UVData CreateClipAnchorBottom(  UVData orig, float scale )
  {
    UVData result = new UVData( orig );
    result.ClipAnchorBottom( scale );
    return result; 
  }
  public static UVData CreateClipAnchorRight(  UVData orig, float scale )
  {
    UVData result = new UVData( orig );
    result.ClipAnchorRight( scale );
    return result; 
  }
  public static UVData CreateClipAnchorLeft(  UVData orig, float scale )
  {
    UVData result = new UVData( orig );
    result.ClipAnchorLeft( scale );
    return result; 
  }

	public static UVData[] CreateUVData( JSONNode uv_node )
	{
		JSONArray uv_ary = uv_node.AsArray;
		// UVテーブル作成
		UVData[] result = new UVData[uv_ary.Count];
		for( int i=0; i<result.Length; ++i )
		{
			result[i] = new UVData( uv_ary[i] );
		}	

		return	result;
	}

	/// <summary>
	/// Keys are the entry names; when two entries share a name, the later one overwrites the
	/// earlier.
	/// </summary>
	public static Dictionary<string, UVData > CreateUVHash( JSONNode node )
	{
		// faceを検索するためのハッシュ
		Dictionary<string, UVData > result = new Dictionary<string, UVData >();

		UVData[] uvarray = CreateUVData( node[ "uv" ] );
		for ( int i=0; i<uvarray.Length; ++i )
		{
			result[ uvarray[i].name ] = uvarray[i];
		}

		return	result;
	}
  public static Dictionary<string, UVData > CreateUVHash( UVData[] uv ) 
  {
    // faceを検索するためのハッシュ
    Dictionary<string, UVData > result = new Dictionary<string, UVData >();
    for ( int i=0; i<uv.Length; ++i ) 
    {
      result[ uv[i].name ] = uv[i];
    }
    return result; 
  }
}

public class AtlasLoader
{
	Dictionary<string, UVData > mUVHash;
  UVData[]  mUVArray;
	Texture2D	 mTexture; // 画像について
  /// <summary>
  /// Set to true only by the LoadFromWWW methods; Destroy uses it to choose between
  /// DestroyImmediate and ResourceManager.UnloadAsset.
  /// </summary>
  bool mIsDownload; // mTextureがWWWから作られたもの

  public AtlasLoader()
  {
  }

  /// <summary>
  /// A downloaded texture is destroyed; one from the resources is a shared asset and is unloaded.
  /// The field is cleared so a second call does nothing.
  /// </summary>
  public void Destroy()
  {
    if( mTexture != null )
    {
      // 即座に解放するように
      if( mIsDownload ) Object.DestroyImmediate( mTexture );
      else ResourceManager.UnloadAsset( mTexture );
      mTexture = null;
    }
  }
  // 指定のテクスチャを１枚で出力する関係を作る UnitCreate.cs等で使える。
  public static string CreateOneTextureJson( string texture_name )
  {
    // Produces an atlas with one entry covering the whole image, u and v from 0 to 1, named after
    // the texture, with surface also set to that name; pw and ph of 1 are replaced by the texture
    // size when is_reset_uv_pixel stays true.
    return 
    "{" +
      "\"surface\":\""+ texture_name +"\"," +
      "\"uv\":[" +
      "{\"u\":0,\"v\":0,\"w\":1,\"h\":1,\"pw\":1,\"ph\":1,\"x\":0,\"y\":0,\"name\":\"" + texture_name + "\"}"+
      "]" +
    "}";
  }
  // テクスチャを１枚で出力する関係を作る UnitCreate.cs等
  public IEnumerator LoadFromResourceJsonStringAsync( string dir_name, string json_string, bool is_reset_uv_pixel=true )
  {
    // The UV tables are replaced before the image load starts, so while this coroutine is
    // suspended they already describe the new atlas while mTexture still holds the previous
    // texture.
    JSONNode node = JSON.Parse( json_string );
    mUVArray = UVData.CreateUVData( node[ "uv" ] );
    mUVHash = UVData.CreateUVHash( mUVArray );

    // 画像をロード
		string png_file_name = StringUtil.GetBaseFileName( (string)node[ "surface" ] );
    // With a directory, the base file name of surface is looked up under it; with null or empty,
    // the base file name alone is the resource path.
    if ( !string.IsNullOrEmpty( dir_name ) ) // dir_nameがnullor emptyのときとそうでないときで動作分岐
    {
		  png_file_name = dir_name + "/" + StringUtil.GetBaseFileName( (string)node[ "surface" ] );
    }
		Texture2D	tex	= null;
		{
			// The loader coroutine is stepped by hand, yielding a frame after each step; once
			// MoveNext returns false, its Current is taken as the loaded texture.
			IEnumerator exec	= ResourceManager.LoadAsync( png_file_name, typeof( Texture2D ) );
			while ( exec.MoveNext() )
			{
				yield return null;
			}	
			tex	= (Texture2D)exec.Current;	
			D.Assert( tex != null, "Cannot Load Png From Resource:" + png_file_name );
		}

    // ピクセルサイズを再設定(ピクセルサイズを設定しない場合は、スプライトデータから再設定可能にします)
    if ( is_reset_uv_pixel )
    {
      // Example: a 512x256 texture and uvsize (0.25, 0.5) give pixel (128, 128), replacing the pw
      // and ph read from the JSON.
      float tex_w = tex.width;
      float tex_h = tex.height;
      foreach( var uv in mUVArray )
      {
        uv.pixel.x = tex_w * uv.uvsize.x;
        uv.pixel.y = tex_h * uv.uvsize.y;
      }
    }

		mTexture = tex;
  }

  /// <summary>
  /// Wraps a single image as a one-entry atlas and runs the JSON loader to completion; the
  /// directory passed on comes from StringUtil.GetDirFileName on the texture name.
  /// </summary>
  public IEnumerator LoadFromResourceOneTexAsync( string texture_name )
  {
    string dir_name = StringUtil.GetDirFileName( texture_name );
    IEnumerator exec = LoadFromResourceJsonStringAsync( dir_name, CreateOneTextureJson( texture_name ) );
    while ( exec.MoveNext() )
    {
      yield return	null;
    }	
  }

  // AtlasMakerの簡易ロード方法(jsonのパスから、pngの場所を取得できる)
	public void LoadFromResource( string load_json_path )
	{
    //jsonファイル可変
		string dir_name = StringUtil.GetDirFileName( load_json_path );

		// リソースから画像というかjsonをロード
		TextAsset	json	= ResourceManager.Load( load_json_path ) as TextAsset;
		D.Assert( json != null, "Cannot Load Json From Resource:" + load_json_path );


		JSONNode uiData = JSON.Parse( json.text );

		mUVArray = UVData.CreateUVData( uiData[ "uv" ] );
    mUVHash = UVData.CreateUVHash( mUVArray );

		// 画像をロード
		string png_file_name = dir_name + "/" + StringUtil.GetBaseFileName( (string)uiData[ "surface" ] );
		// The image path is the JSON's directory plus the base file name of surface, so the image
		// must sit beside the JSON among the resources.
		Texture2D tex	= ResourceManager.Load( png_file_name ) as Texture2D;
		D.Assert( tex != null, "Cannot Load Png From Resource:" + png_file_name );


		mTexture = tex;
	}

  // AtlasMaker
	public IEnumerator LoadFromResourceAsync( string load_json_path )
	{
    //jsonファイル可変
		string dir_name = StringUtil.GetDirFileName( load_json_path );

		// リソースから画像というかjsonをロード
		TextAsset	json	= null;
		{
			// Same flow as the blocking LoadFromResource, but the JSON and the image are both
			// loaded through ResourceManager.LoadAsync, each drained one frame per step.
			IEnumerator exec	= ResourceManager.LoadAsync( load_json_path, typeof( TextAsset ) );
			while ( exec.MoveNext() )
			{
				yield return	null;
			}	
			json	= (TextAsset)exec.Current;	
			D.Assert( json != null, "Cannot Load Json From Resource:" + load_json_path );
		}


		JSONNode uiData = JSON.Parse( json.text );

		mUVArray = UVData.CreateUVData( uiData[ "uv" ] );
    mUVHash = UVData.CreateUVHash( mUVArray );

		// 画像をロード
		string png_file_name = dir_name + "/" + StringUtil.GetBaseFileName( (string)uiData[ "surface" ] );
		Texture2D	tex	= null;
		{
			IEnumerator exec	= ResourceManager.LoadAsync( png_file_name, typeof( Texture2D ) );
			while ( exec.MoveNext() )
			{
				yield return	null;
			}	
			tex	= (Texture2D)exec.Current;	
		}
		D.Assert( tex != null, "Cannot Load Png From Resource:" + png_file_name );

		mTexture = tex;
	}


  // AtlasMakerからテクスチャ取得
  public void LoadFromResource( string dir_name, JSONNode atlas_node )
  {
    mUVArray = UVData.CreateUVData( atlas_node[ "uv" ] );
    mUVHash = UVData.CreateUVHash( mUVArray );

    // 画像をロード
    string png_file_name = dir_name + "/" + StringUtil.GetBaseFileName( (string)atlas_node[ "surface" ] );
    Texture2D	tex	= ResourceManager.Load( png_file_name ) as Texture2D;
    D.Assert( tex != null, "Cannot Load Png From Resource:" + png_file_name );


    mTexture = tex;
  }

	public IEnumerator LoadFromResourceAsync( string dir_name, JSONNode atlas_node )
	{
		mUVArray = UVData.CreateUVData( atlas_node[ "uv" ] );
		mUVHash = UVData.CreateUVHash( mUVArray );

		// 画像をロード
		string png_file_name = dir_name + "/" + StringUtil.GetBaseFileName( (string)atlas_node[ "surface" ] );
		Texture2D	tex	= null;
		{
			IEnumerator exec	= ResourceManager.LoadAsync( png_file_name, typeof( Texture2D ) );
			while ( exec.MoveNext() )
			{
				yield return	null;
			}	
			tex	= (Texture2D)exec.Current;	
		}
		D.Assert( tex != null, "Cannot Load Png From Resource:" + png_file_name );

		mTexture = tex;
	}


  /// <summary>
  /// Downloads from dir_name + "/" + surface with surface used as-is, without taking its base file
  /// name as the resource loads do.
  /// </summary>
  public IEnumerator LoadFromWWW( string dir_name, JSONNode atlas_node )
  {
    mUVArray = UVData.CreateUVData( atlas_node[ "uv" ] );
    mUVHash = UVData.CreateUVHash( mUVArray );

    // 画像をロード
    string image_url = dir_name + "/" + (string)atlas_node[ "surface" ];
    using( WWW image_data = 
      new WWW( image_url ) )
    {
      // 最大60秒とロードを待つ
      float max_wait_time = 60;
      // isDone is checked once per accumulated second of Debug-level delta time, for at most 60
      // such seconds, so completion is noticed up to about a second late.
      while ( image_data.isDone == false
        && max_wait_time > 0 )
      {
        // 1秒待つ
        float check_wait_time = 1.0f;
        while ( check_wait_time  > 0.0f )
        {
          yield return	null;	//1フレームスキップ
          check_wait_time -= TimeMan.GetDeltaTime( TimeMan.ELevel.Debug );
        }
        max_wait_time--;
      }
      mTexture = image_data.texture;
      mIsDownload = true;
    }		
  }

  public IEnumerator LoadFromWWW( string load_json_path )
  {
    // jsonファイルのデータを作成
    string	json_str = null;
    D.DTLog( load_json_path );
    // Fetches the JSON with the same wait as the image; only if text was obtained are the UV
    // tables built and the image downloaded from the JSON's directory.
    using( WWW map_json = 
      new WWW( load_json_path ) )
    {
      // 最大60秒とロードを待つ
      float max_wait_time = 60;
      while ( map_json.isDone == false
        && max_wait_time > 0 )
      {
        // 1秒待つ
        float check_wait_time = 1.0f;
        while ( check_wait_time  > 0.0f )
        {
          yield return	null;	//1フレームスキップ
          check_wait_time -= TimeMan.GetDeltaTime( TimeMan.ELevel.Debug );
        }
        max_wait_time--;
      }
      json_str = map_json.text;
    }

    // 読み込んだjson文字列からマップデータ作成
    if ( json_str != null )
    {
      JSONNode node = JSON.Parse( json_str );
      mUVArray = UVData.CreateUVData( node[ "uv" ] );
      mUVHash = UVData.CreateUVHash( mUVArray );

      // 画像を取得
      string dir_name = StringUtil.GetDirFileName( load_json_path );

      string image_url = dir_name + "/" + (string)node[ "surface" ];
      using( WWW image_data = 
        new WWW( image_url ) )
      {
        // 最大60秒とロードを待つ
        float max_wait_time = 60;
        while ( image_data.isDone == false
          && max_wait_time > 0 )
        {
          // 1秒待つ
          float check_wait_time = 1.0f;
          while ( check_wait_time  > 0.0f )
          {
            yield return	null;	//1フレームスキップ
            check_wait_time -= TimeMan.GetDeltaTime( TimeMan.ELevel.Debug );
          }
          max_wait_time--;
        }
        mTexture = image_data.texture;
        mIsDownload = true;
      }		
    }	
  }

  /// <summary>
  /// For a name not in the atlas, logs and returns null, so callers can test the result instead of
  /// calling ContainsKey first.
  /// </summary>
  public UVData GetUV( string name )
 	{
		if ( !mUVHash.ContainsKey( name ) )
		{
			D.Log( "UV is nohave:+\"" + name + "\"" );
			return	null;
		}
		return	mUVHash[ name ];
	}

  public bool ContainsKey( string name )
  {
    return mUVHash.ContainsKey( name );
  }

	public Texture2D GetTexture()
	{
		return	mTexture;
	}
  public Texture2D	texture
  {
    get{ return GetTexture(); }
  }
  public UVData[]   uvdata
  {
    get{ return mUVArray; }
  }
}
