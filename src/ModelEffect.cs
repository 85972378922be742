/*
 * Spawns a prefab with z lowered by 10 and turned 180° about Y, then attaches itself to destroy
 * the copy later. Create waits until the first child Animator's layer-0 state reaches its end.
 * CreateEffect simply schedules destruction after 5 seconds.
 */
using System.Collections;
using UnityEngine;

class ModelEffect : HasFiber
{
	public static GameObject Create(string prefab_path, Vector3 pos)
	{
		GameObject obj = ResourceManager.Load(prefab_path) as GameObject;
		pos.z += -10;
		GameObject obj_instance = Instantiate(obj, pos, Quaternion.Euler(0, 180, 0)) as GameObject;

		obj_instance.AddComponent<ModelEffect>().StartModelEffect();

		return obj_instance;
	}

	public static GameObject CreateEffect(string prefab_path, Vector3 pos)
	{
		GameObject obj = ResourceManager.Load(prefab_path) as GameObject;
		pos.z += -10;
		GameObject obj_instance = Instantiate(obj, pos, Quaternion.Euler(0, 180, 0)) as GameObject;

		obj_instance.AddComponent<ModelEffect>().StartEffectEffect();

		return obj_instance;
	}

	bool IsAnimRunning(Animator[] anim)
	{
		// Reads only anim[0], so the prefab needs at least one Animator; normalizedTime reaches 1
		// once the state has played through once.
		return anim[0].GetCurrentAnimatorStateInfo(0).normalizedTime < 1;
	}

	IEnumerator ExecModelEffect()
	{
		Animator[] anim = gameObject.GetComponentsInChildren<Animator>();
		while (IsAnimRunning(anim))
		{
			yield return null;
		}
		Destroy(gameObject);
	}

	IEnumerator ExecEffectEffect()
	{
		Destroy(gameObject, 5f);

		yield return null;
	}

	void Start()
	{
	}

	void StartModelEffect()
	{
		SetExec(0, ExecModelEffect());
	}

	void StartEffectEffect()
	{
		SetExec(0, ExecEffectEffect());
	}

	void Update()
	{
		UpdateFiber();
	}
}
