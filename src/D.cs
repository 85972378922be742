using UnityEngine;

// debugクラス
// ログ表示を制限したり、エラーログ表示などを登録可能。
public class D
{
  public  static  void Log( string text )
  {
#if DEBUG
    Debug.Log(text);
#endif
  }
  public  static  void Log( Object obj )
  {
#if DEBUG
    Debug.Log(obj);
#endif
  }

	public	static	void DTLog( string text )
	{
#if DEBUG
    Debug.Log(text);
#endif
	}
	public	static	void DTLog( Object obj )
	{
#if DEBUG
    Debug.Log( obj );
#endif
	}
  public  static  void Assert( bool condition, string str )
  {
#if DEBUG
    if (!condition)
      Debug.LogError(str);
#endif
  }

  public  static  void Assert( string str )
  {
#if DEBUG
    Debug.LogError(str);
#endif
  }

	public	static	void DTError( string text )
	{
#if DEBUG
    if (text != string.Empty)
      Debug.LogError(text);
		DTLog( text );
#endif
	}

  public  static  void HandleLog(string condition, string stackTrace, LogType type)
  {
  }

  public  static  void RegistCallback()
  {
  }
}
