/*
 * Shows one texture as a centered quad the size of the texture, with its pixel size used as world
 * units. Create adds the component and queues LoadTexture as fiber sequence cBGLoad, Update drives
 * it through UpdateFiber, and OnDestroy frees the material and the atlas.
 */
using System;
using System.Collections;
using UnityEngine;


//
// BG に利用するクラス
//
public class BG : HasFiber
{
	//-------------------------------------------
	//ファイバー番号
	const Int32 cBGLoad = -1;
	
	AtlasLoader mAtlas;

	IEnumerator LoadTexture(string texture_name)
	{
		mAtlas = new AtlasLoader();
		IEnumerator exec = mAtlas.LoadFromResourceOneTexAsync(texture_name);
		// Moves the atlas load forward one step per frame; the mesh below needs mAtlas.texture and
		// uvdata, so it is only built once the load finishes.
		while(exec.MoveNext()) {
			yield return null;
		}
		
		MeshCreator mesh = new MeshCreator();
		Material mat = new Material(ResourceManager.Load("Unlit-Transparent-Alpha") as Shader);
		mat.mainTexture = mAtlas.texture;
		
		mat.mainTextureOffset = Vector2.zero;
		mat.mainTextureScale = Vector2.one;
		
		mesh.AddRectangleXY(new Vector3(-mAtlas.texture.width * 0.5f,-mAtlas.texture.height * 0.5f,0.0f),mAtlas.texture.width,mAtlas.texture.height);
		mesh.AddRectangleUV(mAtlas.uvdata[0]);

		mesh.ApplyMeshToGameObject(gameObject, mat);
		gameObject.renderer.receiveShadows = true;
	}


	void OnDestroy()
	{
		if(renderer != null) Destroy(renderer.material);
		if(mAtlas != null) mAtlas.Destroy();
	}
	
	void Set(string texture_name)
	{
		AddSequence(cBGLoad,LoadTexture(texture_name));
	}
	
	bool IsLoad()
	{
		return IsExecSequence(cBGLoad);
	}
	
	
	void Update()
	{
		UpdateFiber();
	}

	public static GameObject Create(string bg_texture)
	{
		GameObject go = new GameObject("BG");
		BG bg = go.AddComponent<BG>();
		bg.Set(bg_texture);
		
		return go;
	}
	
}
