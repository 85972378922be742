// Stand-in for the LWF runtime (namespace LWF and the global LWFObject), which draws Flash movies
// in Unity. Nothing is drawn and no movie data is read: movies and buttons exist by instance name
// when asked for, every movie has ten frames with the button labels (normal, press, release,
// rollout and their _end), a movie told to play runs to its end and stops, texts, visibility and
// positions are kept, and a button's press, release and rollOut handlers are called from
// UpdateLWF for inputs that a script or a test queues by button name.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LWF
{
	public class Data
	{
	}

	public class Point
	{
		public float x;
		public float y;
		public Point(float x, float y) { this.x = x; this.y = y; }
	}

	public class Matrix
	{
		public float scaleX = 1f;
		public float scaleY = 1f;
		public float skew0;
		public float skew1;
		public float translateX;
		public float translateY;
	}

	public static class Utility
	{
		public static void CalcMatrixToPoint(out float px, out float py, float x, float y, Matrix m)
		{
			px = x * m.scaleX + y * m.skew0 + m.translateX;
			py = x * m.skew1 + y * m.scaleY + m.translateY;
		}
	}

	public class Button
	{
		readonly string mFullName;
		public Matrix matrix = new Matrix();
		public float width;
		public float height;
		internal Action<Button> press;
		internal Action<Button> release;
		internal Action<Button> rollOut;

		internal Button(string full_name) { mFullName = full_name; }
		public string GetFullName() { return mFullName; }
	}

	public class Movie
	{
		// With no movie data, every movie is this many frames long, with the button labels that
		// LWF buttons carry.
		public const int cFrames = 10;
		internal static readonly Dictionary<string, int> sLabels = new Dictionary<string, int>
		{
			{ "normal", 1 }, { "normal_end", 3 }, { "press", 4 }, { "press_end", 5 },
			{ "release", 6 }, { "release_end", 8 }, { "rollout", 9 }, { "rollout_end", 10 },
		};

		readonly Movie mParent;
		readonly Dictionary<string, Movie> mMovies = new Dictionary<string, Movie>();
		readonly Dictionary<string, Button> mButtons = new Dictionary<string, Button>();
		Action<Movie> mUnload;

		public int currentFrame = 1;
		public int totalFrames = cFrames;
		public bool playing;
		public bool visible = true;
		public float x;
		public float y;

		internal Movie(Movie parent) { mParent = parent; }

		public Movie SearchMovieInstance(string instanceName, bool recursive)
		{
			Movie movie;
			if (!mMovies.TryGetValue(instanceName, out movie))
			{
				movie = new Movie(this);
				mMovies[instanceName] = movie;
			}
			return movie;
		}

		public Button SearchButtonInstance(string instanceName, bool recursive)
		{
			Button button;
			if (!mButtons.TryGetValue(instanceName, out button))
			{
				button = new Button(instanceName);
				mButtons[instanceName] = button;
			}
			return button;
		}

		internal Button FindButton(string fullName)
		{
			Button button;
			if (mButtons.TryGetValue(fullName, out button)) { return button; }
			foreach (Movie child in mMovies.Values)
			{
				button = child.FindButton(fullName);
				if (button != null) { return button; }
			}
			return null;
		}

		public Movie AttachMovie(string linkageName, string attachName, int attachDepth, bool reorder,
			Action<Movie> load, Action<Movie> postLoad, Action<Movie> unload, Action<Movie> enterFrame, Action<Movie> update, Action<Movie> render)
		{
			DetachMovie(attachName);
			Movie movie = new Movie(this);
			movie.mUnload = unload;
			mMovies[attachName] = movie;
			if (load != null) { load(movie); }
			if (postLoad != null) { postLoad(movie); }
			return movie;
		}

		public void DetachMovie(string attachName)
		{
			Movie movie;
			if (mMovies.TryGetValue(attachName, out movie))
			{
				mMovies.Remove(attachName);
				if (movie.mUnload != null) { movie.mUnload(movie); }
			}
		}

		// A frame past the end makes the movie that long.
		public void GotoAndPlay(int frame)
		{
			currentFrame = Math.Max(1, frame);
			totalFrames = Math.Max(totalFrames, currentFrame);
			playing = true;
		}

		public void GotoAndStop(int frame)
		{
			GotoAndPlay(frame);
			playing = false;
		}

		public void Play() { playing = true; }

		public void MoveTo(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public Point LocalToGlobal(Point p)
		{
			for (Movie m = this; m != null; m = m.mParent)
			{
				p = new Point(p.x + m.x, p.y + m.y);
			}
			return p;
		}

		public Point GlobalToLocal(Point p)
		{
			Point origin = LocalToGlobal(new Point(0f, 0f));
			return new Point(p.x - origin.x, p.y - origin.y);
		}

		// One frame: a playing movie moves on and stops at its last frame.
		internal void Advance()
		{
			if (playing)
			{
				currentFrame++;
				if (currentFrame >= totalFrames)
				{
					currentFrame = totalFrames;
					playing = false;
				}
			}
			foreach (Movie child in new List<Movie>(mMovies.Values))
			{
				child.Advance();
			}
		}
	}

	public class LWF
	{
		public Movie rootMovie = new Movie(null);
		public bool interactive = true;
		public Button focus;
		readonly Dictionary<string, string> mTexts = new Dictionary<string, string>();

		// Only the button labels are known; -1 for any other.
		public int SearchFrame(Movie movie, string label)
		{
			int frame;
			return Movie.sLabels.TryGetValue(label, out frame) ? frame : -1;
		}

		public string GetText(string textName)
		{
			string text;
			return mTexts.TryGetValue(textName, out text) ? text : null;
		}

		internal void SetText(string textName, string text) { mTexts[textName] = text; }
	}

	namespace UnityRenderer
	{
		public class TextureContext
		{
			public Material material;
		}

		public class CacheItem<T>
		{
			readonly T mEntity;
			public CacheItem(T entity) { mEntity = entity; }
			public T Entity() { return mEntity; }
		}

		// A movie's bitmaps are cached as "<movie name>/<movie folder>/<bitmap>"; with no movie data,
		// any bitmap of a live movie is there, with a blank material, once asked for.
		public class TextureCache : Dictionary<string, CacheItem<TextureContext>>
		{
			public new bool ContainsKey(string name)
			{
				if (!base.ContainsKey(name) && LWFObject.IsLiveTexture(name))
				{
					this[name] = new CacheItem<TextureContext>(new TextureContext { material = new Material(null) });
				}
				return base.ContainsKey(name);
			}
		}

		public class ResourceCache
		{
			static readonly ResourceCache sInstance = new ResourceCache();
			public readonly TextureCache textureCache = new TextureCache();
			public static ResourceCache SharedInstance() { return sInstance; }
		}
	}
}

public class LWFObject : MonoBehaviour
{
	public enum ButtonInput
	{
		Press,
		Release,
		RollOut,
	}

	public class Factory
	{
		public Camera camera;
		public Camera inputCamera;
	}

	static readonly List<LWFObject> sLive = new List<LWFObject>();

	public LWF.LWF lwf;
	public bool callUpdate;
	protected Factory factory;
	string mPath;
	Action<LWFObject> mDestroyCallback;
	readonly List<KeyValuePair<string, ButtonInput>> mInputs = new List<KeyValuePair<string, ButtonInput>>();

	public string path { get { return mPath; } }

	public virtual void Update()
	{
	}

	void OnDestroy()
	{
		sLive.Remove(this);
		if (mDestroyCallback != null) { mDestroyCallback(this); }
	}

	// The movie data is read through dataLoader (or from Resources) and not interpreted; a
	// runtime is made even when there is none.
	public bool Load(string path, string texturePrefix, string fontPrefix, float zOffset, float zRate, int renderQueueOffset,
		Camera camera, Camera inputCamera, bool autoUpdate, bool useAdditionalColor,
		Func<LWF.Data, bool> lwfDataCallback, Action<LWFObject> lwfLoadCallback, Action<LWFObject> lwfDestroyCallback,
		Func<string, byte[]> lwfDataLoader, Func<string, Texture2D> textureLoader, Action<Texture2D> textureUnloader)
	{
		byte[] data = lwfDataLoader != null ? lwfDataLoader(path) : null;
		if (lwfDataLoader == null)
		{
			TextAsset asset = Resources.Load(path) as TextAsset;
			data = asset != null ? asset.bytes : null;
		}
		if (data == null)
		{
			Debug.LogWarning("LWF: no movie data for " + path);
		}
		if (lwfDataCallback != null && !lwfDataCallback(new LWF.Data()))
		{
			return false;
		}
		mPath = path;
		factory = new Factory { camera = camera ?? Camera.main, inputCamera = inputCamera ?? Camera.main };
		lwf = new LWF.LWF();
		callUpdate = true;
		mDestroyCallback = lwfDestroyCallback;
		sLive.Add(this);
		if (lwfLoadCallback != null) { lwfLoadCallback(this); }
		return true;
	}

	internal static bool IsLiveTexture(string name)
	{
		foreach (LWFObject o in sLive)
		{
			string dir = System.IO.Path.GetDirectoryName(o.mPath).Replace('\\', '/');
			if (o && name.StartsWith(System.IO.Path.GetFileName(o.mPath) + "/" + dir + "/")) { return true; }
		}
		return false;
	}

	LWF.Movie Movie(string instanceName) { return lwf.rootMovie.SearchMovieInstance(instanceName, true); }

	public void SetText(string textName, string text) { lwf.SetText(textName, text); }
	public void SetVisibleMovie(string instanceName, bool visible, bool immortal = false) { Movie(instanceName).visible = visible; }
	public void GotoAndPlayMovie(string instanceName, int frame, bool immortal = false) { Movie(instanceName).GotoAndPlay(frame); }
	// An unknown label plays the movie from its first frame.
	public void GotoAndPlayMovie(string instanceName, string label, bool immortal = false)
	{
		int frame = lwf.SearchFrame(Movie(instanceName), label);
		Movie(instanceName).GotoAndPlay(frame < 0 ? 1 : frame);
	}
	public void GotoAndStopMovie(string instanceName, int frame, bool immortal = false) { Movie(instanceName).GotoAndStop(frame); }
	public void MoveToMovie(string instanceName, float x, float y, bool immortal = false) { Movie(instanceName).MoveTo(x, y); }

	public void SetButtonEventHandler(string instanceName,
		Action<LWF.Button> load, Action<LWF.Button> unload, Action<LWF.Button> enterFrame, Action<LWF.Button> update, Action<LWF.Button> render,
		Action<LWF.Button> press, Action<LWF.Button> release, Action<LWF.Button> rollOver, Action<LWF.Button> rollOut,
		Action<LWF.Button> keyPress, Action<LWF.Button> change)
	{
		LWF.Button button = lwf.rootMovie.SearchButtonInstance(instanceName, true);
		button.press = press;
		button.release = release;
		button.rollOut = rollOut;
	}

	public void ClearButtonEventHandler(string instanceName)
	{
		SetButtonEventHandler(instanceName, null, null, null, null, null, null, null, null, null, null, null);
	}

	// Queues an input for a button by its full name; UpdateLWF hands it to the button's handler
	// once the button has one.
	public void InputButton(string buttonName, ButtonInput input)
	{
		mInputs.Add(new KeyValuePair<string, ButtonInput>(buttonName, input));
	}

	// Presses and releases a button, as a finger would.
	public void PressButton(string buttonName)
	{
		InputButton(buttonName, ButtonInput.Press);
		InputButton(buttonName, ButtonInput.Release);
	}

	// Presses a button of the live LWF object loaded from that path; false when there is none. Where
	// several share the path (a button per stage), the first whose button has handlers; a button
	// "X_rect" of a hidden movie X cannot be pressed. One with no handlers yet takes the press
	// once it has them.
	public static bool PressButton(string path, string buttonName)
	{
		LWFObject found = null;
		foreach (LWFObject o in sLive)
		{
			if (o && o.mPath == path && o.gameObject.activeInHierarchy)
			{
				LWF.Button button = o.lwf.rootMovie.FindButton(buttonName);
				if (button == null || button.press == null)
				{
					found = found ?? o;
				}
				else if (!buttonName.EndsWith("_rect") || o.Movie(buttonName.Substring(0, buttonName.Length - 5)).visible)
				{
					found = o;
					break;
				}
			}
		}
		if (found != null) { found.PressButton(buttonName); }
		return found != null;
	}

	// tick < 0 advances one frame; the pointer is not hit-tested, since there is no movie data.
	public void UpdateLWF(float tick, int x, int y, bool pressStart, bool pressEnd)
	{
		while (mInputs.Count > 0)
		{
			LWF.Button button = lwf.rootMovie.FindButton(mInputs[0].Key);
			Action<LWF.Button> handler = button == null ? null
				: mInputs[0].Value == ButtonInput.Press ? button.press
				: mInputs[0].Value == ButtonInput.Release ? button.release : button.rollOut;
			if (handler == null)
			{
				break;
			}
			mInputs.RemoveAt(0);
			handler(button);
		}
		lwf.rootMovie.Advance();
	}
}
