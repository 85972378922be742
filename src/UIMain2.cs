/*
 * Runs an in-game bar of four item buttons, with counters showing how many of each item the player
 * holds, and carries out the chosen item as a coroutine. A button release plays a sound. The later
 * release-play-end event queues one item coroutine in sequence slot 1, but only while that slot is
 * idle. Each item coroutine sleeps the buttons, asks for confirmation in one window, lets the
 * player pick a target in a second window, charges the item from stock or gold, and applies its
 * effect to the field. Static methods reach the one instance through a static GameObject. The
 * counters exist only after the LWF init callback, and Update refreshes them from saved counts
 * every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIMain2 : HasFiber
{
	/// <summary>
	/// Slot shared by all four item coroutines; IsExecItem checks this slot, which keeps a second
	/// item from starting while one runs.
	/// </summary>
	private const int cUseSkillSeq = 1;

	private const string cItemAttack = "ins_btn_item_1";
	private const string cItemHeal = "ins_btn_item_2";
	private const string cItemAddStamina = "ins_btn_item_3";
	private const string cItemRemoveTerrain = "ins_btn_item_4";

	/// <summary>
	/// Indexed by item as StartFlash_ uses them: 0 attack, 1 heal, 2 stamina, 3 terrain removal;
	/// all are hidden in LwfInitCallback.
	/// </summary>
	private static string[] cEffFlash = new string[]{
		"ins_eff_flash_1",
		"ins_eff_flash_2",
		"ins_eff_flash_3",
		"ins_eff_flash_4"
	};

	/// <summary>
	/// While true, ButtonCallback ignores every button event.
	/// </summary>
	public static bool isMask = false;

	LWFObjectWrap mLwf;
	GameEngine.Field mField;

	/// <summary>
	/// Index 0 is the one-digit layout and index 1 the two-digit one; SetNum picks which is shown.
	/// Entries stay null until LwfInitCallback fills them.
	/// </summary>
	UICounter[] mItem1Num = new UICounter[2];
	UICounter[] mItem2Num = new UICounter[2];
	UICounter[] mItem3Num = new UICounter[2];
	UICounter[] mItem4Num = new UICounter[2];

	/// <summary>
	/// When false, SyncItemNum stops overwriting the counters from saved counts, so values set
	/// through SetAttack1Num, AddItem and the like stay on screen.
	/// </summary>
	public static bool isSetAutoNum = true;

	///////////////////////

	public static bool IsExecItem()
	{
		// Reports false when no instance exists.
		return Instance != null ? Instance.IsExecSequence( cUseSkillSeq ) : false;
	}

	IEnumerator ExecUseAttack()
	{
		LWFObjectWrap.PushButtonSleepAllLWF();

		UIMain1.SetVisibleRetire( false );

		UIWindow3.Create( Item.Attack1, PrefsMan.itemAttack1Num );

		while ( UIWindow3.IsRunning() )
		{
			yield return null;
		}

		// Cancel is read before the window starts closing, and the choice is acted on only after
		// the close has finished.
		bool is_cancel = UIWindow3.IsCancel();

		UIWindow3.StartClose();

		while ( UIWindow3.IsExec() ) 
		{
			yield return null;
		}

		// Cancelling here spends nothing; the retire button and the sleeping buttons are restored
		// before leaving.
		if ( is_cancel ) 
		{
			UIMain1.SetVisibleRetire( true );
			
			LWFObjectWrap.PopButtonSleepAllLWF();
			yield break;
		}

		InsertFadeManager.SetFadeOutBlack();
		mField.SetEnemyUp();

		UIWindow2.Create( Item.Attack1 );

		GameEngine.Actor choose_actor = null;

		// Runs until a touch lands on an enemy or the target window is cancelled. The leading
		// yield moves past the frame of the previous press, so one press is not read twice. A
		// press on nothing (id below 0) leaves choose_actor null and waits again.
		while ( choose_actor == null && UIWindow2.IsCancel() == false )
		{
			yield return null;

			while ( InputMan.GetMouseButtonDown( 0 ) == false && 
			        UIWindow2.IsCancel() == false )
			{
				yield return null;
			}

			int id = mField.GetTouchId( InputMan.mousePosition );

			if ( id >= 0 )
			{
				choose_actor = mField.enemy[ id ];
			}
		}

		InsertFadeManager.SetFadeIn();

		UIWindow2.StartClose();

		while ( UIWindow2.IsExec() ) 
		{
			yield return null;
		}

		LWFObjectWrap.PopButtonSleepAllLWF();

		mField.ResetUp();

		if ( choose_actor != null )
		{
			// Stock is used while it is positive; at zero, the item's goldNum from item data is
			// taken from gold instead.
			if ( PrefsMan.itemAttack1Num > 0 )
			{
				PrefsMan.itemAttack1Num--;
				PrefsMan.AddStageItemData( Item.Attack1 );
			}
			else
			{
				PrefsMan.gold -= UIWindow2.GetItemData( Item.Attack1 ).goldNum;
				PrefsMan.AddStageBuyItemData( Item.Attack1 );
			}
			
			var eff = ModelEffect.CreateEffect( "effect/eff03", choose_actor.viewObject.transform.position );
			
			SoundMan.Play( SndId.SE_thunder, false, 0.0f, 0.031f, false );
			
			mField.isMovePlayer = true;
			
			SetVisibleHint( mField.isShowHint );
			
			// Damage comes from DataMan and hp may go below zero: hp 3 minus damage 5 gives -2,
			// which takes the death branch.
			choose_actor.hp -= DataMan.GetI( EId.ItemAttack1Damage , 0);

			if ( choose_actor.hp <= 0 )
			{
				// Death handling runs on Main's sequence list, and this flow waits three frames
				// before syncing the enemy.
				Main.Instance.AddSequence( GameEngine.Field.ExecEnemyDamage( choose_actor ) );

				yield return null;
				yield return null;
				yield return null;
			}
			
			mField.SyncOneEnemy( choose_actor );
			
			// Stepped by hand one frame at a time, so adding enemies finishes inside this item
			// sequence.
			var exec_add_enemy = mField.ExecAddEnemy();
			
			while ( exec_add_enemy.MoveNext() )
			{
				yield return null;
			}
		}
		else
		{
			// No target was chosen, so a fresh ExecUseAttack is queued in the same slot and starts
			// again from the confirmation window; this run still goes on to restore the retire
			// button.
			AddSequence( cUseSkillSeq, ExecUseAttack() );
		}

		UIMain1.SetVisibleRetire( true );

		yield return null;
	}

	/// <summary>
	/// Returns the move_num-th direction letter (zero-based), skipping commas and any other
	/// character, or '\0' if there are too few. Example: "R,U,,L" with move_num 2 counts R to 1 and
	/// U to 0, then returns L. A negative move_num returns the first letter.
	/// </summary>
	static char GetHintChar( string hint, int move_num )
	{
		for ( int a = 0; a < hint.Length; a++ )
		{
			bool is_hit = true;

			switch ( hint[ a ] )
			{
			case ',':
			default:
				is_hit = false;
				break;
				
			case 'R':
			case 'U':
			case 'D':
			case 'L':
				break;
			}
			// ',' 以外
			
			if ( is_hit )
			{
				if ( move_num <= 0 )
				{
					return hint[ a ];
				}
				
				move_num--;
			}
		}
		
		return '\0';
	}

	/// <summary>
	/// Stamina button flow: after confirmation at the field's showHintGold price, it moves the
	/// player along the stored hint path for up to HintStepNum steps.
	/// </summary>
	IEnumerator ExecHint()
	{
		LWFObjectWrap.PushButtonSleepAllLWF();

		UIMain1.SetVisibleRetire( false );

		UIWindow3.Create( Item.AddStamina, PrefsMan.itemAddStaminaNum, mField.showHintGold );

		while ( UIWindow3.IsRunning() )
		{
			yield return null;
		}

		bool is_cancel = UIWindow3.IsCancel();

		UIWindow3.StartClose();

		while ( UIWindow3.IsExec() ) 
		{
			yield return null;
		}

		if ( is_cancel ) 
		{
			LWFObjectWrap.PopButtonSleepAllLWF();
			UIMain1.SetVisibleRetire( true );
			
			yield break;
		}

		if ( PrefsMan.itemAddStaminaNum > 0 )
		{
			PrefsMan.itemAddStaminaNum--;
			PrefsMan.AddStageItemData( Item.AddStamina );
		}
		else
		{
			// The gold price here comes from the field, not from item data.
			PrefsMan.gold -= mField.showHintGold;
			PrefsMan.AddStageBuyItemData( Item.AddStamina );
		}

		SetVisibleHint( false );

		// The tie win rate is zeroed while the automatic moves run and restored by ResetTieWinRate
		// afterwards.
		TieBattleSlot.sTieWinRate = 0.0f;
		
		string hint = mField.hint;
		int index = mField.hintStartIndex;
		int move_num = 0;

		// Step n reads the letter at hintStartIndex + n. With start 4 and HintStepNum 3, it reads
		// letters 4, 5 and 6, and a missing letter ends the walk early.
		while ( move_num < DataMan.GetI( EId.HintStepNum , 0) )
		{
			bool is_end = false;

			char cc = GetHintChar( hint, index + move_num );

			switch ( cc )
			{
			case 'L':
				mField.MovePlayer( -1, 0 );
				break;

			case 'R':
				mField.MovePlayer( 1, 0 );
				break;

			case 'U':
				mField.MovePlayer( 0, -1 );
				break;

			case 'D':
				mField.MovePlayer( 0, 1 );
				break;

			default:
				is_end = true;
				break;
			}
			
			if ( is_end )
			{
				break;
			}
			
			// The move animation is driven by a rate going from 0 to 1 on game delta time, eased
			// through Get1IsSlowSlow.
			MathUtil.RateChanger rate = new MathUtil.RateChanger( 0, 1, 0.15f );
			
			while ( rate.Execute( TimeMan.deltaGameTime ) )
			{
				mField.SyncAnimationRate( MathUtil.Get1IsSlowSlow( rate.Get() ) );
				yield return null;
			}

			SoundMan.Play( SndId.SE_move, false, 0.0f, 0.031f, false );

			if ( mField.IsSoundOnRailEnemy() )
			{
				SoundMan.Play( SndId.SE_rail, false, 0.0f, 0.031f, false );
			}
			
			var exec_sync = mField.Sync();
			
			while ( exec_sync.MoveNext() )
			{
				yield return null;
			}

			var wait = TimeMan.Wait( 0.35f );

			while ( wait.MoveNext() )
			{
				yield return null;
			}

			move_num++;
		}

		// The hint button comes back only if the stage is not won.
		if ( mField.IsWin() == false )
		{
			SetVisibleHint( true );
		}

		TieBattleSlot.ResetTieWinRate();
		
		LWFObjectWrap.PopButtonSleepAllLWF();
		
		UIMain1.SetVisibleRetire( true );
		
		yield return null;
	}

	// cancel が押されたら、アイテムを消費しない.
	IEnumerator ExecUseHeal()
	{
		// Same confirm, select and charge shape as the attack flow, but it targets player actors
		// and restores full hp.
		UIMain1.SetVisibleRetire( false );

		LWFObjectWrap.PushButtonSleepAllLWF();
		
		UIWindow3.Create( Item.Heal1, PrefsMan.itemHeal1Num );

		while ( UIWindow3.IsRunning() )
		{
			yield return null;
		}

		bool is_cancel = UIWindow3.IsCancel();

		UIWindow3.StartClose();

		while ( UIWindow3.IsExec() ) 
		{
			yield return null;
		}

		if ( is_cancel ) 
		{
			LWFObjectWrap.PopButtonSleepAllLWF();
			UIMain1.SetVisibleRetire( true );

			yield break;
		}

		InsertFadeManager.SetFadeOutBlack();
		mField.SetPlayerUp();
		
		UIWindow2.Create( Item.Heal1 );
		
		GameEngine.Actor choose_actor = null;
		
		while ( choose_actor == null && UIWindow2.IsCancel() == false )
		{
			yield return null;
			
			while ( InputMan.GetMouseButtonDown( 0 ) == false && 
			        UIWindow2.IsCancel() == false ) 
			{
				yield return null;
			}

			int id = mField.GetTouchId( InputMan.mousePosition );

			if ( id >= 0 )
			{
				choose_actor = mField.player[ id ];
			}
		}
		
		InsertFadeManager.SetFadeIn();

		UIWindow2.StartClose();

		while ( UIWindow2.IsExec() ) 
		{
			yield return null;
		}

		LWFObjectWrap.PopButtonSleepAllLWF();
		
		mField.ResetUp();

		if ( choose_actor != null )
		{
			if ( PrefsMan.itemHeal1Num > 0 )
			{
				PrefsMan.itemHeal1Num--;
				PrefsMan.AddStageItemData( Item.Heal1 );
			}
			else
			{
				PrefsMan.gold -= UIWindow2.GetItemData( Item.Heal1 ).goldNum;
				PrefsMan.AddStageBuyItemData( Item.Heal1 );
			}

			mField.isMovePlayer = true;
			
			SetVisibleHint( mField.isShowHint );

			// Effect and sound are skipped when the actor has no view object; the heal still
			// applies.
			if ( choose_actor.viewObject != null )
			{
				ModelEffect.CreateEffect( "effect/eff01", choose_actor.viewObject.transform.position );
				SoundMan.Play( SndId.SE_heal, false, 0.0f, 0.031f, false );
			}
			
			var wait = TimeMan.Wait( 0.25f );
			
			while ( wait.MoveNext() )
			{
				yield return null;
			}
			
			// Full heal regardless of current hp, so 2 of 10 becomes 10.
			choose_actor.hp = choose_actor.maxHp;

			mField.SyncOnePlayer( choose_actor );
		}
		else 
		{
			AddSequence( cUseSkillSeq, ExecUseHeal() );
		}

		UIMain1.SetVisibleRetire( true );

		yield return null;
	}

	/// <summary>
	/// Goes into confirmation only when the field reports removable terrain; otherwise it shows a
	/// dialog and charges nothing.
	/// </summary>
	IEnumerator ExecUseRemoveTerrain()
	{
		UIMain1.SetVisibleRetire( false );

		LWFObjectWrap.PushButtonSleepAllLWF();

		if ( mField.HasRemovableTerrain() )
		{
			UIWindow3.Create( Item.RemoveTerrain1, PrefsMan.itemRemoveTerrain1Num );
			
			while ( UIWindow3.IsRunning() )
			{
				yield return null;
			}
			
			bool is_cancel = UIWindow3.IsCancel();

			UIWindow3.StartClose();

			while ( UIWindow3.IsExec() ) 
			{
				yield return null;
			}
			
			if ( is_cancel ) 
			{
				LWFObjectWrap.PopButtonSleepAllLWF();

				UIMain1.SetVisibleRetire( true );
				
				yield break;
			}

			InsertFadeManager.SetFadeOutBlack();
			mField.SetObjectUp();
			
			UIWindow2.Create( Item.RemoveTerrain1 );
			
			int id = -1;
			
			FieldObject field_id = FieldObject.Empty;
			
			// A touched cell counts only if its terrain is non-empty. Values 5 through 14, and
			// Rock on a side wall, are reset to Empty so the loop keeps waiting.
			while ( field_id == FieldObject.Empty && UIWindow2.IsCancel() == false )
			{
				yield return null;
				
				while ( InputMan.GetMouseButtonDown( 0 ) == false && 
				        UIWindow2.IsCancel() == false ) 
				{
					yield return null;
				}
				
				id = mField.GetTouchId( InputMan.mousePosition );

				if ( id >= 0 )
				{
					field_id = mField.terrain[ id ];

					if ( 5 <= (int)field_id && (int)field_id <= 14 )
					{
						field_id = FieldObject.Empty;
					}

					if ( mField.IsSideWall( id ) && field_id == FieldObject.Rock )
					{
						field_id = FieldObject.Empty;
					}
				}
			}

			InsertFadeManager.SetFadeIn();
			
			UIWindow2.StartClose();
			
			while ( UIWindow2.IsExec() ) 
			{
				yield return null;
			}

			LWFObjectWrap.PopButtonSleepAllLWF();
			
			mField.ResetUp();

			if ( field_id != FieldObject.Empty )
			{
				if ( PrefsMan.itemRemoveTerrain1Num > 0 )
				{
					PrefsMan.itemRemoveTerrain1Num--;
					PrefsMan.AddStageItemData( Item.RemoveTerrain1 );
				}
				else
				{
					PrefsMan.gold -= UIWindow2.GetItemData( Item.RemoveTerrain1 ).goldNum;
					PrefsMan.AddStageBuyItemData( Item.RemoveTerrain1 );
				}
				
				mField.isMovePlayer = true;
				
				SetVisibleHint( mField.isShowHint );

				var pos = mField.GetFieldPos3( id );
				// z is overwritten with a fixed value before the hammer object is placed.
				pos.z = 998599f;
				var eff = ModelEffect.Create( "chara/obj03", pos );
				
				SoundMan.Play( SndId.SE_hammer, false, 0.0f, 0.031f, false );
				
				var wait = TimeMan.Wait( 0.5f );
				
				while ( wait.MoveNext() )
				{
					yield return null;
				}
				
				// Terrain is removed after the pause, and the coroutine then waits while eff is
				// still non-null.
				mField.RemoveTerrain( id );
				
				while ( eff != null )
				{
					yield return null;
				}
			}
			else 
			{
				AddSequence( cUseSkillSeq, ExecUseRemoveTerrain() );
			}
		}
		else 
		{
			var exec = UIWindowDialog.ExecWin( DataMan.GetS( SId.NoRemovableTerrain ) );
			
			while ( exec.MoveNext() )
			{
				yield return null;
			}

			LWFObjectWrap.PopButtonSleepAllLWF();
		}
		
		UIMain1.SetVisibleRetire( true );

		yield return null;
	}

	void AddBtn( string instance )
	{
		// Each button's hit area is the instance named instance + "_rect".
		mLwf.AddButton( instance, instance + "_rect", ButtonCallback );
	}

	void SetupLwf( string path )
	{
		// Buttons and counters are set up later in LwfInitCallback, when this LWF reports its id.
		mLwf = LWFObjectWrap.AddGUI( path, "",
		                             "UI/Font/",
		                             0.0f, 1.0f, 0, null, null, null,
		                             LwfInitCallback
		);
		
		mLwf.SetLayerId( Const.cGUITopLayer );
	}

	void Set_( GameEngine.Field field )
	{
		mField = field;
	}

	/// <summary>
	/// Does nothing when no instance exists.
	/// </summary>
	public static void Set( GameEngine.Field field )
	{
		if ( Instance != null )
		{
			Instance.Set_( field );
		}
	}

	/// <summary>
	/// Two phases: RELEASE plays the decision sound and RELEASE_PLAYEND queues the item flow. Both
	/// are skipped while isMask is set or an item sequence runs.
	/// </summary>
	void ButtonCallback( string instanceName, LWFObjectWrap.ButtonCallbackType type )
	{
		if ( type == LWFObjectWrap.ButtonCallbackType.RELEASE && isMask == false )
		{
			switch ( instanceName )
			{
				case cItemAttack:
					if ( IsExecItem() == false )
					{
						SoundMan.Play( SndId.SE_decision, false, 0.0f, 0.031f, false );
					}
					break;

				case cItemHeal:
					if ( IsExecItem() == false )
					{
						SoundMan.Play( SndId.SE_decision, false, 0.0f, 0.031f, false );
					}
					break;

				case cItemAddStamina:
					if ( IsExecItem() == false )
					{
						SoundMan.Play( SndId.SE_decision, false, 0.0f, 0.031f, false );
					}
					break;

				case cItemRemoveTerrain:
					if ( IsExecItem() == false )
					{
						SoundMan.Play( SndId.SE_decision, false, 0.0f, 0.031f, false );
					}
					break;
			}
		}

		if ( type == LWFObjectWrap.ButtonCallbackType.RELEASE_PLAYEND && isMask == false )
		{
			switch ( instanceName )
			{
				case cItemAttack:
					if ( IsExecItem() == false )
					{
						AddSequence( cUseSkillSeq, ExecUseAttack() );
					}
					break;

				case cItemHeal:
					if ( IsExecItem() == false )
					{
						AddSequence( cUseSkillSeq, ExecUseHeal() );
					}
					break;

				case cItemAddStamina:
					if ( IsExecItem() == false )
					{
						AddSequence( cUseSkillSeq, ExecHint() );
					}
					break;

				case cItemRemoveTerrain:
					if ( IsExecItem() == false )
					{
						AddSequence( cUseSkillSeq, ExecUseRemoveTerrain() );
					}
					break;
			}
		}
	}

	void LwfInitCallback( int id )
	{
		// The callback may fire for other LWF ids; only this one's id is handled.
		if ( id == mLwf.LwfId )
		{
			AddBtn( cItemAttack );
			AddBtn( cItemHeal );
			AddBtn( cItemAddStamina );
			AddBtn( cItemRemoveTerrain );

			string[] ins_num1 = new string[]{ "position_item_1_point_1keta_01" };
			mItem1Num[ 0 ] = new UICounter( mLwf, ins_num1 );
			string[] ins_num2 = new string[]{ 
				"position_item_1_point_2keta_01",
				"position_item_1_point_2keta_02"
			};
			mItem1Num[ 1 ] = new UICounter( mLwf, ins_num2 );

			string[] ins_num1_2 = new string[]{ "position_item_2_point_1keta_01" };
			mItem2Num[ 0 ] = new UICounter( mLwf, ins_num1_2 );
			string[] ins_num2_2 = new string[]{
				"position_item_2_point_2keta_01",
				"position_item_2_point_2keta_02"
			};
			mItem2Num[ 1 ] = new UICounter( mLwf, ins_num2_2 );
			
			string[] ins_num1_3 = new string[]{ "position_item_3_point_1keta_01" };
			mItem3Num[ 0 ] = new UICounter( mLwf, ins_num1_3 );
			string[] ins_num2_3 = new string[]{
				"position_item_3_point_2keta_01",
				"position_item_3_point_2keta_02"
			};
			mItem3Num[ 1 ] = new UICounter( mLwf, ins_num2_3 );

			string[] ins_num1_4 = new string[]{ "position_item_4_point_1keta_01" };
			mItem4Num[ 0 ] = new UICounter( mLwf, ins_num1_4 );
			string[] ins_num2_4 = new string[]{
				"position_item_4_point_2keta_01",
				"position_item_4_point_2keta_02"
			};
			mItem4Num[ 1 ] = new UICounter( mLwf, ins_num2_4 );

			for ( int a = 0; a < cEffFlash.Length; a++ )
			{
				mLwf.SetVisibleMovie( cEffFlash[ a ], false );
			}

			// Counters only exist once this callback runs. Before that, SyncItemNum returns at once
			// and SetNum sees null entries.
			SyncItemNum();
			
			// Reads mField, so the field must be set before this callback runs.
			SetVisibleHint( mField.isShowHint );
		}
	}

	/// <summary>
	/// Shows the matching flash and plays it from frame 0; other item ids do nothing.
	/// </summary>
	void StartFlash_( Item item_id )
	{
		switch( item_id )
		{
			case Item.Attack1:
				mLwf.SetVisibleMovie( cEffFlash[ 0 ], true );
				mLwf.GotoAndPlayMovie( cEffFlash[ 0 ], 0, false );
				break;

			case Item.Heal1:
				mLwf.SetVisibleMovie( cEffFlash[ 1 ], true );
				mLwf.GotoAndPlayMovie( cEffFlash[ 1 ], 0, false );
				break;

			case Item.AddStamina:
				mLwf.SetVisibleMovie( cEffFlash[ 2 ], true );
				mLwf.GotoAndPlayMovie( cEffFlash[ 2 ], 0, false );
				break;

			case Item.RemoveTerrain1:
				mLwf.SetVisibleMovie( cEffFlash[ 3 ], true );
				mLwf.GotoAndPlayMovie( cEffFlash[ 3 ], 0, false );
				break;
		}
	}

	public static void StartFlash( Item item_id )
	{
		if ( Instance != null )
		{
			Instance.StartFlash_( item_id );
		}
	}

	/// <summary>
	/// Both counters always get the value, and the digit count picks the visible one: 7 shows
	/// counter 0, 12 shows counter 1. Negative values use the one-digit layout.
	/// </summary>
	static void SetNum( UICounter[] counter, int num )
	{
		if ( num < 10 ) 
		{
			counter[ 0 ].SetNum( num );
			counter[ 1 ].SetNum( num );

			counter[ 0 ].SetVisible( true );
			counter[ 1 ].SetVisible( false );
		}
		else
		{
			counter[ 0 ].SetNum( num );
			counter[ 1 ].SetNum( num );
			
			counter[ 0 ].SetVisible( false );
			counter[ 1 ].SetVisible( true );
		}
	}

	/// <summary>
	/// Called every frame from Update; returns while the counters are still null.
	/// </summary>
	void SyncItemNum()
	{
		if ( mItem1Num[ 0 ] == null ) 
		{
			return;
		}
		
		if ( isSetAutoNum )
		{
			SetNum( mItem1Num , PrefsMan.itemAttack1Num );
			SetNum( mItem2Num , PrefsMan.itemHeal1Num );
			SetNum( mItem3Num , PrefsMan.itemAddStaminaNum );
			SetNum( mItem4Num , PrefsMan.itemRemoveTerrain1Num );
		}
	}

	public static void SetIsAutoNum( bool on )
	{
		isSetAutoNum = on;
	}

	/// <summary>
	/// Returns the zero vector when there is no instance or when the id is unknown, after the
	/// assert.
	/// </summary>
	public static Vector3 GetItemPos( Item item_id )
	{
		if ( Instance != null ) 
		{
			switch( item_id )
			{
				case Item.Attack1:
					return UIUtil.GetCoordPos( Instance.mLwf, cItemAttack );

				case Item.AddStamina:
					return UIUtil.GetCoordPos( Instance.mLwf, cItemAddStamina );

				case Item.Heal1:
					return UIUtil.GetCoordPos( Instance.mLwf, cItemHeal );

				case Item.RemoveTerrain1:
					return UIUtil.GetCoordPos( Instance.mLwf, cItemRemoveTerrain );

				default:
					D.Assert( false , "ItemId[" + item_id + "] is not recoginized" );
					break;
			}
		}

		return Vector3.zero;
	}

	public static void SetVisibleHint( bool on )
	{
		if ( Instance != null ) 
		{
			Instance.mLwf.SetVisibleMovie( cItemAddStamina, on );
		}
	}

	/// <summary>
	/// The four setters below write the displayed counter only, not saved counts. While
	/// isSetAutoNum is true, the next Update overwrites them.
	/// </summary>
	public static void SetAttack1Num( int num )
	{
		if ( Instance != null ) 
		{
			SetNum( Instance.mItem1Num , num );
		}
	}

	public static void SetHeal1Num( int num )
	{
		if ( Instance != null ) 
		{
			SetNum( Instance.mItem2Num , num );
		}
	}

	/// <summary>
	/// Despite its name, this sets item 3's counter, the stamina item.
	/// </summary>
	public static void SetReturnNum( int num )
	{
		if ( Instance != null ) 
		{
			SetNum( Instance.mItem3Num , num );
		}
	}

	public static void SetRemoveTerrain1Num( int num )
	{
		if ( Instance != null ) 
		{
			SetNum( Instance.mItem4Num , num );
		}
	}

	/// <summary>
	/// Adds 1 to the displayed value, read from counter 0, which SetNum keeps equal to counter 1.
	/// Saved counts are untouched, so auto sync replaces the result next frame unless isSetAutoNum
	/// is false.
	/// </summary>
	public static void AddItem( Item item_id )
	{
		if ( Instance != null ) 
		{
			switch( item_id )
			{
				case Item.Attack1:
					SetNum( Instance.mItem1Num , Instance.mItem1Num[ 0 ].GetNum() + 1 );
					break;

				case Item.Heal1:
					SetNum( Instance.mItem2Num , Instance.mItem2Num[ 0 ].GetNum() + 1 );
					break;

				case Item.AddStamina:
					SetNum( Instance.mItem3Num , Instance.mItem3Num[ 0 ].GetNum() + 1 );
					break;

				case Item.RemoveTerrain1:
					SetNum( Instance.mItem4Num , Instance.mItem4Num[ 0 ].GetNum() + 1 );
					break;

				default:
					D.Assert( false , "ItemId[" + item_id + "] is not recoginized" );
					break;
			}
		}
	}

	///////////////////////////////////////////////

	static GameObject sGameObject = null;

	/// <summary>
	/// sGameObject is set here too, so Instance also works when the component is added some other
	/// way. Slot 0 runs Exec, an endless idle loop.
	/// </summary>
	void Awake()
	{
		SetupLwf( "UI/main_2/main_2" );
		
		sGameObject = this.gameObject;

		SetExec( 0, Exec() );
	}
	
	/// <summary>
	/// Clearing sGameObject makes IsExec and Instance report that no bar exists.
	/// </summary>
	void OnDestroy()
	{
		LWFObjectWrap.Remove( mLwf );
		sGameObject = null;
	}

	IEnumerator Exec()
	{
		while ( true )
		{
			yield return null;
		}
	}
	
	void Start()
	{
	}

	void Update()
	{
		UpdateFiber();

		SyncItemNum();
	}

	//////////////

	public static bool IsExec()
	{
		return sGameObject != null;
	}

	/// <summary>
	/// Looks the component up with GetComponent on every access.
	/// </summary>
	public static UIMain2 Instance
	{
		get
		{
			return sGameObject != null ? sGameObject.GetComponent< UIMain2 >() : null;
		}
	}

	/// <summary>
	/// Only the first call creates the bar, so the field passed to later calls is ignored; use Set
	/// to change it.
	/// </summary>
	public static void Create( GameEngine.Field field )
	{
		if ( sGameObject == null )
		{
			sGameObject = new GameObject( "UIMain2" );
			sGameObject.AddComponent< UIMain2 >().Set_( field );
		}
	}

	/// <summary>
	/// Unity destroys the object at the end of the frame, and sGameObject is cleared in OnDestroy.
	/// </summary>
	public static void DestroyAll()
	{
		GameObject.Destroy( sGameObject );
	}
}
