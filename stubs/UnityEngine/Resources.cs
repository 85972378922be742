// Stand-in for the Unity engine's Resources (UnityEngine): assets read from a Resources folder
// (Resources/ beside the build, or where the runner points), by a path given with or without its
// extension: a .png is a Texture2D, a .prefab placeholder a GameObject with one child that holds
// an Animator, a .shader a Shader, anything else a TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] mBytes;

		internal TextAsset(byte[] bytes) { mBytes = bytes; }

		public byte[] bytes { get { return mBytes; } }
		public string text { get { return new UTF8Encoding(false).GetString(mBytes).TrimStart('\uFEFF'); } }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> sCache = new Dictionary<string, Object>();
		static string sRootPath = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static string rootPath
		{
			get { return sRootPath; }
			set { sRootPath = value; sCache.Clear(); }
		}

		// The file itself, or a file whose name without its extension is the path's last part; where
		// a text file and an asset share the name (an atlas's .json and .png), the asset.
		static string FindFile(string path)
		{
			string full = Path.Combine(sRootPath, path);
			if (File.Exists(full)) { return full; }
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) { return null; }
			string found = null;
			foreach (string file in Directory.GetFiles(dir, Path.GetFileName(full) + ".*"))
			{
				if (Path.GetFileNameWithoutExtension(file) != Path.GetFileName(full)) { continue; }
				if (found == null || IsAsset(file)) { found = file; }
			}
			return found;
		}

		static bool IsAsset(string file)
		{
			string ext = Path.GetExtension(file);
			return ext == ".png" || ext == ".prefab" || ext == ".shader";
		}

		public static Object Load(string path)
		{
			Object asset;
			if (sCache.TryGetValue(path, out asset) && asset) { return asset; }
			string file = FindFile(path);
			if (file == null) { return null; }
			string name = Path.GetFileNameWithoutExtension(path);
			switch (IsAsset(file) ? Path.GetExtension(file) : "")
			{
				case ".png":
					asset = Texture2D.FromPng(File.ReadAllBytes(file));
					break;
				case ".prefab":
					GameObject prefab = new GameObject(name, true);
					GameObject model = new GameObject("model", true);
					model.AddComponent<Animator>();
					model.transform.SetParentLocal(prefab.transform, false);
					asset = prefab;
					break;
				case ".shader":
					asset = Shader.Find(name);
					break;
				default:
					asset = new TextAsset(File.ReadAllBytes(file));
					break;
			}
			asset.name = name;
			sCache[path] = asset;
			return asset;
		}

		public static ResourceRequest LoadAsync(string path)
		{
			return new ResourceRequest { mAsset = Load(path) };
		}

		public static void UnloadAsset(Object asset)
		{
			foreach (KeyValuePair<string, Object> pair in new List<KeyValuePair<string, Object>>(sCache))
			{
				if (ReferenceEquals(pair.Value, asset)) { sCache.Remove(pair.Key); }
			}
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation();
		}
	}
}
