/*
 * Builds the visual for an object placed on the board: either one textured quad cut from a texture
 * atlas, or an instance of a loaded prefab model.
 */
using UnityEngine;

// 盤面に置く物(岩・穴・レールなど)の見た目.
// Createはマップチップの一枚絵をセルの中心に置き、CreateModelはプレハブのモデルを置く.
public class PlaceObject
{
	public static GameObject Create(AtlasLoader atlas, UVData uv_data, Vector3 pos)
	{
		MeshCreator mesh = new MeshCreator();
		// The corner is offset by half the sprite's pixel size, so the quad is centred on the
		// object's position.
		mesh.AddRectangleXY(new Vector3(-uv_data.pixel.x * 0.5f, -uv_data.pixel.y * 0.5f, 0.0f), uv_data.pixel.x, uv_data.pixel.y);
		mesh.AddRectangleUV(uv_data);
		mesh.AddRectangleColor(new Color32(255, 255, 255, 255));

		Material mat = new Material(ResourceManager.Load("Unlit-Transparent-Alpha") as Shader);
		mat.mainTexture = atlas.GetTexture();

		GameObject obj = new GameObject("PlaceObject");
		mesh.ApplyMeshToGameObject(obj, mat, true);
		obj.transform.position = pos;
		return obj;
	}

	public static GameObject CreateModel(string path, Vector3 pos)
	{
		GameObject prefab = ResourceManager.Load(path) as GameObject;
		return Object.Instantiate(prefab, pos, Quaternion.Euler(0, 180.0f, 0)) as GameObject;
	}
}
