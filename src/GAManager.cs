/*
 * A singleton that logs session start and end together with the Const tracking id. The end entry
 * also gives the session length in seconds. CreateInstance builds the object only once.
 */
using UnityEngine;

/// <summary>
/// 解析. セッションの開始と終了を記録してログに出す.
/// </summary>
public class GAManager : MonoBehaviour {
    static GameObject sGameObject = null;
    static GAManager sInstance;
    public static GAManager Instance { get { return sInstance; } }

    System.DateTime mSessionStart;
    bool mIsSession = false;

    public static GameObject CreateInstance() {
        if (sGameObject == null) {
            sGameObject = new GameObject("GAManager");
            sInstance = sGameObject.AddComponent<GAManager>();
        }
        return sGameObject;
    }

    public void SessionStart() {
        mSessionStart = System.DateTime.Now;
        mIsSession = true;
        D.Log("GA(" + Const.cTrakingID + "): session start");
    }

    /// <summary>
    /// 始まっていないセッションは終わらない.
    /// </summary>
    public void SessionEnd() {
        if (mIsSession) {
            mIsSession = false;
            // Seconds are truncated, so a session of 59.9 seconds logs as 59s.
            D.Log("GA(" + Const.cTrakingID + "): session end " + (int)(System.DateTime.Now - mSessionStart).TotalSeconds + "s");
        }
    }
}
