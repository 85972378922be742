/*
 * Drives one full-screen quad that fades to translucent white or black and back, using a small
 * state machine. CreateInstance makes a single GameObject and stores the component in sInstance.
 * Every static wrapper forwards to that instance, or does nothing or returns false when it is
 * missing. A solid 8x8 texture sets the overlay's hue, and the vertex-colour alpha sets its
 * opacity. SetFadeOut and SetFadeOutBlack ramp alpha toward mFadeAlpha, and SetFadeIn ramps it to
 * 0. Update advances the ramp by fade-level delta time and copies the value into the mesh until
 * the ramp ends.
 */
using UnityEngine;

public class InsertFadeManager : MonoBehaviour
{
  /// <summary>
  /// Checked in CreateInstance so that only one overlay object is made. SetLayer and SetOffsetZ
  /// also use it, and act only once it exists.
  /// </summary>
  static GameObject sGameObject = null;

  /// <summary>
  /// The fade-out target. SetMaterialColor turns 0.8 into vertex alpha (byte)(0.8 * 255) = 204, so
  /// the overlay stays partly see-through.
  /// </summary>
  float mFadeAlpha = 0.8f;
  /// <summary>
  /// NoFade and FadeEnd are resting states. FadeOut and FadeIn are ramps that Update moves on to
  /// FadeEnd and NoFade once mAlpha reports it has ended.
  /// </summary>
  enum EState
  {
    NoFade,
    FadeOut,
    FadeEnd,
    FadeIn,
  };

  MathUtil.RateChanger mAlpha;
  /// <summary>
  /// Defaults to NoFade, the enum's first value, so a new overlay counts as clear.
  /// </summary>
  EState mState;

  Color32 mMeshColor;
  MeshFilter mMeshFilter;
  Texture2D mTexture;

  void Awake()
  {
    MeshCreator mesh = new MeshCreator();
    // The quad spans -1..1 on both axes around the object's origin, so the scale set below
    // stretches it about its centre.
    mesh.AddRectangleXY( new Vector3(-1.0f, -1.0f, 0.0f), 2.0f, 2.0f );
    mesh.AddRectangleUV( Vector2.zero, Vector2.one );
    // Starts fully transparent.
    mesh.AddRectangleColor( new Color32(0, 0, 0, 0) );

    Shader shader = ResourceManager.Load("Unlit-Transparent-Alpha") as Shader;
    Material mat = new Material(shader);
    mesh.ApplyMeshToGameObject( this.gameObject, mat, true );
    mMeshFilter = this.GetComponent<MeshFilter>();
    mMeshColor = new Color32(0, 0, 0, 0);

    gameObject.layer = Const.cGUILayer;
    
    // 1280 x 2272 の大きさで奥に配置
    this.gameObject.transform.position = new Vector3( 0.0f, 0.0f, Const.cINSERT_FADE_OFFSET_Z );
    this.gameObject.transform.localScale = new Vector3( 1280.0f, 2272.0f );

    // A single solid colour, which SetTexColor_ fills in: white by default, and black for
    // SetFadeOutBlack.
    Texture2D tex = new Texture2D( 8, 8, TextureFormat.ARGB32, false );
    mTexture = tex;
    SetTexColor_();
    mat.mainTexture = mTexture;
    mat.mainTextureOffset = new Vector2( 0.0f, 0.0f );
    mat.mainTextureScale = new Vector2( 1.0f, 1.0f );

    // Start, target and duration are all zero, so the alpha reads 0 until a fade is requested.
    mAlpha = new MathUtil.RateChanger( 0.0f, 0.0f, 0.0f );

    SetMaterialColor();
    
    Const.SetObjectLayer( this.gameObject, Const.cDefaultLayer );
  }

  public static void SetLayer(int layer_id)
  {
    if( sGameObject != null )
    {
      Const.SetObjectLayer( sGameObject, layer_id );
    }
  }

  public static void SetOffsetZ( float z )
  {
    if( sGameObject != null )
    {
      sGameObject.transform.position = new Vector3( 0.0f, 0.0f, z );
    }
  }
  
  /// <summary>
  /// Changes only the RGB of the vertex colour. The current alpha is kept.
  /// </summary>
  public static void SetColor( byte r, byte g, byte b )
  {
    if ( Instance ) {
      Instance.SetColor_(r, g, b);
    }
  }

  /// <summary>
  /// A zero duration makes SetFadeIn_ go straight to NoFade and apply the alpha at once.
  /// </summary>
  public static void SetFadeInImmediate()
  {
    SetFadeIn(0.0f);
  }

  public static void SetFadeIn( float sec = Const.cFADE_DEFAULT_SEC )
  {
    if ( Instance ) {
      Instance.SetFadeIn_(sec);
    }
  }

  public static void SetFadeOutImmediate()
  {
    SetFadeOut(0.0f);
  }
  
  public static void SetFadeOut( float sec = Const.cFADE_DEFAULT_SEC )
  {
    if ( Instance ) {
      Instance.SetFadeOutWhite_(sec);
    }
  }

  public static void SetFadeOutBlack( float sec = Const.cFADE_DEFAULT_SEC )
  {
    if ( Instance ) {
      Instance.SetFadeOutBlack_(sec);
    }
  }
  
  /// <summary>
  /// True only while a ramp is running.
  /// </summary>
  public static bool IsExec()
  {
    if ( Instance ) {
      return Instance.IsExec_();
    } else {
      return false;
    }
  }

  /// <summary>
  /// True when clear, or already fading toward clear.
  /// </summary>
  public static bool IsNoFade()
  {
    if ( Instance ) {
      return Instance.IsNoFade_();
    } else {
      return false;
    }
  }

