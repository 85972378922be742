/*
 * Draws the tie-break bar as one mesh that is rebuilt on every change: a shadow strip across the
 * screen, the left frame clipped to center_rate of the width, and the enemy bar filling the rest.
 * Awake builds a transparent-material mesh holding a zero-alpha placeholder. SetAlphaRate and
 * SetCenterRate each clamp and store their value, then SyncMesh redraws everything and refreshes
 * mCenterPosX for GetCenterPosX.
 */
using UnityEngine;
public class TieBattleBack : HasFiber
{
	#region define
	/// <summary>
	/// Extends the bar 10 units beyond each camera edge so its ends stay off screen.
	/// </summary>
	const float cSideNorishiro = 10f;
	const float cNORISIRO = 2f;
	#endregion

	#region member variables

	float mCenterPosX = 0;
	/// <summary>
	/// Kept within 0..1 by SetCenterRate, just as mAlpha is kept within 0..255 by SetAlphaRate.
	/// </summary>
	float mCenterRate = 1.0f;
	byte mAlpha = 255;

	#endregion
	#region private functions

	private void ApplyBattleBar(MeshCreator mesh, AtlasLoader atlas, float center_rate, byte alpha)
	{
		Vector3 left_top = Const.anchorLeftTopMainCamera;
		left_top.x -= cSideNorishiro;
		Vector3 right_down = Const.anchorRightDownMainCamera;
		right_down.x += cSideNorishiro;
		float base_width = (right_down.x - left_top.x);
		float base_center_pos_x = (float)DataMan.GetF(EId.InGameFieldWidth) * center_rate;


		UVData frame = atlas.GetUV("bg_tie_animal");		
		UVData enemy_bar = atlas.GetUV("bg_tie_enemy");
		UVData shadow = atlas.GetUV("bg_tie_shadow");
		
		mesh.AddRectangleXY(new Vector3(left_top.x, frame.pixel.y * -0.5f + cNORISIRO - shadow.pixel.y, 0.2f), base_width, shadow.pixel.y);
		mesh.AddRectangleUV(shadow);
		mesh.AddRectangleColor(new Color32(255,255,255,alpha));
		
		// Share of the width left of the center: with a 660-unit width and rate 0.5 the center
		// sits 330 units from the left edge, and TieBattle reads that X to place the actors.
		float center_offset = base_width * center_rate;
		{
			mCenterPosX = (left_top.x + center_offset);
			float visible_rate = center_offset / frame.pixel.x;
			// frame is replaced by its clipped version, so the enemy bar below starts at the
			// clipped frame's right end, overlapping it by 2 units.
			frame = UVData.CreateClipAnchorRight(frame, visible_rate);
			if(center_offset > 0)
			{
				mesh.AddRectangleXY(new Vector3(left_top.x			, frame.pixel.y * -0.5f, 0.1f)
									,frame.pixel.x					,frame.pixel.y						);
				mesh.AddRectangleUV(frame);
				mesh.AddRectangleColor(new Color32(255,255,255,alpha));
			}
		}

		{
			float enemy_center_offset = base_width * (1f - center_rate);
			// At rate 1 this is 0 and no enemy bar is drawn; at rate 0 the frame is the part
			// skipped.
			if(enemy_center_offset > 0)
			{
				float visible_rate = enemy_center_offset/enemy_bar.pixel.x;
				enemy_bar = UVData.CreateClipAnchorLeft(enemy_bar, visible_rate);
				mesh.AddRectangleXY(new Vector3(left_top.x + frame.pixel.x - 2, enemy_bar.pixel.y * -0.5f, 0.0f), enemy_bar.pixel.x, enemy_bar.pixel.y);
				mesh.AddRectangleUV(enemy_bar);
				mesh.AddRectangleColor(new Color32(255,255,255,alpha));
			}
		}

	}
	
	void CreateMesh()
	{
		MeshCreator mesh = new MeshCreator();
			
		AtlasLoader atlas = GameResource.tieBattleBack;
			
		UVData frame = atlas.GetUV("bg_tie_animal");		
		
		UVData uv = UVData.CreateClipAnchorRight(frame, 1.0f);
		mesh.AddRectangleXY(Vector2.zero, uv.pixel.x, uv.pixel.y);
		mesh.AddRectangleUV(uv);
		// Alpha 0 keeps the placeholder hidden until a setter triggers the first SyncMesh.
		mesh.AddRectangleColor(new Color32(255,255,255,0));
		
		Shader shader = ResourceManager.Load("Unlit-Transparent-Alpha") as Shader;		
		Material mat = new Material(shader);
		
		mat.mainTexture = atlas.GetTexture();
		mat.mainTextureOffset	= Vector2.zero;
		mat.mainTextureScale	= Vector2.one;
		
		mesh.ApplyMeshToGameObject(gameObject, mat);		
	}
	
	void SyncMesh()
	{
		MeshCreator mesh = new MeshCreator();
		AtlasLoader atlas = GameResource.tieBattleBack;
		ApplyBattleBar(mesh, atlas, mCenterRate, mAlpha);				
		mesh.ApplyMeshToMeshFilter(gameObject.GetComponent<MeshFilter>());
	}
	
	public void SetAlphaRate(float alpha_rate)
	{

		// The rate is clamped before scaling, so 0.5 gives byte 127 and any value above 1 gives
		// 255.
		mAlpha			= (byte)(255f * MathUtil.Clamp(alpha_rate, 0f, 1f));
		SyncMesh();
	}

	public void SetCenterRate(float center_rate)
	{
		mCenterRate = MathUtil.Clamp(center_rate,0f,1f);
		SyncMesh();
	}
	
	/// <summary>
	/// Refreshed only by SyncMesh, so it holds 0 until a setter has run.
	/// </summary>
	public float GetCenterPosX()
	{return mCenterPosX;}
	#endregion

	#region system functions
	/// <summary>
	/// 初期化
	/// </summary>
	void Awake ()
	{
		CreateMesh();
	}
	
	void Start ()
	{
		
	}
	
	void OnDestroy ()
	{
		
	}
	
	void Update ()
	{
		UpdateFiber();
	}
	#endregion
}
