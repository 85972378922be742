/*
 * Destroys the MeshFilter's mesh together with this object.
 */
using UnityEngine;

// 破棄の時にMeshFilterのメッシュも破棄する.
public class MeshDeleter : MonoBehaviour
{
	void OnDestroy()
	{
		MeshFilter filter = GetComponent<MeshFilter>();
		if (filter != null)
		{
			Destroy(filter.mesh);
		}
	}
}
