/*
 * Shows a friend's details in UIWindow112. When there are several friends it also opens a
 * UIWindow113 selector, and the selector's index decides which friend is shown. When UIWindow112
 * starts closing, it closes the selector and destroys itself. The buttons of all LWF objects sleep
 * for its whole lifetime.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//一番外側のウィンドウ

public class UIFriendViewer : HasFiber
{
    /// <summary>
    /// Holds keys into GameResource.friendList. It needs at least one entry, because index 0 is
    /// read before the count is checked.
    /// </summary>
    List<int> mFriendList;

    private static GameObject sGameObject = null;

    void Set(List<int> friend_list)
    {
        mFriendList = friend_list;
    }

    IEnumerator Exec()
    {
        int now_index = 0;
        UIWindow112.Create(GameResource.friendList[mFriendList[now_index]]);
        if (mFriendList.Count > 1)
        {
            UIWindow113.Create(mFriendList);
            while (!UIWindow112.IsClosing())
            {
                // New data is pushed only when the selector's index changes. For example, moving
                // from 0 to 2 shows the friend at mFriendList[2].
                if (UIWindow113.GetNowIndex() != now_index)
                {
                    now_index = UIWindow113.GetNowIndex();
                    UIWindow112.SetFriendData(GameResource.friendList[mFriendList[now_index]]);
                }
                yield return null;
            }
            UIWindow113.SetClose();
        }
        else
        {
            while (!UIWindow112.IsClosing())
            {
                yield return null;
            }
        }
        DestroyAll();
    }

    void Start()
    {
        LWFObjectWrap.PushButtonSleepAllLWF();
        SetExec(0, Exec());
    }

    void OnDestroy()
    {
        LWFObjectWrap.PopButtonSleepAllLWF();
    }

    void Update()
    {
        UpdateFiber();
    }

    public static bool IsExec()
    {
        return sGameObject != null;
    }

    public static UIFriendViewer Instance
    {
        get
        {
            return sGameObject == null ? null : sGameObject.GetComponent<UIFriendViewer>();
        }
    }

    public static void Create(List<int> list)
    {
        if (sGameObject == null)
        {
            sGameObject = new GameObject("UIFriendViewer");
            sGameObject.AddComponent<UIFriendViewer>().Set(list);
        }
    }

    public static void DestroyAll()
    {
        Destroy(sGameObject);
    }
}
