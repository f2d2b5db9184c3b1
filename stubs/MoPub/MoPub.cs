// Stands in for the MoPub ads plugin for Android (MoPubAndroid, MoPubAndroidManager, MoPubManager;
// global namespace): banners and interstitials are "served" blank, with no network, and drawn where
// the player would see them (labels "MoPubBanner" and "MoPubInterstitial"). The interstitial is
// full-screen: it takes every touch while it shows, and a tap closes it. As with the real plugin,
// replies reach the game only through a MoPubManager object in the scene (created by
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

	void OnGUI()
	{
		if (MoPubAndroid.banner != null && !MoPubAndroid.bannerHidden)
		{
			GUI.SetNextControlName("MoPubBanner");
			GUI.Label(new Rect((Screen.width - 320) / 2, MoPubAndroid.bannerOnTop ? 0 : Screen.height - 50, 320, 50), "Ad " + MoPubAndroid.banner);
		}
		if (MoPubAndroid.shownInterstitial != null)
		{
			GUI.SetNextControlName("MoPubInterstitial");
			GUI.Label(new Rect(0, 0, Screen.width, Screen.height), "Ad " + MoPubAndroid.shownInterstitial);
		}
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
	internal static string banner, shownInterstitial;
	internal static bool bannerHidden, bannerOnTop;

	public static void createBanner(string adUnitId, MoPubAdPlacement position)
	{
		Debug.Log("MoPub stand-in: banner " + adUnitId + " at " + position);
		banner = string.IsNullOrEmpty(adUnitId) ? null : adUnitId;
		bannerHidden = false;
		bannerOnTop = position <= MoPubAdPlacement.TopRight;
		MoPubAndroidManager.BannerDone(banner != null);
	}

	public static void hideBanner(bool shouldHide)
	{
		bannerHidden = shouldHide;
	}

	public static void destroyBanner()
	{
		banner = null;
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
		shownInterstitial = interstitialUnit;
		interstitialUnit = null;
		Input.s_Overlay = () => shownInterstitial = null;
	}
}
