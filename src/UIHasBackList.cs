/*
 * Routes the Android back button. Screens register with Add, and each press calls CallBack on the
 * newest one still alive. When none are left it shows a native quit dialog, and a keyed sequence
 * makes sure only one dialog runs at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIHasBackList : HasFiber
{
    static int cUpdateQuit = "cUpdateQuit".GetHashCode();
    static List<UIHasBack> sBackList = new List<UIHasBack>();
    private static GameObject sGameObject = null;

    void Awake()
    {
        // sGameObject is also set here, so an instance added any other way is still found by
        // IsExec and Instance.
        sGameObject = gameObject;
    }

    void OnDestroy()
    {
        sGameObject = null;
    }

    void Start()
    {
    }

    /// <summary>
    /// Polls every frame until the dialog reports a button; a negative value means no choice has
    /// been made yet. Button 0 quits the application, and any other button just closes the dialog.
    /// </summary>
    public static IEnumerator UpdateQuit()
    {
        string title = DataMan.GetS(SId.QuitTitle);
        string message = DataMan.GetS(SId.QuitMessage);
        NativeDialogObject.ShowDialog(title, message, DataMan.GetS(SId.Yes), DataMan.GetS(SId.No));
        int button = -1;
        while (true)
        {
            button = NativeDialogObject.GetButton();
            if (button >= 0) break;

            yield return null;
        }
        NativeDialogObject.EndDialog();
        if (button == 0)
        {
            Application.Quit();
        }
        yield break;
    }

    // Update is called once per frame
    void Update()
    {
        UpdateFiber();
        if (InputMan.IsAndroidBackButton())
        {
            // Removes the destroyed entries; Unity destroyed objects compare equal to null, so
            // stale screens are skipped.
            sBackList.RemoveAll(x => x == null);
            if (sBackList.Count == 0)
            {
                if (!IsExecSequence(cUpdateQuit))
                {
                    AddSequence(cUpdateQuit, UpdateQuit());
                }
            }
            else
            {
                sBackList[sBackList.Count - 1].CallBack();
            }
        }

    }

    /// <summary>
    /// Entries leave only once destroyed, so the most recently added live screen keeps receiving
    /// the back press.
    /// </summary>
    public static void Add(UIHasBack has_back)
    {
        sBackList.Add(has_back);
    }

    public static bool IsExec()
    {
        return sGameObject != null;
    }

    public static UIHasBackList Instance
    {
        get
        {
            return sGameObject == null ? null : sGameObject.GetComponent<UIHasBackList>();
        }
    }

    public static GameObject Create()
    {
        if (sGameObject == null)
        {
            sGameObject = new GameObject("UIHasBackList");
            UIHasBackList script = sGameObject.AddComponent<UIHasBackList>();
        }

        return sGameObject;
    }

    public static void DestroyAll()
    {
        Destroy(sGameObject);
    }
}
