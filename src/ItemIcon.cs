/*
 * Shows an item's icon as a quad on a GUI layer and animates it with coroutines that run in
 * HasFiber slot 0, advanced by UpdateFiber each frame. Create makes the icon pop in with an effect
 * and then fly to a slot position from UIMain1.GetItemPos. CreateImmidiate fades the icon in at
 * the slot, and CreateImmidiateResult leaves it transparent at a given position. SetFadeOut,
 * SetMoveToSlowHigh and SetMoveToHighSlow start a new routine in slot 0. Opacity is set through
 * vertex colours. Progress comes from a RateChanger running on game time, and Hermite curve
 * segments give it its shape.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ItemIcon : HasFiber
{
  /// <summary>
  /// cIconStartSize is the scale the icon peaks around and starts its flight from; the pop-in's
  /// height curve also reaches it, giving 1.5 * 64 = 96 units. cIconWaitSize is the resting scale,
  /// and SeqCreate also uses it as its duration in seconds.
  /// </summary>
  const float cIconStartSize = 1.5f;
  const float cIconWaitSize = 0.75f;
  
  public Item itemId;
  
  UnityEngine.Vector3 mStartPos;
  UnityEngine.Vector3 mEndPos;
  
  /// <summary>
  /// Built on first use. An item missing from the map makes the Dictionary indexer throw
  /// KeyNotFoundException.
  /// </summary>
  static Dictionary<Item, string> sIconName = null;
  static string GetIconName( Item id )
  {
    if ( sIconName == null ) {
      sIconName = new Dictionary<Item, string>();

      sIconName[Item.Attack1] = "icon_item_1";
      sIconName[Item.AddStamina] = "icon_item_3";
      sIconName[Item.Heal1] = "icon_item_2";
      sIconName[Item.RemoveTerrain1] = "icon_item_4";
      sIconName[Item.Coin] = "icon_item_5";
    }
    return sIconName[id];
  }

  /// <summary>
  /// Puts white with the given alpha on every vertex, so 0.5 gives alpha 127. The copied colour
  /// array has to be assigned back.
  /// </summary>
  public void SetAlpha( float alpha )
  {
    MeshFilter mesh_f = gameObject.GetComponent<MeshFilter>();
    Color32[] colors = new Color32[mesh_f.mesh.colors32.Length];
    Color32 col = new Color32(255, 255, 255, (byte)(255.0f * alpha));
    for ( int n = 0; n < colors.Length; ++n ) {
      colors[n] = col;
    }
    mesh_f.mesh.colors32 = colors;
  }
    
  /// <summary>
  /// Builds a quad centred on the origin at the glyph's pixel size. It starts at alpha 0, so it
  /// stays invisible until a routine or SetAlpha raises it. itemId must already be set.
  /// </summary>
  void CreateItemMesh()
  {
    MeshCreator mesh = new MeshCreator();
    AtlasLoader a = GameResource.icon2d;
    UVData uv = a.GetUV( GetIconName(itemId) );
    
    mesh.AddRectangleXY( uv.pixel * -0.5f, uv.pixel.x, uv.pixel.y );
    mesh.AddRectangleUV( uv );
    mesh.AddRectangleColor( new Color32(255, 255, 255, 0) );

    Shader shader = ResourceManager.Load("Unlit-Transparent-Alpha") as Shader;
    Material mat = new Material(shader);
    mat.mainTexture = a.GetTexture();
    mat.mainTextureOffset = Vector2.zero;
    mat.mainTextureScale = Vector2.one;

    mesh.ApplyMeshToGameObject( this.gameObject, mat, true );
  }

  void Set( Item item, Vector3 start_pos, int end_pos_id )
  {
    this.itemId = item;
    this.mStartPos = start_pos;
    this.mEndPos = UIMain1.GetItemPos(end_pos_id);
    // Gives the start the same z as the end, so the flight moves only in x and y.
    this.mStartPos.z = this.mEndPos.z;
    
    transform.position = mStartPos;
    
    CreateItemMesh();
    
    SetExec( 0, ExecMove() );
    Const.SetObjectLayer( gameObject, Const.cGUILayer );
  }

  void SetImmidiate( Item item, int end_pos_id )
  {
    this.itemId = item;
    this.mEndPos = UIMain1.GetItemPos(end_pos_id);
    // Start and end are the same, so the icon only fades in at the slot.
    this.mStartPos = mEndPos;
    
    transform.position = mStartPos;

    CreateItemMesh();
    
    SetExec( 0, ExecMoveOnlyAlpha() );
    Const.SetObjectLayer( gameObject, Const.cGUILayer );
  }
  
  void SetImmidiateResult( Item item, Vector3 pos )
  {
    this.itemId = item;
    this.mEndPos = pos;
    this.mStartPos = mEndPos;
    transform.position = mStartPos;

    CreateItemMesh();
    
    // No routine is started here, so the icon stays transparent until a caller sets alpha or
    // starts a move that changes it.
    SetAlpha( 0.0f );
    Const.SetObjectLayer( gameObject, Const.cGUIUpperLayer );
  }
  
  public void SetFadeOut()
  {
    SetExec( 0, ExecFadeOut() );
    Const.SetObjectLayer( gameObject, Const.cGUILayer );
  }

  public void SetMoveToSlowHigh( UnityEngine.Vector3 pos, float move_sec = 1.0f )
  {
    // Plays the fly sound and draws on the top GUI layer while the icon moves.
    SoundMan.Play( SndId.SE_item_fly );
    SetExec( 0, ExecMoveToSlowHigh(pos, move_sec) );
    Const.SetObjectLayer( gameObject, Const.cGUITopLayer );
  }

  public void SetMoveToHighSlow( UnityEngine.Vector3 pos, float move_sec = 1.0f )
  {
    SetExec( 0, ExecMoveToHighSlow(pos, move_sec) );
    Const.SetObjectLayer( gameObject, Const.cGUIUpperLayer );
  }
  
  /// <summary>
  /// Reads the start position when the routine first runs, not when it is requested.
  /// </summary>
  IEnumerator ExecMoveToSlowHigh( UnityEngine.Vector3 pos, float move_sec )
  {
    mStartPos = transform.position;
    mEndPos = pos;

    MathUtil.RateChanger rate = new MathUtil.RateChanger(0.0f, 1.0f, move_sec);
    
    MathUtil.FunctionCurveHasParam alpha_param = new MathUtil.FunctionCurveHasParam();
    alpha_param.SetRateChanger(rate);
    // Holds alpha at 1 for the first 90% of the move, then fades it to 0 over the last 10%.
    alpha_param.AddHermite( 0.0f, 0.9f, 1.0f, 0.0f, 1.0f, 0.0f );
    alpha_param.AddHermite( 0.9f, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f );
    
    
    while ( rate.Execute(TimeMan.deltaGameTime) ) {
      transform.position = UnityEngine.Vector3.Lerp( mStartPos, mEndPos, MathUtil.Get1IsSlowHigh(rate.Get()) );
      SetAlpha( alpha_param.Get() );
      yield return null;
    }
  }

  /// <summary>
  /// Moves only the position, with an ease from Get1IsHighSlow. Scale and alpha are left as they
  /// are.
  /// </summary>
  IEnumerator ExecMoveToHighSlow( UnityEngine.Vector3 pos, float move_sec )
  {
    mStartPos = transform.position;
    mEndPos = pos;
    MathUtil.RateChanger rate =  new MathUtil.RateChanger(0.0f, 1.0f, move_sec);

    while ( rate.Execute(TimeMan.deltaGameTime) ) {
      transform.position = UnityEngine.Vector3.Lerp( mStartPos, mEndPos, MathUtil.Get1IsHighSlow(rate.Get()) );
      yield return null;
    }
  }

  /// <summary>
  /// Runs for cIconWaitSize seconds and spawns an effect at the icon. The scale curve climbs to
  /// 0.9, overshoots to 1.2, then settles at 1.0; times cIconStartSize that is 1.35, 1.8, then 1.5.
  /// The icon's local y rises by the height curve times 64: up to 96 at rate 0.3, then settling at
  /// 64.
  /// </summary>
  IEnumerator SeqCreate()
  {
    MathUtil.RateChanger rate = new MathUtil.RateChanger(0.0f, 1.0f, ItemIcon.cIconWaitSize);

    MathUtil.FunctionCurveHasParam alpha_param = new MathUtil.FunctionCurveHasParam();
    alpha_param.SetRateChanger(rate);
    alpha_param.AddHermite( 0.0f, 0.2f, 0.0f, 0.0f, 1.0f, 0.0f );
    alpha_param.AddHermite( 0.2f, 1.0f, 1.0f, 0.0f, 1.0f, 0.0f );

    MathUtil.FunctionCurveHasParam scale_param = new MathUtil.FunctionCurveHasParam();
    scale_param.SetRateChanger(rate);
    scale_param.AddHermite( 0.0f, 0.2f, 0.0f, 0.0f, 0.9f, 0.0f );
    scale_param.AddHermite( 0.2f, 0.3f, 0.9f, 0.0f, 1.2f, 0.0f );
    scale_param.AddHermite( 0.3f, 0.4f, 1.2f, 0.0f, 1.0f, 0.0f );
    scale_param.AddHermite( 0.4f, 1.0f, 1.0f, 0.0f, 1.0f, 0.0f );

    MathUtil.FunctionCurveHasParam offsy_param = new MathUtil.FunctionCurveHasParam();
    offsy_param.SetRateChanger(rate);
    offsy_param.AddHermite( 0.0f, 0.2f, 0.0f, 0.0f, 0.9f, 0.0f );
    offsy_param.AddHermite( 0.2f, 0.3f, 0.9f, 0.0f, ItemIcon.cIconStartSize, 0.0f );
    offsy_param.AddHermite( 0.3f, 0.4f, ItemIcon.cIconStartSize, 0.0f, 1.0f, 0.0f );
    offsy_param.AddHermite( 0.4f, 1.0f, 1.0f, 0.0f, 1.0f, 0.0f );

    GameObject effect = ModelEffect.CreateEffect("effect/eff04", transform.position);
    Const.SetObjectLayer( effect, Const.cGUILayer );
    
    Vector3 start_loca_position = transform.localPosition;
    while ( rate.Execute(TimeMan.deltaGameTime) ) {
      SetAlpha( alpha_param.Get() );
      
      float scale = scale_param.Get() * ItemIcon.cIconStartSize;
      transform.localScale = new UnityEngine.Vector3(scale, scale, scale);
      
      // Each frame starts again from the local position saved before the loop, so the offsets do
      // not add up.
      UnityEngine.Vector3 local_pos = start_loca_position;
      local_pos.y += offsy_param.Get() * 64.0f;
      transform.localPosition = local_pos;
      
      yield return null;
    }
  }
    
  IEnumerator ExecMove()
  {
    SoundMan.Play( SndId.SE_item_appear );

    {
      // Steps SeqCreate by hand, one MoveNext per frame, so the pop-in finishes before the flight
      // starts.
      var exec = SeqCreate();
      while ( exec.MoveNext() ) {
        yield return null;
      }
    }
    
    // Taken after the pop-in, so the flight starts from the raised position.
    mStartPos = transform.position;
    
    MathUtil.RateChanger rate = new MathUtil.RateChanger(0.0f, 1.0f, 1.0f);
    
    MathUtil.FunctionCurveHasParam param = new MathUtil.FunctionCurveHasParam();
    param.SetRateChanger(rate);
    // The first 30% of the second holds at 0 as a pause; the rest carries both position and scale
    // to the end.
    param.AddHermite( 0.0f, 0.3f, 0.0f, 0.0f, 0.0f, 0.0f );
    param.AddHermite( 0.3f, 1.0f, 0.0f, 0.0f, 1.0f, 0.0f );
    
    while ( rate.Execute(TimeMan.deltaGameTime) ) {
      // The scale shrinks from cIconStartSize toward cIconWaitSize as param goes from 0 to 1.
      float scale = MathUtil.GetLerp(ItemIcon.cIconStartSize, ItemIcon.cIconWaitSize, param.Get(), 1.0f);
      transform.localScale = new UnityEngine.Vector3(scale, scale, scale);
      
      transform.position = UnityEngine.Vector3.Lerp( mStartPos, mEndPos, param.Get() );

      yield return null;
    }
  }

  IEnumerator ExecMoveOnlyAlpha()
  {
    MathUtil.RateChanger rate = new MathUtil.RateChanger(0.0f, 1.0f, 1.0f);
    
    MathUtil.FunctionCurveHasParam alpha_param = new MathUtil.FunctionCurveHasParam();
    alpha_param.SetRateChanger(rate);
    // Fades in over the first 15% of one second, then holds full alpha.
    alpha_param.AddHermite( 0.0f, 0.15f, 0.0f, 0.0f, 1.0f, 0.0f );
    alpha_param.AddHermite( 0.15f, 1.0f, 1.0f, 0.0f, 1.0f, 0.0f );
    
    float scale = ItemIcon.cIconWaitSize;
    transform.localScale = new UnityEngine.Vector3(scale, scale, scale);
    
    while ( rate.Execute(TimeMan.deltaGameTime) ) {
      SetAlpha( alpha_param.Get() );

      yield return null;
    }
  }

  IEnumerator ExecFadeOut()
  {
    MathUtil.RateChanger rate = new MathUtil.RateChanger(0.0f, 1.0f, 1.0f);
    
    MathUtil.FunctionCurveHasParam alpha_param = new MathUtil.FunctionCurveHasParam();
    alpha_param.SetRateChanger(rate);
    // Fades out over the first 15% of one second, then holds at 0.
    alpha_param.AddHermite( 0.0f, 0.15f, 1.0f, 0.0f, 0.0f, 0.0f );
    alpha_param.AddHermite( 0.15f, 1.0f, 0.0f, 0.0f, 0.0f, 0.0f );
    
    float scale = ItemIcon.cIconWaitSize;
    transform.localScale = new UnityEngine.Vector3(scale, scale, scale);
    
    while ( rate.Execute(TimeMan.deltaGameTime) ) {
      SetAlpha( alpha_param.Get() );
      
      yield return null;
    }
  }
  
  void OnDestroy()
  {
  }
  
  void Start()
  {
  }

  void Update()
  {
    // Advances whichever routines are active, once per frame.
    UpdateFiber();
  }

  public static GameObject Create( Transform trans, Item item, Vector3 start_pos, int end_pos_id )
  {
    GameObject obj = new GameObject("item");
    // The icon is parented first; Set then places it by world position.
    obj.transform.parent = trans;
    ItemIcon obj_itemicon = obj.AddComponent<ItemIcon>();
    obj_itemicon.Set( item, start_pos, end_pos_id );
    return obj;
  }

  public static GameObject CreateImmidiate( Transform trans, Item item, int end_pos_id )
  {
    GameObject obj = new GameObject("item");
    obj.transform.parent = trans;
    ItemIcon obj_itemicon = obj.AddComponent<ItemIcon>();
    obj_itemicon.SetImmidiate( item, end_pos_id );
    return obj;
  }

  public static GameObject CreateImmidiateResult( Transform trans, Item item, Vector3 pos )
  {
    GameObject obj = new GameObject("item");
    obj.transform.parent = trans;
    ItemIcon obj_itemicon = obj.AddComponent<ItemIcon>();
    obj_itemicon.SetImmidiateResult( item, pos );
    return obj;
  }
}
