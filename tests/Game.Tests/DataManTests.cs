/*
 * Checks that the shipped data gives a value for every EId and SId, and pins DataMan's parsing
 * rules with small inline texts.
 */
using UnityEngine;
using Xunit;

public class DataManTests : EngineTest
{
	[Fact]
	public void ShippedFilesHoldEveryIdTheCodeReads()
	{
		DataMan.SetDebugOn(true);
		LoadData();
		foreach (EId id in System.Enum.GetValues(typeof(EId)))
		{
			Assert.NotEmpty(DataMan.GetFArray(id));
		}
		foreach (SId id in System.Enum.GetValues(typeof(SId)))
		{
			Assert.NotEqual(string.Empty, DataMan.GetS(id));
		}
		Assert.Equal("１２：３４", Const.ChangeHan2Zen("12:34"));
		Assert.Equal("星が３個必要です", Const.CreateStr(SId.DialogWindow91, new string[] { "%star", "3" }));
	}

	[Fact]
	public void RowsAreNameThenNumbersAndASecondParseReplaces()
	{
		GameObject first = DataMan.CreateInstance();
		Assert.Same(first, DataMan.CreateInstance());

		// Lines starting with # and blank lines are skipped, \r\n endings and spaces around
		// numbers are accepted, and the unknown NoSuchId row is dropped without stopping the
		// parse.
		DataMan.Parse("# comment\nShadowOffset, 1, 2.5 ,-3\r\nNoSuchId,1\n\nHintStepNum,3\n");
		Assert.Equal(new Vector3(1f, 2.5f, -3f), DataMan.GetVec3(EId.ShadowOffset));
		Assert.Equal(new Vector2(1f, 2.5f), DataMan.GetVec2(EId.ShadowOffset));
		Assert.Equal(2.5f, DataMan.GetF(EId.ShadowOffset, 1));
		Assert.Equal(3, DataMan.GetI(EId.HintStepNum));
		// HintStepNum holds one value, so index 5 is past the row's end and reads as 0.
		Assert.Equal(0f, DataMan.GetF(EId.HintStepNum, 5));
		// A second parse replaces the earlier row for the same id instead of failing on the
		// duplicate.
		DataMan.Parse("HintStepNum,4\n");
		Assert.Equal(4, DataMan.GetI(EId.HintStepNum));
		DataMan.SetFArray(EId.HintStepNum, new float[] { 7f });
		Assert.Equal(7, DataMan.GetI(EId.HintStepNum));

		// Only the first = splits the key from the text, so "はい=OK" keeps its own =, and the #
		// line is ignored.
		DataMan.ParseStrIni("# Yes=x\r\nYes=はい=OK\r\nNo=いいえ\n");
		Assert.Equal("はい=OK", DataMan.GetS(SId.Yes));
		Assert.Equal("いいえ", DataMan.GetS(SId.No));
	}
}
