/*
 * A full-screen colour overlay whose alpha is driven by a MathUtil.RateChanger. SetFadeOut aims
 * the alpha at 1 and SetFadeIn aims it at 0. Update advances it every frame on the Fade time
 * level. Every change is copied into the mesh vertex colours through SyncColor. The static calls
 * do nothing until CreateInstance has built the object.
 */
using UnityEngine;

// 画面全体のフェード.
// SetFadeOutで指定の色で覆い、SetFadeInで消す. フェード中はIsExecがtrue.
public class FadeManager : MonoBehaviour
{
	static GameObject sGameObject = null;
	static FadeManager sInstance;

	MathUtil.RateChanger mAlpha = new MathUtil.RateChanger(0.0f, 0.0f, 0.0f);
	Color32 mColor = new Color32(0, 0, 0, 0);
	MeshFilter mMeshFilter;

	void Awake()
	{
		MeshCreator mesh = new MeshCreator();
		// This is a 2x2 quad centred on the origin; the scale set below stretches it to 1280 x
		// 2272.
		mesh.AddRectangleXY(new Vector3(-1.0f, -1.0f, 0.0f), 2.0f, 2.0f);
		mesh.AddRectangleUV(Vector2.zero, Vector2.one);
		mesh.AddRectangleColor(mColor);
		mesh.ApplyMeshToGameObject(gameObject, new Material(Shader.Find("Unlit-Transparent-Alpha")));
		mMeshFilter = GetComponent<MeshFilter>();
		// 1280 x 2272 の大きさで一番手前に配置
		transform.position = new Vector3(0.0f, 0.0f, Const.cFADE_OFFSET_Z);
		transform.localScale = new Vector3(1280.0f, 2272.0f, 1.0f);
		Const.SetObjectLayer(gameObject, Const.cFadeLayer);
	}

	public static GameObject CreateInstance()
	{
		if (sGameObject == null)
		{
			sGameObject = new GameObject("FadeManager");
			sInstance = sGameObject.AddComponent<FadeManager>();
		}
		return sGameObject;
	}

	public static void SetColor(int r, int g, int b)
	{
		if (sInstance)
		{
			sInstance.mColor = new Color32((byte)r, (byte)g, (byte)b, sInstance.mColor.a);
			sInstance.SyncColor();
		}
	}

	// すぐに覆う.
	public static void SetFadeOutImmediate(bool is_top_layer)
	{
		SetFadeOut(0.0f, is_top_layer);
	}

	// is_top_layer: GUIも含めて覆う(falseならGUIの下).
	public static void SetFadeOut(float sec, bool is_top_layer = false)
	{
		if (sInstance)
		{
			// The layer is chosen on every call, so the same overlay can either cover the GUI or
			// stay below it.
			Const.SetObjectLayer(sGameObject, is_top_layer ? Const.cFadeLayer : Const.cGUILayer);
			sInstance.SetAlpha(1.0f, sec);
		}
	}

	public static void SetFadeIn(float sec)
	{
		if (sInstance)
		{
			sInstance.SetAlpha(0.0f, sec);
		}
	}

	public static bool IsExec()
	{
		return sInstance && sInstance.mAlpha.IsExec();
	}

	// 0秒なら今すぐその値にする.
	void SetAlpha(float alpha, float sec)
	{
		if (sec > 0.0f)
		{
			mAlpha.Set(alpha, sec);
		}
		else
		{
			// A time of zero or less uses the three-argument Set, with the target as both values
			// and 0 as the time.
			mAlpha.Set(alpha, alpha, 0.0f);
		}
		SyncColor();
	}

	void SyncColor()
	{
		// Alpha is truncated to a byte, so 1 maps to 255 and 0.5 maps to 127.
		mColor.a = (byte)(mAlpha.Get() * 255.0f);
		// A new array, sized to the mesh's current colour count, is filled and assigned back. The
		// assignment is what updates the mesh.
		Color32[] colors = new Color32[mMeshFilter.mesh.colors32.Length];
		for (int i = 0; i < colors.Length; i++)
		{
			colors[i] = mColor;
		}
		mMeshFilter.mesh.colors32 = colors;
	}

	void Update()
	{
		// フェードはゲームの一時停止に関係なく進む.
		mAlpha.Execute(TimeMan.GetDeltaTime(TimeMan.ELevel.Fade));
		SyncColor();
	}
}
