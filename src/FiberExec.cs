/*
 * Runs one coroutine, stepping it once per Update until it finishes. SetExec queues a replacement,
 * which takes over on the next unpaused Update and drops the current coroutine unfinished. Stop
 * clears only the current coroutine, and pausing skips both the swap and the step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FiberExec
{
  IEnumerator mFiber;
  IEnumerator mFiberNext;
  bool        mIsPause;

  public FiberExec( IEnumerator start_fiber=null )
  {
    mFiberNext = start_fiber;
    mIsPause = false;
  }

  public void SetExec( IEnumerator enumerator )
  {
    mFiberNext = enumerator;
  }

  public void Stop()
  {
    mFiber = null;
  }
  public bool IsExec()
  {
    return null != mFiber || null != mFiberNext;
  }
  public void SetPause( bool on )
  {
    mIsPause = on;
  }
  public void Update()
  {
    if ( mIsPause )
    {
      return;
    }

    if ( mFiberNext != null )
    {
      mFiber = mFiberNext;
      mFiberNext = null;
    }

    if ( mFiber != null )
    {
      if ( !mFiber.MoveNext() )
      {
        mFiber = null;
      }
    }
  }
}
