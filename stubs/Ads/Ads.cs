// Stand-in for the game's ad service (Ads): a load makes the ad ready at once, a show closes it at once (a video counts as fully watched).
using System;
using UnityEngine;

public class Ads
{
	static Ads s_instance;

	static Ads()
	{
		EngineHost.Resetting += () => s_instance = null;
	}

	public static Ads instance
	{
		get { return s_instance ?? (s_instance = new Ads()); }
	}

	bool m_interstitialLoaded;
	bool m_videoLoaded;

	public event Action OnInterstitialClosed;
	public event Action OnVideoLoaded;
	public event Action OnVideoClosed;
	public event Action OnVideoFullyWatched;

	public void LoadInterstitial()
	{
		m_interstitialLoaded = true;
	}

	public bool IsInterstitialLoaded()
	{
		return m_interstitialLoaded;
	}

	public void ShowInterstitial()
	{
		if (!m_interstitialLoaded)
			return;
		m_interstitialLoaded = false;
		if (OnInterstitialClosed != null)
			OnInterstitialClosed();
	}

	public void LoadVideo()
	{
		m_videoLoaded = true;
		if (OnVideoLoaded != null)
			OnVideoLoaded();
	}

	public bool IsVideoLoaded()
	{
		return m_videoLoaded;
	}

	// Watched to the end, then closed: VideoButton rewards its opener before the close forgets it. The service then
	// fetches the next video by itself (the game loads one only at the button's Start).
	public void ShowVideo()
	{
		if (!m_videoLoaded)
			return;
		m_videoLoaded = false;
		if (OnVideoFullyWatched != null)
			OnVideoFullyWatched();
		if (OnVideoClosed != null)
			OnVideoClosed();
		LoadVideo();
	}
}
