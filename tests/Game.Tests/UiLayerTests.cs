/*
 * Builds UI objects under the engine runner and steps frames to check three things: fades run out
 * and end, the hearts panel stays shown, and with no screen open the back key raises a quit dialog
 * whose answer requests a quit.
 */
using UnityEngine;
using Xunit;

public class UiLayerTests : EngineTest
{
	[Fact]
	public void FadesRunTheirTimeAndEnd()
	{
		new GameObject("Main Camera").AddComponent<Camera>();
		FadeManager.CreateInstance();
		// The immediate fade out leaves nothing running, and the 0.1 fade in starts one that must
		// end within the runner's limit of 10.
		FadeManager.SetFadeOutImmediate(true);
		Assert.False(FadeManager.IsExec());
		FadeManager.SetFadeIn(0.1f);
		Assert.True(FadeManager.IsExec());
		Assert.True(EngineRunner.RunUntil(() => !FadeManager.IsExec(), 10));
		// Once the fade in ends, the fade mesh's first vertex alpha is 0.
		Assert.Equal(0, FadeManager.CreateInstance().GetComponent<MeshFilter>().mesh.colors32[0].a);

		InsertFadeManager.CreateInstance();
		InsertFadeManager.SetFadeOutBlack(0.2f);
		// IsFadeEnd already reports true right after SetFadeOutBlack, and IsExec must still clear
		// within the limit.
		Assert.True(InsertFadeManager.IsFadeEnd());
		Assert.True(EngineRunner.RunUntil(() => !InsertFadeManager.IsExec(), 10));
	}

	[Fact]
	public void TheHeartsPanelOpensWhenShownAsSoonAsItIsMade()
	{
		LoadData();
		CreateCameras();
		UIPartsLife.Create();
		// Visibility is set right after Create and is still set after 30 frames.
		UIPartsLife.SetVisible(true, 5);
		Assert.True(UIPartsLife.IsVisible());
		EngineRunner.Run(30);
		Assert.True(UIPartsLife.IsVisible());
	}

	[Fact]
	public void TheBackKeyWithNoScreenOpenAsksToQuit()
	{
		LoadData();
		CreateCameras();
		InputMan.CreateInstance();
		UIHasBackList.Create();
		// Windows that have been closed no longer take the back key.
		UIWindowDialog.CreateWin("message");
		GameObject local = UIWindowDialog.CreateWinLocal("local");
		EngineRunner.Frame();
		Object.Destroy(UIWindowDialog.Instance.gameObject);
		Object.Destroy(local);
		EngineRunner.Frame();
		// The escape key is held for one frame and then released, but no quit is requested yet.
		Input.SetKey("escape", true);
		EngineRunner.Frame();
		Input.SetKey("escape", false);
		EngineRunner.Frame();
		Assert.False(EngineRunner.isQuitRequested);
		// The dialog's first button is Yes.
		Assert.True(NativeDialogObject.Answer(0));
		// The quit is only requested one frame after the answer.
		EngineRunner.Frame();
		Assert.True(EngineRunner.isQuitRequested);
	}
}
