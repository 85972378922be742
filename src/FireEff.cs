/*
 * A self-destroying fire flash. Create places an empty object at a tile center with a fixed z and
 * builds an 80×80 textured quad with its own material. Start runs Exec, which rebuilds the quad
 * each frame for 1 s with an alpha that rises to 0.75 at the midpoint and falls back to 0. It then
 * destroys the material and the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FireEff : HasFiber
{
	/// <summary>
	/// Only the first call, from Create, makes the mesh components and material; later calls
	/// replace the mesh in the existing filter. Alpha scales the vertex color byte, so 0.5 gives
	/// 127.
	/// </summary>
	void ApplyMesh(float alpha, bool is_create_mesh_filter = false)
	{
		MeshCreator mesh_creator = new MeshCreator();
		
		float sz_x = 80.0f;
		float sz_y = 80.0f;
		
		mesh_creator.AddRectangleXY(new Vector3(-(sz_x / 2), -(sz_y / 2)), sz_x, sz_y);
		mesh_creator.AddRectangleUV(Vector2.zero, Vector2.one);
		mesh_creator.AddRectangleColor(new Color32(255, 255, 255, (byte)(255.0f * alpha)));
		
		if(is_create_mesh_filter)
		{
			Shader shader= ResourceManager.Load("Unlit-Transparent-Alpha") as Shader;
			Material material = new Material(shader);
			material.mainTexture = ResourceManager.Load("fire") as Texture2D;
			material.mainTextureOffset = Vector2.zero;
			material.mainTextureScale = Vector2.one;
			mesh_creator.ApplyMeshToGameObject(gameObject, material, true);
		}
		else
		{
			mesh_creator.ApplyMeshToMeshFilter(GetComponent<MeshFilter>(), true);
		}
	}
	
	IEnumerator Exec()
	{
		MathUtil.RateChanger rate = new MathUtil.RateChanger(0, 1, 1);

		MathUtil.FunctionCurveHasParam alpha = new MathUtil.FunctionCurveHasParam(rate);
		alpha.AddHermite(0.0f, 0.5f, 0, 0, 0.75f, 0);
		alpha.AddHermite(0.5f, 1.0f, 0.75f, 0, 0, 0);
		
		while(rate.Execute(TimeMan.deltaGameTime))
		{
			ApplyMesh(alpha.Get());
			yield return null;
		}
		
		// The material was created with new Material, so it is destroyed along with the object.
		Destroy(renderer.material);
		Destroy(gameObject);
	}

	void Start()
	{
		SetExec(0, Exec());
	}

	#region MonoBehaviour
	
	void Update()
	{
		UpdateFiber();
	}
	
	#endregion

	public static GameObject Create(TerrainLoader terrain, int ix, int iy)
	{
		Vector3 pos = Character.ConvCenterPosFromId
		(
			terrain,
			ix,
			iy
		);

		pos.z = Const.cNORMAL_CHARA_OFFSET_Z;

		GameObject obj = new GameObject("FireEff"); 
		obj.AddComponent<FireEff>().ApplyMesh(0, true);
		obj.transform.position = pos;

		return obj;
	}
}
