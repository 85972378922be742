/*
 * Turns a held pointer drag into one of four directions and a progress rate from 0 to 1, advancing
 * one step per Update call. Update runs a state machine. None waits for the button and records
 * slideStart. NoneInput waits until the drag passes slideLimit on its larger axis. A direction
 * state then measures travel from moveFixStart against slideMax, can flip to the opposite
 * direction, and on release records lastInputState if the rate reached slideCancelMoveLimit.
 * Callers read state, moveNoRate and moveRate after Update.
 */
using UnityEngine;

public class SlideMove4
{
	public enum Move{
		None,
		NoneInput,
		Left,
		Right,
		Up,
		Down,
	}
	
	public delegate bool IsMoveCancel();
	
	/// <summary>
	/// Written by the state setter only when the value actually changes.
	/// </summary>
	private Move prevState;
	private Move mState;

	public Move state
	{
		get
		{
			return mState;
		}
		set
		{
			if (mState != value)
			{
				prevState = mState;
				mState = value;
			}
		}
	}

	public IsMoveCancel isMoveCancel;

	public float slideLimit = 5f;
	public float slideMax = 150f;
	public float slideCancelMoveLimit = 0.5f;

	public Vector3 slideStart = Vector3.zero;
	public Vector3 moveFixStart = Vector3.zero;
	
	public Move lastInputState;

	/// <summary>
	/// Progress within the current direction. It is reset to 0 whenever a direction is entered and
	/// clamped to 0..1 while dragging.
	/// </summary>
	private float mMoveScalarRate;
	
	
	private static bool MoveCancel()
	{
		return false;
	}
	
	public SlideMove4()
	{
		// Default hook that never cancels, so Update can call the delegate without a null check.
		isMoveCancel = MoveCancel;
	}

	public Vector3 moveNoRate
	{
		get
		{
			switch(state)
			{
			case Move.Left: return new Vector3( -1f ,0f ,0f);
			case Move.Right: return new Vector3( 1f ,0f ,0f);
			case Move.Down: return new Vector3( 0f , -1f ,0f);
			case Move.Up: return new Vector3( 0f ,1f ,0f);				
			default: return Vector3.zero;
			}			
		}
	}
	
	/// <summary>
	/// After release, this keeps returning the last rate while lastInputState holds a direction.
	/// For example, a slide released at 0.8 with a limit of 0.5 reports 0.8 until the next press
	/// clears lastInputState.
	/// </summary>
	public float moveRate
	{
		get
		{
			switch(state)
			{
			case Move.Left:
			case Move.Right:
			case Move.Up:
			case Move.Down:
				return mMoveScalarRate;
			}
			
			switch(lastInputState)
			{
			case Move.Left:
			case Move.Right:
			case Move.Up:			
			case Move.Down:
				return mMoveScalarRate;
			}
			
			return 0f;
		}
	}

	public bool IsDirFix()
	{
		return state != Move.None && state != Move.NoneInput;
	}

	public bool IsDirFixEnd()
	{
		return lastInputState != Move.None && lastInputState != Move.NoneInput;
	}
	
	/// <summary>
	/// Tests only the larger axis of the drag from slideStart, and ties go to the vertical branch.
	/// With slideLimit 5, a drag of (-7, 3) gives Left, while (4, 2) gives NoneInput.
	/// </summary>
	private Move GetDirFix()
	{
		Vector3 mPos = Input.mousePosition;
		float slideX = mPos.x - slideStart.x;
		float slideY = mPos.y - slideStart.y;
		if ( Mathf.Abs(slideX) > Mathf.Abs(slideY) )
		{
			if ( slideX < -slideLimit ) return Move.Left;
			if ( slideX >  slideLimit ) return Move.Right;			
		}
		else
		{
			if ( slideY < -slideLimit ) return Move.Down;
			if ( slideY >  slideLimit ) return Move.Up;			
		}
		
		return Move.NoneInput;
	}

	public void Reset()
	{
		state = Move.None;
	}

