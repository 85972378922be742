// The start: does the part of the game's scene (its cameras, AdManager and Main) and runs the engine
// stand-in frame by frame from an input script, one command a line (see the README).
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;

public static class GameStart
{
	// The scene's objects, as Const.Init and Main find them by name; Main wakes last.
	public static void CreateScene(string server)
	{
		// Only Main Camera gets the MainCamera tag; the others are found by name alone.
		foreach (string name in new[] { "Camera", "Main Camera", "GUICamera", "GUIUpperCamera", "GUITopCamera" })
		{
			GameObject cam = new GameObject(name);
			Camera camera = cam.AddComponent<Camera>();
			if (name == "Main Camera") { cam.tag = "MainCamera"; }
			// The GUI cameras are fitted onto the GUI plane z = 0, which they must see from there.
			if (name.StartsWith("GUI")) { camera.nearClipPlane = -1000f; }
		}
		new GameObject("AdManager").AddComponent<AdManager>();
		new GameObject("Main").AddComponent<Main>();
		if (server != null) { HttpRequestManager.SetHostServer(server); }
	}

	/// <summary>
	/// The invariant culture makes 1.5 parse the same under any system locale.
	/// </summary>
	static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	// Runs the script's commands; its end, or quit, quits the application.
	public static void RunScript(TextReader script)
	{
		string line;
		// A quit requested from inside the game also ends the loop before the next line is read.
		while (!EngineRunner.isQuitRequested && (line = script.ReadLine()) != null)
		{
			line = line.Trim();
			// Blank lines and lines starting with # are skipped without a frame running.
			if (line.Length == 0 || line.StartsWith("#")) { continue; }
			Debug.Log("[frame " + Time.frameCount + "] > " + line);
			// Runs of spaces count as one, so a[0] is the command and the rest are its arguments.
			string[] a = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			// A missing or malformed number skips only that line, with an error logged. Any other
			// exception still leaves the loop.
			try
			{
				if (!Run(a, line)) { break; }
			}
			catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
			{
				Debug.LogError("bad command: " + line);
			}
		}
		// The quit is sent whichever way the loop ends, before the exception count is logged.
		EngineRunner.SendApplicationQuit();
		Debug.Log("quit at frame " + Time.frameCount + ", " + EngineRunner.exceptions.Count + " exception(s)");
	}

	static bool Run(string[] a, string line)
	{
		switch (a[0])
		{
			case "wait":
				// wait N runs N frames.
				EngineRunner.Run(int.Parse(a[1]));
				break;
			case "tap":
				// tap x y runs one frame with the button held at that screen point and one with it
				// released, so both the down and the up edge are seen.
				Input.mousePosition = new Vector3(F(a[1]), F(a[2]), 0f);
				Input.SetMouseButton(0, true);
				EngineRunner.Frame();
				Input.SetMouseButton(0, false);
				EngineRunner.Frame();
				break;
			case "drag":
				Vector3 from = new Vector3(F(a[1]), F(a[2]), 0f);
				Vector3 to = new Vector3(F(a[3]), F(a[4]), 0f);
				// drag x1 y1 x2 y2 n gives a down frame at the start, n frames of even steps, then
				// an up frame. For example, n 4 from 0 to 100 passes 25, 50, 75 and 100. With n 0
				// the loop never runs, so there is no division by zero.
				int frames = int.Parse(a[5]);
				Input.mousePosition = from;
				Input.SetMouseButton(0, true);
				EngineRunner.Frame();
				for (int i = 1; i <= frames; i++)
				{
					Input.mousePosition = Vector3.Lerp(from, to, (float)i / frames);
					EngineRunner.Frame();
				}
				Input.SetMouseButton(0, false);
				EngineRunner.Frame();
				break;
			case "press":
				// press movie button presses an LWF button by name, without any pointer input.
				if (!LWFObject.PressButton(a[1], a[2])) { Debug.Log("no live movie " + a[1]); }
				break;
			case "key":
				// The key is released without a frame of its own, so the release is first seen on
				// the next command's frame.
				Input.SetKey(a[1], true);
				EngineRunner.Frame();
				Input.SetKey(a[1], false);
				break;
			case "dialog":
				if (!NativeDialogObject.Answer(int.Parse(a[1]))) { Debug.Log("no dialog is open"); }
				break;
			case "gui":
				// This takes the whole rest of the line after the command word, so a button label
				// may hold spaces.
				GUI.PressButton(line.Substring(4).Trim());
				break;
			case "guitext":
				// guitext index text empties the field when text is left out. Only a[2] is used,
				// so the text cannot contain spaces.
				GUI.SetTextField(int.Parse(a[1]), a.Length > 2 ? a[2] : string.Empty);
				break;
			case "pause":
				EngineRunner.SendApplicationPause(true);
				break;
			case "resume":
				EngineRunner.SendApplicationPause(false);
				break;
			case "dump":
				Debug.Log(Dump());
				break;
			case "quit":
				// Returning false is the only way a command stops the script loop.
				return false;
			default:
				Debug.LogError("unknown command: " + line);
				break;
		}
		return true;
	}

