using UnityEngine;

// ダメージによって、sin波を使い、速度変化を計算します。
// 中間くらいに値が向かうようにサイン波を使って求めることが出来ます。
public class DamageMoveSin
{
	float 	mAngle;
	float	mAngleSpeed;
	MathUtil.RateChanger	mAccelDumpSpeed;
	float	mMaxAccel;
	
	public DamageMoveSin()
	{
		// The decay timer starts at its end, so nothing moves until the first AddDamage.
		mAccelDumpSpeed	= new MathUtil.RateChanger( 1.0f,  0.0f, 1.0f );
		SetParam( 0.75f, 0.12f );
	}
	
	// param
	public void SetParam( float move_end_sec, float angle_speed )
	{
		mAngleSpeed	= angle_speed;
		mAccelDumpSpeed.SetTime( move_end_sec );
		mAccelDumpSpeed.SetMaxTime( move_end_sec );
	}

	// ダメージを与える
	public void AddDamage( float start_move_speed, float max_impact )
	{
		// Hits at or below 0.0001 are ignored so the division by max_impact below never divides by
		// zero.
		if( max_impact > MathUtil.cEPS )
		{
			mAccelDumpSpeed.SetTime( 0.0f );

			//最大力を保存しておく
			mMaxAccel	= max_impact;

			// 0～MaxImpact
			// 0～1
			// 0～90度

			// 1 マックスの力より大きければマックスの力として、考える
			if( start_move_speed > max_impact )
			{
				start_move_speed = max_impact;
			}

			// 2 0～1を0～90度
			if( start_move_speed > 0.0f )
			{
				// The speed ratio maps to a phase: positive gives 0 to 90 degrees, and negative
				// gives 180 to 270 degrees so the sine starts out negative.
				mAngle		= start_move_speed / max_impact * Mathf.PI /2.0f;
			}
			else
			{
				mAngle		= -start_move_speed / max_impact * Mathf.PI /2.0f + Mathf.PI;
			}
		}
	}
	
	// 現在の値
	public float Get()
	{
		// Sine amplitude scaled by a falloff curve taken from the decay timer.
		return	MathUtil.Get1IsHighSlow( mAccelDumpSpeed.Get() )
			* Mathf.Sin(mAngle) * mMaxAccel;
	}

	// 更新中か
	public bool IsExec()
	{
		return mAccelDumpSpeed.IsExec();
	}

	public bool IsEnd()
	{
		return mAccelDumpSpeed.IsEnd();
	}

	public float Execute( float tick )
	{
		// The value is taken before stepping, so the first frame returns the state at the moment
		// of the hit.
		float	result = Get();

		// 始めは高速に、終わりは低速に動くように出来ます。
		mAccelDumpSpeed.Execute( tick );
		
		 
		//角度更新
		mAngle	+= mAngleSpeed * tick;
		// Keeps the angle within one turn.
		while( mAngle > 2.0f * Mathf.PI )
		{
			mAngle -= 2.0f * Mathf.PI;
		}

		return	result;
	}
}
