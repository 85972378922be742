/*
 * A static store of numeric and string parameters parsed from text and keyed by the EId and SId
 * enums. Parse and ParseStrIni fill the two dictionaries. For a missing id the getters return an
 * empty array, 0 or an empty string, and they assert only when debug mode is on.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

// パラメータ管理.
// Params/param.csv : 1行に 名前,数値,数値,... (EIdの名前)
// Params/string.ini : 1行に 名前=文字列 (SIdの名前)
// '#' で始まる行はコメント. 2回目のParseは値を上書きする.
public class DataMan : MonoBehaviour
{
	static GameObject sGameObject = null;
	static bool sIsDebug = false;
	static Dictionary<EId, float[]> sParam = new Dictionary<EId, float[]>();
	static Dictionary<SId, string> sString = new Dictionary<SId, string>();

	public static GameObject CreateInstance()
	{
		if (sGameObject == null)
		{
			sGameObject = new GameObject("DataMan");
			sGameObject.AddComponent<DataMan>();
		}
		return sGameObject;
	}

	public static void SetDebugOn(bool on)
	{
		sIsDebug = on;
	}

	static bool IsSkipLine(string line)
	{
		return line.Length == 0 || line.StartsWith("#") || line.StartsWith("//");
	}

	public static void Parse(string csv_text)
	{
		foreach (string raw in csv_text.Split('\n'))
		{
			string line = raw.Trim();
			if (IsSkipLine(line))
			{
				continue;
			}
			string[] cells = line.Split(',');
			EId id;
			// Lines whose first cell is not an EId name are logged and skipped; nothing is stored
			// for them.
			if (!Enum.TryParse(cells[0].Trim(), out id))
			{
				D.Log("DataMan.Parse: unknown id " + cells[0]);
				continue;
			}
			List<float> values = new List<float>();
			for (int i = 1; i < cells.Length; i++)
			{
				// Empty cells are dropped, so "Id,1,,2" stores [1, 2], and every later value moves
				// one index to the left.
				if (cells[i].Trim().Length > 0)
				{
					// InvariantCulture makes '.' the decimal point on every device. A cell that is
					// not a number throws and stops the rest of the parse.
					values.Add(float.Parse(cells[i], NumberStyles.Float, CultureInfo.InvariantCulture));
				}
			}
			sParam[id] = values.ToArray();
		}
	}

	public static void ParseStrIni(string ini_text)
	{
		foreach (string raw in ini_text.Split('\n'))
		{
			// Only the carriage return is cut, so the value keeps its own spaces. Everything after
			// the first '=' belongs to the value, so "K=a=b" stores "a=b".
			string line = raw.TrimEnd('\r');
			int eq = line.IndexOf('=');
			if (IsSkipLine(line.Trim()) || eq < 0)
			{
				continue;
			}
			SId id;
			if (!Enum.TryParse(line.Substring(0, eq).Trim(), out id))
			{
				D.Log("DataMan.ParseStrIni: unknown id " + line.Substring(0, eq));
				continue;
			}
			sString[id] = line.Substring(eq + 1);
		}
	}

	public static float[] GetFArray(EId id)
	{
		float[] values;
		if (!sParam.TryGetValue(id, out values))
		{
			if (sIsDebug)
			{
				D.Assert(false, "DataMan: no param " + id);
			}
			return new float[0];
		}
		return values;
	}

	public static void SetFArray(EId id, float[] values)
	{
		sParam[id] = values;
	}

	public static float GetF(EId id, int index = 0)
	{
		float[] values = GetFArray(id);
		// An index past the end gives 0, so GetVec3 on an entry with two values returns z = 0.
		return index < values.Length ? values[index] : 0.0f;
	}

	public static int GetI(EId id, int index = 0)
	{
		// Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
		return (int)Math.Round(GetF(id, index));
	}

	public static Vector2 GetVec2(EId id)
	{
		return new Vector2(GetF(id, 0), GetF(id, 1));
	}

	public static Vector3 GetVec3(EId id)
	{
		return new Vector3(GetF(id, 0), GetF(id, 1), GetF(id, 2));
	}

	public static string GetS(SId id)
	{
		string str;
		if (!sString.TryGetValue(id, out str))
		{
			if (sIsDebug)
			{
				D.Assert(false, "DataMan: no string " + id);
			}
			return string.Empty;
		}
		return str;
	}
}