	public void Update()
	{
		switch(state)
		{
		case Move.None:
			if ( !isMoveCancel() && InputMan.GetMouseButton(0) ) 
			{
				state = Move.NoneInput;
				// Clears the previous slide's result, so moveRate reads 0 until this drag commits
				// to a direction.
				lastInputState = Move.None;

				slideStart = Input.mousePosition;
			}
			break;
			
		case Move.NoneInput:
			if ( isMoveCancel() || ! InputMan.GetMouseButton(0) ) 
			{
				state = Move.None; 
				break;
			}

			Move dir = GetDirFix();
			if ( dir != Move.NoneInput )
			{
				moveFixStart = Input.mousePosition;
				mMoveScalarRate = 0;
				state = dir;
			}			
			
			break;
		case Move.Left:
			
			if ( isMoveCancel() )
			{
				state = Move.None;
				break;
			}
			
			if ( !InputMan.GetMouseButton(0) ) 
			{
				state = Move.None;
				// With slideMax 150 and a limit of 0.5, at least 75 units of travel are needed
				// before release records the direction.
				if ( mMoveScalarRate >= slideCancelMoveLimit )
					lastInputState = Move.Left;
				break;
			}
						
			float xPosMove = Input.mousePosition.x - moveFixStart.x;			
			if ( xPosMove <= 0f )
			{
				// Moving 60 units left of moveFixStart with slideMax 150 gives a rate of 0.4.
				mMoveScalarRate = Mathf.Clamp( -xPosMove / slideMax , 0f ,1f );
			}
			else
			{
				// 이동하다 끊어지면 움직이지 않는게 아니라 오른쪽으로 움직임?
				float xMove = Input.mousePosition.x - slideStart.x;
				// Reversal is measured from slideStart, not moveFixStart, so the pointer must pass
				// back beyond the original press point by more than slideLimit. The new direction
				// then restarts its travel from the current position.
				if ( xMove > slideLimit )
				{
					moveFixStart = Input.mousePosition;
					mMoveScalarRate = 0;
					state = Move.Right;
				}
			}			
			break;
			
			
		case Move.Right:
			
			if ( isMoveCancel() )
			{
				state = Move.None;
				break;
			}
			
			if ( !InputMan.GetMouseButton(0) ) 
			{
				state = Move.None;
				if ( mMoveScalarRate >= slideCancelMoveLimit )
					lastInputState = Move.Right;
				break;
			}
						
			float xPosMove2 = Input.mousePosition.x - moveFixStart.x;
			
			if ( xPosMove2 >= 0f )
			{
				mMoveScalarRate = Mathf.Clamp( xPosMove2 / slideMax , 0f ,1f );
			}
			else
			{
				float xMove = Input.mousePosition.x - slideStart.x;
				if ( xMove < -slideLimit )
				{
					moveFixStart = Input.mousePosition;
					mMoveScalarRate = 0;
					state = Move.Left;
				}
			}
			
			break;
			
		case Move.Down:
			
			if ( isMoveCancel() )
			{
				state = Move.None;
				break;
			}
			
			if ( !InputMan.GetMouseButton(0) ) 
			{
				state = Move.None;
				if ( mMoveScalarRate >= slideCancelMoveLimit )
					lastInputState = Move.Down;
				break;
			}
			
			float yPosMove = Input.mousePosition.y - moveFixStart.y;
			// Uses a strict comparison, so at exactly zero travel the rate keeps its previous
			// value instead of being recomputed.
			if ( yPosMove < 0f )
			{
				mMoveScalarRate = Mathf.Clamp( -yPosMove / slideMax , 0f ,1f );
			}
			else
			{
				float yMove = Input.mousePosition.y - slideStart.y;
				if ( yMove > slideLimit )
				{
					moveFixStart = Input.mousePosition;
					mMoveScalarRate = 0;
					state = Move.Up;
				}
			}
			
			break;
		case Move.Up:
			
			if ( isMoveCancel() )
			{
				state = Move.None;
				break;
			}
			
			if ( !InputMan.GetMouseButton(0) ) 
			{
				state = Move.None;
				if ( mMoveScalarRate >= slideCancelMoveLimit )
					lastInputState = Move.Up;
				break;
			}
			
			float yPosMove2 = Input.mousePosition.y - moveFixStart.y;
			// Mirrors the Right case on the y axis, with the reversal to Down again measured from
			// slideStart.
			if ( yPosMove2 > 0f )
			{
				mMoveScalarRate = Mathf.Clamp( yPosMove2 / slideMax , 0f ,1f );
			}
			else
			{
				float yMove = Input.mousePosition.y - slideStart.y;
				if ( yMove < -slideLimit )
				{
					moveFixStart = Input.mousePosition;
					mMoveScalarRate = 0;
					state = Move.Down;
				}
			}
			break;			
		}
		
		
	}

}
