// Stand-in for the Unity engine's player loop (UnityEngine): the runner that the start and the tests
// drive, one frame at a time, with coroutines and the yield instructions the game uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float mSeconds;
		public WaitForSeconds(float seconds) { mSeconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		readonly MonoBehaviour mOwner;
		readonly Stack<IEnumerator> mStack = new Stack<IEnumerator>();
		internal readonly string mMethodName;
		internal bool mDone;
		object mWait;
		int mResumeFrame;
		float mResumeTime;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string method_name)
		{
			mOwner = owner;
			mMethodName = method_name;
			mStack.Push(routine);
		}

		// Runs up to the next yield; a nested IEnumerator runs at once in place.
		internal void Step()
		{
			while (!mDone && mStack.Count > 0)
			{
				IEnumerator top = mStack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					EngineRunner.Report(e);
					Stop();
					return;
				}
				if (!more)
				{
					mStack.Pop();
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator)
				{
					mStack.Push((IEnumerator)y);
					continue;
				}
				mWait = y;
				mResumeFrame = Time.frameCount + 1;
				if (y is WaitForSeconds)
				{
					mResumeTime = Time.time + ((WaitForSeconds)y).mSeconds;
				}
				return;
			}
			Stop();
		}

		internal bool IsReady(bool end_of_frame)
		{
			if (mDone) { return false; }
			if (mWait is WaitForEndOfFrame) { return end_of_frame; }
			if (end_of_frame) { return false; }
			if (mWait is WaitForSeconds) { return Time.time >= mResumeTime; }
			if (mWait is Coroutine) { return ((Coroutine)mWait).mDone; }
			return Time.frameCount >= mResumeFrame;
		}

		internal void Stop()
		{
			mDone = true;
			mOwner.mCoroutines.Remove(this);
		}
	}

	public static class EngineRunner
	{
		static readonly List<GameObject> sObjects = new List<GameObject>();
		static readonly List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
		static readonly List<KeyValuePair<Object, float>> sDestroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, MethodInfo> sMethods = new Dictionary<string, MethodInfo>();
		static readonly List<Action> sPosted = new List<Action>();

		// Exceptions thrown by the game's messages and coroutines; like the engine, the runner logs
		// them and goes on.
		public static readonly List<Exception> exceptions = new List<Exception>();
		public static bool isQuitRequested { get; internal set; }

		internal static void Register(GameObject go) { sObjects.Add(go); }
		internal static void Register(Component c)
		{
			if (c is MonoBehaviour) { sBehaviours.Add((MonoBehaviour)c); }
		}
		internal static void Unregister(GameObject go) { sObjects.Remove(go); }
		internal static void Unregister(Component c)
		{
			if (c is MonoBehaviour) { sBehaviours.Remove((MonoBehaviour)c); }
		}
		public static GameObject[] LiveObjects() { return sObjects.ToArray(); }
		internal static void QueueDestroy(Object obj, float time) { sDestroyQueue.Add(new KeyValuePair<Object, float>(obj, time)); }

		// For the plug-in stand-ins: runs the action in the next frame, after Update.
		internal static void Post(Action action) { sPosted.Add(action); }

		internal static void Report(Exception e)
		{
			if (e is TargetInvocationException && e.InnerException != null) { e = e.InnerException; }
			exceptions.Add(e);
			Debug.LogError(e.ToString());
		}

		// The message method of that name, also when private or declared only on a base class; the
		// most derived one wins.
		internal static MethodInfo FindMethod(Type type, string name)
		{
			string key = type.FullName + ":" + name;
			MethodInfo found;
			if (sMethods.TryGetValue(key, out found)) { return found; }
			for (Type t = type; t != null && found == null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name) { found = m; break; }
				}
			}
			sMethods[key] = found;
			return found;
		}

		internal static void SendMessage(MonoBehaviour mb, string name, params object[] args)
		{
			MethodInfo m = FindMethod(mb.GetType(), name);
			if (m == null) { return; }
			try
			{
				object ret = m.Invoke(mb, m.GetParameters().Length == 0 ? null : args);
				if (ret is IEnumerator) { mb.StartCoroutine((IEnumerator)ret); }
			}
			catch (Exception e)
			{
				Report(e);
			}
		}

		static bool IsLive(MonoBehaviour mb) { return !mb.mDestroyed && mb.isActiveAndEnabled; }

		// One frame: Start for new behaviours, Update, OnGUI, the coroutines, the end of the frame and
		// the destructions that are due.
		public static void Frame()
		{
			Time.Advance();
			MonoBehaviour[] list = sBehaviours.ToArray();
			foreach (MonoBehaviour mb in list)
			{
				if (!mb.mStarted && IsLive(mb))
				{
					mb.mStarted = true;
					SendMessage(mb, "Start");
				}
			}
			foreach (MonoBehaviour mb in list)
			{
				if (mb.mStarted && IsLive(mb))
				{
					SendMessage(mb, "Update");
				}
			}
			GUI.BeginPass();
			foreach (MonoBehaviour mb in list)
			{
				if (mb.mStarted && IsLive(mb))
				{
					SendMessage(mb, "OnGUI");
				}
			}
			Action[] posted = sPosted.ToArray();
			sPosted.Clear();
			foreach (Action action in posted)
			{
				try { action(); } catch (Exception e) { Report(e); }
			}
			StepCoroutines(false);
			StepCoroutines(true);
			foreach (KeyValuePair<Object, float> d in sDestroyQueue.ToArray())
			{
				if (d.Value <= Time.time)
				{
					sDestroyQueue.Remove(d);
					if (d.Key) { d.Key.DestroyNow(); }
				}
			}
			Input.EndFrame();
		}

		static void StepCoroutines(bool end_of_frame)
		{
			foreach (MonoBehaviour mb in sBehaviours.ToArray())
			{
				foreach (Coroutine co in mb.mCoroutines.ToArray())
				{
					if (!mb.mDestroyed && co.IsReady(end_of_frame)) { co.Step(); }
				}
			}
		}

		public static void Run(int frames)
		{
			for (int i = 0; i < frames; i++)
			{
				Frame();
			}
		}

		// Runs frames until the condition holds; false when it did not within max_frames.
		public static bool RunUntil(Func<bool> condition, int max_frames)
		{
			for (int i = 0; i < max_frames; i++)
			{
				if (condition()) { return true; }
				Frame();
			}
			return condition();
		}

		public static void SendApplicationPause(bool pause)
		{
			foreach (MonoBehaviour mb in sBehaviours.ToArray())
			{
				if (!mb.mDestroyed) { SendMessage(mb, "OnApplicationPause", pause); }
			}
		}

		public static void SendApplicationQuit()
		{
			foreach (MonoBehaviour mb in sBehaviours.ToArray())
			{
				if (!mb.mDestroyed) { SendMessage(mb, "OnApplicationQuit"); }
			}
			PlayerPrefs.Save();
		}

		// Destroys every object and starts the clock again, so that tests begin from an empty scene.
		public static void Reset()
		{
			foreach (GameObject go in sObjects.ToArray())
			{
				if (go && go.transform.parent == null) { go.DestroyNow(); }
			}
			sObjects.Clear();
			sBehaviours.Clear();
			sDestroyQueue.Clear();
			sPosted.Clear();
			exceptions.Clear();
			isQuitRequested = false;
			Time.Reset();
			Input.Reset();
			GUI.Reset();
		}
	}
}
