/*
 * Shows a non-negative integer as a centred row of digit glyphs from the icon atlas, drawn as one
 * mesh. Create looks up the ten digit UVs and adds the component. It then calls Set, which builds
 * the first mesh, material and MeshFilter for the value 0. SetNum and SetAlpha store their value
 * and call Sync, which rebuilds the whole mesh into that existing MeshFilter. Set must therefore
 * run before either of them.
 */
using UnityEngine;

public class InGameCounter : MonoBehaviour
{
  UVData[] mUVList;
  int mNum = -1;
  float mAlpha = 1.0f;
  
  /// <summary>
  /// Adds up the glyph width of each decimal digit, taking the lowest digit first. The do-while
  /// runs at least once, so 0 still gets the width of the "0" glyph. For 305 it adds the widths of
  /// 5, then 0, then 3.
  /// </summary>
  public static float GetMeshWidth( int num, UVData[] num_font )
  {
    float width = 0.0f;

    do {
      // １文字ずつ大きさ取得
      int n = num % 10;
      width += num_font[n].pixel.x;
      num = num / 10;
    } while (num > 0);

    return width;
  }

  /// <summary>
  /// With ten glyphs all 20 wide, 305 gives a total width of 60, so offs.x starts at 30. The 5 then
  /// covers 10..30, the 0 covers -10..10 and the 3 covers -30..-10.
  /// </summary>
  public static void ApplyToCountAlignCenter( MeshCreator mesh, int num, UVData[] num_font, float alpha = 1.0f )
  {
    float max_width = GetMeshWidth(num, num_font);

    // Maps alpha in 0..1 onto a byte. For example, 0.5 becomes 127.
    Color32 col = new Color32(255, 255, 255, (byte)(255.0f * alpha));

    // Centers horizontally on the summed width and vertically on the height of the "0" glyph.
    Vector3 offs = new Vector3( max_width * 0.5f, -num_font[0].pixel.y * 0.5f, 0.0f );
    // Digits come out lowest first, so they are laid down from the right edge leftwards.
    do {
      // １文字目出力
      int n = num % num_font.Length;
      // The step left happens before the rectangle is added, so offs marks each glyph's left edge.
      offs.x -= num_font[n].pixel.x;
      mesh.AddRectangleXY( offs, num_font[n].pixel.x, num_font[n].pixel.y );
      mesh.AddRectangleUV( num_font[n] );
      mesh.AddRectangleColor( col );
      num = num / num_font.Length;
    } while (num > 0);
  }

  void Sync()
  {
    // 再生成(めっちゃ重そう)
    MeshCreator mesh = new MeshCreator();
    ApplyToCountAlignCenter( mesh, mNum, mUVList, mAlpha );
    // Replaces the mesh in the MeshFilter that Set created, so Sync only works after Set.
    mesh.ApplyMeshToMeshFilter( GetComponent<MeshFilter>(), true );
  }
  
	/// <summary>
	/// Resets the value to 0 and builds its mesh. This is why Create's later SetNum(0) leaves the
	/// mesh as it is, while SetAlpha(1.0f) differs from the default 0 and rebuilds.
	/// </summary>
	void Set( UVData[] uv_list, float alpha = 0.0f )
  {
    mUVList = uv_list;
    mAlpha = alpha;
    mNum = 0;
    
    MeshCreator mesh = new MeshCreator();
    ApplyToCountAlignCenter( mesh, mNum, mUVList, mAlpha );

    AtlasLoader a = GameResource.icon2d;
    Shader shader = ResourceManager.Load("Unlit-Transparent-Alpha") as Shader;
    Material mat = new Material(shader);
    mat.mainTexture = a.GetTexture();
    mat.mainTextureOffset = Vector2.zero;
    mat.mainTextureScale = Vector2.one;

    mesh.ApplyMeshToGameObject( this.gameObject, mat, true );
	}
  
  public void SetAlpha( float alpha )
  {
    // Skips the rebuild when the value has not changed.
    if ( mAlpha != alpha ) {
      mAlpha = alpha;
      Sync();
    }
  }
  
  public void SetNum( int num )
  {
    // Skips the rebuild when the number has not changed.
    if ( mNum != num ) {
      mNum = num;
      Sync();
    }
  }
  
  // Use this for initialization
  void Start()
  {
	}
  
	// Update is called once per frame
	void Update()
  {
    
	}
  
  public static GameObject Create( int num )
  {
    AtlasLoader a = GameResource.icon2d;
    UVData []list = new UVData[] {
      a.GetUV( "num_hp_2_0" ),
      a.GetUV( "num_hp_2_1" ),
      a.GetUV( "num_hp_2_2" ),
      a.GetUV( "num_hp_2_3" ),
      a.GetUV( "num_hp_2_4" ),
      a.GetUV( "num_hp_2_5" ),
      a.GetUV( "num_hp_2_6" ),
      a.GetUV( "num_hp_2_7" ),
      a.GetUV( "num_hp_2_8" ),
      a.GetUV( "num_hp_2_9" ),
    };

    GameObject gobj = new GameObject( "InGameCounter" );
    // Set must come before SetNum and SetAlpha, because it creates the MeshFilter that Sync writes
    // into.
    gobj.AddComponent<InGameCounter>().Set( list );
    gobj.GetComponent<InGameCounter>().SetNum( num );
    gobj.GetComponent<InGameCounter>().SetAlpha( 1.0f );
    
    return gobj;
  }
}
