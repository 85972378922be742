using Xunit;

public class StringAnimatorTests
{
	[Fact]
	public void TypesOneCharacterPerWaitAndScrollsLines()
	{
		StringAnimator text = new StringAnimator(2);
		text.AddString("ab\\ncd\\n\\nef");
		// 0.13 s is two waits of 0.06 s: the two characters of the first line.
		text.Update(0.13f);
		Assert.Equal("ab", text.GetView());
		text.Update(0.06f);
		Assert.Equal("ab\nc", text.GetView());
		text.Update(1f);
		Assert.Equal("ab\ncd", text.GetView());
		// The blank line is dropped; the view scrolls up by one.
		text.Update(0.06f);
		Assert.Equal("cd\ne", text.GetView());
		Assert.True(text.IsExec());
		text.Update(1f);
		text.Update(0.06f);
		Assert.False(text.IsExec());
	}

	[Fact]
	public void ControlCodes()
	{
		StringAnimator text = new StringAnimator(1);
		text.AddString("%iabc%wd%n%");
		text.Update(0.06f);
		Assert.Equal("abc", text.GetView());
		text.Update(0.06f);
		Assert.Equal("abc", text.GetView());
		text.Update(0.06f);
		text.Update(0.06f);
		Assert.Equal("abcd%", text.GetView());

		// A code with nothing after it at the end of a line shows nothing.
		text.AddString("e%\\nf%n");
		text.Update(1f);
		text.Update(1f);
		Assert.Equal("f", text.GetView());
		// Shown at once: the whole of a long last line.
		text.AddStringImmidiate("abcdefghijklmnopqrstuvwxyz");
		Assert.Equal("abcdefghijklmnopqrstuvwxyz", text.GetView());
	}

	[Fact]
	public void SerializedStateCarriesOnTypingTheSame()
	{
		StringAnimator text = new StringAnimator(2);
		// A quote and a backslash in the text read back.
		text.AddString("ab\\nc\"d\\\\nef");
		for (int i = 0; i < 4; i++)
		{
			text.Update(0.06f);
		}

		StringAnimator copy = new StringAnimator(2);
		copy.Deserialize(text.Serialize());
		Assert.Equal(text.GetView(), copy.GetView());
		for (int i = 0; i < 4; i++)
		{
			text.Update(0.06f);
			copy.Update(0.06f);
			Assert.Equal(text.GetView(), copy.GetView());
		}
		Assert.Equal("c\"d\\\nef", copy.GetView());
	}
}
