// Stand-in for the SimpleJSON library: a small JSON tree and a lenient parser, written from the
// game's calls. Values are kept as text; unquoted words such as [Empty,Rock] or {stamina:3} are
// read as values too, and ToString writes what Parse reads back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
	public class JSONNode : IEnumerable
	{
		public virtual JSONNode this[int aIndex] { get { return new JSONMissing(); } set { } }
		/// <summary>
		/// Writing a key on a node that is not a JSONClass, including the node read from a missing
		/// key, is ignored here. In SimpleJSON, a missing key's node creates itself in its parent
		/// when written.
		/// </summary>
		public virtual JSONNode this[string aKey] { get { return new JSONMissing(); } set { } }
		public virtual string Value { get { return ""; } set { } }
		public virtual int Count { get { return 0; } }
		public virtual void Add(string aKey, JSONNode aItem) { }
		public virtual JSONNode Remove(int aIndex) { return null; }
		public virtual bool ContainsKey(string aKey) { return false; }
		protected virtual IEnumerable<JSONNode> Children { get { yield break; } }

		public IEnumerator GetEnumerator() { return Children.GetEnumerator(); }

		public virtual int AsInt
		{
			get
			{
				int i;
				if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) { return i; }
				// Text that is not a whole number falls back to the float value here, so "1.5"
				// gives 1, where SimpleJSON gives 0.
				return (int)AsFloat;
			}
			set { Value = value.ToString(CultureInfo.InvariantCulture); }
		}
		public virtual float AsFloat
		{
			get
			{
				float f;
				return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0f;
			}
			set { Value = value.ToString("R", CultureInfo.InvariantCulture); }
		}
		public virtual bool AsBool
		{
			get
			{
				bool b;
				return bool.TryParse(Value, out b) ? b : !string.IsNullOrEmpty(Value);
			}
			set { Value = value ? "true" : "false"; }
		}
		public virtual JSONArray AsArray { get { return this as JSONArray; } }

		public static implicit operator JSONNode(string s) { return new JSONData(s); }
		public static implicit operator string(JSONNode d) { return d == null ? null : d.Value; }

		// A missing key or index compares equal to null, as the callers test it.
		public static bool operator ==(JSONNode a, object b)
		{
			if (b == null && (a is JSONMissing)) { return true; }
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(JSONNode a, object b) { return !(a == b); }
		public override bool Equals(object obj) { return ReferenceEquals(this, obj); }
		public override int GetHashCode() { return base.GetHashCode(); }

		internal static string Quote(string s)
		{
			StringBuilder sb = new StringBuilder("\"");
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					// Backspace and form feed are written raw here, where SimpleJSON escapes them
					// as \b and \f. Parse here reads either form.
					default: sb.Append(c); break;
				}
			}
			return sb.Append('"').ToString();
		}

		public static JSONNode Parse(string aJSON)
		{
			Stack<JSONNode> stack = new Stack<JSONNode>();
			JSONNode root = null;
			StringBuilder token = new StringBuilder();
			string key = "";
			bool quoted = false;

			for (int i = 0; i < aJSON.Length; i++)
			{
				char c = aJSON[i];
				switch (c)
				{
					case '{':
					case '[':
						JSONNode node = c == '{' ? new JSONClass() : new JSONArray();
						if (stack.Count > 0) { stack.Peek().Add(key, node); }
						else if (root == null) { root = node; }
						stack.Push(node);
						key = "";
						token.Length = 0;
						quoted = false;
						break;
					case '}':
					case ']':
						if (stack.Count == 0 || (c == '}') != (stack.Peek() is JSONClass))
						{
							throw new FormatException("JSON Parse: unbalanced '" + c + "' at " + i);
						}
						AddToken(stack.Peek(), key, token, quoted);
						stack.Pop();
						key = "";
						token.Length = 0;
						quoted = false;
						break;
					case ':':
						key = token.ToString().Trim();
						token.Length = 0;
						quoted = false;
						break;
					case ',':
						if (stack.Count > 0) { AddToken(stack.Peek(), key, token, quoted); }
						key = "";
						token.Length = 0;
						quoted = false;
						break;
					case '"':
						quoted = true;
						for (i++; i < aJSON.Length && aJSON[i] != '"'; i++)
						{
							if (aJSON[i] == '\\' && i + 1 < aJSON.Length)
							{
								char e = aJSON[++i];
								switch (e)
								{
									case 'n': token.Append('\n'); break;
									case 'r': token.Append('\r'); break;
									case 't': token.Append('\t'); break;
									case 'b': token.Append('\b'); break;
									case 'f': token.Append('\f'); break;
									case 'u':
										token.Append((char)int.Parse(aJSON.Substring(i + 1, 4), NumberStyles.HexNumber));
										i += 4;
										break;
									default: token.Append(e); break;
								}
							}
							else
							{
								token.Append(aJSON[i]);
							}
						}
						break;
					default:
						if (quoted || !char.IsWhiteSpace(c) || token.Length > 0) { token.Append(c); }
						break;
				}
			}
			if (stack.Count > 0)
			{
				throw new FormatException("JSON Parse: unclosed bracket");
			}
			return root ?? new JSONData(quoted ? token.ToString() : token.ToString().Trim());
		}

		static void AddToken(JSONNode container, string key, StringBuilder token, bool quoted)
		{
			string text = quoted ? token.ToString() : token.ToString().Trim();
			if (quoted || text.Length > 0)
			{
				container.Add(key, new JSONData(text));
			}
		}
	}

	public class JSONArray : JSONNode
	{
		readonly List<JSONNode> mList = new List<JSONNode>();

		public override JSONNode this[int aIndex]
		{
			get { return aIndex >= 0 && aIndex < mList.Count ? mList[aIndex] : new JSONMissing(); }
			set
			{
				if (aIndex >= 0 && aIndex < mList.Count) { mList[aIndex] = value; }
				else { mList.Add(value); }
			}
		}
		public override int Count { get { return mList.Count; } }
		public override void Add(string aKey, JSONNode aItem) { mList.Add(aItem); }
		public override JSONNode Remove(int aIndex)
		{
			if (aIndex < 0 || aIndex >= mList.Count) { return null; }
			JSONNode node = mList[aIndex];
			mList.RemoveAt(aIndex);
			return node;
		}
		protected override IEnumerable<JSONNode> Children { get { return mList; } }

		public override string ToString()
		{
			List<string> parts = new List<string>();
			foreach (JSONNode n in mList) { parts.Add(n.ToString()); }
			return "[" + string.Join(",", parts.ToArray()) + "]";
		}
	}

	public class JSONClass : JSONNode
	{
		readonly List<KeyValuePair<string, JSONNode>> mList = new List<KeyValuePair<string, JSONNode>>();

		int IndexOf(string key)
		{
			for (int i = 0; i < mList.Count; i++)
			{
				if (mList[i].Key == key) { return i; }
			}
			return -1;
		}

		public override JSONNode this[string aKey]
		{
			get
			{
				int i = IndexOf(aKey);
				return i >= 0 ? mList[i].Value : new JSONMissing();
			}
			set { Add(aKey, value); }
		}
		public override JSONNode this[int aIndex]
		{
			get { return aIndex >= 0 && aIndex < mList.Count ? mList[aIndex].Value : new JSONMissing(); }
			set
			{
				if (aIndex >= 0 && aIndex < mList.Count) { mList[aIndex] = new KeyValuePair<string, JSONNode>(mList[aIndex].Key, value); }
			}
		}
		public override int Count { get { return mList.Count; } }
		public override bool ContainsKey(string aKey) { return IndexOf(aKey) >= 0; }

		// A key that is already there gets the new value in its place.
		public override void Add(string aKey, JSONNode aItem)
		{
			int i = IndexOf(aKey);
			KeyValuePair<string, JSONNode> pair = new KeyValuePair<string, JSONNode>(aKey, aItem);
			if (i >= 0) { mList[i] = pair; } else { mList.Add(pair); }
		}
		public override JSONNode Remove(int aIndex)
		{
			if (aIndex < 0 || aIndex >= mList.Count) { return null; }
			JSONNode node = mList[aIndex].Value;
			mList.RemoveAt(aIndex);
			return node;
		}
		protected override IEnumerable<JSONNode> Children
		{
			get
			{
				foreach (KeyValuePair<string, JSONNode> pair in mList) { yield return pair.Value; }
			}
		}

		public override string ToString()
		{
			List<string> parts = new List<string>();
			foreach (KeyValuePair<string, JSONNode> pair in mList) { parts.Add(Quote(pair.Key) + ":" + pair.Value.ToString()); }
			return "{" + string.Join(",", parts.ToArray()) + "}";
		}
	}

	public class JSONData : JSONNode
	{
		string mData;

		public JSONData(string aData) { mData = aData ?? ""; }

		public override string Value { get { return mData; } set { mData = value ?? ""; } }
		public override string ToString() { return Quote(mData); }
	}

	// What a missing key or index gives: empty, and equal to null.
	class JSONMissing : JSONNode
	{
		public override string ToString() { return ""; }
	}

	public static class JSON
	{
		public static JSONNode Parse(string aJSON) { return JSONNode.Parse(aJSON); }
	}
}
