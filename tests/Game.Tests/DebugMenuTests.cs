using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The debug menu and the solver run, reached as Setup reaches them: with a solver range set
// before the game wakes (the start's --solver).
public class DebugMenuTests : GameTest
{
	static void Solver(int start, int end)
	{
		PrefsMan.solverModeStart = start;
		PrefsMan.solverModeEnd = end;
		PrefsMan.nowStageId = start;
		Until(() => Main.GetMode() == Mode.DebugMenu && GUI.shown.Count > 0);
	}

	static void Gui(string button)
	{
		GUI.PressButton(button);
		EngineRunner.Frame();
	}

	[Fact]
	public void TheMenuShowsTheSaveAndItsSaveKeepsWhatWasTyped()
	{
		PrefsMan.exp = 100;
		Solver(0, 0);
		Assert.Contains("[2] 5", GUI.shown);
		Assert.Contains("[3] 100", GUI.shown);
		GUI.SetTextField(2, "3");
		GUI.SetTextField(4, "999");
		// Out of the solver's range, Start leads to the map.
		GUI.SetTextField(10, "-1");
		EngineRunner.Frame();
		Gui("Save");
		Assert.Equal(999, PrefsMan.gold);
		Assert.Equal(3, PrefsMan.heartNum);
		Gui("Start");
		Until(() => IsOpen("UIWorld"));
		Assert.Equal(100, PrefsMan.exp);
		EngineRunner.SendApplicationQuit();
		Restart();
		Assert.Equal(999, PrefsMan.gold);
		Assert.Equal(3, PrefsMan.heartNum);
	}

	[Fact]
	public void TheSolverRunSolvesEachStageOfItsRangeAndWritesTheMoves()
	{
		File.Delete("solvedstage_0-1.txt");
		Solver(0, 1);
		Gui("Start");
		Until(() => Main.GetMode() == Mode.Game);
		Until(() => Main.GetMode() == Mode.DebugMenu && PrefsMan.solverModeStart == -1, 3000);
		string solved = File.ReadAllText("solvedstage_0-1.txt");
		MatchCollection wins = Regex.Matches(solved, "Move:Win:,([RLUD,]*),End");
		Assert.Equal(2, wins.Count);

		// Back to the map and into stage 1, played for real, where the first solution wins.
		Gui("Start");
		BootToMap();
		GameEngine.Field f = EnterStage(0);
		Assert.NotNull(f.player[f.ConvId(2, 3)].viewObject);
		foreach (string move in wins[0].Groups[1].Value.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries))
		{
			f.MovePlayer(move == "R" ? 1 : move == "L" ? -1 : 0, move == "D" ? 1 : move == "U" ? -1 : 0);
			IEnumerator sync = f.Sync();
			while (sync.MoveNext())
			{
				EngineRunner.Frame();
			}
		}
		Assert.True(f.IsWin());
	}

	[Fact]
	public void ARunPastTheLastStageEndsAfterItAndTheSaveStillOpensTheMap()
	{
		File.Delete("solvedstage_3-9.txt");
		Solver(3, 9);
		Gui("Start");
		Until(() => Main.GetMode() == Mode.Game);
		Until(() => Main.GetMode() == Mode.DebugMenu && PrefsMan.solverModeStart == -1, 3000);
		Assert.Contains("Move:Win:", File.ReadAllText("solvedstage_3-9.txt"));
		Reboot();
		BootToMap();
	}
}
