/*
 * Builds one background from stage textures stacked vertically, each drawn on its own quad child
 * under a single static root GameObject. Create adds the component only once, and Start hands the
 * texture list to the fiber. The Setup coroutine loads each texture asynchronously, builds its
 * quad and grows an AABB, then scales the root and switches to View. IsVisible becomes true only
 * after that switch, and DestroyAll frees the child materials before destroying the root.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SelectStageBG : HasFiber {
	/// <summary>
	/// Instance, IsExec, Create and DestroyAll all key off this reference, so clearing it in
	/// DestroyAll is what lets Create build a new root.
	/// </summary>
	private static GameObject sGameObject = null;

	enum State {
		Setup,
		View
	};

	private IEnumerator ExecSetup(string[] textures) {
		mSize.Reset();
		mObj = new List<GameObject>();

		Vector3 pos = Vector3.zero;
		// A negative value marks the scale as not yet computed, so it is derived from the first
		// texture's width and then reused for every later piece.
		float scale = -1.0f;

		for(int i = 0; i < textures.Length; i++) {
			IEnumerator load = ResourceManager.LoadAsync(textures[i], typeof(Texture2D));
			while(load.MoveNext()) {
				yield return null;
			}

			Texture2D texture = (Texture2D)load.Current;
			D.Assert(texture != null, "tex:" + textures[i] + ", is not found");

			GameObject game_obj = new GameObject("BG"+i);
			game_obj.transform.parent = this.transform;
			game_obj.transform.localPosition = pos;

			Shader shader = ResourceManager.Load("Unlit-Transparent-Alpha") as Shader;
			Material mat = new Material(shader);
			mat.mainTexture = texture;

			float width = texture.width;
			float tex_height = texture.height;
			float height = 680f; 
			float norisiro = 2f;
			float height_add_norisiro = height + norisiro;
			// Only the top 682 texel rows are shown: for a 1024-high texture the offset is
			// 342/1024 and the scale 682/1024, so v spans about 0.334 to 1.
			mat.mainTextureOffset = new Vector2(0, (tex_height - height_add_norisiro) / (float)tex_height);
			mat.mainTextureScale = new Vector2(1f, height_add_norisiro / (float)tex_height);

			if(scale < 0.0f) {
				// Example: a 640x1136 portrait screen, a field width of 640 and a 640-wide texture
				// give a screen height of about 1136 against a quad height of 680, so scale
				// becomes 1136/680, about 1.67.
				float aspect = Screen.height / (float)Screen.width;
				float in_game_screen_height = aspect * DataMan.GetF(EId.InGameFieldWidth, 0);
				float in_game_scale_width = DataMan.GetF(EId.InGameFieldWidth, 0) / (float)width;
				float in_game_height = in_game_scale_width * (float)height;
				scale = in_game_scale_width;
				if (in_game_height < in_game_screen_height) { // このままだと画面に入り切らないので、幅を拡大させる
					scale = in_game_screen_height / in_game_height * in_game_scale_width;
				}
			}

			MeshCreator mesh = new MeshCreator();
			// The quad spans -342 to 340 in y, while pos advances only 680 per piece, so each
			// piece overlaps the previous one by 2 units.
			mesh.AddRectangleXY(new Vector3(-width * 0.5f, -height * 0.5f - norisiro, 0f), width, height_add_norisiro);

			for(int j = 0; j < mesh.vertices.Count; ++j) {
				Vector3 mesh_pos = mesh.vertices[j] + pos;
				mSize.Add(mesh_pos);
			}

			mesh.AddRectangleUV(Vector2.zero, Vector2.one);
			mesh.AddRectangleColor(new Color32(255,255,255,255));
			mesh.ApplyMeshToGameObject(game_obj, mat, true);
			pos += new Vector3(0, height, 0.1f);
			mObj.Add(game_obj);
		}
		this.transform.localScale = new Vector3(scale, scale, 1.0f);
		// The bounds were gathered in unscaled local space, so they get the same factor as the
		// transform.
		mSize.min *= scale;
		mSize.max *= scale;
		this.transform.position = new Vector3(0f, 0f, Const.cSelectStageBGOffsetZ);
		SetExec((int)State.View, ExecView());
	}

	private IEnumerator ExecView() {
		yield return null;
	}

	public AABB aabb { 
		get{
			return mSize;
		}
	}

	public static bool IsExec() {
		return sGameObject != null;
	}
		
	public static bool IsVisible() {
		if (Instance != null) {
			return Instance.GetStateId() == (int)State.View;
		}
		return false;
	}

	public static SelectStageBG Instance { get{
			if (sGameObject != null) {
				return sGameObject.GetComponent<SelectStageBG>();
			}
			return null;
	}}

	void Start () {
		string[] textures = new string[]{
			"worldbg/bg_stage_1",
			"worldbg/bg_stage_2",
			"worldbg/bg_stage_3",
			"worldbg/bg_stage_4",
			"worldbg/bg_stage_5",
			"worldbg/bg_stage_6",
			"worldbg/bg_stage_7",
			"worldbg/bg_stage_8",
			"worldbg/bg_stage_9",
			"worldbg/bg_stage_10",
			"worldbg/bg_stage_11",
		};
		SetExec((int)State.Setup, ExecSetup(textures));
	}
		
	void Update () {
		UpdateFiber();
	}
		
	public static void Create() {
		if (sGameObject == null) {
			sGameObject = new GameObject("SelectStageBG");
			sGameObject.AddComponent<SelectStageBG>();
		}
	}

	public static void DestroyAll() {
		if(sGameObject != null) {
			foreach(MeshRenderer render in sGameObject.GetComponentsInChildren<MeshRenderer>()) {
				Destroy(render.material);
			}
		}
		GameObject.Destroy(sGameObject);
		sGameObject = null;
	}

	private List<GameObject> mObj;
	private AABB mSize = new AABB();
}
