/*
 * Splits a hit direction into X, Y and Z and drives one DamageMoveSin per axis, combining their
 * values into a position offset. AddDamage starts the axes, and Execute samples them before
 * advancing them. The last offset is kept once every axis has stopped.
 */
using UnityEngine;

// ダメージによって、sin波を使い、カメラの移動量を計算します。
// 中間くらいに値が向かうようにサイン波を使って求めることが出来ます。
public class DamageMoveSinVector
{
	// XYZのそれぞれの移動に力を加える
	DamageMoveSin[]	mVec;
	Vector3 		mNowDamage	= Vector3.zero;
	float			mMaxImpact	= 1.0f;

	public DamageMoveSinVector()
	{
		mVec		= new DamageMoveSin[3];
		mVec[0]		= new DamageMoveSin();
		mVec[1]		= new DamageMoveSin();
		mVec[2]		= new DamageMoveSin();
	}
	
	// param
	public void SetParam( float move_end_sec, float angle_speed, float max_imapct )
	{
		mMaxImpact	= max_imapct;
		for( int i = 0; i < mVec.Length; ++i )
		{
			mVec[i].SetParam( move_end_sec, angle_speed );
		}
	}

	// ダメージを与える
	public void AddDamage( Vector3 pos )
	{
		// ベクトルの大きさが1になるように修正
		Vector3 nvec	= pos;
		// Example: pos (3, 4, 0) with mMaxImpact 2 becomes (1.2, 1.6, 0). Each axis gets its
		// component as the start speed and the component's size as the maximum, so X and Y start
		// with their sine at 1. Z has a maximum of zero and is not restarted.
		if ( nvec.sqrMagnitude < MathUtil.cEPS ) 
		{
			nvec = Vector3.right;
		}
		nvec.Normalize();
		// 最大の力をかける
		nvec *= mMaxImpact;


		//x y z成分に分けて力を加える
		mVec[0].AddDamage( nvec.x, Mathf.Abs(nvec.x) );
		mVec[1].AddDamage( nvec.y, Mathf.Abs(nvec.y) );
		mVec[2].AddDamage( nvec.z, Mathf.Abs(nvec.z) );
	}
	
	// 現在の値
	public Vector3 Get()
	{
		return mNowDamage;
	}

	// 終了か
	public bool IsEnd()
	{
		for( int i = 0; i < mVec.Length; ++i )
		{
			if( mVec[i].IsExec() )
			{
				return false;
			}
		}
		return true;
	}

	// 実行中か
	public bool IsExec()
	{
		for( int i = 0; i < mVec.Length; ++i )
		{
			if( mVec[i].IsExec() )
			{
				return true;
			}
		}
		return false;	
	}

	// 実行
	public Vector3 Execute( float tick )
	{
		if( !IsEnd() )
		{
			// 始めは高速に、終わりは低速に動くように出来ます。
			mNowDamage.x	= mVec[0].Get();
			mNowDamage.y	= mVec[1].Get();	
			mNowDamage.z	= mVec[2].Get();
			for( int i = 0; i < mVec.Length; ++i )
			{
				mVec[i].Execute( tick );
			}
		}
		return		mNowDamage;
	}
}
