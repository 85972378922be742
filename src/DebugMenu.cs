/*
 * Debug mode that attaches a DebugMenuCore, turns drawing on at start and off on destroy.
 */
using UnityEngine;

public class DebugMenu : ModeBase
{
	void Start()
	{
		DebugMenuCore.isDrawDebug = true;
		DebugMenuCore.Instance = gameObject.AddComponent<DebugMenuCore>();
		DebugMenuCore.Instance.Setup();
	}

	void OnDestroy()
	{
		DebugMenuCore.isDrawDebug = false;
	}
	
	void Update()
	{

	}
}
