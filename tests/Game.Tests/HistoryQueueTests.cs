/*
 * Checks a four-slot int history queue: newest first, the fallback -1 for slots never pushed,
 * oldest entries overwritten, and Clear emptying it.
 */
using Xunit;

public class HistoryQueueTests
{
	[Fact]
	public void GetTopWalksBackFromTheLatestPushAndOldOnesAreOverwritten()
	{
		HistoryQueue<int> queue = new HistoryQueue<int>(4, -1);
		queue.Push(1);
		queue.Push(2);
		Assert.Equal(2, queue.Count);
		Assert.Equal(2, queue.GetTop());
		Assert.Equal(1, queue.GetTop(1));
		Assert.Equal(-1, queue.GetTop(2));
		for (int i = 3; i <= 6; i++)
		{
			queue.Push(i);
		}
		Assert.Equal(4, queue.Count);
		// Six pushes into four slots drop 1 and 2.
		Assert.Equal(new[] { 6, 5, 4, 3 }, new[] { queue.GetTop(0), queue.GetTop(1), queue.GetTop(2), queue.GetTop(3) });
		queue.Clear();
		Assert.Equal(0, queue.Count);
	}
}
