/*
 * Follows one press-and-release gesture on a region as a small state machine driven by calling
 * Update once per frame. A fresh button-0 press that lands on IsHit moves the state from No to
 * NowTouch and records the start position, and while the button is held the current position
 * follows the pointer. On release the state becomes TouchEnd or NoTouchEnd, depending on whether
 * that last position still hits. The next frame returns to No unless a new hit press starts
 * straight away. Every real change passes through SetState, OnSetState and the optional callback,
 * and subclasses can override the hit test, pointer source, notification and Update.
 */
using UnityEngine;


// ============================================
// PUSH・DRAGチェック ベースクラス
// ============================================
public  class PushDragCheckerBase {
    // タッチ状態
    public enum  ETouch : int {
        No = 0,			// フリーな状態
        NowTouch,		// 今を押している状態
		TouchEnd,		// 当たった状態でボタンを離した
        NoTouchEnd,		// 当たらなかった状態でボタンを離した
    }
	/// <summary>
	/// Returning true marks the point as masked, which IsHit treats as a miss.
	/// </summary>
	public delegate bool IsMaskHitFunc(float mouse_x, float mouse_y);
	public delegate void OnChangeStateFunc(PushDragCheckerBase.ETouch prev, PushDragCheckerBase.ETouch next);

    // ----------------------------
    // データメンバ
    protected OnChangeStateFunc	mOnChangeState;

	ETouch			mTouchState = ETouch.No;

    Vector3     prevMousePosition = Vector3.zero;
    /// <summary>
    /// Gets the distance the pointer moved since the previous UpdateCore call, every frame, whether
    /// or not exec is on.
    /// </summary>
    HistoryQueue<float> mousePositionDistance = new HistoryQueue<float>(6,0);

	/// <summary>
	/// When false, UpdateCore still records movement but skips the state switch, so the state stays
	/// where SetExec left it.
	/// </summary>
	bool      mIsExec = true;		// [true]実行   [false]停止

	// スタートタッチポジション
	Vector3 mStartPosition = Vector3.zero;
	// 今のタッチポジション
	Vector3 mNowPosition = Vector3.zero;
	IsMaskHitFunc	mMaskHitFunc;
    // ------------------------------------------
    public PushDragCheckerBase() {
	}

	public virtual bool IsHit (Vector3 mouse_position) {
		if(mMaskHitFunc==null){
			return true;
		}
		if(mMaskHitFunc(mouse_position.x, mouse_position.y)){
			return false;
		}
		return true;
	}
	
    public void SetMaskHitFunc(IsMaskHitFunc func) {
		mMaskHitFunc = func;
	}
    public void SetOnChangeStateFunc(OnChangeStateFunc on_change_state_func) {
        mOnChangeState = on_change_state_func;
    }
   
    // ===========================================================================
    public bool IsSkipTouch()
    {
       return false;
    }

    //---------------------------
    // タッチし、放すまでは変化しない
    bool CheckStartNowTouch_()
    {
		// Reads InputMan's position directly rather than the overridable GetMousePosition, and is
		// true only on the frame the press begins.
		if(InputMan.GetMouseButtonDown(0)){
			Vector3	pos = InputMan.mousePosition;
			if(!IsHit(pos)){
				// 範囲に触れていないです
				return false;
			}
			return true;
		}
		return false;
	}
	public ETouch GetNowState() {
		return mTouchState;
	}

	// スタートタッチポジション
	public Vector3 GetStartPosition() {
		return mStartPosition;
	}
	
	// 今のタッチポジション
	public Vector3 GetNowPosition() {
		return mNowPosition;
	}
	
	// スタートタッチポジション―今のタッチポジション
	public Vector3 GetDiff() {
		return mNowPosition - mStartPosition;
	}

	//------------------------------------------------------------
	public void CallOnChangeState(ETouch prev, ETouch next){
		if(mOnChangeState!=null){
			mOnChangeState(prev, next);
		}
	}

	//------------------------------------------------------------
	public virtual void OnSetState(ETouch prev, ETouch now) {
		CallOnChangeState (prev, now);
	}


	//------------------------------------------------------------
	public void SetState(ETouch next)
	{
		// 状態変化チェック
		if (GetNowState() != next) {
			// ステート変化
			ETouch	prev = GetNowState();
			// Setting the current state again does nothing and sends no notification; the new
			// state is stored before OnSetState so handlers that read GetNowState see it.
			mTouchState = next;
			OnSetState (prev, next);
		}
	}

    // ==================================================================================

    public void          SetExec(bool on) {
		mIsExec = on;

		// スキップ断の場合、起動ステータスに戻す
		if(!mIsExec) {
			// Stopping from NowTouch sends a NowTouch-to-No notification; stopping while already
			// in No sends nothing.
			SetState(ETouch.No);
		}
	}

	//------------------------------------------------------------
	// スクロールがマウス以外のタッチに対応させる
	//------------------------------------------------------------
	public virtual Vector3 GetMousePosition() {
		return InputMan.mousePosition;
	}


	//------------------------------------------------------------
	// 一つの更新チャックをする
	//	戻り値	現在のステータス
	//------------------------------------------------------------
	public virtual ETouch Update()
    {
        return UpdateCore();
    }
    public ETouch UpdateCore() {
        Vector3 now = GetMousePosition();
        mousePositionDistance.Push(Vector3.Distance(prevMousePosition , now));
        prevMousePosition = now;

        //ドラッグ抑制中にダブルタップ等が行われて
        //スクロールが発動されないようにキャンセルする処理.
        if (IsSkipTouch())
        {
            SetState(ETouch.No);
            mStartPosition = GetMousePosition();
            mNowPosition = mStartPosition;
            SetState(ETouch.NowTouch);
        }

		if(mIsExec) {
	        switch(mTouchState) {
	            case ETouch.No:
		            // タッチし、放すまでは変化しない
		            if(CheckStartNowTouch_()){
						mStartPosition = GetMousePosition();
						mNowPosition = mStartPosition;
			            SetState(ETouch.NowTouch);
		            }
	                break;
				case ETouch.NowTouch:
		            if(InputMan.GetMouseButton(0)){
						Vector3	pos = GetMousePosition();
						mNowPosition = pos;
		            }
					else{
						// ボタンを離したので状態を確定する
						if(IsHit(mNowPosition)){
				            // Uses the position from the last held frame, not the release frame;
				            // for example, a drag from a hit point out to a masked point ends in
				            // NoTouchEnd.
				            SetState(ETouch.TouchEnd);
						}
						else {
				            SetState(ETouch.NoTouchEnd);
						}
					}
	                break;
				// TouchEnd and NoTouchEnd last for a single Update call, so callers must check the
				// returned state on that frame.
				case ETouch.TouchEnd:
					if(CheckStartNowTouch_()){
						mStartPosition = GetMousePosition();
						mNowPosition = mStartPosition;
			            SetState(ETouch.NowTouch);
					}
					else{
						// タッチ終了待ち状態
		               	SetState(ETouch.No);
					}
	                break;
				case ETouch.NoTouchEnd:
					if(CheckStartNowTouch_()){
						mStartPosition = GetMousePosition();
						mNowPosition = mStartPosition;
			            SetState(ETouch.NowTouch);
					}
					else{
						// タッチ終了待ち状態
		               	SetState(ETouch.No);
					}
	                break;
	        }
		}

		// 状態通知
        return mTouchState;
    }
}