  /// <summary>
  /// True when covered, or already fading toward covered.
  /// </summary>
  public static bool IsFadeEnd()
  {
    if ( Instance ) {
      return Instance.IsFadeEnd_();
    } else {
      return false;
    }
  }

  void SyncColor()
  {
    // Mesh.colors32 hands back a copy, so a filled array is assigned back to make the change take
    // effect.
    Color32[] colors = new Color32[mMeshFilter.mesh.colors32.Length];
    for ( int i = 0; i < colors.Length; ++i ) {
      colors[i] = mMeshColor;
    }
    mMeshFilter.mesh.colors32 = colors;
  }
  
  void SetColor_( byte r, byte g, byte b )
  {
    mMeshColor.r = r;
    mMeshColor.g = g;
    mMeshColor.b = b;
    SyncColor();
  }
  
  /// <summary>
  /// Writes every pixel. Apply then uploads the change, which is needed before the material shows
  /// the new colour.
  /// </summary>
  void SetTexColor_( byte r = 255, byte g = 255, byte b = 255, byte a = 255 )
  {
    Color32 col = new Color32(r, g, b, a);
    for ( int x = 0; x < mTexture.width; ++x ) {
      for ( int y = 0; y < mTexture.height; ++y ) {
        mTexture.SetPixel( x, y, col );
      }
    }
    
    // 変更を有効に
    mTexture.Apply();
  }
  
  /// <summary>
  /// Does nothing if already clear, but a fade-in in progress is restarted. With sec 0 it lands on
  /// NoFade and refreshes the mesh now; otherwise Update finishes the ramp.
  /// </summary>
  void SetFadeIn_( float sec = 0.2f )
  {
    if ( mState != EState.NoFade ) {
      SetAlpha(0.0f, sec);
      if ( sec > 0.0f ) {
        mState = EState.FadeIn;
      } else {
        mState = EState.NoFade;
        SetMaterialColor();
      }
    }
  }
  /// <summary>
  /// Does nothing only when already covered. The texture turns white at once, even in the middle of
  /// a fade.
  /// </summary>
  void SetFadeOutWhite_( float sec = 0.2f )
  {
    if ( mState != EState.FadeEnd ) {
      SetTexColor_(255, 255, 255, 255);
      SetAlpha(mFadeAlpha, sec);
      if ( sec > 0.0f ) {
        mState = EState.FadeOut;
      } else {
        mState = EState.FadeEnd;
        SetMaterialColor();
      }
    }
  }
  
  /// <summary>
  /// Like SetFadeOutWhite_, but it fills the texture with opaque black first.
  /// </summary>
  void SetFadeOutBlack_( float sec = 0.2f )
  {
    if ( mState != EState.FadeEnd ) {
      SetTexColor_(0, 0, 0, 255);
      SetAlpha(mFadeAlpha, sec);
      if ( sec > 0.0f ) {
        mState = EState.FadeOut;
      } else {
        mState = EState.FadeEnd;
        SetMaterialColor();
      }
    }
  }
  
  bool IsExec_()
  {
    return mState == EState.FadeOut || mState == EState.FadeIn;
  }

  bool IsNoFade_()
  {
    return mState == EState.NoFade || mState == EState.FadeIn;
  }

  bool IsFadeEnd_()
  {
    return mState == EState.FadeEnd || mState == EState.FadeOut;
  }

  /// <summary>
  /// Scales the ramp's current value from 0..1 to a byte alpha and pushes it to every vertex.
  /// </summary>
  void SetMaterialColor()
  {
    mMeshColor.a = (byte)(mAlpha.Get() * 255.0f);
    SyncColor();
  }
  
  /// <summary>
  /// A zero duration sets start and target to the same value, so the alpha jumps. This changes only
  /// the ramp; the state and the mesh colour wait for Update or SetMaterialColor.
  /// </summary>
  public void SetAlpha( float alpha, float sec = 0.2f )
  {
    if ( sec == 0.0f ) {
      mAlpha.Set( alpha, alpha, 0.0f );
    } else {
      mAlpha.Set( alpha, sec );
    }
  }
  
  void Start()
  {
  }

  /// <summary>
  /// Only the two ramp states rewrite the mesh colour each frame. The resting states leave the mesh
  /// untouched.
  /// </summary>
  void Update()
  {
    float dt = TimeMan.GetDeltaTime( TimeMan.ELevel.Fade );

    if ( mAlpha != null ) {
      mAlpha.Execute( dt );

      switch ( mState ) {
      case EState.NoFade: break;
      case EState.FadeOut:
        if ( mAlpha.IsEnd() ) {
          mMeshColor.a = 255;
          mState = EState.FadeEnd;
        }

        SetMaterialColor();
        break;
      case EState.FadeEnd: break;
      case EState.FadeIn:
        if ( mAlpha.IsEnd() ) {
          mMeshColor.a = 0;
          mState = EState.NoFade;
        }

        SetMaterialColor();
        break;
      }
    }
  }

  static InsertFadeManager sInstance;
  public static InsertFadeManager Instance {
    get {
      return sInstance;
    }
  }

  /// <summary>
  /// Calling it more than once returns the same object.
  /// </summary>
  public static GameObject CreateInstance()
  {
    if( sGameObject == null )
    {
      sGameObject = new GameObject("InsertFadeManager");
      sGameObject.AddComponent<InsertFadeManager>();
      sInstance = sGameObject.GetComponent<InsertFadeManager>();
    }
    
    return sGameObject;
  }
}
