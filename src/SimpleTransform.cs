/*
 * Holds one accumulated rotation and applies it to points without using a Transform.
 */
using UnityEngine;

// GameObjectを使わない座標変換(回転).
public class SimpleTransform
{
	Quaternion mRotation = Quaternion.identity;

	public SimpleTransform()
	{
	}

	// ローカルの軸で回転を加える.
	public void ApplyRotateLocal(Quaternion q)
	{
		// Multiplying on the right applies q in the current local frame.
		mRotation = mRotation * q;
	}

	// ローカル座標をこの変換の外の座標にする.
	public Vector3 TransformPoint(Vector3 p)
	{
		return mRotation * p;
	}
}
