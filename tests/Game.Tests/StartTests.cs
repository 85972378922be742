using System;
using System.IO;
using Xunit;

// The start's scene with a script of its own: boot to the map, quit, and the save stays.
public class StartTests : GameTest
{
	[Fact]
	public void AScriptBootsToTheMapAndItsQuitLeavesTheSave()
	{
		GameStart.RunScript(new StringReader("wait 100\ntap 320 568\nwait 60\npress UI/btn_stop/btn_stop ins_btn_stop_rect\nwait 200\nquit\n"));
		Assert.Equal(Mode.SelectStage, Main.GetMode());
		string uuid = PrefsMan.GetUUID();
		int gold = PrefsMan.gold;
		Restart();
		Assert.NotEmpty(uuid);
		Assert.Equal(uuid, PrefsMan.GetUUID());
		Assert.Equal(DateTime.Now.Date, PrefsMan.loginBonusDateTime.Date);
		Assert.True(gold > 0);
		Assert.Equal(gold, PrefsMan.gold);
	}
}
