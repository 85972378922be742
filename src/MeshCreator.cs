/*
 * Builds one mesh from quads and triangles kept in parallel vertex, UV, colour and index lists,
 * then writes them into a MeshFilter. Geometry calls add both vertices and indices. UV and colour
 * calls only append, so they line up with the vertices only if they are made once per shape, in
 * the same order. ApplyMeshToMeshFilter leaves out UVs or colours whose counts do not match.
 */
using UnityEngine;
using System.Collections.Generic;

// メッシュ作成用クラス.
// AddRectangleXY/XZ で四角形を追加し、同じ順番で AddRectangleUV と AddRectangleColor を呼ぶ.
// 頂点の順番は 左下、左上、右上、右下.
public class MeshCreator
{
	// 1メッシュの頂点数上限(65535未満).
	const int cMaxVertex = 65000;

	public List<Vector3> vertices = new List<Vector3>();
	List<int> mIndices = new List<int>();
	List<Vector2> mUV = new List<Vector2>();
	List<Color32> mColors = new List<Color32>();

	public MeshCreator()
	{
	}

	public void Clear()
	{
		vertices.Clear();
		mIndices.Clear();
		mUV.Clear();
		mColors.Clear();
	}

	public bool IsEmpty()
	{
		return vertices.Count == 0;
	}

	// もう四角形が入らない.
	public bool IsMeshFull()
	{
		// With 64997 vertices, one more quad would make 65001, so the mesh counts as full.
		return vertices.Count + 4 > cMaxVertex;
	}

	void AddQuad(Vector3 v0, Vector3 v1, Vector3 v2, Vector3 v3)
	{
		int top = vertices.Count;
		vertices.Add(v0);
		vertices.Add(v1);
		vertices.Add(v2);
		vertices.Add(v3);
		// The quad becomes two triangles, 0-1-2 and 0-2-3, over the left-bottom, left-top,
		// right-top and right-bottom vertices.
		mIndices.AddRange(new int[] { top, top + 1, top + 2, top, top + 2, top + 3 });
	}

	// posは左下.
	public void AddRectangleXY(Vector3 pos, float width, float height)
	{
		AddQuad(pos, pos + new Vector3(0f, height, 0f), pos + new Vector3(width, height, 0f), pos + new Vector3(width, 0f, 0f));
	}

	public void AddRectangleXY(Vector3 pos, Vector2 size)
	{
		AddRectangleXY(pos, size.x, size.y);
	}

	public void AddRectangleXZ(Vector3 pos, float width, float depth)
	{
		AddQuad(pos, pos + new Vector3(0f, 0f, depth), pos + new Vector3(width, 0f, depth), pos + new Vector3(width, 0f, 0f));
	}

	public void AddTriangle(Vector3 a, Vector3 b, Vector3 c)
	{
		int top = vertices.Count;
		vertices.Add(a);
		vertices.Add(b);
		vertices.Add(c);
		// No UV or colour is added here, so mixing triangles with shapes that carry UVs makes the
		// counts differ, and those arrays are then left out.
		mIndices.AddRange(new int[] { top, top + 1, top + 2 });
	}

	// pos, uvは2頂点ずつの組.
	public void AddTriStripXYUVCol(Vector3[] pos, Vector2[] uv, Color32 color)
	{
		int top = vertices.Count;
		for (int i = 0; i < pos.Length; i++)
		{
			vertices.Add(pos[i]);
			mUV.Add(uv[i]);
			mColors.Add(color);
		}
		// Each two pairs of points form a quad: 6 points give quads at i = 0 and 2, 12 indices in
		// all. An odd last point gets no triangle.
		for (int i = 0; i + 3 < pos.Length; i += 2)
		{
			mIndices.AddRange(new int[] { top + i, top + i + 2, top + i + 1, top + i + 1, top + i + 2, top + i + 3 });
		}
	}

	// uvは左下、uv_sizeは大きさ.
	public void AddRectangleUV(Vector2 uv, Vector2 uv_size)
	{
		mUV.Add(uv);
		mUV.Add(uv + new Vector2(0f, uv_size.y));
		mUV.Add(uv + uv_size);
		mUV.Add(uv + new Vector2(uv_size.x, 0f));
	}

	// アトラスの一枚分.
	public void AddRectangleUV(UVData uv_data)
	{
		AddRectangleUV(uv_data.uv, uv_data.uvsize);
	}

	public void AddRectangleColor(Color32 color)
	{
		for (int i = 0; i < 4; i++)
		{
			mColors.Add(color);
		}
	}

	public Vector3[] CreateVectorArray()
	{
		return vertices.ToArray();
	}

	public int[] CreateIndexArray()
	{
		return mIndices.ToArray();
	}

	// MeshFilterとMeshRendererを付けて、メッシュとマテリアルを設定する.
	public void ApplyMeshToGameObject(GameObject obj, Material mat, bool is_calc_normal = false)
	{
		MeshFilter filter = obj.GetComponent<MeshFilter>();
		if (filter == null)
		{
			filter = obj.AddComponent<MeshFilter>();
		}
		MeshRenderer render = obj.GetComponent<MeshRenderer>();
		if (render == null)
		{
			render = obj.AddComponent<MeshRenderer>();
		}
		render.material = mat;
		ApplyMeshToMeshFilter(filter, is_calc_normal);
	}

	// メッシュを作り直す.
	public void ApplyMeshToMeshFilter(MeshFilter filter, bool is_calc_normal = false)
	{
		// The mesh is cleared before the new arrays go in, so a smaller vertex count does not
		// clash with the old triangles.
		Mesh mesh = filter.mesh;
		mesh.Clear();
		mesh.vertices = CreateVectorArray();
		// UVと色は頂点数にそろっている時だけ使う.
		if (mUV.Count == vertices.Count)
		{
			mesh.uv = mUV.ToArray();
		}
		if (mColors.Count == vertices.Count)
		{
			mesh.colors32 = mColors.ToArray();
		}
		// Triangles are set after the vertices, so the indices refer to the new vertex array.
		mesh.triangles = CreateIndexArray();
		if (is_calc_normal)
		{
			mesh.RecalculateNormals();
		}
		// Bounds are recomputed so that culling matches the new vertices.
		mesh.RecalculateBounds();
	}
}
