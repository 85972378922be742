/*
 * Defines steppable objects whose Execute returns false once they are finished. A list steps all
 * of them on each call, removing each finished one and calling its OnDestroy. The list also tracks
 * whether anything was still running after the last pass.
 */
using UnityEngine;
using System.Collections.Generic;

// 値の更新を行うシステム
// 使用カテゴリ
// ゲームシステム内の動き・・・
public abstract class CExecutorExecuteBase
{
  public      abstract bool Execute( float tick );
  public      virtual void OnDestroy(){}
  protected   CExecutorExecuteBase(){}
}
// リスト
class CExecutorList
{
  private LinkedList <CExecutorExecuteBase> mExecutorList;  // 実行対象
  private bool          mIsEmpty;

  public CExecutorList()
  {
    mIsEmpty = true;
    mExecutorList = new LinkedList<CExecutorExecuteBase>();
  }

  public void Add( CExecutorExecuteBase obj )
  {
    mIsEmpty = false;
    mExecutorList.AddLast( new LinkedListNode<CExecutorExecuteBase>( obj ) );
  }

  // 全部強制的に削除
  public void RemoveAndDestroyAll()
  { 
    LinkedListNode<CExecutorExecuteBase> obj = mExecutorList.First;
    while( obj != null )
    {
      obj.Value.OnDestroy();
      mExecutorList.Remove( obj );
      obj = mExecutorList.First;
    }
    mIsEmpty = true;
  }

  public void Execute( float tick )
  {
    // Stays true only if no object returns true in this pass; Add also clears it.
    mIsEmpty = true;
    LinkedListNode<CExecutorExecuteBase> obj = mExecutorList.First;
    LinkedListNode<CExecutorExecuteBase> obj_next;
    while( obj != null )
    {
      // The next node is read first, so removing the current one does not break the walk.
      obj_next = obj.Next;
      if( !obj.Value.Execute( tick ) ) // このなかでキャラ削除したりする
      {
        obj.Value.OnDestroy();
        mExecutorList.Remove( obj );
      }
      else
      {
        mIsEmpty = false;
      }
      obj = obj_next;
    }
  }

  public bool IsEmpty()
  {
    return mIsEmpty;
  }
  public int GetCount()
  {
    return mExecutorList.Count;
  }
}
