/*
 * An axis-aligned 3D box that starts inverted, so the first Add sets both corners. Each later Add
 * grows it to cover the point. It answers containment tests and can shift another box so it fits
 * inside this one.
 */
using UnityEngine;

// 3D-AABB.
// 空の状態は反転しているので、最初のAddで両端が決まる(Hit2D.AABBと同じ).
public class AABB
{
	/// <summary>
	/// min starts at float.MaxValue and max at float.MinValue, so any real coordinate replaces
	/// both. While the box is still empty, IsHit is false for every point.
	/// </summary>
	public Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
	public Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);

	public AABB()
	{
	}

	// リセット.
	public void Reset()
	{
		min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
	}

	// ボックスを伸ばす.
	public void Add(Vector3 pos)
	{
		min = new Vector3(Mathf.Min(min.x, pos.x), Mathf.Min(min.y, pos.y), Mathf.Min(min.z, pos.z));
		max = new Vector3(Mathf.Max(max.x, pos.x), Mathf.Max(max.y, pos.y), Mathf.Max(max.z, pos.z));
	}

	public Vector3 center
	{
		get { return (min + max) * 0.5f; }
	}

	public Vector3 size
	{
		get { return max - min; }
	}

	public Vector3 GetSize()
	{
		return size;
	}

	// 境界上の点も中に入る.
	public bool IsHit(Vector3 pos)
	{
		return min.x <= pos.x && pos.x <= max.x
			&& min.y <= pos.y && pos.y <= max.y
			&& min.z <= pos.z && pos.z <= max.z;
	}

	// innerをこのボックスの中に収まるように平行移動したものを返す.
	// innerの方が大きい軸は中心をそろえる.
	public AABB GetLimitAABB(AABB inner)
	{
		Vector3 move = Vector3.zero;
		for (int i = 0; i < 3; i++)
		{
			float in_min = Get(inner.min, i), in_max = Get(inner.max, i);
			float lo = Get(min, i), hi = Get(max, i);
			float d = 0.0f;
			// Each axis is handled on its own. If the inner box is wider it is centred: for box
			// 0..10 and inner 2..14, d = 5 - 8 = -3, giving -1..11. Otherwise it is pushed back by
			// its overshoot: inner 8..12 gives d = 10 - 12 = -2, giving 6..10.
			if (in_max - in_min > hi - lo)
			{
				d = (lo + hi) * 0.5f - (in_min + in_max) * 0.5f;
			}
			else if (in_min < lo)
			{
				d = lo - in_min;
			}
			else if (in_max > hi)
			{
				d = hi - in_max;
			}
			move = Set(move, i, d);
		}
		AABB ret = new AABB();
		ret.Add(inner.min + move);
		ret.Add(inner.max + move);
		return ret;
	}

	static float Get(Vector3 v, int i)
	{
		return i == 0 ? v.x : (i == 1 ? v.y : v.z);
	}

	static Vector3 Set(Vector3 v, int i, float f)
	{
		if (i == 0) { v.x = f; } else if (i == 1) { v.y = f; } else { v.z = f; }
		return v;
	}
}
