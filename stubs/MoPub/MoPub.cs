// Stands in for the MoPub ads plugin for Android (MoPubAndroid, MoPubAndroidManager, MoPubManager;
// global namespace): banners and interstitials are "served" blank, with no network. As with the
// real plugin, replies reach the game only through a MoPubManager object in the scene (created by
// BJAdManager.Init), on a later frame.
using System;
using UnityEngine;

public enum MoPubAdPlacement { TopLeft, TopCenter, TopRight, Centered, BottomLeft, BottomCenter, BottomRight }

public class MoPubManager : MonoBehaviour
{
	internal static MoPubManager receiver;

	void Awake()
	{
		receiver = this;
		DontDestroyOnLoad(gameObject);
	}
}

public static class MoPubAndroidManager
{
	public static event Action onAdLoadedEvent;
	public static event Action onAdFailedEvent;
	public static event Action onInterstitialLoadedEvent;
	public static event Action onInterstitialFailedEvent;

	internal static void Send(Func<Action> pick)
	{
		NativeCallbacks.Later(() =>
		{
			if (MoPubManager.receiver == null) return;
			Action e = pick();
			if (e != null) e();
		});
	}

	internal static void BannerDone(bool loaded) { Send(() => loaded ? onAdLoadedEvent : onAdFailedEvent); }
	internal static void InterstitialDone(bool loaded) { Send(() => loaded ? onInterstitialLoadedEvent : onInterstitialFailedEvent); }
}

public static class MoPubAndroid
{
	private static string interstitialUnit;

	public static void createBanner(string adUnitId, MoPubAdPlacement position)
	{
		Debug.Log("MoPub stand-in: banner " + adUnitId + " at " + position);
		MoPubAndroidManager.BannerDone(!string.IsNullOrEmpty(adUnitId));
	}

	public static void hideBanner(bool shouldHide)
	{
	}

	public static void destroyBanner()
	{
	}

	public static void requestInterstitalAd(string adUnitId)
	{
		interstitialUnit = adUnitId;
		MoPubAndroidManager.InterstitialDone(!string.IsNullOrEmpty(adUnitId));
	}

	public static void showInterstitalAd()
	{
		if (interstitialUnit == null) return;
		Debug.Log("MoPub stand-in: interstitial " + interstitialUnit + " shown");
		interstitialUnit = null;
	}
}
