// MemShuffleに値を持つオブジェクトの基底.
// Serialize/Deserialize は MemShuffle のJSONをそのまま使う.
public abstract class HasMemShuffleSerializeObj
{
	protected MemShuffle mMemShuffle;
	/// <summary>
	/// The slot count is kept for IsValid. Deserialize does not change it, so a loaded value with a
	/// different slot count fails IsValid.
	/// </summary>
	int mNum;

	protected void InitMemShuffle(int num, bool no_shuffle)
	{
		mNum = num;
		mMemShuffle = new MemShuffle();
		mMemShuffle.Init(num, no_shuffle);
	}

	/// <summary>
	/// mMemShuffle starts null, so InitMemShuffle or Deserialize must run before any of these
	/// accessors.
	/// </summary>
	public int GetI(int id) { return mMemShuffle.GetValueI(id); }
	public void SetI(int id, int v) { mMemShuffle.SetValueI(id, v); }
	public bool GetB(int id) { return mMemShuffle.GetValueI(id) != 0; }
	public void SetB(int id, bool v) { mMemShuffle.SetValueI(id, v ? 1 : 0); }

	public virtual string Serialize()
	{
		return mMemShuffle.Serialize();
	}

	public virtual void Deserialize(string str)
	{
		mMemShuffle = MemShuffle.Deserialize(str);
	}

	public virtual bool IsValid()
	{
		return mMemShuffle != null && mMemShuffle.IsValid(mNum);
	}
}
