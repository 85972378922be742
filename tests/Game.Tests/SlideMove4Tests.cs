using UnityEngine;
using Xunit;

public class SlideMove4Tests : EngineTest
{
	static void MoveTo(SlideMove4 slide, float x, float y)
	{
		Input.mousePosition = new Vector3(x, y, 0f);
		slide.Update();
	}

	[Fact]
	public void DirectionFixesPastTheLimitAndCommitsOnRelease()
	{
		SlideMove4 slide = new SlideMove4();
		Press(100f, 100f);
		slide.Update();
		Assert.Equal(SlideMove4.Move.NoneInput, slide.state);
		MoveTo(slide, 104f, 100f);
		Assert.False(slide.IsDirFix());
		// Equal travel on both axes goes to the vertical one.
		MoveTo(slide, 94f, 106f);
		Assert.Equal(SlideMove4.Move.Up, slide.state);
		Release();
		slide.Update();
		// Released before any travel past the fix point: no commit.
		Assert.False(slide.IsDirFixEnd());

		Press(100f, 100f);
		slide.Update();
		MoveTo(slide, 90f, 101f);
		Assert.Equal(SlideMove4.Move.Left, slide.state);
		// Back past the press point by more than the limit turns the swipe round.
		MoveTo(slide, 106f, 101f);
		Assert.Equal(SlideMove4.Move.Right, slide.state);
		Assert.Equal(new Vector3(1f, 0f, 0f), slide.moveNoRate);
		MoveTo(slide, 181f, 101f);
		Assert.Equal(0.5f, slide.moveRate, 3);
		Release();
		slide.Update();
		Assert.Equal(SlideMove4.Move.None, slide.state);
		Assert.True(slide.IsDirFixEnd());
		Assert.Equal(SlideMove4.Move.Right, slide.lastInputState);
		Assert.Equal(0.5f, slide.moveRate, 3);

		// A swipe down commits down.
		Press(100f, 100f);
		slide.Update();
		MoveTo(slide, 100f, 90f);
		MoveTo(slide, 100f, 0f);
		Release();
		slide.Update();
		Assert.Equal(SlideMove4.Move.Down, slide.lastInputState);
	}

	[Fact]
	public void ACancelDropsTheSwipe()
	{
		bool cancel = false;
		SlideMove4 slide = new SlideMove4();
		slide.isMoveCancel = () => cancel;
		Press(100f, 100f);
		slide.Update();
		MoveTo(slide, 100f, 60f);
		MoveTo(slide, 100f, -100f);
		Assert.Equal(SlideMove4.Move.Down, slide.state);
		cancel = true;
		slide.Update();
		Assert.Equal(SlideMove4.Move.None, slide.state);
		Assert.False(slide.IsDirFixEnd());
		// While cancelled, a press does not start a swipe.
		slide.Update();
		Assert.Equal(SlideMove4.Move.None, slide.state);
	}
}
