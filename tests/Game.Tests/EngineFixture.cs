using System;
using UnityEngine;
using Xunit;

// The engine stand-in and the game keep static state: tests run one at a time, each from an empty
// scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest : IDisposable
{
	protected EngineTest()
	{
		EngineRunner.Reset();
		Application.targetFrameRate = 30;
	}

	public void Dispose()
	{
		EngineRunner.Reset();
	}

	protected static void Press(float x, float y)
	{
		Input.mousePosition = new Vector3(x, y, 0f);
		Input.SetMouseButton(0, true);
	}

	protected static void Release()
	{
		Input.SetMouseButton(0, false);
	}
}
