/*
 * Lets objects spread periodic work across frames by offsetting a shared frame counter with a
 * per-object id.
 */
using UnityEngine;

// 更新の間引き.
// IDごとに、何フレームに一回だけ処理するかを決める. IDをずらせば重い処理が同じフレームに重ならない.
// 0と1は所持金とハートの表示が使うので、CreateSyncIdは2から配る.
public class SyncIdManager : MonoBehaviour
{
	static int sNextSyncId = 2;
	static int sFrameCount = 0;

	public static int CreateSyncId()
	{
		return sNextSyncId++;
	}

	// every フレームに一回、IDごとにずれたフレームでtrue.
	public static bool IsActive(int sync_id, int every)
	{
		// With every 3, id 2 and frame 4: (4+2)%3 = 0, so true.
		return (sFrameCount + sync_id) % every == 0;
	}

	void Update()
	{
		sFrameCount++;
	}
}
