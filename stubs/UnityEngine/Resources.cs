// Stand-in for the Unity engine's Resources (UnityEngine): assets read from a Resources folder
// (Resources/ beside the build, or where the runner points), by a path given with or without its
// extension.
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

		// The file itself, or the one file whose name without its extension is the path's last part.
		static string FindFile(string path)
		{
			string full = Path.Combine(sRootPath, path);
			if (File.Exists(full)) { return full; }
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) { return null; }
			foreach (string file in Directory.GetFiles(dir, Path.GetFileName(full) + ".*"))
			{
				if (Path.GetFileNameWithoutExtension(file) == Path.GetFileName(full)) { return file; }
			}
			return null;
		}

		public static Object Load(string path)
		{
			Object asset;
			if (sCache.TryGetValue(path, out asset) && asset) { return asset; }
			string file = FindFile(path);
			if (file == null) { return null; }
			asset = new TextAsset(File.ReadAllBytes(file));
			asset.name = Path.GetFileNameWithoutExtension(path);
			sCache[path] = asset;
			return asset;
		}
	}
}
