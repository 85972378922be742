/*
 * MathUtil collects static helpers for Unity code: tolerance and validity checks, 0–1 easing
 * curves, clamping and wrapping, random picks, line and plane geometry, and a quadratic solver. It
 * also holds nested classes. RateChanger advances a time toward a maximum on each tick and maps
 * that progress onto a start–end range. FunctionCurveHasParam stores cubic segments built from
 * Hermite or Catmull-Rom basis matrices and finds the segment for a frame by binary search; it can
 * take its frame from a RateChanger. FunctionCurveVector3 runs three of these curves side by side,
 * one per axis. ParabolaFunc fits a quadratic through given heights using SolveParaBola. Every
 * random helper draws from GetRandF, which keeps values below 1 so scaled integer picks stay below
 * their range.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MathUtil
{
	/// <summary>
	/// Serves as a length tolerance in some places and as a squared-length tolerance in others
	/// (GetDir and GetHomingRotation compare sqrMagnitude against it).
	/// </summary>
	public const float	cEPS = 0.0001f;	// 誤差定数

	// Update使用想定
	// prev_time以前から、sec秒経過しているか？
	public static bool IsOverCurrentSec( DateTime prev_time, float sec )
	{
		// Uses wall-clock DateTime.Now, not game time, so time scaling and pauses do not affect
		// it. It returns true once the elapsed time equals or exceeds sec.
		TimeSpan span = TimeSpan.FromSeconds( sec );
		TimeSpan deltatime = DateTime.Now - prev_time;
		return deltatime >= span;
	}
	public static void CheckNonZero( Vector3 vec )
	{
		// Any vector shorter than 0.0001 fails the assertion, not only an exact zero.
		D.Assert( vec.magnitude >= cEPS, "Vector is zero" );
	}
	public static bool IsEqualF( float a, float b, float eps=MathUtil.cEPS )
	{
		// The comparison is strict. For example, 0.5 and 0.50005 differ by 0.00005 and count as
		// equal.
		return Mathf.Abs( a - b ) < eps;
	}
	public static void CheckValid( float num )
	{
		// Values at or beyond float.MaxValue or float.MinValue are flagged, and infinities fall
		// into this case. It only logs, so the caller carries on with the bad value.
		if(	float.IsNaN( num ) || float.MaxValue <= num || float.MinValue >= num )
		{
			Debug.LogError( "num:" + num + "Invalid" );
		}
	}
	public static void CheckValid( Vector3 vec3 )
	{
		// Each component is checked on its own, so several bad components log several times.
		CheckValid( vec3.x );
		CheckValid( vec3.y );
		CheckValid( vec3.z );
	}
	public static void CheckValid( Vector2 vec2 )
	{
		CheckValid( vec2.x );
		CheckValid( vec2.y );
	}
	public static void CheckValid( Quaternion qt )
	{
		CheckValid( qt.x );
		CheckValid( qt.y );
		CheckValid( qt.z );
		CheckValid( qt.w );
	}
	public static float Get1IsNormal( float rate )
	{
		// The Get1Is* family maps a 0–1 rate onto 0–1, with 0 mapping to 0 and 1 to 1. This one is
		// linear.
		return rate;
	}
	public static float Get1IsSlowHigh( float rate )
	{
		// Squaring gives a slow start: 0.5 maps to 0.25.
		return rate*rate;
	}
	public static float Get1IsSlowHigh( float rate, float start_rate )
	{
		// Moves rate into [start_rate, 1], squares it, then rescales so 0→0 and 1→1. With
		// start_rate 0.5, a rate of 0.5 becomes 0.75, and (0.5625-0.25)/0.75 ≈ 0.417, which is
		// gentler than the plain square. start_rate must stay below 1 to keep the denominator
		// nonzero.
		rate = rate*(1f-start_rate)+start_rate;
		return (rate*rate-start_rate*start_rate)/(1f-start_rate*start_rate);
	}
	public static float Get1IsHighSlow( float rate )
	{
		// Mirrors the square for a fast start and slow finish: 0.5 maps to 0.75.
		rate = 1f - rate;
		return 1f - rate*rate;
	}
	public static float Get1IsSlowSlow( float rate )
	{
		// Each half reuses one curve on a doubled rate, and the two halves meet at 0.5. For
		// example, 0.25 maps to 0.5*0.25 = 0.125, and 0.75 maps to 0.5+0.5*0.75 = 0.875.
		if( rate < 0.5f )
		{
			return 0.5f*Get1IsSlowHigh( rate*2f );
		}
		else
		{
			rate -= 0.5f;
			return 0.5f + 0.5f*Get1IsHighSlow( rate * 2f );
		}
	}
	public static float GetLerp( float now, float target, float rate, float tick )
	{
		// Closes a fraction rate*tick of the remaining gap on each call. With now 0, target 10,
		// rate 2 and tick 0.1 the result is 2. It approaches the target without reaching it, and
		// overshoots when rate*tick exceeds 1.
		return (target - now) * (rate * tick) + now;
	}
	public static int ClampI( int now, int min, int max)
	{
		// min is tested first, so if min > max a low value gets min and a high value gets max.
		if (now < min)
			return min;
		if (now > max)
			return max;

		return now;
	}
	public static float Clamp( float now, float min=0.0f, float max=1.0f )
	{
		if( now < min )
			return min;
		if( now > max )	
			return max;

		return now;
	}
	public static float GetRound(float now, float round = 360.0f)
	{
		// Floor makes negatives wrap as well, giving a result in [0, round). For example, -30
		// becomes 330 and 370 becomes 10.
		return now - Mathf.Floor(now / round) * round;
	}
	// XZ平面上のランダムな向き
	public static Vector3 GetRandomVectorXZ( float length, float start_angle = 0.0f, float range = 360.0f )
	{
		float rand = GetRandF();
		// The angle is uniform over [start_angle, start_angle+range) degrees, because GetRandF
		// stays below 1.
		float angle = rand * range + start_angle;
		Quaternion rot = Quaternion.AngleAxis( angle, Vector3.up );
		// Rotating +Z about the up axis keeps the result in the XZ plane. A positive 90° angle
		// turns +Z into +X.
		Vector3 vec = Vector3.forward * length;
		return rot * vec;
	}
	public static Vector3 GetRandomVectorXZ( Vector3 forward_dir, float start_angle = 0.0f, float range = 360.0f )
	{
		float rand = GetRandF();
		float angle = rand * range + start_angle;
		Quaternion rot = Quaternion.AngleAxis( angle, Vector3.up );
		// Rotates the given vector as is, so its length and Y component are kept.
		return rot * forward_dir;
	}
	// XY平面上のランダムな向き
	public static Vector3 GetRandomVectorXY( float length, float start_angle = 0.0f, float range = 360.0f )
	{
		float rand = GetRandF();
		float angle = rand * range + start_angle;
		// The XY version starts from +X and rotates about the Z axis instead.
		Quaternion rot = Quaternion.AngleAxis( angle, Vector3.forward );
		Vector3 vec = Vector3.right * length;
		return rot * vec;
	}
	public static Vector3 GetRandomVectorXY( Vector3 forward_dir, float start_angle = 0.0f, float range = 360.0f )
	{
		float rand = GetRandF();
		float angle = rand * range + start_angle;
		Quaternion rot = Quaternion.AngleAxis( angle, Vector3.forward );
		return rot * forward_dir;
	}
	/// <summary>
	/// Time runs from 0 to mMaxTime. Get() returns start + rate*(end-start), and the value reaches
	/// mEnd exactly once time is snapped to mMaxTime.
	/// </summary>
	public class RateChanger
	{
		private float mStart;
		private float mEnd;
		private float mTime;
		private float mMaxTime;

		public RateChanger(){}
		public RateChanger( float start, float end, float time )
		{
			Set( start, end, time );
		}
		public void Set( float start, float end, float time )
		{
			mStart = start;
			mEnd = end;
			mTime = 0.0f;
			mMaxTime = time;
		}
		public void Set( float end, float time )
		{
			// Takes the current interpolated value as the new start and resets time to 0, so
			// retargeting mid-run continues without a jump.
			Set( Get(), end, time );
		}
		public void Set( float end )
		{
			// Keeps the previous duration.
			Set( Get(), end, mMaxTime );
		}
		public void SetAndMoveSpeed( float end, float move_speed )
		{
			// The duration comes from distance / speed. A current value of 2, end 10 and speed 4
			// give 2 seconds.
			float length = Mathf.Abs( end - Get() );	// 長さ
			
			float max_time = 0.0f;
			// A speed at or below cEPS leaves the duration at 0, which makes IsEnd true at once,
			// so Get returns end immediately.
			if( move_speed > cEPS )
			{
				max_time = length / move_speed;
			}

			Set( Get(), end, max_time );
		}
		public void SetAndMoveSpeed( float start, float end, float move_distance, float sec )
		{
			// The speed is move_distance/sec. start 0, end 6, distance 3 and sec 1 give a speed of
			// 3 and a duration of 2. If sec is at or below cEPS, nothing changes.
			if( sec > cEPS )
			{
				float length = Mathf.Abs( end - start );	// 長さ
				Set( start, end,  length / (move_distance / sec) );
			}
		}
		//===========================================================================
		public float	GetStart()			{ return mStart; }
		public float	GetEnd()			{ return mEnd; }
		public float	GetTime()			{ return mTime; }
		public float	GetMaxTime()		{ return mMaxTime; }
		// 設定
		public void		SetStart( float num )			{ mStart = num; }
		public void		SetEnd( float num )				{ mEnd = num; }
		public void		SetTime( float num )			{ mTime = num; }
		public void		SetTimeRate( float rate )
		{
			// The rate is clamped to 0–1 and then scaled by the current duration.
			if(rate < 0.0f) rate = 0.0f;else if(rate > 1.0f) rate = 1.0f;
			mTime = rate * GetMaxTime();
		}
		public void		SetMax()						{ mTime = mMaxTime; }
		public void		SetMaxTime( float num )			{ mMaxTime = num; }
		//===========================================================================
		public bool		IsEnd()							{ return mTime == mMaxTime; }
		public bool		IsExec()						{ return !IsEnd(); }
		//===========================================================================
		// 比率 0-1
		public float	GetRate()						{ if( IsEnd() ) return 1.0f; else return (mTime/mMaxTime); }
		// mEnd, mStart 値 現在	
		public float	Get()							{ return GetRate() * (mEnd - mStart) + mStart; }
		/// <summary>
		/// Returns true when the changer was still running at the call, including the call that
		/// reaches the end. With max 1, time 0.9 and tick 0.2, time becomes 1 and the call returns
		/// true; the next call returns false.
		/// </summary>
		public bool		Execute( float tick )
		{
			if( mTime < mMaxTime )
			{
				mTime += tick;
				if( mTime > mMaxTime )
				{
						mTime = mMaxTime;
				}

				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Wraps time in both directions, so negative ticks are allowed. A time equal to mMaxTime
		/// is left as is. mMaxTime must be positive for the loops to finish. It always returns
		/// true.
		/// </summary>
		public bool ExecuteLoop( float tick )
		{
			mTime += tick;
			while( mTime > mMaxTime )
			{
				mTime -= mMaxTime;
			}
			while( mTime < 0.0f )
			{
				mTime += mMaxTime;
			}
			return true;
		}
	}

	/// <summary>
	/// Each basis matrix row, dotted with four control values, gives one cubic coefficient: x for
	/// t³, y for t², z for t and w for the constant. GetData evaluates the result for local t in
	/// 0–1.
	/// </summary>
	public class FunctionCurveBase
	{
		// c0 * x^3 + c1 * x^2 + c2 * x + c3 
		public static Vector4[] sHERMITE = new Vector4[]
		{
			new Vector4(  2.0f,  -2.0f,  1.0f,  1.0f ),
			new Vector4( -3.0f,   3.0f, -2.0f, -1.0f ),
			new Vector4(  0.0f,   0.0f,  1.0f,  0.0f ),
			new Vector4(  1.0f,   0.0f,  0.0f,  0.0f ),
		};
		/// <summary>
		/// Takes (0, p0, p1, p2) and runs from p0 at t=0 to p1 at t=1. The first component is
		/// ignored.
		/// </summary>
		public static Vector4[] sCATMUL_ROM_START = new Vector4[]
		{
			new Vector4(  0.0f, 0.0f, 0.0f, 0.0f ),
			new Vector4( 0.0f, 0.5f,  -1.0f, 0.5f ),
			new Vector4( 0.0f, -1.5f,  2.0f, -0.5f ),
			new Vector4( 0.0f, 1.0f,  0.0f, 0.0f ),
		};
		/// <summary>
		/// Takes (p[i-1], p[i], p[i+1], p[i+2]) and runs from p[i] to p[i+1].
		/// </summary>
		public static Vector4[] sCATMUL_ROM = new Vector4[]
		{
			new Vector4( -0.5f,  1.5f, -1.5f, 0.5f ),
			new Vector4(  1.0f, -2.5f,  2.0f, -0.5f ),
			new Vector4( -0.5f,  0.0f,  0.5f, 0.0f ),
			new Vector4(  0.0f,  1.0f,  0.0f, 0.0f ),
		};
		/// <summary>
		/// Takes (p[n-3], p[n-2], p[n-1], 0) and runs from p[n-2] to p[n-1]. Its t³ row is zero, so
		/// this segment is quadratic.
		/// </summary>
		public static Vector4[] sCATMUL_ROM_END = new Vector4[]
		{
			new Vector4(  0.0f, 0.0f, 0.0f, 0.0f ),
			new Vector4(  0.5f, -1.0f, 0.5f, 0.0f ),
			new Vector4( -0.5f,  0.0f, 0.5f, 0.0f ),
			new Vector4(  0.0f,  1.0f,  0.0f, 0.0f ),
		};

		public static Vector4 CreateParam( Vector4[] base_func, Vector4 param )
		{
			return new Vector4( 
				Vector4.Dot( base_func[0], param ),
				Vector4.Dot( base_func[1], param ),
				Vector4.Dot( base_func[2], param ),
				Vector4.Dot( base_func[3], param )
				);
		}

		public static float GetData( float t, Vector4 param )
		{
			float t2 = t*t;
			float t3 = t2*t;
			return param.x * t3 + param.y * t2 + param.z * t + param.w;
		}

	}

	public class FunctionCurveHasParam : FunctionCurveBase
	{
		/// <summary>
		/// Holds one segment [key, nextKey]. CompareTo reports overlapping intervals as equal,
		/// which lets BinarySearch with a zero-width probe find the segment that contains a frame.
		/// A frame exactly on a shared boundary may match either neighbour.
		/// </summary>
		public class Param : IComparable
		{
			public float key;
			public float nextKey;
			public Vector4 param;

			public Param( float k, float next_key, Vector4 v ){ key = k; nextKey = next_key; param = v; }
			public float GetFromRate( float rate )
			{
				return MathUtil.FunctionCurveBase.GetData( rate, param );
			}
			public float Get( float key_frame )
			{
				// Converts the frame to local t. With key 1, nextKey 3 and frame 2, t is 0.5. key
				// and nextKey must differ.
				return MathUtil.FunctionCurveBase.GetData( (key_frame - key) / (nextKey - key), param );
			}
			public int CompareTo(object obj)
			{
				if( obj == null ) throw new System.ArgumentNullException();
				if( obj == null ) throw new System.ArgumentException();

				Param check = obj as Param;
				if( key  > check.nextKey  ) return 1;
				if( nextKey < check.key ) return -1;
				return 0;
			}
		}
		/// <summary>
		/// One probe is shared by all instances and calls; Get overwrites its keys on each lookup.
		/// </summary>
		static private Param sParamData = new Param( 0.0f, 0.0f, Vector4.zero );
		
		private List<Param> mParamList;
		private float mStartFrame;
		private float mEndFrame;

		private RateChanger mRateChanger;

		public FunctionCurveHasParam()
		{
			mParamList = new List<Param>();
			// The extreme start values make the first added key replace both bounds.
			mStartFrame = float.MaxValue;
			mEndFrame = float.MinValue;
		}
		public FunctionCurveHasParam( RateChanger rate )
		{
			mParamList = new List<Param>();
			mStartFrame = float.MaxValue;
			mEndFrame = float.MinValue;

			SetRateChanger( rate );
		}
		public string toString()
		{
			string tmp = "";
			for( int i=0;i<mParamList.Count;i++ )
			{
				tmp += "["+i+"/"+mParamList.Count+"]" + mParamList[i].key + "->" + mParamList[i].nextKey + ":" + mParamList[i].param + "\n";
			}
			return tmp;
		}
		public void SetRateChanger( RateChanger rate_changer )
		{
			mRateChanger = rate_changer;
		}
		public RateChanger GetRateChanger()
		{
			return mRateChanger;
		}
		public void ExecuteRateChanger( float tick )
		{
			// A RateChanger must be set first; the parameterless constructor leaves it null.
			mRateChanger.Execute( tick );
		}
		public bool IsExec()
		{
			return mRateChanger.IsExec();
		}
		
		public float GetEndFrame()
		{
			return mEndFrame;
		}
		public float GetStartFrame()
		{
			return mStartFrame;
		}
		public float GetFrameSize()
		{
			return mEndFrame - mStartFrame;
		}
			
		
		public float Get( float frame )
		{	// frame毎にある値は返す
			// BinarySearch needs segments appended in ascending, non-overlapping key order. Keys
			// {0, 0.5, 1, 3} with frame 2 land in [1,3] at t 0.5.
			sParamData.key = frame;
			sParamData.nextKey = frame;
			int param_index = mParamList.BinarySearch( sParamData );
			if( param_index < 0 )
			{
				// Frames outside the range clamp to the first segment at t 0 or the last at t 1. A
				// miss inside the range, such as a gap between Hermite segments, falls through to
				// the assert.
				if( frame < mStartFrame ) return mParamList[0].GetFromRate( 0.0f );
				if( frame > mEndFrame ) return mParamList[mParamList.Count - 1].GetFromRate( 1.0f );
				
			}
			D.Assert( param_index >= 0 && param_index < mParamList.Count, "Out of range :" + frame );
			return mParamList[param_index].Get( frame );
		}
		public float Get( RateChanger rate )
		{
			// The changer's interpolated value is used as the frame, so its start and end are
			// frame numbers.
			return Get( rate.Get() );
		}
		public float Get()
		{
			return Get( mRateChanger );
		}
	
		// key_frame = {0.0f, 0.5f, 1.0, 3.0f }
		// param_list = { 1.4f, 2.4f, -3.1f, 2.3f }
		// 並びに注意
		public void SetupCatmulRom( float[] key_frame, float[] param_list )
		{
			// At least four keys are needed. The setup yields Length-1 segments, appended to any
			// already present. param_list must be at least as long as key_frame.
			if( key_frame.Length <= 3 )
			{
				D.Log("CatmulRom Error");
				throw new ArgumentException();
			}

			// 開始
			Vector4 start_param = new Vector4(  0.0f, param_list[0], param_list[1], param_list[2] );
			// For keys {0, 0.5, 1, 3} this gives [0, 0.5]; the loop adds [0.5, 1] and the end step
			// adds [1, 3].
			mParamList.Add( new Param( key_frame[0], key_frame[1], CreateParam( sCATMUL_ROM_START, start_param ) ) );
			
			// 途中
			for( int i=1;i<key_frame.Length-2;i++ )
			{
				Vector4 param = new Vector4( param_list[i-1], param_list[i], param_list[i+1], param_list[i+2] );
				mParamList.Add( new Param( key_frame[i], key_frame[i+1], CreateParam( sCATMUL_ROM, param ) ) );
			}

			// 終了
			int end_num = key_frame.Length;
			Vector4 end_param = new Vector4(  param_list[end_num-3], param_list[end_num-2], param_list[end_num-1], 0.0f );
			mParamList.Add( new Param( key_frame[end_num-2], key_frame[end_num-1], CreateParam( sCATMUL_ROM_END, end_param ) ) );

			// 開始・終了フレーム決定
			for( int i=0;i<key_frame.Length;i++ )
			{
				// Every key is scanned, so the bounds are right whatever the order, but lookups
				// still need ascending keys.
				if( key_frame[i] < mStartFrame ) mStartFrame = key_frame[i];
				if( key_frame[i] > mEndFrame ) mEndFrame = key_frame[i];
			}
		}

		
		public void AddHermite( float key_frame, float next_key_frame, float p0, float v0, float p1, float v1 )
		{
			// The order (p0, p1, v0, v1) matches the Hermite rows. v0 and v1 are slopes per unit
			// of local t, not per frame.
			Vector4 hermite = new Vector4( p0, p1, v0, v1 );
			mParamList.Add( new Param( key_frame, next_key_frame, CreateParam( sHERMITE, hermite ) ) );
			if( key_frame < mStartFrame ) mStartFrame = key_frame;
			if( next_key_frame > mEndFrame ) mEndFrame = next_key_frame;
		}
	}

	public class FunctionCurveVector3
	{
		private FunctionCurveHasParam mPosX;
		private FunctionCurveHasParam mPosY;
		private FunctionCurveHasParam mPosZ;

		public FunctionCurveVector3()
		{
			mPosX = new FunctionCurveHasParam();
			mPosY = new FunctionCurveHasParam();
			mPosZ = new FunctionCurveHasParam();
		}
		public void SetupCatmulRom( float[] key_frame, Vector3[] param_list )
		{
			// Splits the points into per-axis arrays that share the same keys.
			float[] x_list = new float[param_list.Length];
			float[] y_list = new float[param_list.Length];
			float[] z_list = new float[param_list.Length];
			for( int i=0;i<param_list.Length;i++ )
			{
				x_list[i] = param_list[i].x;
				y_list[i] = param_list[i].y;
				z_list[i] = param_list[i].z;
			}
			mPosX.SetupCatmulRom( key_frame, x_list );
			mPosY.SetupCatmulRom( key_frame, y_list );
			mPosZ.SetupCatmulRom( key_frame, z_list );
		}
		public void SetupCatmulRom( Vector3[] param_list )
		{
			float[] x_list = new float[param_list.Length];
			float[] y_list = new float[param_list.Length];
			float[] z_list = new float[param_list.Length];
			float[] key_frame = new float[param_list.Length];
			for( int i=0;i<param_list.Length;i++ )
			{
				// Spaces keys evenly over 0–1: five points give 0, 0.25, 0.5, 0.75, 1.
				key_frame[i] = i/(float)(param_list.Length-1);
				x_list[i] = param_list[i].x;
				y_list[i] = param_list[i].y;
				z_list[i] = param_list[i].z;
			}
			mPosX.SetupCatmulRom( key_frame, x_list );
			mPosY.SetupCatmulRom( key_frame, y_list );
			mPosZ.SetupCatmulRom( key_frame, z_list );
		}
		public void SetupCatmulRom( List<Vector3> param_list )
		{
			float[] x_list = new float[param_list.Count];
			float[] y_list = new float[param_list.Count];
			float[] z_list = new float[param_list.Count];
			float[] key_frame = new float[param_list.Count];
			for( int i=0;i<param_list.Count;i++ )
			{
				key_frame[i] = i/(float)(param_list.Count-1);
				x_list[i] = param_list[i].x;
				y_list[i] = param_list[i].y;
				z_list[i] = param_list[i].z;
			}
			mPosX.SetupCatmulRom( key_frame, x_list );
			mPosY.SetupCatmulRom( key_frame, y_list );
			mPosZ.SetupCatmulRom( key_frame, z_list );
		}

		public void AddHermite( float key_frame, float next_key_frame, Vector3 p0, Vector3 v0, Vector3 p1, Vector3 v1 )
		{
			mPosX.AddHermite( key_frame, next_key_frame, p0.x, v0.x, p1.x, v1.x ); 
			mPosY.AddHermite( key_frame, next_key_frame, p0.y, v0.y, p1.y, v1.y ); 
			mPosZ.AddHermite( key_frame, next_key_frame, p0.z, v0.z, p1.z, v1.z ); 
		}

		public Vector3 Get( float frame )
		{
			// Each axis does its own segment lookup.
			return new Vector3( mPosX.Get( frame ), mPosY.Get( frame ), mPosZ.Get( frame ) );
		}
		public float GetStartFrame()
		{
			// The X curve's range stands for all three, since each setup method passes the same
			// keys to every axis.
			return mPosX.GetStartFrame();
		}
		public float GetEndFrame()
		{
			return mPosX.GetEndFrame();
		}

		public Vector3 GetDir( float frame, float half_delta_frame=0.001f )
		{
			// Takes a central difference over 2*half_delta_frame, sliding the window back inside
			// the range near either end.
			float from_frame = frame - half_delta_frame;
			float to_frame = frame + half_delta_frame;
			
			if( to_frame > GetEndFrame() )
			{	// 終わりを超えていたら、戻す
				from_frame = GetEndFrame() - 2.0f * half_delta_frame;
				to_frame = GetEndFrame();
			}
			if( from_frame < GetStartFrame() )
			{	// 開始を超えていたら、戻す
				from_frame = GetStartFrame();
				to_frame = from_frame + 2.0f * half_delta_frame;
			}

			Vector3 from_pos = this.Get( from_frame );
			Vector3 to_pos = this.Get( to_frame );
			
			Vector3 dir = to_pos - from_pos;
			// Dividing by half rather than the full window makes the tested length about twice the
			// slope. A displacement of 0.0002 with half 0.001 gives length 0.2, well above the
			// cEPS threshold.
			dir *= 1.0f / half_delta_frame;
		
			if( dir.sqrMagnitude < cEPS )
				return Vector3.forward;
			
			return dir.normalized;
		}

		public string toString()
		{
			return "X:" + mPosX.toString() + "Y" + mPosY.toString() + "Z" + mPosZ.toString();
		}

	}

	public class ParabolaFunc
	{
		/// <summary>
		/// Holds a, b and c of y(t) = a·t² + b·t + c in that order. mTimeRate scales t before
		/// evaluation.
		/// </summary>
		private float[] mParam;

		private float	mTimeRate;
		public ParabolaFunc()
		{
			mTimeRate = 1.0f;
			// ax^2 + bx + c
			mParam = new float[3];
			for( int i=0;i<mParam.Length;i++ )
			{
				mParam[i] = 0.0f;
			}
		}

		public void SetupFixGravity( float y0, float y,  float t, float g )
		{
			mParam[0] = g;
			mParam[2] = y0;
				
			// Solves g·t² + b·t + y0 = y for b, with g used directly as the t² coefficient. y0 0,
			// y 0, t 2 and g -5 give b 10 and a peak of 5 at t 1. t must be nonzero.
			mParam[1] = (y - y0) / t - g * t;
			mTimeRate = 1.0f;
		}

		// y0, y は高さ
		// y_maxに必ず到達するように、
		public void SetupMaxHeight( float y0, float y, float y_max )
		{
			mTimeRate = 1.0f;
			// y0からみた
			float height_max = y_max - y0;
			float height = y - y0;
			mParam[2] = y0;
			
			// When target and peak lie on the same side of y0 but the target is farther out, the
			// peak is moved: upward to just past the target, downward to 0. This keeps the
			// discriminant 16·h·(h-height) of the solve below non-negative.
			if( height_max * height > 0.0f )
			{	// 逆なら 無視
				if( Mathf.Abs( height_max ) < Mathf.Abs( height ) )
				{	// 高さが最大の高さよりも大きい場合は最大のちょっと外側
					if( 0.0f < height )
					{
						height_max = height * 1.0001f;
					}
					else
					{
						height_max = 0.0f;
					}
				}
			}

			// A near-zero peak gives y0 + height·t², which reaches y at t 1.
			if( Mathf.Abs( height_max ) < cEPS )
			{	// 0.0fであること
				mParam[1] = 0.0f;
				mParam[0] = height;
			}
			else
			{
				// ax^2 + bx + c 
				// t = [0,1]の行ったきかえり

				// y = a(x-0.5)^2+y_max
				// a = -4 y_max  
				// b = 4 y_max
				// c = y_max - a*0.25  -> c = -a + y_max
				// y_max * 4 =  a *t^2 - b*t + c
				// 4 * y_max * t =  a *t^2 - b*t + c
				// a * t^2 - b*t + c - a *t = 0;

				// (1) a * t^2 - b*t + c - a *t = 0;
				float[] result = MathUtil.SolveParaBola( 1.0f, - 4.0f * height_max, 4.0f * height_max * height );
				if( result == null )
				{
					D.Log("Error!y0:"+y0+"y:"+y+"y_max:"+y_max);
				}

				float[] time_list = new float[2];
				// Each root b, with a = -b²/(4·height_max), puts the vertex value at y_max and
				// y(1) at y. With y0 0, y 0 and y_max 2, the roots are 0 and 8; 8/0 is infinite
				// and 8/8 is 1, so b 8 is kept and a is -8, giving a peak of 2 at t 0.5.
				time_list[0] = 4.0f * height_max / result[0];
				time_list[1] = 4.0f * height_max / result[1];
				if( Mathf.Abs(time_list[0]-0.5f) < Mathf.Abs(time_list[1]-0.5f))
				{	// tが0.5に近いほうを選ぶ
					mParam[1] = result[0];
				}
				else
				{
					mParam[1] = result[1];
				}

				// a
				mParam[0] = - mParam[1] * mParam[1] / (4.0f * height_max);
			}
			// These checks only log, so a bad parameter stays in use.
			MathUtil.CheckValid( mParam[0] );
			MathUtil.CheckValid( mParam[1] );
			MathUtil.CheckValid( mParam[2] );
		}
		public float Get( float t )
		{
			t *= mTimeRate;
			// Horner form of a·t² + b·t + c.
			return ( mParam[0] * t + mParam[1] ) * t + mParam[2];
		}
	}

	// 線形部分の除去
	public static float GetLineT( Vector3 line_dir, Vector3 line_pos, Vector3 point )
	{
		float line_dir_len_pow2 = line_dir.sqrMagnitude;
				
		// Returns the parameter of the point's projection onto pos + t·dir, in units of dir's
		// length. For example, dir (2,0,0), pos 0 and point (3,5,0) give 6/4 = 1.5. dir must be
		// nonzero.
		return (Vector3.Dot( point, line_dir ) - Vector3.Dot( line_pos, line_dir ))/ line_dir_len_pow2;
	}
	// [0] x [1] y [2] z
	public static double GetDot( double[] d_vec1, double[] d_vec2 )
	{
		// Reads only the first three elements.
		return d_vec1[0]*d_vec2[0] + d_vec1[1]*d_vec2[1] + d_vec1[2]*d_vec2[2];
	}


	public static Vector3 GetPlanePosition( Vector3 line_dir, Vector3 line_pos, Vector3 plane_n, float plane_d )
	{
		double[] dir = {line_dir.x,line_dir.y,line_dir.z};
		double[] pos = {line_pos.x,line_pos.y,line_pos.z};
		// ダブル(念のため)
		double[] n = {plane_n.x,plane_n.y,plane_n.z};

		// x = sd + pos
		//
		// n・x = plane_d
		// n・(sd+pos) = plane_d
		// n・(sd+pos) = plane_d
		// sn・d + n・pos = plane_d
		// s = (plane_d - n・pos) / n・d
		// sn・d = plane_d - n・pos
		double s = (plane_d - GetDot( n, pos ))/GetDot( n, dir );

		return new Vector3( (float)(dir[0]*s + pos[0]),
			(float)(dir[1]*s + pos[1]),
			(float)(dir[2]*s + pos[2]) );
	}


	public static float GetLineT2D( Vector2 line_dir, Vector2 line_pos, Vector2 point )
	{
		float line_dir_len_pow2 = line_dir.sqrMagnitude;
				
		return (Vector2.Dot( point, line_dir ) - Vector2.Dot( line_pos, line_dir ))/ line_dir_len_pow2;
	}
	public static float GetCross2D( Vector2 d0, Vector2 d1 )
	{
		// This is the z of the 3D cross product. (1,0) with (0,1) gives 1, positive when d1 turns
		// counter-clockwise from d0.
		return d0.x*d1.y - d0.y*d1.x;
	}
	public static int GetRankNum( int number )
	{
		// Counts decimal digits: 0 gives 1 and 12345 gives 5. Negative input skips the loop and
		// gives 0.
		if( number == 0 ) return 1;
		int num = 0;
		while( number > 0 )
		{
			number /= 10;
			num ++;
		}
		return num;
	}
	public static int[] ShuffleIdArray (int[] input)
	{
		// Works on a copy, so the caller's array is unchanged.
		int[] temp = new int[input.Length];
		for (int i = 0; i < input.Length; ++i)
		{
			temp[i] = input[i];
		}
		
		for (int i = 0; i < input.Length - 1; i++)
		{
			int remaining = input.Length - i;
			// A Fisher-Yates swap that draws from [i, Length). The % guards the case where
			// Random.value equals 1.
			int newIdx = i + (int)(UnityEngine.Random.value * remaining) % remaining;
			int val = temp[i];
			temp[i] = temp[newIdx];
			temp[newIdx] = val;
		}
		return temp;
	}
	public static int[] CreateShuffleIdArray( int num )
	{
		int[] array = new int[num];
		for (int i = 0; i < num; ++i)
		{
			array[i] = i;
		}
		// Each pass shuffles a fresh copy of the previous result.
		array = MathUtil.ShuffleIdArray(array);
		array = MathUtil.ShuffleIdArray(array);
		array = MathUtil.ShuffleIdArray(array);
		return array;
	}
	public static float GetParaBolaDetermine( float a, float b, float c )
	{
		return b*b-4.0f*a*c;
	}
	/// <summary>
	/// Roots come back in ascending order, even when a is negative. A double root is returned
	/// twice, and a negative discriminant gives null. a must be nonzero.
	/// </summary>
	public static float[]  SolveParaBola( float a, float b, float c )
	{
		float determine = GetParaBolaDetermine(a,b,c);
		if( determine > 0.0f )
		{
			float[] result = new float[2];
			float root_d = Mathf.Sqrt( determine );
			float denominator = 2.0f * a;
			result[0] = ( -b + root_d )/denominator;
			result[1] = ( -b - root_d )/denominator;
			if( result[0] > result[1] )
			{
				float wk = result[0];
				result[0] = result[1];
				result[1] = wk;
			}
			return result;
		}
		else if( determine == 0.0f )
		{
			float[] result = new float[2];
			result[0] = -b/(2.0f*a);
			result[1] = result[0];
			return result;
		}

		return null;
	}
	public static float GetAngleLimitFromDeltaMoveAndRadius( float delta_move, float radius )
	{
		if( radius < cEPS )radius = cEPS;
		// Converts arc length to degrees. A move of 0.5 on radius 1 gives about 28.6°. The radius
		// is floored at cEPS.
		return delta_move/radius * Mathf.Rad2Deg;
	}
	public static Quaternion GetHomingRotation(Vector3 target_dir, Quaternion rotation, float angle_limit, Vector3 upVector = default(Vector3))
	{
		// A near-zero target direction returns the rotation unchanged.
		if (target_dir.sqrMagnitude > cEPS)
		{
			Vector3 upDir = upVector;
			Quaternion targetRotation = Quaternion.identity;

			//上方向がlookdirと異常に近いときはキャラクターの向いている前方向を使用する
			if (Vector3.Cross(target_dir, upVector).sqrMagnitude < cEPS)
			{
				upDir = rotation * Vector3.up;
				if (Vector3.Cross(upDir, target_dir).sqrMagnitude < cEPS)
				{
					upDir = rotation * Vector3.right;
				}
				targetRotation.SetLookRotation(target_dir, upDir);
			}
			else
			{
				targetRotation.SetLookRotation(target_dir, upDir);
			}

			// Turns by at most angle_limit degrees per call.
			rotation = Quaternion.RotateTowards(rotation, targetRotation, angle_limit);
		}
		return rotation;
	}

	// 0-1
	public static float GetRandF()
	{
		// Random.value can be exactly 1. Capping at 0.9999 keeps scaled integer picks such as
		// (int)(r*6) within 0–5.
		return Clamp( UnityEngine.Random.value, 0, 0.9999f );
	}
	// 指定同士のランダム
	// bottom + [0,range]
	public static float GetRandFRange( float bottom, float range )
	{
		return GetRandF() * range + bottom;
	}
	public static int GetRandIRange( int bottom, int range )
	{
		// For a positive range the result lies in [bottom, bottom+range-1].
		return (int)(GetRandF() * range) + bottom;
	}
	public static int GetRandI( int range )
	{
		return (int)(GetRandF() * range);
	}

	public static float GetRandFMinMax( float min, float max )
	{
		return GetRandFRange( min, max-min );
	}

	public delegate float ProbParamFunc( float randf );
	public static float GetRandFRange( ProbParamFunc func, float bottom, float range )
	{
		// func reshapes the 0–1 draw before scaling. Passing Get1IsSlowHigh, for example, favours
		// values near bottom.
		return func( GetRandF() ) * range + bottom;
	}
	public static float GetRandFMinMax( ProbParamFunc func, float min, float max )
	{
		return GetRandFRange( func, min, max-min );
	}
	public static int GetRandIMinMax( int min, int max )
	{
		// min is inclusive and max exclusive: 3 and 6 give 3–5. An empty or reversed range returns
		// min.
		int range = max-min;
		if( range <= 0 ) return min;
		return GetRand( range ) + min;
	}
	// 中心 warwari :half
	public static float GetRandFHalf( float center, float half )
	{
		// r 0 gives center+half and r near 1 gives nearly center-half.
		return (1.0f - GetRandF()*2.0f) * half + center;
	}
	// 開始位置(0)
	public static int GetRand( int size )
	{
		// Gives an index in 0 to size-1.
		return (int)(GetRandF() * size) % size; 
	}
	// id_aにid_bが入らないように、
	public static int GetRandChoiceId( int length, int skip_id = -1 )
	{
		// Draws are repeated until the result differs from skip_id.
		int id = GetRand( length );
		// The skipped id is drawn again; length 1 with skip 0 still returns 0.
		while( id == skip_id && length > 1 ) id = GetRand( length );
		return id;
	}
	// id_aにid_bが入らないように、
	public static T GetRandChoice<T>( T[] array, int skip_id = -1 )
	{
		// The array must be non-empty.
		int id = GetRandChoiceId( array.Length, skip_id );
		return array[id];
	}

}
