/*
 * Shows the player's gold as a counter spread over six instances, in a panel that opens and closes
 * through a small state machine. State values double as fiber exec ids: SetVisible starts ExecOpen
 * or ExecClose according to the current state, and each plays its movie and then switches to
 * Visible or UnVisible. While the panel opens, closes or stays visible, the counter is refreshed
 * from saved gold unless auto-set is off. SetForceGoldNum and AddForceGoldNum turn auto-set off so
 * they can show any value. The counter exists only after the LWF init callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIPartsGold : HasFiber
{
	/// <summary>
	/// Passed as exec ids to SetExec and read back through GetStateId.
	/// </summary>
	enum State
	{
		UnVisible = 0,
		Opening   = 1,
		Visible   = 2,
		Closing   = 3,
	}

	const int cSyncId = 0;

	LWFObjectWrap mLwf;
	UICounter mGoldNum;

	static GameObject sGameObject;
	bool mIsAutoGoldSet = true;

	void Awake()
	{
		mLwf = LWFObjectWrap.AddGUI( "UI/parts_gold/parts_gold", "",
		                             "UI/Font/",
		                             0.0f, 1.0f, 0, null, null, null,
		                             LwfInitCallback
		);
		
		mLwf.SetLayerId( Const.cGUIUpperLayer );
	}

	void OnDestroy()
	{
		LWFObjectWrap.Remove( mLwf );
	}

	/// <summary>
	/// Opening counts as visible and Closing does not.
	/// </summary>
	public static bool IsVisible()
	{
		if ( Instance != null ) 
		{
			switch( (State)Instance.GetStateId() ) 
			{
			case State.UnVisible:
				return false;
				
			case State.Opening:
				return true;
				
			case State.Visible:
				return true;

			case State.Closing:
				return false;
			}
		}

		return false;
	}

	public static void SetAutoGoldSet( bool is_auto_gold_set = true )
	{
		if ( Instance != null ) 
		{
			Instance.mIsAutoGoldSet = is_auto_gold_set;
		}
	}

	/// <summary>
	/// Records the layer for GetNowLayer, and brings the panel forward only when it is not
	/// UnVisible.
	/// </summary>
	public static void SetLayer( int layer_id = Const.cGUIUpperLayer )
	{
		if ( Instance != null && Instance.mLwf != null )
		{
			sLayerId = layer_id;
			Instance.mLwf.SetLayerId( layer_id );

			switch( (State)Instance.GetStateId() )
			{
				case State.Opening:
				case State.Visible:
				case State.Closing:
					Instance.mLwf.ForeFront();
					break;
			}
		}
	}

	/// <summary>
	/// Turning on applies the layer and auto flag even when already visible. UnVisible or Closing
	/// moves to Opening on true, and Opening or Visible moves to Closing on false; other
	/// combinations change nothing.
	/// </summary>
	public static void SetVisible( bool on, bool is_auto_gold_set, int now_layer_id )
	{
		if ( Instance != null ) 
		{
			if ( on )
			{
				ForeFront();
				sLayerId = now_layer_id;
				Instance.mLwf.SetLayerId( now_layer_id );
				Instance.mIsAutoGoldSet = is_auto_gold_set;
			}

			switch( (State)Instance.GetStateId() ) 
			{
				case State.UnVisible:
					if ( on )
					{
						Instance.SetExec( (int)State.Opening, Instance.ExecOpen() );
					}
					break;

				case State.Opening:
					if ( !on )
					{
						Instance.SetExec( (int)State.Closing, Instance.ExecClose() );
					}
					break;

				case State.Visible:
					if ( !on )
					{
						Instance.SetExec( (int)State.Closing, Instance.ExecClose() );
					}
					break;

				case State.Closing:
					if ( on )
					{
						Instance.SetExec( (int)State.Opening, Instance.ExecOpen() );
					}
					break;
			}
		}
	}

	void SyncNum( bool is_force = false )
	{
		// An unforced refresh needs SyncIdManager to report id 0 active. A false auto flag blocks
		// even a forced refresh.
		if ( (is_force || SyncIdManager.IsActive( cSyncId, 3 )) && mIsAutoGoldSet == true )
		{
			mGoldNum.SetNum( PrefsMan.gold );
		}
	}

	IEnumerator ExecUnVisible()
	{
		yield return null;
	}
	
	IEnumerator ExecOpen()
	{
		mLwf.GotoAndPlayMovie( "left_top", "open", false );
		yield return null;

		var wait = UIUtil.WaitPlaying( mLwf, "left_top" );

		while( wait.MoveNext() )
		{
			SyncNum();
			yield return null;
		}

		SetExec( (int)State.Visible, ExecVisible() );
	}
	
	IEnumerator ExecClose()
	{
		mLwf.GotoAndPlayMovie( "left_top", "close", false );
		yield return null;
		
		var wait = UIUtil.WaitPlaying( mLwf, "left_top" );

		while( wait.MoveNext() )
		{
			SyncNum();
			yield return null;
		}
		
		SetExec( (int)State.UnVisible, ExecUnVisible() );
	}
	
	IEnumerator ExecVisible()
	{
		while ( true )
		{
			yield return null;

			SyncNum();
		}
	}

	void Update()
	{
		UpdateFiber();
	}

	public static void ForeFront()
	{
		if ( Instance != null )
		{
			Instance.mLwf.ForeFront();
		}
	}

	/// <summary>
	/// At 10 or more the two-digit plus layout and flash are used. A new counter is built on each
	/// call and not kept.
	/// </summary>
	void StartAddEffect_( int add_num )
	{
		string[] ins_num_2 = new string[]{
			"position_plus_point_2keta_01",
			"position_plus_point_2keta_02"
		};
		string[] ins_num_1 = new string[]{ "position_plus_point_1keta_01" };

		string[] ins = ins_num_1;
		
		if ( add_num >= 10 )
		{
			ins = ins_num_2;
			mLwf.SetVisibleMovie( "ins_eff_flash_1keta", false, false );
			mLwf.SetVisibleMovie( "ins_eff_flash_2keta", true );
			mLwf.GotoAndPlayMovie( "ins_eff_flash_2keta", 0, false );
		}
		else
		{
			mLwf.SetVisibleMovie( "ins_eff_flash_1keta", true );
			mLwf.SetVisibleMovie( "ins_eff_flash_2keta", false, false );
			mLwf.GotoAndPlayMovie( "ins_eff_flash_1keta", 0, false );
		}

		UICounter num = new UICounter( mLwf, ins );
		num.SetNum( add_num );
	}

	public static void StartAddEffect( int add_num )
	{
		if ( Instance != null )
		{
			Instance.StartAddEffect_( add_num );
		}
	}

	public static Vector3 GetIconEndPos()
	{
		if ( Instance != null )
		{
			// Takes the first gold slot's position into screen space, then casts a GUI camera ray
			// onto the z = 0 plane and returns the hit point. With no instance or no hit it
			// asserts and returns zero.
			Vector3 ret = Instance.mLwf.LwfCoordinate2MouseCoordinate( Instance.mLwf.GetPosition( "position_gold_point_01" ) );

			Plane plane = new Plane( -Vector3.forward, Vector3.zero );

			Ray ray = Const.guiCamera.ScreenPointToRay( ret );

			float dist;
			bool is_hit = plane.Raycast( ray, out dist );

			if ( is_hit )
			{
				return ray.GetPoint( dist );
			}
		}

		D.Assert( false, "Cannot Get ScreenPoint" );
		
		return Vector3.zero;
	}

	void LwfInitCallback( int id )
	{
		if ( id == mLwf.LwfId )
		{
			string[] ins = new string[]{
				"position_gold_point_01",
				"position_gold_point_02",
				"position_gold_point_03",
				"position_gold_point_04",
				"position_gold_point_05",
				"position_gold_point_06",
			};
			
			mGoldNum = new UICounter( mLwf, ins );

			// The counter is forced from saved gold, then the panel starts UnVisible with its
			// movie parked at close_end and both flashes hidden.
			SyncNum( true );

			SetExec( (int)State.UnVisible, ExecUnVisible() );

			mLwf.GotoAndPlayMovie( "left_top", "close_end", false );
			mLwf.SetVisibleMovie( "ins_eff_flash_1keta", false, false );
			mLwf.SetVisibleMovie( "ins_eff_flash_2keta", false, false );
		}
	}

	/// <summary>
	/// Both force methods leave auto-set off until SetAutoGoldSet or SetVisible turns it back on.
	/// </summary>
	public static void SetForceGoldNum( int gold_num )
	{
		if ( Instance != null ) 
		{
			Instance.mIsAutoGoldSet = false;
			Instance.mGoldNum.SetNum( gold_num );
		}
	}

	public static void AddForceGoldNum( int gold_num )
	{
		if ( Instance != null ) 
		{
			Instance.mIsAutoGoldSet = false;
			Instance.mGoldNum.SetNum( gold_num + Instance.mGoldNum.GetNum() );
		}
	}

	/// <summary>
	/// Updated only by SetLayer and SetVisible. Being static, it keeps its value after the instance
	/// is destroyed.
	/// </summary>
	static int sLayerId = 9;

	public static int GetNowLayer()
	{
		return sLayerId;
	}

	//////////////

	public static bool IsExec()
	{
		return sGameObject != null;
	}

	public static UIPartsGold Instance
	{
		get
		{
			return sGameObject != null ? sGameObject.GetComponent< UIPartsGold >() : null;
		}
	}

	public static void Create()
	{
		if ( sGameObject == null )
		{
			sGameObject = new GameObject( "UIPartsGold" );
			sGameObject.AddComponent< UIPartsGold >();
		}
	}

	public static void DestroyAll()
	{
		GameObject.Destroy( sGameObject );
	}
}
