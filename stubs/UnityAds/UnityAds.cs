// Stand-in for the Unity Ads 1.x plug-in (UnityEngine.Advertisements): no video is fetched. After
// Initialize an ad is ready from the next frame; a shown video logs a line and ends Finished on
// the next frame. A test may make the next video fail.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished,
	}

	public class ShowOptions
	{
		public bool pause;
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement
	{
		static bool sIsReady;

		// For tests: the result the next video ends with.
		public static ShowResult nextResultForTest = ShowResult.Finished;

		public static bool isSupported { get { return true; } }
		public static bool allowPrecache { get; set; }

		public static void Initialize(string appId, bool testMode = false)
		{
			EngineRunner.Post(() => sIsReady = true);
		}

		public static bool isReady(string zoneId = null) { return sIsReady; }

		public static void Show(string zoneId = null, ShowOptions options = null)
		{
			Debug.Log("UnityAds: video shown");
			ShowResult result = nextResultForTest;
			nextResultForTest = ShowResult.Finished;
			EngineRunner.Post(() => { if (options != null && options.resultCallback != null) { options.resultCallback(result); } });
		}
	}
}
