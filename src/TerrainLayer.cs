/*
 * Collects one GameObject per map layer, then parents them under one top object and sets each
 * layer's depth from its index. Call Init, then SetLayerGameObject for each layer, then SetupEnd
 * before GetTop. The static isDepthZ chooses whether depth runs along Z or Y.
 */
using UnityEngine;

// 地形のレイヤー. レイヤーごとのGameObjectを一つのトップにまとめる.
public class TerrainLayer
{
	// true: XY平面(奥行きがZ), false: XZ平面
	public static bool isDepthZ = false;

	GameObject[] mLayer;
	GameObject mTop;

	// Tiledのピクセル座標(yが下向き)からゲームの座標にする.
	public static Vector3 GetGamePosVector3(float x, float y, float start_x, float start_y, float depth)
	{
		if (isDepthZ)
		{
			return new Vector3(start_x + x, -(start_y + y), depth);
		}
		// Pixel (32, 16) with start (0, 0) gives (32, depth, -16) on the XZ plane.
		return new Vector3(start_x + x, depth, -(start_y + y));
	}

	public void Init(int layer_num)
	{
		mLayer = new GameObject[layer_num];
	}

	public void SetLayerGameObject(int layer, GameObject obj)
	{
		mLayer[layer] = obj;
	}

	// レイヤーをトップの子にする.
	public void SetupEnd()
	{
		mTop = new GameObject("TerrainTop");
		foreach (GameObject layer in mLayer)
		{
			if (layer != null)
			{
				layer.transform.parent = mTop.transform;
			}
		}
	}

	// レイヤーの番号ごとにdepthずつ奥にずらす.
	public void SetLayerDepth(float depth)
	{
		for (int i = 0; i < mLayer.Length; i++)
		{
			if (mLayer[i] != null)
			{
				Vector3 pos = mLayer[i].transform.localPosition;
				if (isDepthZ)
				{
					pos.z = depth * i;
				}
				else
				{
					// Goes downward in Y for XZ maps; e.g. depth 0.1 puts layer 2 at y = -0.2.
					pos.y = -depth * i;
				}
				mLayer[i].transform.localPosition = pos;
			}
		}
	}

	public GameObject GetTop()
	{
		return mTop;
	}

	public void DestroyAll()
	{
		if (mTop != null)
		{
			Object.Destroy(mTop);
		}
		foreach (GameObject layer in mLayer)
		{
			if (layer != null)
			{
				Object.Destroy(layer);
			}
		}
	}
}
