/// <summary>
/// 履歴保存付きの有限長キュー.
/// </summary>
public class HistoryQueue<T>
{
    /// <summary>
    /// Fixed-size ring buffer; Push overwrites the oldest slot once full. Init must run before
    /// Push, GetRaw or GetTop, since the parameterless constructor leaves this array null.
    /// </summary>
    private T[] mQueue;
    private int mTop; // データ用の変数.
    private int mCount;

    /// <summary>
    /// コンストラクター.
    /// </summary>
    public HistoryQueue()
    {

    }

    /// <summary>
    /// コンストラクター.
    /// </summary>
    public HistoryQueue(int length, T init_data)
    {
        Init(length, init_data);
    }

    /// <summary>
    /// 情報を削除.
    /// </summary>
    public void Clear()
    {
        mTop = 0;
        mCount = 0;
    }

    /// <summary>
    /// 初期化.
    /// </summary>
    public void Init(int length, T init_data)
    {
        mQueue = new T[length];
        for (int i = 0; i < mQueue.Length; i++)
        {
            mQueue[i] = init_data;
        }
        mTop = 0; // データ用の変数.
        mCount = 0;
    }

    /// <summary>
    /// 値のプッシュ(push).
    /// </summary>
    /// <param name="obj"></param>
    public void Push(T obj)
    {
        mQueue[mTop] = obj;
        mTop = (mTop + 1) % mQueue.Length;
        if (mCount < mQueue.Length)
        {
            mCount += 1;
        }
    }

    /// <summary>
    /// 格納位置つまりpushした順に値を参照.
    /// </summary>
    public T GetRaw(int id)
    {
        return mQueue[id];
    }

    /// <summary>
    /// 引数offset分だけ過去のpush値を取得する.
    /// </summary>
    public T GetTop(int offset = 0)
    {
        offset += 1;
        // Adding the length keeps the dividend non-negative for offsets up to Length - 1, because
        // C# % keeps the sign of the left operand. Example with length 4, mTop 1, offset 0: (1 - 1
        // + 4) % 4 = 0, the latest push.
        int id = (mTop - offset + mQueue.Length) % mQueue.Length;
        return GetRaw(id);
    }

    /// <summary>
    /// キューの長さを取得します
    /// </summary>
    public int Length
    {
        get
        {
            return mQueue.Length;
        }
    }

    /// <summary>
    /// データ数を取得します.
    /// </summary>
    public int Count
    {
        get
        {
            return mCount;
        }
    }
}
