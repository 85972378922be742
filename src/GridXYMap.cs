/*
 * Holds grid counts, an X-Y extent and a cell size for a 2D map, plus a hit-check delegate type.
 */
using UnityEngine;
using Hit2D;

// 2D X-Y平面系のためのマップ。
public class GridXYMap
{
	public delegate void CheckHitDynamicFunc( ref Hit2D.SResult result, Hit2D.Base dynamic_obj ); // 動的オブジェクトと接触判定

	int	mMapGridNumX;
	int	mMapGridNumY;
	Hit2D.AABB	mAABB;	// XY平面上の大きさ	
	Vector2	mOneMapSize;	//	1つのマップのサイズ

	//	生成
	public GridXYMap()
	{

	}

}
