/*
 * Shakes this object by writing the offset from a DamageMoveSinVector into localPosition every
 * frame, advanced by GameObjectMotion delta time. AddDamage starts a shake along a direction, and
 * SetDamageParam sets its length, angular speed and strength.
 */
using UnityEngine;

// ダメージによって、カメラが揺れるのを再現するクラスです。
public class DamageCameraMove : MonoBehaviour 
{
	DamageMoveSinVector mDamageCameraMove= new DamageMoveSinVector();

	void Start () 
	{
	}
	
	// 座標でダメージを設定
	public void AddDamage( Vector3 pos )
	{
		mDamageCameraMove.AddDamage( pos );
	}

	// メンバ変数設定
	// move_end_sec ダメージ終了までの時間
	// angle_speed 角度増減スピード
	// max_imapct ダメージの大きさ
	public void	SetDamageParam( float move_end_sec, float angle_speed, float max_imapct )
	{
		mDamageCameraMove.SetParam( move_end_sec, angle_speed, max_imapct );
	}

	// 更新
	void Update () 
	{
		// ローカル座標を直接変更
		transform.localPosition  = mDamageCameraMove.Execute( TimeMan.GetDeltaTime( TimeMan.ELevel.GameObjectMotion ) );
	}
}
