/*
 * Keeps sound state in static fields: a clip loaded for each SndId, the last play time of each id,
 * the ids started with loop, and the current BGM with its pause flag. Play checks the clip, the
 * repeat interval and the pause flag before recording the play. IsPlaying answers from the loop
 * set and the BGM state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// サウンド管理.
// クリップは Resources の Sound/<SndId> から読む. ないクリップは鳴らさない(エラーにしない).
// ループしているSEと今のBGMだけが「再生中」になる.
public class SoundMan : MonoBehaviour
{
	static GameObject sGameObject = null;
	static Dictionary<SndId, Object> sClip = new Dictionary<SndId, Object>();
	static Dictionary<SndId, float> sLastPlayTime = new Dictionary<SndId, float>();
	static HashSet<SndId> sLoop = new HashSet<SndId>();
	static SndId? sBGM = null;
	static bool sIsBGMPause = false;

	public static GameObject CreateInstance()
	{
		if (sGameObject == null)
		{
			sGameObject = new GameObject("SoundMan");
			sGameObject.AddComponent<SoundMan>();
		}
		return sGameObject;
	}

	// 0で消音.
	public static int masterVolume
	{
		get { return PlayerPrefs.GetInt("masterVolume", 1); }
		set { PlayerPrefs.SetInt("masterVolume", value); }
	}

	// 1フレームに1つずつ読み込む.
	public static IEnumerator Load()
	{
		foreach (SndId id in System.Enum.GetValues(typeof(SndId)))
		{
			sClip[id] = Resources.Load("Sound/" + id);
			yield return null;
		}
	}

	// min_interval秒以内に同じSEは鳴らさない. is_ignore_pause: BGMの一時停止中でも鳴らす.
	public static void Play(SndId id, bool loop = false, float delay = 0.0f, float min_interval = 0.031f, bool is_ui = false, bool is_ignore_pause = false)
	{
		// Ids that were never loaded, or whose clip was not found, return silently.
		if (!sClip.ContainsKey(id) || sClip[id] == null)
		{
			return;
		}
		float last;
		// Example: last played at 1.00 s, now 1.02 s, interval 0.031: the call is skipped.
		if (sLastPlayTime.TryGetValue(id, out last) && Time.time - last < min_interval)
		{
			return;
		}
		if (sIsBGMPause && !is_ignore_pause)
		{
			return;
		}
		// Recorded only after every check passes, so a rejected call does not restart the
		// interval.
		sLastPlayTime[id] = Time.time;
		if (loop)
		{
			sLoop.Add(id);
		}
	}

	public static void StopAll(SndId id)
	{
		sLoop.Remove(id);
	}

	public static bool IsPlaying(SndId id)
	{
		// A paused BGM does not count as playing.
		return sLoop.Contains(id) || (sBGM == id && !sIsBGMPause);
	}

	public static void PlayBGM(SndId id, bool loop = true, bool is_cross_fade = false, float fade_sec = 0.0f)
	{
		sBGM = id;
		sIsBGMPause = false;
	}

	public static void StopBGM()
	{
		sBGM = null;
	}

	public static void PauseBGM(float fade_sec)
	{
		sIsBGMPause = true;
	}

	public static void ResumeBGM(float fade_sec)
	{
		sIsBGMPause = false;
	}
}
