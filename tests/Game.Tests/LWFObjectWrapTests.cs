/*
 * Tests the LWF movie wrapper. Buttons registered with a callback report PRESS, RELEASE and
 * RELEASE_PLAYEND as their animations advance, and only one button across all movies can be held
 * at once. Disabling, the nested sleep count and the back key all gate input. Every callback
 * appends name:type to one shared log, so tests assert the exact order of steps. The constructor
 * creates a camera and initialises the wrapper before any movie is added.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class LWFObjectWrapTests : EngineTest
{
	/// <summary>
	/// xUnit builds a new test instance per test, so this log starts empty each time.
	/// </summary>
	readonly List<string> mLog = new List<string>();

	LWFObjectWrap CreateWithButtons(string path, params string[] buttons)
	{
		LWFObjectWrap lwf = LWFObjectWrap.Add(path);
		foreach (string b in buttons)
		{
			// Each button's hit rectangle is the button name plus _rect, and input is sent to that
			// rectangle name.
			lwf.AddButton(b, b + "_rect", (name, type) => mLog.Add(name + ":" + type));
		}
		return lwf;
	}

	public LWFObjectWrapTests()
	{
		new GameObject("Main Camera").AddComponent<Camera>();
		LWFObjectWrap.Initialize();
	}

	[Fact]
	public void APressThenReleaseRunsTheButtonSteps()
	{
		int init_id = -1;
		LWFObjectWrap lwf = LWFObjectWrap.Add("UI/btn_ok/btn_ok", initCallback: id => init_id = id);
		lwf.AddButton("ins_btn_ok", "ins_btn_ok_rect", (name, type) => mLog.Add(name + ":" + type));
		EngineRunner.Frame();
		// After the first frame the init callback has run with the new movie's id.
		Assert.Equal(lwf.LwfId, init_id);

		lwf.InputButton("ins_btn_ok_rect", LWFObject.ButtonInput.Press);
		EngineRunner.Frame();
		Assert.Equal(new[] { "ins_btn_ok:PRESS" }, mLog);
		lwf.InputButton("ins_btn_ok_rect", LWFObject.ButtonInput.Release);
		EngineRunner.Frame();
		Assert.Equal(new[] { "ins_btn_ok:PRESS", "ins_btn_ok:RELEASE" }, mLog);
		// RELEASE_PLAYEND comes once the release animation has reached release_end.
		EngineRunner.Frame();
		Assert.Equal(new[] { "ins_btn_ok:PRESS", "ins_btn_ok:RELEASE", "ins_btn_ok:RELEASE_PLAYEND" }, mLog);

		// Resting in RELEASE_PLAYEND, a new press restarts PRESS.
		Assert.True(LWFObject.PressButton("UI/btn_ok/btn_ok", "ins_btn_ok_rect"));
		// Three frames let PRESS, RELEASE and RELEASE_PLAYEND run again, taking the log from three
		// entries to six.
		EngineRunner.Run(3);
		Assert.Equal(6, mLog.Count);
		// An unknown movie path finds no button, so the press reports false.
		Assert.False(LWFObject.PressButton("UI/no_such/no_such", "ins_btn_ok_rect"));
	}

	[Fact]
	public void OnlyOneButtonIsHeldAtATimeAndRollOutFreesIt()
	{
		LWFObjectWrap a = CreateWithButtons("UI/window_1/window_1", "ins_btn_a");
		LWFObjectWrap b = CreateWithButtons("UI/window_2/window_2", "ins_btn_b");
		a.InputButton("ins_btn_a_rect", LWFObject.ButtonInput.Press);
		EngineRunner.Frame();
		// While a is held, b's press yields nothing for three frames.
		b.PressButton("ins_btn_b_rect");
		EngineRunner.Run(3);
		Assert.Equal(new[] { "ins_btn_a:PRESS" }, mLog);

		// Rolling out of a's rectangle frees the hold without logging a RELEASE, so b then runs
		// all three steps.
		a.InputButton("ins_btn_a_rect", LWFObject.ButtonInput.RollOut);
		EngineRunner.Frame();
		b.PressButton("ins_btn_b_rect");
		EngineRunner.Run(3);
		Assert.Equal(new[] { "ins_btn_a:PRESS", "ins_btn_b:PRESS", "ins_btn_b:RELEASE", "ins_btn_b:RELEASE_PLAYEND" }, mLog);
	}

	[Fact]
	public void DisabledOrSleepingButtonsIgnoreInputAndTheBackKeyReleases()
	{
		LWFObjectWrap lwf = CreateWithButtons("UI/window_5/window_5", "ins_btn_yes", "ins_btn_no");
		lwf.DisableButton("ins_btn_yes");
		lwf.PressButton("ins_btn_yes_rect");
		EngineRunner.Frame();
		Assert.Empty(mLog);
		lwf.EnableButton("ins_btn_yes");

		// Sleep nests: two pushes need two pops, so after one pop input is still ignored.
		LWFObjectWrap.PushButtonSleepAllLWF();
		LWFObjectWrap.PushButtonSleepAllLWF();
		LWFObjectWrap.PopButtonSleepAllLWF();
		lwf.PressButton("ins_btn_yes_rect");
		EngineRunner.Frame();
		Assert.Empty(mLog);
		LWFObjectWrap.PopButtonSleepAllLWF();
		lwf.PressButton("ins_btn_yes_rect");
		EngineRunner.Run(3);
		// Fully awake again, the press logs its three steps.
		Assert.Equal(3, mLog.Count);

		// The back key releases a registered button that rests in its normal loop.
		lwf.RegistBackButton("ins_btn_no");
		Input.SetKey("escape", true);
		// Escape stays held until a fourth entry appears, for at most ten frames.
		Assert.True(EngineRunner.RunUntil(() => mLog.Count == 4, 10));
		Input.SetKey("escape", false);
		EngineRunner.Run(3);
		// No PRESS comes before the back key's RELEASE, so entries 3 and 4 are RELEASE and
		// RELEASE_PLAYEND.
		Assert.Equal(new[] { "ins_btn_no:RELEASE", "ins_btn_no:RELEASE_PLAYEND" }, mLog.GetRange(3, 2));
	}

	[Fact]
	public void LabelsPlayForAFewFramesAndCountersShowDigits()
	{
		LWFObjectWrap lwf = LWFObjectWrap.Add("UI/result/result");
		EngineRunner.Frame();
		lwf.GotoAndPlayMovie("center_middle", "close");
		// WaitPlaying keeps yielding while the label plays. The loop runs one frame per yield and
		// counts them.
		System.Collections.IEnumerator wait = UIUtil.WaitPlaying(lwf, "center_middle");
		int frames = 0;
		while (wait.MoveNext())
		{
			EngineRunner.Frame();
			frames++;
		}
		Assert.InRange(frames, 1, 10);
		Assert.False(lwf.SearchMovieInstance("center_middle").playing);

		UICounter counter = new UICounter(lwf, new[] { "d1", "d10", "d100" });
		// The 7 of 47 shows frame 8 and the 4 shows frame 5, since each digit shows frame digit +
		// 1. With true, the leading hundreds digit is hidden.
		counter.SetNum(47, true);
		Assert.Equal(8, lwf.SearchMovieInstance("d1").currentFrame);
		Assert.Equal(5, lwf.SearchMovieInstance("d10").currentFrame);
		Assert.False(lwf.SearchMovieInstance("d100").visible);
		counter.SetNum(7);
		Assert.True(lwf.SearchMovieInstance("d100").visible);
		// Without the flag, 7 shows d100 and d10 both at frame 1, the frame for 0.
		Assert.Equal(1, lwf.SearchMovieInstance("d10").currentFrame);
		Assert.Equal(7, counter.GetNum());
		counter.SetVisible(false);
		Assert.False(lwf.SearchMovieInstance("d1").visible);

		lwf.SetText("txt_messege", "hello");
		Assert.Equal("hello", lwf.lwf.GetText("txt_messege"));
		LWFObjectWrap.Remove(lwf);
		EngineRunner.Run(2);
		// The wrapper compares equal to null once removed and two frames have run.
		Assert.True(lwf == null);
	}
}
