/*
 * Produces ray directions for screen points by interpolating rotations from the bottom-left corner
 * ray, instead of using the camera's own direction for each point. Set captures the bottom-left,
 * bottom-right and top-left corner rays as a base direction and two rotations. GetDir blends those
 * rotations by the point's fraction of the screen. The results feed ground-plane hits and the
 * ground area the camera sees, so Set must run after each camera move.
 */
using UnityEngine;

// カメラのRay補正を行います。
// 地面にレイをあてる処理も作りました。
public class CamRayStabilizer
{
    Vector3 mOrigin = Vector3.zero;
    Quaternion  mRotOrigin  = Quaternion.identity;  // 回転を保存しておく
    Quaternion  mRotX       = Quaternion.identity;
    Quaternion  mRotY       = Quaternion.identity;

    
    public CamRayStabilizer()
    {
    }

    // カメラから現在のカメラの回転座標を設定します。カメラ移動のたびに行ってください。
    public void Set( Camera camera )
    {
        mOrigin = camera.ScreenPointToRay(new Vector3(0f, 0f, 0f)).direction;
        Vector3 pos_x = camera.ScreenPointToRay(new Vector3(Screen.width, 0f, 0f)).direction;
        Vector3 pos_y = camera.ScreenPointToRay(new Vector3(0f, Screen.height, 0f)).direction;
        
        mRotOrigin = Quaternion.LookRotation(mOrigin, camera.transform.up);
        mRotX = Quaternion.FromToRotation(mOrigin, pos_x);
        mRotY = Quaternion.FromToRotation(mOrigin, pos_y);
    }

    // 座標補正計算
    // 座標を補正したいときに使います。
    Vector3 GetDir(Vector3 screen_pos)
    {
        // Example: at the screen centre, sx and sy are 0.5, so half of each corner rotation is
        // applied, X first and then Y.
        float sx = screen_pos.x / Screen.width;
        float sy = screen_pos.y / Screen.height;

        Quaternion qx = Quaternion.Slerp( Quaternion.identity, mRotX, sx );
        Quaternion qy = Quaternion.Slerp( Quaternion.identity, mRotY, sy );
        Vector3 ret = (qy * (qx * mOrigin));
        return ret;
    }

    // Rayを作成します。
    public Ray ScreenPointToRay( Camera camera, Vector3 screen_pos )
    {
      // Only the direction is replaced; the origin stays the camera's own.
      Ray ray = camera.ScreenPointToRay(screen_pos);
      ray.direction = GetDir(screen_pos);
      return ray;
    }

    // Rayが地面にあたった座標を計算して取得します。
    public Vector3 GetLocalPosition( Camera camera, Vector3 screen_pos, Plane ground )
    {
      Ray ray = ScreenPointToRay( camera, screen_pos );

      float dst;
      if( ground.Raycast(ray, out dst) )
      {
        return ray.GetPoint(dst);
      }

      // When the ray misses the plane, an error is logged and Vector3.zero is returned.
      D.Assert( false, "RayCannot hit ground" );
      return Vector3.zero;
    }

    // AABBを作成します。
    public AABB GetCameraLookAABB( Camera camera, Plane ground )
    {
      AABB ret = new AABB();

      ret.Add( GetLocalPosition( camera, Vector3.zero, ground ) );
      ret.Add( GetLocalPosition( camera, new Vector3(0, Screen.height, 0), ground ) );
      ret.Add( GetLocalPosition( camera, new Vector3( Screen.width, 0, 0 ), ground) );
      ret.Add( GetLocalPosition( camera, new Vector3( Screen.width, Screen.height, 0 ), ground ) );


      return ret;
    }


    // rotate to direction
    public Quaternion	GetRotOrigin()
    {
      return mRotOrigin;
    }
}
