// Stand-in for the Google Mobile Ads plug-in (GoogleMobileAds.Api): no ad is fetched. A load
// succeeds on the next frame, a shown interstitial logs a line and closes on the next frame.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public enum AdPosition
	{
		Bottom,
	}

	public class AdSize
	{
		public static readonly AdSize Banner = new AdSize();
	}

	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public class AdFailedToLoadEventArgs : EventArgs
	{
		public string Message;
	}

	public class BannerView
	{
		readonly string mAdUnitId;

		public event EventHandler<EventArgs> AdLoaded;
		/// <summary>
		/// This stub never raises AdFailedToLoad or the open, close and leave events for a banner,
		/// while the plug-in raises them as an ad fails, is opened or is left.
		/// </summary>
		public event EventHandler<AdFailedToLoadEventArgs> AdFailedToLoad;
		public event EventHandler<EventArgs> AdOpened;
		public event EventHandler<EventArgs> AdClosing;
		public event EventHandler<EventArgs> AdClosed;
		public event EventHandler<EventArgs> AdLeftApplication;

		public BannerView(string adUnitId, AdSize adSize, AdPosition position) { mAdUnitId = adUnitId; }

		public void LoadAd(AdRequest request)
		{
			EngineRunner.Post(() => { if (AdLoaded != null) { AdLoaded(this, EventArgs.Empty); } });
		}

		public void Show() { Debug.Log("AdMob: banner " + mAdUnitId + " shown"); }
		public void Hide() { Debug.Log("AdMob: banner " + mAdUnitId + " hidden"); }
	}

	public class InterstitialAd
	{
		readonly string mAdUnitId;
		bool mIsLoaded;

		public event EventHandler<EventArgs> AdLoaded;
		/// <summary>
		/// No load here ever fails, so AdFailedToLoad is never raised, unlike in the plug-in.
		/// </summary>
		public event EventHandler<AdFailedToLoadEventArgs> AdFailedToLoad;
		public event EventHandler<EventArgs> AdOpened;
		public event EventHandler<EventArgs> AdClosing;
		public event EventHandler<EventArgs> AdClosed;
		public event EventHandler<EventArgs> AdLeftApplication;

		public InterstitialAd(string adUnitId) { mAdUnitId = adUnitId; }

		public void LoadAd(AdRequest request)
		{
			EngineRunner.Post(() =>
			{
				mIsLoaded = true;
				if (AdLoaded != null) { AdLoaded(this, EventArgs.Empty); }
			});
		}

		public bool IsLoaded() { return mIsLoaded; }

		public void Show()
		{
			Debug.Log("AdMob: interstitial " + mAdUnitId + " shown");
			mIsLoaded = false;
			if (AdOpened != null) { AdOpened(this, EventArgs.Empty); }
			EngineRunner.Post(() =>
			{
				if (AdClosing != null) { AdClosing(this, EventArgs.Empty); }
				if (AdClosed != null) { AdClosed(this, EventArgs.Empty); }
			});
		}

		/// <summary>
		/// Destroy only clears the loaded flag here; in the plug-in it also frees the native ad.
		/// </summary>
		public void Destroy() { mIsLoaded = false; }
	}
}