	static void DumpObject(StringBuilder sb, Transform t, int depth)
	{
		sb.Append(' ', depth * 2).Append(t.gameObject.name).AppendLine(t.gameObject.activeSelf ? "" : " (inactive)");
		// Roots are dumped at depth 1 and list their children at depth 2, which list none, so only
		// roots and their direct children appear.
		for (int i = 0; i < t.childCount && depth < 2; i++) { DumpObject(sb, t.GetChild(i), depth + 1); }
	}

	// The live objects and their children, what the debug GUI showed, the board in play and the
	// save's main values.
	public static string Dump()
	{
		StringBuilder sb = new StringBuilder("dump: mode " + Main.GetMode() + "\n");
		foreach (GameObject go in EngineRunner.LiveObjects())
		{
			// The bool test skips objects already destroyed. Only roots start a tree here;
			// children come through their parents.
			if (go && go.transform.parent == null) { DumpObject(sb, go.transform, 1); }
		}
		foreach (string s in GUI.shown) { sb.AppendLine("  gui " + s); }
		GameObject game = GameObject.Find("Game");
		GameMain main = game ? game.GetComponent<GameMain>() : null;
		// mField is private in GameMain, so it is read by reflection. With no Game object or no
		// GameMain, the board line is left out.
		object field = main ? typeof(GameMain).GetField("mField", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main) : null;
		if (field != null) { sb.Append("  board ").AppendLine(((GameEngine.Field)field).DebugLog(false)); }
		sb.Append("  stage ").Append(PrefsMan.nowStageId).Append(", openStageTop ").Append(PrefsMan.openStageTop)
			.Append(", openAreaTop ").Append(PrefsMan.openAreaTop).Append(PrefsMan.isClear ? ", game clear" : "").Append(", stars");
		foreach (Params.Stage stage in Params.stage) { sb.Append(' ').Append(stage.stageStar); }
		sb.Append(" (all ").Append(Params.GetAllStarNum()).Append(")\n  hearts ").Append(PrefsMan.heartNum)
			.Append(", gold ").Append(PrefsMan.gold).Append(", exp ").Append(PrefsMan.exp)
			.Append(", items attack ").Append(PrefsMan.itemAttack1Num).Append(" heal ").Append(PrefsMan.itemHeal1Num)
			.Append(" hint ").Append(PrefsMan.itemAddStaminaNum).Append(" remove ").Append(PrefsMan.itemRemoveTerrain1Num);
		return sb.ToString();
	}
}

static class Program
{
	static int Main(string[] args)
	{
		string script = null;
		string server = null;
		int[] solver = null;
		// The default save folder sits next to the executable; --data replaces it.
		Application.persistentDataPath = Path.Combine(AppContext.BaseDirectory, "save");
		for (int i = 0; i < args.Length; i++)
		{
			// Each option takes its value from the next argument. Any other argument is the script
			// path, and the last one wins.
			switch (args[i])
			{
				case "--data": Application.persistentDataPath = args[++i]; break;
				case "--server": server = args[++i]; break;
				// --solver takes two numbers, the first and the last stage, as in --solver 3 7.
				case "--solver": solver = new[] { int.Parse(args[++i]), int.Parse(args[++i]) }; break;
				default: script = args[i]; break;
			}
		}
		// What the scene's inspector would set: the stages the debug solver runs over.
		if (solver != null)
		{
			PrefsMan.solverModeStart = solver[0];
			PrefsMan.solverModeEnd = solver[1];
			// The run starts at the first solver stage.
			PrefsMan.nowStageId = solver[0];
		}
		// With no script, or -, commands are read from standard input.
		using (TextReader input = script == null || script == "-" ? Console.In : new StreamReader(script))
		{
			// The scene is built before the first command runs, so Main exists when the first
			// frame is played.
			GameStart.CreateScene(server);
			GameStart.RunScript(input);
		}
		return 0;
	}
}
