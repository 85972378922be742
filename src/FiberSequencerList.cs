/*
 * Runs coroutines grouped under integer keys, stepping each once per Update. Additions and
 * removals are queued and applied at the start of the next unpaused Update, removals first. This
 * means a running coroutine that adds or removes entries does not change the dictionary being
 * enumerated. Finished coroutines leave null slots that later additions reuse. A key is dropped in
 * the Update where none of its coroutines ran on, and it counts as running while it is live or
 * queued.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// コロチーネ
public class FiberSequencerList
{
  bool  mIsPause;
  Dictionary< int, List< IEnumerator > >  mSequencer = new Dictionary< int, List<IEnumerator> >();

  Dictionary< int, bool >   mCreateListHash  = new Dictionary<int, bool>();
  List< AddList > mCreateList = new List<AddList>();
  List< int >     mRemoveList = new List<int>();

  // 追加構造体
  public class AddList
  {
    public int            nameHash;
    public IEnumerator    exec;
    public AddList( int name_hash, IEnumerator executor )
    {
      nameHash = name_hash;
      exec = executor;
    }
  }
  
  public FiberSequencerList() 
  {
  }

  //
  // 外からこっそりとデータの更新が起こると他の処理が死んでしまい何が起こっているのかわからないバグにぶつかりました。
  //
  // シーケンス削除のコロチーネコロチーネ
  // 更新中の削除を管理
  // ここにデータをいれて、
  public void SyncRemove()
  {
    // Removes whole keys together with every coroutine under them; a key that is not present is
    // ignored.
    int rmax = mRemoveList.Count;
    if( rmax > 0 )
    {
      for( int i = 0; i < rmax; ++i )
      {
        if( mSequencer.ContainsKey( mRemoveList[i] ) )
        {
          mSequencer.Remove( mRemoveList[i] );
        }
      }
      mRemoveList.Clear();
    }
  }

  // シーケンス追加のコロチーネ
  protected void SyncAdd()
  {
    int smax = mCreateList.Count;
    if( smax > 0 )
    {
      for( int i = 0; i < smax; ++i )
      {
        if( mCreateList[i] != null )
        {
          AddSequenceToList( mCreateList[i].nameHash, mCreateList[i].exec );
        }
      }
      mCreateList.Clear();
      mCreateListHash.Clear();
    }
  }

  // リストのゲッター
  public Dictionary< int, List<IEnumerator> > GetSequencer()
  {
    return mSequencer;
  }
  public List<AddList>  GetAddList()
  {
    return mCreateList;
  }

  public void AddSequence( int name_hash_id, IEnumerator enumerator )
  {
    mCreateList.Add( new AddList( name_hash_id, enumerator ) );
    // Recorded so IsExec and IsAllEnd report the key before SyncAdd moves it into mSequencer.
    mCreateListHash[ name_hash_id ] = true;
  }
  private void AddSequenceToList( int name_hash_id, IEnumerator enumerator )
  {
    // Reuses the first finished slot of an existing key before growing its list.
    if( mSequencer.ContainsKey( name_hash_id ) )
    {
      List< IEnumerator > list = mSequencer[name_hash_id];
      int max = list.Count;
      for( int i=0; i<max; ++i )
      {
        if( list[i] == null )
        {
          list[i] = enumerator;
          return;
        }
      }

      list.Add( enumerator );
    }
    else
    {
      List< IEnumerator > list = new List<IEnumerator>();
      list.Add( enumerator );
      mSequencer[ name_hash_id ] = list;
    }
  }
  public void AddSequence( IEnumerator enumerator )
  {
    AddSequence( 0, enumerator ); //普通のシーケンス
  }

  public bool IsExec( int name_hash = 0 )
  {
    return mSequencer.ContainsKey( name_hash ) || mCreateListHash.ContainsKey( name_hash );
  }

  public bool IsAllEnd()
  {
    return 0 == mSequencer.Count && 0 == mCreateListHash.Count;
  }
  public void RemoveSequence( int name_hash )
  {
    // 削除は次のUpdateで行う
    mRemoveList.Add( name_hash );
  }

  // 全部強制的に削除
  public void ClearSequenceAll()
  {
    // Drops only running coroutines; queued additions and removals stay and are applied on the
    // next Update.
    mSequencer.Clear();
  }

  // Pause
  public bool GetPause()
  {
    return mIsPause;
  }
  public void SetPause( bool on )
  {
    mIsPause = on;
  }


  // 更新
  public void Update()
  {
    if( mIsPause )
    {
      return;
    }

    //追加と削除のコロチーネ
    SyncRemove();
    // Because removal runs first, removing and re-adding the same key before an Update leaves the
    // new coroutine running.
    SyncAdd();

    // 削除リスト
    List< int > remove_data = new List<int>();

    // シーケンス実行
    foreach( var data in mSequencer )
    {

      bool is_data = false;
      List< IEnumerator > list = data.Value;
      int max = list.Count;
      for( int i = 0; i < max; ++i )
      {
        // このなかでキャラ削除したりする
        if ( list[i] != null )
        {
          if ( !list[i].MoveNext() )
          {
            list[i] = null;
          }
          else
          {
            is_data = true;
          }
        }
      }
      // A key is kept only if at least one of its coroutines returned true in this pass; keys are
      // removed after the loop because the dictionary is being enumerated.
      if( !is_data )
      {
        remove_data.Add( data.Key );
      }
    } // forend

    // 削除リストの削除
    int remove_max = remove_data.Count;
    for( int i = 0; i < remove_max; ++i )
    {
      mSequencer.Remove( remove_data[i] );
    }
  }

}
