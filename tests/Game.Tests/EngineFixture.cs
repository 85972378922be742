using System;
using System.Collections;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in and the game keep static state: tests run one at a time, each from an empty
// scene and an empty save folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest : IDisposable
{
	protected readonly string mSaveDir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

	protected EngineTest()
	{
		EngineRunner.Reset();
		Application.targetFrameRate = 30;
		Application.persistentDataPath = mSaveDir;
		TimeMan.SetServerTime(DateTime.Now);
	}

	public virtual void Dispose()
	{
		// A message or coroutine of the game that threw is a failure, though the engine goes on.
		System.Collections.Generic.List<Exception> thrown = new System.Collections.Generic.List<Exception>(EngineRunner.exceptions);
		EngineRunner.Reset();
		if (Directory.Exists(mSaveDir))
		{
			Directory.Delete(mSaveDir, true);
		}
		Assert.Empty(thrown);
	}

	// A free port of 127.0.0.1, for the server stand-in.
	protected static int FreePort()
	{
		System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		probe.Start();
		int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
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

	// The game's data as Setup loads it: param.csv, string.ini, then Params.
	protected static void LoadData()
	{
		DataMan.Parse(((TextAsset)Resources.Load(Const.cPARAM_CSV)).text);
		DataMan.ParseStrIni(((TextAsset)Resources.Load(Const.cSTRING_INI)).text);
		IEnumerator load = Params.LoadResource();
		while (load.MoveNext())
		{
		}
	}

	// The scene's cameras, found by name as Const.Init does.
	protected static void CreateCameras()
	{
		foreach (string name in new[] { "Camera", "Main Camera", "GUICamera", "GUIUpperCamera", "GUITopCamera" })
		{
			new GameObject(name).AddComponent<Camera>();
		}
		Const.Init();
	}

	// Starts the application again on the same save folder: what was not saved is lost.
	protected void Restart()
	{
		Application.persistentDataPath = mSaveDir;
		LoadData();
	}
}
