/*
 * Small helpers shared by the UI screens. One is a waiting coroutine that callers step by hand
 * with MoveNext each frame. The others turn screen positions and LWF instance positions into
 * points on the GUI camera's z = 0 plane.
 */
using UnityEngine;
using System.Collections;

// UIの共通処理.
public static class UIUtil
{
	// ムービーの再生が止まるまで待つ. stop_frameが0以上なら、そのフレームまで来たら終わる.
	public static IEnumerator WaitPlaying(this LWFObjectWrap lwf, string instance_name, int stop_frame = -1)
	{
		LWF.Movie movie = lwf.SearchMovieInstance(instance_name);
		// A missing instance ends the wait at once. With stop_frame 10, the wait ends when
		// currentFrame reaches 10 or when playing stops, whichever comes first.
		while (movie != null && movie.playing && (stop_frame < 0 || movie.currentFrame < stop_frame))
		{
			yield return null;
		}
	}

	// スクリーン座標から、GUIカメラで見たz=0の平面の座標.
	public static Vector3 GetGuiCameraPos(Vector3 screen_pos)
	{
		Plane plane = new Plane(-Vector3.forward, Vector3.zero);
		Ray ray = Const.guiCamera.ScreenPointToRay(screen_pos);
		float distance;
		if (plane.Raycast(ray, out distance))
		{
			return ray.GetPoint(distance);
		}
		D.Assert(false, "Cannot Get ScreenPoint");
		return Vector3.zero;
	}

	// LWFのインスタンスの位置をGUIカメラの平面の座標にする.
	public static Vector3 GetCoordPos(LWFObjectWrap lwf, string instance_name)
	{
		return GetGuiCameraPos(lwf.LwfCoordinate2MouseCoordinate(lwf.GetPosition(instance_name)));
	}
}
