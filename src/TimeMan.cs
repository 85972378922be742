/*
 * Gives per-purpose frame deltas, where game time and object motion read zero while paused, and a
 * clock shifted by the offset from the last server time. Wait counts down with these deltas, so a
 * wait on a paused level stalls until the pause ends.
 */
using UnityEngine;
using System.Collections;

// 時間管理.
// レベルごとの経過時間を返す. 一時停止中はゲーム時間(GameTime, GameObjectMotion)だけ止まる.
public class TimeMan : MonoBehaviour
{
	public enum ELevel
	{
		GameTime,			// ゲーム内の時間(一時停止で止まる)
		GameObjectMotion,	// オブジェクトの動き(一時停止で止まる)
		Fade,				// フェード(止まらない)
		Sound,				// サウンド(止まらない)
		Debug,				// デバッグ(止まらない)
	}

	static GameObject sGameObject = null;
	static bool sIsPause = false;
	static System.TimeSpan sServerOffset = System.TimeSpan.Zero;

	public static GameObject CreateInstance()
	{
		if (sGameObject == null)
		{
			sGameObject = new GameObject("TimeMan");
			sGameObject.AddComponent<TimeMan>();
		}
		return sGameObject;
	}

	public static void SetPause(bool pause)
	{
		sIsPause = pause;
	}

	public static float GetDeltaTime(ELevel level)
	{
		switch (level)
		{
		case ELevel.GameTime:
		case ELevel.GameObjectMotion:
			return sIsPause ? 0.0f : Time.deltaTime;
		default:
			return Time.deltaTime;
		}
	}

	// サーバーの時刻に合わせる.
	public static void SetServerTime(System.DateTime server_time)
	{
		// The offset is fixed at call time; e.g. server 10:05 while the device reads 10:00 makes
		// now run 5 minutes ahead.
		sServerOffset = server_time - System.DateTime.Now;
	}

	// サーバーに合わせた今の時刻.
	public static System.DateTime now { get { return System.DateTime.Now + sServerOffset; } }

	public static float deltaGameTime { get { return GetDeltaTime(ELevel.GameTime); } }
	public static float deltaFade { get { return GetDeltaTime(ELevel.Fade); } }

	// 端末の読み込み中表示.
	public static void StartIndicator()
	{
		Handheld.StartActivityIndicator();
	}

	public static void StopIndicator()
	{
		Handheld.StopActivityIndicator();
	}

	// sec秒(そのレベルの時間)たつまで1フレームずつ進む.
	public static IEnumerator Wait(float sec, ELevel level = ELevel.GameTime)
	{
		// A sec of zero or less finishes without yielding.
		while (sec > 0.0f)
		{
			sec -= GetDeltaTime(level);
			yield return null;
		}
	}
}
