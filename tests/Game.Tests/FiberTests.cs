/*
 * Tests the helpers that step IEnumerator routines: ModeBase and HasFiber step them once per frame
 * on a component, while FiberExec and FiberSequencerList are driven by direct Update calls. Every
 * routine is Count, so the log shows exactly which routines took a step and in what order. Work
 * that is set, added or removed takes effect only at the next update.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class FiberTests : EngineTest
{
	/// <summary>
	/// Exposes ModeBase's protected calls to the test.
	/// </summary>
	class TestMode : ModeBase
	{
		public void Exec(IEnumerator e) { SetExec(e); }
		public void Add(int hash, IEnumerator e) { AddSequence(hash, e); }
		public bool IsExec(int hash) { return IsExecSequence(hash); }
	}

	class TestFiber : HasFiber
	{
		public int updates;
		void Update()
		{
			updates++;
			UpdateFiber();
		}
	}

	/// <summary>
	/// Each step logs the name with its index and then yields. A routine of n steps therefore logs
	/// n entries and ends on its (n+1)th resume; with 1 step, it ends on the second.
	/// </summary>
	static IEnumerator Count(List<string> log, string name, int steps)
	{
		for (int i = 0; i < steps; i++)
		{
			log.Add(name + i);
			yield return null;
		}
	}

	[Fact]
	public void ModeStepsItsSequencesThenItsFiberOnceAFrame()
	{
		List<string> log = new List<string>();
		TestMode mode = new GameObject("Mode").AddComponent<TestMode>();
		mode.Exec(Count(log, "f", 2));
		mode.Add(7, Count(log, "s", 1));
		Assert.True(mode.IsExec(7));

		EngineRunner.Frame();
		// Within one frame the sequence steps before the fiber.
		Assert.Equal(new[] { "s0", "f0" }, log);
		EngineRunner.Frame();
		Assert.Equal(new[] { "s0", "f0", "f1" }, log);
		// The sequence ended in the second frame, so its group is gone.
		Assert.False(mode.IsExec(7));
	}

	[Fact]
	public void DerivedUpdateReplacesTheBaseOneAndStateIdsFollowSetExec()
	{
		List<string> log = new List<string>();
		TestFiber fiber = new GameObject("Fiber").AddComponent<TestFiber>();
		fiber.SetExec(1, Count(log, "a", 5));
		fiber.SetExec(2, Count(log, "b", 5));
		Assert.Equal(2, fiber.GetStateId());
		Assert.Equal(1, fiber.GetPrevStateId());

		EngineRunner.Run(2);
		// One step per frame shows that the derived Update's own UpdateFiber call is the only one
		// that runs.
		Assert.Equal(2, fiber.updates);
		// Only the latest SetExec runs.
		Assert.Equal(new[] { "b0", "b1" }, log);
	}

	[Fact]
	public void FiberExecSwapsAtTheNextUpdateAndCountsThePendingFiber()
	{
		List<string> log = new List<string>();
		FiberExec exec = new FiberExec(null);
		Assert.False(exec.IsExec());
		exec.SetExec(Count(log, "a", 1));
		Assert.True(exec.IsExec());
		exec.Update();
		// a0 was logged by the update above, and b, set afterwards, waits for the next update.
		exec.SetExec(Count(log, "b", 1));
		Assert.Equal(new[] { "a0" }, log);
		exec.Update();
		Assert.Equal(new[] { "a0", "b0" }, log);
		// b's second resume ends it, so nothing is left to run.
		exec.Update();
		Assert.False(exec.IsExec());

		exec.SetExec(Count(log, "c", 3));
		// While paused, Update steps nothing, so c logs no entry and the count stays at 2.
		exec.SetPause(true);
		exec.Update();
		Assert.Equal(2, log.Count);
	}

	[Fact]
	public void SequenceListAddsAndRemovesAtTheNextUpdate()
	{
		List<string> log = new List<string>();
		FiberSequencerList list = new FiberSequencerList();
		Assert.True(list.IsAllEnd());
		list.AddSequence(1, Count(log, "a", 3));
		list.AddSequence(1, Count(log, "b", 3));
		list.AddSequence(Count(log, "d", 1));
		// Queued work counts before it runs.
		Assert.True(list.IsExec(1));
		Assert.True(list.IsExec());
		// The three added routines are still queued, so no sequencer exists yet.
		Assert.Empty(list.GetSequencer());

		list.Update();
		Assert.Equal(new[] { "a0", "b0", "d0" }, log);
		list.RemoveSequence(1);
		// The removal waits for the next update.
		Assert.True(list.IsExec(1));
		// Group 1 is dropped before anything steps, so a and b log nothing more, and d ends on its
		// second resume.
		list.Update();
		Assert.False(list.IsExec(1));
		Assert.False(list.IsExec(0));
		Assert.Equal(3, log.Count);
		Assert.True(list.IsAllEnd());

		list.AddSequence(2, Count(log, "c", 2));
		list.SetPause(true);
		// Paused, so c does not step; after unpausing, the next update logs c0.
		list.Update();
		Assert.Equal(3, log.Count);
		list.SetPause(false);
		list.Update();
		Assert.Equal("c0", log[3]);
	}
}
