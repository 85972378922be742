/*
 * Drives InputMan and its helpers with faked mouse input and engine frames. It covers mapping a
 * screen point onto a ground plane seen by a camera, the camera's view box on that plane, and the
 * per-frame button states that a drag checker turns into touch phases. Each step sets
 * Input.mousePosition or a press, then runs EngineRunner.Frame so the managers read it on that
 * frame.
 */
using UnityEngine;
using Xunit;

public class InputTests : EngineTest
{
	/// <summary>
	/// The camera stands 10 units in front of the z = 0 plane used as ground, looking along +z.
	/// </summary>
	static GameObject CreateCamera()
	{
		GameObject cam = new GameObject("Main Camera");
		cam.AddComponent<Camera>();
		cam.transform.position = new Vector3(0f, 0f, -10f);
		return cam;
	}

	[Fact]
	public void InputManMapsTheScreenOntoTheGroundThroughTheStabilizer()
	{
		GameObject cam = CreateCamera();
		InputMan.CreateInstance();
		Plane ground = new Plane(new Vector3(0f, 0f, -1f), Vector3.zero);
		InputMan.Setup(cam, ground);

		// The screen centre lies on the camera's axis, so its exact projection is the origin.
		Input.mousePosition = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
		EngineRunner.Frame();
		Vector3 center = InputMan.GetLocalMousePosition();
		Assert.Equal(Vector3.zero, InputMan.GetLocalPosition(cam.camera, Input.mousePosition, ground));
		// The stabilizer blends the corner rays, so only the corners are exact.
		Assert.True(Vector3.Distance(center, Vector3.zero) < 0.7f);
		Assert.Equal(InputMan.GetLocalPosition(cam.camera, Vector3.zero, ground), InputMan.GetLocalMousePosition(Vector3.zero));

		// The view is 2 * 10 * tan(30 degrees) high on the ground 10 away.
		CamRayStabilizer stabilizer = new CamRayStabilizer();
		stabilizer.Set(cam.camera);
		AABB view = stabilizer.GetCameraLookAABB(cam.camera, ground);
		Assert.Equal(11.547f, view.size.y, 2);
		// The width follows from the height by the screen's aspect ratio.
		Assert.Equal(11.547f * Screen.width / Screen.height, view.size.x, 2);
		Assert.True(view.IsHit(center));
	}

	[Fact]
	public void ButtonsGoDownAndReleaseForOneFrameAndDragsEndInsideOrOutside()
	{
		InputMan.CreateInstance();
		PushDragCheckerBase checker = new PushDragCheckerBase();
		// Every point right of x = 500 is masked, so a release there ends as NoTouchEnd instead of
		// TouchEnd.
		checker.SetMaskHitFunc((x, y) => x > 500f);

		Press(100f, 100f);
		EngineRunner.Frame();
		Assert.True(InputMan.GetMouseButtonDown());
		Assert.Equal(PushDragCheckerBase.ETouch.NowTouch, checker.Update());
		Input.mousePosition = new Vector3(150f, 120f, 0f);
		EngineRunner.Frame();
		Assert.False(InputMan.GetMouseButtonDown());
		checker.Update();
		// The diff is (150 - 100, 120 - 100) from the press point.
		Assert.Equal(new Vector3(50f, 20f, 0f), checker.GetDiff());
		Release();
		EngineRunner.Frame();
		Assert.True(InputMan.GetMouseButtonRelease());
		Assert.Equal(PushDragCheckerBase.ETouch.TouchEnd, checker.Update());
		EngineRunner.Frame();
		// One frame after the release, the checker is back to No.
		Assert.Equal(PushDragCheckerBase.ETouch.No, checker.Update());

		// Released over the masked part of the screen.
		Press(100f, 100f);
		EngineRunner.Frame();
		checker.Update();
		Input.mousePosition = new Vector3(600f, 100f, 0f);
		EngineRunner.Frame();
		checker.Update();
		Release();
		EngineRunner.Frame();
		Assert.Equal(PushDragCheckerBase.ETouch.NoTouchEnd, checker.Update());
	}
}
