// Stand-in for the Unity engine's assets (UnityEngine): textures (size from a PNG's header, pixels
// kept), animators (a trigger enters the "Base Layer" state of the same name, whose normalizedTime
// runs from 0 to 1 over a second at speed 1), load requests and asset bundles, which are never
// downloaded here.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat
	{
		ARGB32,
	}

	public enum ThreadPriority
	{
		Low,
		BelowNormal,
		Normal,
		High,
	}

	public class Texture2D : Texture
	{
		readonly int mWidth;
		readonly int mHeight;
		readonly Color[] mPixels;

		/// <summary>
		/// The format and mipmap arguments are ignored; pixels are always kept as Color values.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			mWidth = width;
			mHeight = height;
			mPixels = new Color[width * height];
		}

		// Width and height from a PNG's header; an empty placeholder is 1x1.
		internal static Texture2D FromPng(byte[] png)
		{
			if (png.Length < 24) { return new Texture2D(1, 1, TextureFormat.ARGB32, false); }
			return new Texture2D(BigEndian(png, 16), BigEndian(png, 20), TextureFormat.ARGB32, false);
		}

		static int BigEndian(byte[] b, int i) { return (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3]; }

		public int width { get { return mWidth; } }
		public int height { get { return mHeight; } }
		public void SetPixel(int x, int y, Color color) { mPixels[y * mWidth + x] = color; }
		/// <summary>
		/// Empty: Unity uploads the pixels to the GPU here, and this stub draws nothing.
		/// </summary>
		public void Apply() { }

		public byte[] EncodeToPNG()
		{
			MemoryStream raw = new MemoryStream();
			for (int y = mHeight - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < mWidth; x++)
				{
					Color c = mPixels[y * mWidth + x];
					foreach (float v in new[] { c.r, c.g, c.b, c.a }) { raw.WriteByte((byte)(Mathf.Clamp(v, 0f, 1f) * 255f)); }
				}
			}
			MemoryStream idat = new MemoryStream();
			using (ZLibStream z = new ZLibStream(idat, CompressionLevel.Optimal, true)) { raw.WriteTo(z); }
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] ihdr = new byte[13];
			WriteBigEndian(ihdr, 0, mWidth);
			WriteBigEndian(ihdr, 4, mHeight);
			ihdr[8] = 8;
			ihdr[9] = 6;
			WriteChunk(png, "IHDR", ihdr);
			WriteChunk(png, "IDAT", idat.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void WriteBigEndian(byte[] b, int i, int v) { b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v; }

		static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] head = new byte[8];
			WriteBigEndian(head, 0, data.Length);
			for (int i = 0; i < 4; i++) { head[4 + i] = (byte)type[i]; }
			s.Write(head, 0, 8);
			s.Write(data, 0, data.Length);
			uint crc = 0xffffffff;
			for (int i = 4; i < 8 + data.Length; i++)
			{
				crc ^= i < 8 ? head[i] : data[i - 8];
				for (int k = 0; k < 8; k++) { crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1; }
			}
			byte[] tail = new byte[4];
			WriteBigEndian(tail, 0, (int)~crc);
			s.Write(tail, 0, 4);
		}
	}

	public struct AnimatorStateInfo
	{
		public int nameHash;
		public float normalizedTime;
	}

	public class Animator : Behaviour
	{
		static readonly Dictionary<int, string> sNames = new Dictionary<int, string>();
		int mState;
		float mEnterTime;
		float mStartNormalizedTime;
		float mSpeed = 1f;

		public float speed
		{
			get { return mSpeed; }
			set { mStartNormalizedTime = Now(); mEnterTime = Time.time; mSpeed = value; }
		}

		public static int StringToHash(string name)
		{
			int hash = unchecked((int)2166136261);
			foreach (char c in name) { hash = unchecked((hash ^ c) * 16777619); }
			sNames[hash] = name;
			return hash;
		}

		float Now() { return mStartNormalizedTime + (Time.time - mEnterTime) * mSpeed; }

		void Enter(int state, float normalized_time)
		{
			mState = state;
			mEnterTime = Time.time;
			mStartNormalizedTime = normalized_time;
		}

		public void SetTrigger(int id)
		{
			string name;
			if (sNames.TryGetValue(id, out name)) { Enter(StringToHash("Base Layer." + name), 0f); }
		}

		/// <summary>
		/// Empty, unlike Unity, which clears a pending trigger; SetTrigger here switches state at
		/// once, so no trigger is ever pending.
		/// </summary>
		public void ResetTrigger(int id) { }

		/// <summary>
		/// Jumps straight into the state and ignores transitionDuration and layer, where Unity
		/// blends over the given time.
		/// </summary>
		public void CrossFade(int stateNameHash, float transitionDuration, int layer, float normalizedTime)
		{
			Enter(stateNameHash, normalizedTime);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo { nameHash = mState, normalizedTime = Now() };
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// Always true, so loads finish at once, while Unity's operations complete over later
		/// frames.
		/// </summary>
		public bool isDone { get { return true; } }
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object mAsset;
		public Object asset { get { return mAsset; } }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get { return null; } }
	}

	// Never downloaded here: a bundle holds nothing.
	public class AssetBundle : Object
	{
		public bool Contains(string name) { return false; }
		public Object Load(string name) { return null; }
		public AssetBundleRequest LoadAsync(string name, Type type) { return new AssetBundleRequest(); }
		public void Unload(bool unloadAllLoadedObjects) { mDestroyed = true; }
	}

	public static class Caching
	{
		public static bool enabled { get; set; }
		public static bool ready { get { return true; } }
		public static bool CleanCache() { return true; }
		public static bool IsVersionCached(string url, int version) { return false; }
		public static bool MarkAsUsed(string url, int version) { return false; }
	}
}
