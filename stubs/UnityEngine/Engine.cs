// Stand-in for the Unity engine's services (UnityEngine): game time, logging, the screen, the
// application, saved preferences, input set by a script, cameras and the mesh and material data
// the game builds. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; private set; }
		public static float time { get; private set; }
		public static int frameCount { get; private set; }

		// Each frame advances the game time by 1/Application.targetFrameRate; frames run unpaced.
		internal static void Advance()
		{
			// A targetFrameRate of 0 or below, the default here, gives steps of 1/30 s; Unity
			// measures the real time between frames instead.
			deltaTime = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30);
			time += deltaTime;
			frameCount++;
		}

		internal static void Reset()
		{
			deltaTime = 0f;
			time = 0f;
			frameCount = 0;
		}
	}

	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception,
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
	}

	public static class Screen
	{
		/// <summary>
		/// These sizes are fixed, where Unity reports the device's screen.
		/// </summary>
		public static int width { get { return 640; } }
		public static int height { get { return 1136; } }
		public static float dpi { get { return 326f; } }
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork,
	}

	public static class Application
	{
		static string sPersistentDataPath = Path.Combine(Path.GetTempPath(), "game-persistent");

		public static int targetFrameRate { get; set; }
		public static ThreadPriority backgroundLoadingPriority { get; set; }
		public static string streamingAssetsPath { get { return Resources.rootPath; } }
		/// <summary>
		/// Always reachable over LAN whatever the host's network, unlike Unity, which reports the
		/// device's connection.
		/// </summary>
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static bool isEditor { get { return false; } }

		// The runner points this at the folder where saved data is kept.
		public static string persistentDataPath
		{
			get { return sPersistentDataPath; }
			// Unity's persistentDataPath has no setter; here setting it drops the loaded
			// preferences, so the next read loads the new folder's file.
			set { sPersistentDataPath = value; PlayerPrefs.Unload(); }
		}

		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
		/// <summary>
		/// Only sets EngineRunner's flag, where Unity's player shuts down.
		/// </summary>
		public static void Quit() { EngineRunner.isQuitRequested = true; }
	}

	// The device's busy indicator: logged.
	public static class Handheld
	{
		public static void StartActivityIndicator() { Debug.Log("Handheld: activity indicator on"); }
		public static void StopActivityIndicator() { Debug.Log("Handheld: activity indicator off"); }
	}

	// Kept in a file under Application.persistentDataPath, written by Save and when the application
	// quits, as the engine does.
	public static class PlayerPrefs
	{
		static Dictionary<string, string> sValues;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		internal static void Unload() { sValues = null; }

		static Dictionary<string, string> Values
		{
			get
			{
				if (sValues == null)
				{
					sValues = new Dictionary<string, string>();
					if (File.Exists(FilePath))
					{
						foreach (string line in File.ReadAllLines(FilePath))
						{
							int tab = line.IndexOf('\t');
							if (tab > 0) { sValues[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1)); }
						}
					}
				}
				return sValues;
			}
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
		static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '\\' && i + 1 < s.Length)
				{
					char c = s[++i];
					sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
				}
				else
				{
					sb.Append(s[i]);
				}
			}
			return sb.ToString();
		}

		static void Set(string key, string value)
		{
			Values[key] = value;
		}

		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> pair in Values)
			{
				lines.Add(Escape(pair.Key) + "\t" + Escape(pair.Value));
			}
			File.WriteAllLines(FilePath, lines);
		}


		public static void SetInt(string key, int value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }
		public static void SetFloat(string key, float value) { Set(key, value.ToString("R", CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }

		public static int GetInt(string key, int defaultValue = 0)
		{
			int v;
			return Values.ContainsKey(key) && int.TryParse(Values[key], NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
		}
		public static float GetFloat(string key, float defaultValue = 0f)
		{
			float v;
			return Values.ContainsKey(key) && float.TryParse(Values[key], NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
		}
		public static string GetString(string key, string defaultValue = "")
		{
			return Values.ContainsKey(key) ? Values[key] : defaultValue;
		}
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled,
	}

	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	// The mouse, touches and keys are set by the runner's script between frames; a button is down
	// in the first frame it is held and up in the first frame it is released.
	public static class Input
	{
		static readonly bool[] sButtons = new bool[3];
		static readonly bool[] sPrevButtons = new bool[3];
		static readonly HashSet<string> sKeys = new HashSet<string>();

		public static Vector3 mousePosition { get; set; }
		public static Touch[] touches { get; set; }
		public static int touchCount { get { return touches.Length; } }

		static Input() { touches = new Touch[0]; }

		public static void SetMouseButton(int button, bool held) { sButtons[button] = held; }
		public static void SetKey(string name, bool held)
		{
			if (held) { sKeys.Add(name); } else { sKeys.Remove(name); }
		}

		public static bool GetMouseButton(int button) { return sButtons[button]; }
		public static bool GetMouseButtonDown(int button) { return sButtons[button] && !sPrevButtons[button]; }
		public static bool GetMouseButtonUp(int button) { return !sButtons[button] && sPrevButtons[button]; }
		public static bool GetKey(string name) { return sKeys.Contains(name); }
		// "Fire1" is the left mouse button.
		public static bool GetButton(string name) { return GetMouseButton(0); }
		public static bool GetButtonDown(string name) { return GetMouseButtonDown(0); }
		public static bool GetButtonUp(string name) { return GetMouseButtonUp(0); }

		internal static void EndFrame()
		{
			Array.Copy(sButtons, sPrevButtons, sButtons.Length);
		}

		internal static void Reset()
		{
			Array.Clear(sButtons, 0, sButtons.Length);
			Array.Clear(sPrevButtons, 0, sPrevButtons.Length);
			sKeys.Clear();
			mousePosition = Vector3.zero;
			touches = new Touch[0];
		}
	}

	// Perspective or orthographic projection over the whole screen; the transform's scale is not used.
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;

		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }
		float aspect { get { return (float)pixelWidth / pixelHeight; } }

		public static Camera main
		{
			get
			{
				foreach (GameObject go in EngineRunner.LiveObjects())
				{
					Camera cam = go.GetComponent<Camera>();
					// A camera named "Main Camera" also counts here, while Unity matches the
					// MainCamera tag only.
					if (cam != null && go.activeInHierarchy && (go.tag == "MainCamera" || go.name == "Main Camera")) { return cam; }
				}
				return null;
			}
		}

		// Half the view's extent at distance 1 (perspective) or in world units (orthographic).
		Vector2 HalfExtent
		{
			get
			{
				float h = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
				return new Vector2(h * aspect, h);
			}
		}

		Vector2 ToNdc(Vector3 screen) { return new Vector2(screen.x / pixelWidth * 2f - 1f, screen.y / pixelHeight * 2f - 1f); }

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector2 n = ToNdc(position);
			Vector2 e = HalfExtent;
			Quaternion rot = transform.rotation;
			if (orthographic)
			{
				Vector3 local = new Vector3(n.x * e.x, n.y * e.y, nearClipPlane);
				return new Ray(transform.position + rot * local, rot * Vector3.forward);
			}
			Vector3 dir = new Vector3(n.x * e.x, n.y * e.y, 1f);
			return new Ray(transform.position + rot * (dir * nearClipPlane), rot * dir);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector2 n = ToNdc(position);
			Vector2 e = HalfExtent;
			float scale = orthographic ? 1f : position.z;
			return transform.position + transform.rotation * new Vector3(n.x * e.x * scale, n.y * e.y * scale, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 e = HalfExtent;
			float scale = orthographic ? 1f : local.z;
			float nx = local.x / (e.x * scale), ny = local.y / (e.y * scale);
			return new Vector3((nx + 1f) * 0.5f * pixelWidth, (ny + 1f) * 0.5f * pixelHeight, local.z);
		}
	}

	public class Shader : Object
	{
		/// <summary>
		/// Any name gives a new shader, where Unity returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Texture : Object
	{
	}

	public class Material : Object
	{
		public Material(Shader shader) { this.shader = shader; color = Color.white; mainTextureScale = Vector2.one; }

		public Shader shader { get; set; }
		public Color color { get; set; }
		public Texture mainTexture { get; set; }
		public Vector2 mainTextureOffset { get; set; }
		public Vector2 mainTextureScale { get; set; }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; }
		public int[] triangles { get; set; }
		public Vector2[] uv { get; set; }
		public Vector3[] normals { get; set; }
		public Color32[] colors32 { get; set; }
		public Bounds bounds { get; set; }

		public Mesh() { Clear(); }

		public void Clear()
		{
			vertices = new Vector3[0];
			triangles = new int[0];
			uv = new Vector2[0];
			normals = new Vector3[0];
			colors32 = new Color32[0];
		}

		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			Vector3 min = vertices[0], max = vertices[0];
			foreach (Vector3 v in vertices)
			{
				min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
				max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
			}
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[vertices.Length];
			for (int i = 0; i + 2 < triangles.Length; i += 3)
			{
				Vector3 a = vertices[triangles[i]], b = vertices[triangles[i + 1]], c = vertices[triangles[i + 2]];
				Vector3 face = Vector3.Cross(b - a, c - a);
				n[triangles[i]] += face;
				n[triangles[i + 1]] += face;
				n[triangles[i + 2]] += face;
			}
			for (int i = 0; i < n.Length; i++) { n[i] = n[i].normalized; }
			normals = n;
		}
	}

	public class MeshFilter : Component
	{
		Mesh mMesh;
		public Mesh mesh
		{
			get { if (mMesh == null) { mMesh = new Mesh(); } return mMesh; }
			set { mMesh = value; }
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material { get; set; }
		public bool castShadows { get; set; }
		public bool receiveShadows { get; set; }
	}

	public class MeshRenderer : Renderer
	{
	}
}
