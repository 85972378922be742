/*
 * Draws a laser's timer badge as one mesh. From back to front it has a base plate for its
 * direction, a circular gauge that sweeps with a rate, a frame, and a single digit. Each layer
 * sits 0.1 closer along negative z. Create places it on a terrain cell and builds the first mesh
 * together with its material. SetNum and SetAlpha then rebuild the whole mesh through ApplyMesh.
 * When the number drops without is_immidiate, the SeqAnimLoop sequence sweeps the gauge for 0.5 s
 * before showing the new number.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Laser : HasFiber
{
  public enum Dir
  {
    Up,
    Down,
    Right,
    Left,
  };
  Dir mDir;
  
  /// <summary>
  /// A sequence key taken from a string hash. It only needs to match between AddSequence,
  /// RemoveSequence and IsExecSequence within one run.
  /// </summary>
  static readonly int cSeqAnimLoop = "cSeqAnimLoop".GetHashCode();

  /// <summary>
  /// Indexed by the Dir value, so the order must match the enum: Up, Down, Right, Left.
  /// </summary>
  static readonly string[] cBaseParts = {"laser_1", "laser_2", "laser_3", "laser_4"};

  float mTimerRate;
  float mNowAlpha;
  /// <summary>
  /// -1 until the first SetNum. This makes any non-negative value count as an increase and show at
  /// once.
  /// </summary>
  int mNowNum = -1;

  /// <summary>
  /// The number SeqAnimLoop shows once its sweep ends.
  /// </summary>
  int mNextNum = -1;
        
  void ApplyMesh( Dir dir, int counter, float timer_rate, float alpha, bool is_create_mesh_filter = false )
  {
    Color32 col = new Color32(255, 255, 255, (byte)(255.0f * alpha));
    
    MeshCreator mesh = new MeshCreator();
    AtlasLoader a = GameResource.laser;
    UVData uv_base = a.GetUV( cBaseParts[(int)dir] );
    UVData uv_time = a.GetUV( "laser_time_color" );
    UVData uv_frame = a.GetUV( "laser_frame" );
    UVData []uv_font = new UVData[] {
      a.GetUV( "num_laser_time_0" ),
      a.GetUV( "num_laser_time_1" ),
      a.GetUV( "num_laser_time_2" ),
      a.GetUV( "num_laser_time_3" ),
      a.GetUV( "num_laser_time_4" ),
      a.GetUV( "num_laser_time_5" ),
      a.GetUV( "num_laser_time_6" ),
      a.GetUV( "num_laser_time_7" ),
      a.GetUV( "num_laser_time_8" ),
      a.GetUV( "num_laser_time_9" ),
    };

    // Only one digit glyph is drawn, so the value is clamped to 0..9; for example, 12 shows as 9.
    if ( counter < 0 ) counter = 0;
    if ( counter >= 10 ) counter = 9;
    
    float offs_z = -0.1f;
    Vector3 offs = Vector3.zero;
    mesh.AddRectangleXY( (Vector3)(uv_base.pixel * -0.5f) + offs, uv_base.pixel );
    mesh.AddRectangleUV( uv_base );
    mesh.AddRectangleColor( col );
    offs.z += offs_z;

    // ゲージ
    {
      // A triangle strip of div + 1 outer/inner vertex pairs. With inner radius 0 it forms a pie
      // slice whose radius is 20% of the base plate's diagonal.
      int div = 8;
      float angle = 0.0f;
      float len = uv_base.pixel.magnitude * 0.2f;
      float inner_len = 0.0f;
      Vector3[] poses = new Vector3[(div+1) * 2];
      Vector2[] uvs = new Vector2[(div+1) * 2];
      
      // A zero angle gives the identity rotation, so the first pair points straight up.
      Quaternion quat = Quaternion.Euler( 0.0f, angle, 0.0f );
      Vector3 low_pos = new Vector3(0.0f, inner_len, 0.0f);
      Vector3 high_pos = new Vector3(0.0f, len, 0.0f);
      poses[0] = quat * high_pos + offs;
      poses[1] = quat * low_pos + offs;
      uvs[0] = uv_time.uv + new Vector2( 0.0f, uv_time.uvsize.y );
      uvs[1] = uv_time.uv + new Vector2( 0.0f, 0.0f );
      for ( int n = 1; n <= div; ++n ) {
        float rate = timer_rate * n / div;
        // Step n turns by -timer_rate * n / 8 * 360 degrees about z. At timer_rate 0.5 the last
        // pair sits at -180, a half circle. At 0 every pair overlaps and the gauge has no area.
        float angle_rate = timer_rate * n / div * 360.0f;
        quat = Quaternion.Euler( 0.0f, 0.0f, angle - angle_rate );
        poses[n*2+0] = quat * high_pos + offs;
        poses[n*2+1] = quat * low_pos + offs;
        // u runs across the time-colour glyph by the same fraction as the angle, and v spans its
        // full height.
        uvs[n*2+0] = uv_time.uv + new Vector2( uv_time.uvsize.x * rate, uv_time.uvsize.y );
        uvs[n*2+1] = uv_time.uv + new Vector2( uv_time.uvsize.x * rate, 0.0f );
      }
      mesh.AddTriStripXYUVCol( poses, uvs, col );
      offs.z += offs_z;
    }

    // 枠
    mesh.AddRectangleXY( (Vector3)(uv_frame.pixel * -0.5f) + offs, uv_frame.pixel );
    mesh.AddRectangleUV( uv_frame );
    mesh.AddRectangleColor( col );
    offs.z += offs_z;

    // 文字
    mesh.AddRectangleXY( (Vector3)(uv_font[counter].pixel * -0.5f) + offs, uv_font[counter].pixel );
    mesh.AddRectangleUV( uv_font[counter] );
    mesh.AddRectangleColor( col );
    offs.z += offs_z;
    
    // Only the first call creates the MeshFilter and material. Later calls replace the mesh in
    // that filter, so Create must have run first.
    if ( is_create_mesh_filter ) {
      Shader shader = ResourceManager.Load("Unlit-Transparent-Alpha") as Shader;
      Material mat = new Material(shader);
      mat.mainTexture = a.texture;
      mat.mainTextureOffset = Vector2.zero;
      mat.mainTextureScale = Vector2.one;

      mesh.ApplyMeshToGameObject( this.gameObject, mat, true );
    } else {
      mesh.ApplyMeshToMeshFilter( GetComponent<MeshFilter>(), true );
    }
  }
  
  /// <summary>
  /// Plays the timer sound and sweeps the gauge from 0 to 1 over 0.5 s using the current digit. It
  /// then shows mNextNum and clears the gauge.
  /// </summary>
  IEnumerator SeqAnimLoop()
  {
    SoundMan.Play( SndId.SE_timer );
    
    mTimerRate = 0.0f;
    MathUtil.RateChanger rate = new MathUtil.RateChanger(0.0f, 1.0f, 0.5f);

    while ( rate.Execute(TimeMan.deltaGameTime) ) {
      mTimerRate = rate.Get();
      ApplyMesh(mDir, mNowNum, mTimerRate, mNowAlpha);
      
      yield return null;
    }

    mNowNum = mNextNum;
    mTimerRate = 0.0f;
    ApplyMesh(mDir, mNowNum, mTimerRate, mNowAlpha);
  }
  
  /// <summary>
  /// An increase, or an immediate decrease, shows at once. Otherwise the pending number is shown
  /// and the new one is queued behind a restarted sweep. For example, showing 5 and calling
  /// SetNum(4) sweeps and then shows 4; calling SetNum(3) mid-sweep jumps to 4 and sweeps again
  /// toward 3. An equal value does nothing.
  /// </summary>
  public void SetNum( int num, bool is_immidiate = false )
  {
    if ( mNowNum < num ) {
      mNowNum = num;
      mNextNum = num;
      mTimerRate = 0.0f;
      ApplyMesh(mDir, mNowNum, mTimerRate, mNowAlpha);
    }
    else if ( mNowNum > num ) {
      if ( is_immidiate ) {
        mNowNum = num;
        mNextNum = num;
        mTimerRate = 0.0f;
        ApplyMesh(mDir, mNowNum, mTimerRate, mNowAlpha);
      } else {
        mNowNum = mNextNum;
        mNextNum = num;
        RemoveSequence( cSeqAnimLoop );
        AddSequence( cSeqAnimLoop, SeqAnimLoop() );
      }
    }
  }

  public bool IsExecCountAnim()
  {
    return IsExecSequence( cSeqAnimLoop );
  }
  
  /// <summary>
  /// Rebuilds the whole mesh just to change opacity.
  /// </summary>
  public void SetAlpha( float alpha )
  {
    mNowAlpha = alpha;
    ApplyMesh(mDir, mNowNum, mTimerRate, mNowAlpha);
  }
  
  IEnumerator Exec()
  {
    yield return null;
  }
  
  void Start()
  {
    // Exec yields once and then ends. The countdown animation runs as a separate sequence.
    SetExec( 0, Exec() );
  }

  void Update()
  {
    UpdateFiber();
  }

  public static GameObject Create( TerrainLoader terrain, int ten_key_dir, int ix, int iy )
  {
    Vector3 pos = Character.ConvCenterPosFromId( terrain, ix, iy, true );
    pos.z = Const.cNORMAL_CHARA_OFFSET_Z;

    GameObject obj = new GameObject("Laser");

    Laser.Dir dir = Laser.Dir.Up;
    // A ten-key direction with no match fails the assert and is drawn as Up.
    switch( ten_key_dir ) {
    case Const.MoveDir_Up: dir = Laser.Dir.Up; break;
    case Const.MoveDir_Left: dir = Laser.Dir.Left; break;
    case Const.MoveDir_Right: dir = Laser.Dir.Right; break;
    case Const.MoveDir_Down: dir = Laser.Dir.Down; break;
    default:
      D.Assert(false, "TenKeyDir["+ten_key_dir+"] is not allow dir");
      break;
    }
    // Draws digit 0 at alpha 0, so the badge stays invisible until SetAlpha. The direction is
    // passed directly, because mDir is only set on the next line.
    obj.AddComponent<Laser>().ApplyMesh(dir, 0, 0.0f, 0.0f, true);
    obj.GetComponent<Laser>().mDir = dir;
    
    // The object has no parent here, so the local position is its world position.
    obj.transform.localPosition = pos;

    return obj;
  }
}
