// LWFのムービーで数字を表示する.
// instance_names[0]が1の位、[1]が10の位... 数字nはムービーのn+1フレーム目.
public class UICounter
{
	LWFObjectWrap mLwf;
	string[] mInstanceNames;
	/// <summary>
	/// Base that each digit slot counts in; with 10, a number with more digits than slots loses its
	/// high digits, so 1234 on three slots shows 234.
	/// </summary>
	int mRadix;
	int mNum;
	bool mIsVisible = true;
	bool mIsZeroSuppress;

	public UICounter(LWFObjectWrap lwf, string[] instance_names, int radix = 10)
	{
		mLwf = lwf;
		mInstanceNames = instance_names;
		mRadix = radix;
	}

	public int GetNum()
	{
		return mNum;
	}

	// is_zero_suppress: 上の桁の0を表示しない.
	public void SetNum(int num, bool is_zero_suppress = false)
	{
		mNum = num;
		mIsZeroSuppress = is_zero_suppress;
		Sync();
	}

	public void SetVisible(bool visible)
	{
		mIsVisible = visible;
		Sync();
	}

	void Sync()
	{
		// Negative numbers are drawn as 0.
		int rest = mNum < 0 ? 0 : mNum;
		for (int i = 0; i < mInstanceNames.Length; i++)
		{
			int digit = rest % mRadix;
			// Zero suppression never hides the ones slot, and hides a higher slot once the
			// remaining value is 0, so 5 on three slots shows only "5" while 305 keeps its middle
			// 0.
			bool visible = mIsVisible && !(mIsZeroSuppress && i > 0 && rest == 0);
			mLwf.SetVisibleMovie(mInstanceNames[i], visible);
			mLwf.GotoAndStopMovie(mInstanceNames[i], digit + 1);
			rest /= mRadix;
		}
	}
}
