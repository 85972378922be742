// Stand-in for the device's native dialog plug-in (NativeDialogObject): no dialog is shown. The
// title, message and buttons are logged, and GetButton answers -1 until the input script (or a
// test) answers with a button index.
using UnityEngine;

public class NativeDialogObject
{
	static bool sIsOpen;
	static int sButton = -1;

	public static void ShowDialog(string title, string message, string button0, string button1 = null)
	{
		Debug.Log("NativeDialog: " + title + " / " + message + " [" + button0 + (button1 != null ? "] [" + button1 : "") + "]");
		sIsOpen = true;
		sButton = -1;
	}

	public static int GetButton()
	{
		return sButton;
	}

	public static void EndDialog()
	{
		sIsOpen = false;
		sButton = -1;
	}

	// The input script's answer to the open dialog; false when no dialog is open.
	public static bool Answer(int button)
	{
		if (!sIsOpen) { return false; }
		sButton = button;
		return true;
	}
}
