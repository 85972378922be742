/*
 * Draws a unit's HP as centred digits with a gauge below them, rebuilding the whole mesh whenever
 * HP, max HP or alpha changes. Create sets up the atlas UVs and the material once; SetHP and
 * SetAlpha then replace only the mesh.
 */
using UnityEngine;

// ユニットのHP表示.
// icon2dの数字(num_prefix + 0..9)で今のHPを出し、その下にゲージ("gauge_hp" + gauge_suffix)を最大HPに対する割合の長さで出す.
public class Status : MonoBehaviour
{
	UVData[] mNumFont;
	UVData mGauge;
	int mHp;
	int mMaxHp;
	float mAlpha = 1.0f;

	MeshCreator CreateMesh()
	{
		MeshCreator mesh = new MeshCreator();
		// Negative HP is drawn as 0.
		InGameCounter.ApplyToCountAlignCenter(mesh, (mHp > 0) ? mHp : 0, mNumFont, mAlpha);

		// ゲージは数字の下、左端をそろえて縮める.
		float rate = (mMaxHp > 0) ? Mathf.Clamp((float)mHp / mMaxHp, 0.0f, 1.0f) : 0.0f;
		// The rate is HP / max HP clamped to 0..1, or 0 when max HP is 0; e.g. 30/120 keeps the
		// left quarter of the gauge.
		UVData gauge = UVData.CreateClipAnchorLeft(mGauge, rate);
		// The left edge sits at minus half the full gauge width, so a full gauge is centred and a
		// shorter one starts at the same place.
		Vector3 pos = new Vector3(-mGauge.pixel.x * 0.5f, -mNumFont[0].pixel.y * 0.5f - mGauge.pixel.y, 0.0f);
		mesh.AddRectangleXY(pos, gauge.pixel.x, gauge.pixel.y);
		mesh.AddRectangleUV(gauge);
		mesh.AddRectangleColor(new Color32(255, 255, 255, (byte)(255.0f * mAlpha)));
		return mesh;
	}

	public void SetHP(int hp, int max_hp)
	{
		if (mHp != hp || mMaxHp != max_hp) {
			mHp = hp;
			mMaxHp = max_hp;
			CreateMesh().ApplyMeshToMeshFilter(GetComponent<MeshFilter>(), true);
		}
	}

	public void SetAlpha(float alpha)
	{
		if (mAlpha != alpha) {
			mAlpha = alpha;
			CreateMesh().ApplyMeshToMeshFilter(GetComponent<MeshFilter>(), true);
		}
	}

	public static Status Create(Transform parent, Vector3 local_pos, int now_hp, int max_hp, string num_prefix, string gauge_suffix)
	{
		AtlasLoader a = GameResource.icon2d;
		GameObject obj = new GameObject("Status");
		obj.transform.parent = parent;
		obj.transform.localPosition = local_pos;

		Status status = obj.AddComponent<Status>();
		status.mNumFont = new UVData[10];
		for (int i = 0; i < 10; i++) {
			status.mNumFont[i] = a.GetUV(num_prefix + i);
		}
		status.mGauge = a.GetUV("gauge_hp" + gauge_suffix);
		status.mHp = now_hp;
		status.mMaxHp = max_hp;

		Material mat = new Material(ResourceManager.Load("Unlit-Transparent-Alpha") as Shader);
		mat.mainTexture = a.GetTexture();
		status.CreateMesh().ApplyMeshToGameObject(obj, mat, true);
		return status;
	}
}
