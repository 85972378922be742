/*
 * Drives DamageCameraMove frame by frame. A hit of 3 along x with parameters 0.5, 20 and 2 must
 * put the camera at x 2 on the first frame, settle within 0.5 of zero, and start from x -2 after
 * the opposite hit.
 */
using UnityEngine;
using Xunit;

public class DamageMoveTests : EngineTest
{
	[Fact]
	public void CameraShakesAlongTheHitAndComesToRest()
	{
		DamageCameraMove shake = new GameObject("Camera").AddComponent<DamageCameraMove>();
		shake.SetDamageParam(0.5f, 20f, 2f);
		shake.AddDamage(new Vector3(3f, 0f, 0f));
		EngineRunner.Frame();
		Vector3 first = shake.transform.localPosition;
		Assert.Equal(2f, first.x, 3);
		Assert.Equal(0f, first.y, 3);

		EngineRunner.Run(30);
		Vector3 rest = shake.transform.localPosition;
		EngineRunner.Frame();
		// Equal positions on two consecutive frames show the shake has stopped, not merely passed
		// near zero.
		Assert.Equal(rest, shake.transform.localPosition);
		Assert.True(Mathf.Abs(rest.x) < 0.5f);

		// A hit the other way starts the shake the other way.
		EngineRunner.Run(60);
		shake.AddDamage(new Vector3(-3f, 0f, 0f));
		EngineRunner.Frame();
		Assert.Equal(-2f, shake.transform.localPosition.x, 3);
	}
}
