// 文字列(パス)の処理. パスの区切りは '/'.
public static class StringUtil
{
	// フォルダと拡張子を除いた名前. "map/rock.png" -> "rock"
	public static string GetBaseFileName(string path)
	{
		// With no '/', LastIndexOf gives -1 and the whole path is kept.
		string name = path.Substring(path.LastIndexOf('/') + 1);
		int dot = name.LastIndexOf('.');
		// Only the last dot is removed: "a.tar.gz" gives "a.tar".
		return dot < 0 ? name : name.Substring(0, dot);
	}

	// フォルダの部分. "map/rock.png" -> "map", フォルダがなければ "".
	public static string GetDirFileName(string path)
	{
		int slash = path.LastIndexOf('/');
		// "a/b/c" gives "a/b".
		return slash < 0 ? string.Empty : path.Substring(0, slash);
	}

	public static string JoinPath(params string[] parts)
	{
		// Parts are joined as given, so "a/" and "b" give "a//b".
		return string.Join("/", parts);
	}

	public static string[] SplitVersion(string str, char separator)
	{
		return str.Split(separator);
	}
}
