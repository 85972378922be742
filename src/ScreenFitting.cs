/*
 * Camera values that make a given world width exactly span the screen width, for orthographic and
 * perspective cameras.
 */
using UnityEngine;

// 画面の横幅に合わせたカメラの設定値.
public class ScreenFitting
{
	public class OrthoGraphic
	{
		// 横幅widthが画面に収まるorthographicSize(縦の半分).
		public static float GetOrthoGraphicSizeWithWidth(float width)
		{
			return width * Screen.height / Screen.width * 0.5f;
		}
	}

	public class Perspective
	{
		// 縦の視野角fovで、横幅widthがちょうど画面に収まる距離.
		public static float GetCameraDistanceWithWidth(float fov, float width)
		{
			float height = width * Screen.height / Screen.width;
			// Half the visible height divided by tan(fov/2).
			return height * 0.5f / Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad);
		}
	}
}
