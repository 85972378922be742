// Stand-in for Unity's immediate-mode GUI (GUI, GUIStyle) that OnGUI draws with: nothing is drawn.
// Each frame's pass keeps what it showed, labels and text fields in call order, and a script
// answers it: a button is pressed by its text, a text field is set by its number in the pass.
using System.Collections.Generic;

namespace UnityEngine
{
	public class GUIStyle
	{
		public bool richText;
	}

	public static class GUI
	{
		static readonly List<string> sPressed = new List<string>();
		static readonly Dictionary<int, string> sTexts = new Dictionary<int, string>();
		static int sField;

		// What the last pass showed.
		public static readonly List<string> shown = new List<string>();

		public static void Label(Rect position, string text, GUIStyle style)
		{
			shown.Add(text);
		}

		public static string TextField(Rect position, string text)
		{
			int n = sField++;
			string typed;
			if (sTexts.TryGetValue(n, out typed))
			{
				sTexts.Remove(n);
				text = typed;
			}
			shown.Add("[" + n + "] " + text);
			return text;
		}

		public static bool Button(Rect position, string text)
		{
			shown.Add("(" + text + ")");
			return sPressed.Remove(text);
		}

		// For a script: the button with that text is pressed in the next pass.
		public static void PressButton(string text) { sPressed.Add(text); }

		// For a script: text field n holds this text from the next pass on.
		public static void SetTextField(int n, string text) { sTexts[n] = text; }

		internal static void BeginPass()
		{
			sField = 0;
			shown.Clear();
		}

		internal static void Reset()
		{
			BeginPass();
			sPressed.Clear();
			sTexts.Clear();
		}
	}
}
