/*
 * Chooses ad unit IDs and drives banner and interstitial ads on Android through the MoPub plugin.
 * The show, load and video methods first return when SaveSystem reports ads disabled. The banner
 * path attaches two handlers that remove themselves on the first load or failure, then creates a
 * banner from a row chosen by store and device and a column chosen by screen location. The video
 * path looks up five IDs for a level key, picks one by the same store and device rule, and
 * requests an interstitial that a one-shot handler shows as soon as it loads. All state is static.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BJAdManager {

	/// <summary>
	/// Maps a level key to a list of interstitial ad unit IDs. PlayVideoAd reads only index 2
	/// (phone), 3 (tablet) or 4 (store AndroidStore.Amazon), so every list needs at least five
	/// entries. Several keys map to identical lists, so either key yields the same IDs. A key
	/// missing from this table means no interstitial is requested for that level.
	/// </summary>
	public static readonly Dictionary<string, string[]> mopubInterstitialAdUnitIDs = new Dictionary<string, string[]>
	{
		{"h3", new string[]
			{"773ae472400f4b8286e34fb9eae22fa6", "39a90bbc5074403aaf2e5d6121d62a17", "f79eaf752df74a419fc397b5e143d1ef", "ab93cd5f6afb49018f87fda6f352ff41", "18c2676bb66e495b92188011f3a0ea8c"}},
		{"h7", new string[]
			{"950955595fe5435cb2957a33c2db70c6", "d61c3bbd4c08442dbb4970da16d609ed", "4d57b6b488904cfaaa78ba990a9fb7fd", "b8b572bfd0ea4f34927085cb43bd004a", "7ed74d84542d4eb4a73e7b8396454cdc"}},
		{"h14", new string[]
			{"41f18a7f51474771861989185c3d5054", "8ace5efd881a4880bd522878afad878a", "4ad2687960574ff8bbf2f47a8a41b952", "42151f9daa14468c8220e07c66290f6b", "a8a7455e2479440dbba0fc0e3d6f1f8e"}},
		{"h11", new string[]
			{"41f18a7f51474771861989185c3d5054", "8ace5efd881a4880bd522878afad878a", "4ad2687960574ff8bbf2f47a8a41b952", "42151f9daa14468c8220e07c66290f6b", "a8a7455e2479440dbba0fc0e3d6f1f8e"}},
		{"h18", new string[]
			{"d40d259c938747dba53b0adc4023c347", "8066f29a311c4005b0e61ba92263523f", "26b96b5505cf44d79e674157422b2b36", "d2ec262584c34fe2bfda777348960f35", "0fb43e0220ed4f8bbb13e5b3ba98b1d3"}},
		{"h23", new string[]
			{"d40d259c938747dba53b0adc4023c347", "8066f29a311c4005b0e61ba92263523f", "26b96b5505cf44d79e674157422b2b36", "d2ec262584c34fe2bfda777348960f35", "0fb43e0220ed4f8bbb13e5b3ba98b1d3"}},
		{"h26", new string[]
			{"d40d259c938747dba53b0adc4023c347", "8066f29a311c4005b0e61ba92263523f", "26b96b5505cf44d79e674157422b2b36", "d2ec262584c34fe2bfda777348960f35", "0fb43e0220ed4f8bbb13e5b3ba98b1d3"}},
		{"h29", new string[]
			{"d40d259c938747dba53b0adc4023c347", "8066f29a311c4005b0e61ba92263523f", "26b96b5505cf44d79e674157422b2b36", "d2ec262584c34fe2bfda777348960f35", "0fb43e0220ed4f8bbb13e5b3ba98b1d3"}},

		{"s3", new string[]
			{"85721d4a3e724e94923936b76b9a8199", "e5a50b9181934f7d8c29fb327a52a0a7", "f7e3f377a1e844778cf285b3fd067a49", "c8f412b772254f0aabe87fc0f9546ed9", "a031e24ab1814998925d6e5e1df097b7"}},
		{"s7", new string[]
			{"0a47fdc313574b5884c64af74eda5284", "79ee8fe4d73d42ae8411b46614cd392f", "96fd231fc8e541869f6a284278d9a227", "cedb76cb3b4940c8b408ea61a52e5eff", "d025d3b7fae847719def02fa94f6aadd"}},
		{"s14", new string[]
			{"667c1b29419c452d8682e1b7b4fac557", "17c2c7a1b72b43ebb84da38eb0182ad2", "07bf2d82fc324d12946c69e4d42766c3", "e9d1b8b3ee0949f4904b170764e407ff", "a32bf02a74db4e45afdc112778a69fce"}},
		{"s11", new string[]
			{"667c1b29419c452d8682e1b7b4fac557", "17c2c7a1b72b43ebb84da38eb0182ad2", "07bf2d82fc324d12946c69e4d42766c3", "e9d1b8b3ee0949f4904b170764e407ff", "a32bf02a74db4e45afdc112778a69fce"}},
		{"s18", new string[]
			{"8cb76f3c2ba24e2584466288f83a1db9", "f6b5b5a76e5f4b928b1dc7d63f039fd0", "736d362328c34497aced757190dec051", "d8a109557f3e45ffa7dac055f7394968", "aa3a618e78b7446ca062d1d4af6778e4"}},
		{"s23", new string[]
			{"8cb76f3c2ba24e2584466288f83a1db9", "f6b5b5a76e5f4b928b1dc7d63f039fd0", "736d362328c34497aced757190dec051", "d8a109557f3e45ffa7dac055f7394968", "aa3a618e78b7446ca062d1d4af6778e4"}},
		{"s26", new string[]
			{"8cb76f3c2ba24e2584466288f83a1db9", "f6b5b5a76e5f4b928b1dc7d63f039fd0", "736d362328c34497aced757190dec051", "d8a109557f3e45ffa7dac055f7394968", "aa3a618e78b7446ca062d1d4af6778e4"}},
		{"s29", new string[]
			{"8cb76f3c2ba24e2584466288f83a1db9", "f6b5b5a76e5f4b928b1dc7d63f039fd0", "736d362328c34497aced757190dec051", "d8a109557f3e45ffa7dac055f7394968", "aa3a618e78b7446ca062d1d4af6778e4"}},

		{"d3", new string[]
			{"9b052533318b4bc9887d59625780604c", "5dbf7f0fee734ee4b7800a36235b5109", "96737b2c2d8a4bd3a187a440681bb56b", "92174c1ca2d6438d858b2ed46f5af329", "1a8cacb55ade43eab13acba2b0e4a012"}},
		{"d7", new string[]
			{"f095104412364de89b1930f7944d5877", "8c66e138bfcb4bb69493e67a107b19c8", "02c719036e51473f83b5804b91631456", "5c622bd3ee57435e9ffb3f1bf789cb40", "ed787c4804e04377bb6d611371ce1dbd"}},
		{"d14", new string[]
			{"239ee38056bd42718e13a58f33e56d81", "153265e38dcd4b95b3a14b7f1649f784", "3855fda0ded349b6bfa2385fee6fef66", "a253b131702448b0b7f4452365dc6f3f", "244e0ba07a864ba6b1dc161089e3ff85"}},
		{"d11", new string[]
			{"239ee38056bd42718e13a58f33e56d81", "153265e38dcd4b95b3a14b7f1649f784", "3855fda0ded349b6bfa2385fee6fef66", "a253b131702448b0b7f4452365dc6f3f", "244e0ba07a864ba6b1dc161089e3ff85"}},
		{"d18", new string[]
			{"1319c5a170c54629812cc26ede0554db", "c9cf3ac6fb3a43dcbbc3217f93d47784", "8bdceb0748b74b72898f58b1cb6e97f7", "f98ef233aa0e41899cf56d4b5b3be44a", "7194bb0770eb447d99eb40fed7f1f0bd"}},
		{"d23", new string[]
			{"1319c5a170c54629812cc26ede0554db", "c9cf3ac6fb3a43dcbbc3217f93d47784", "8bdceb0748b74b72898f58b1cb6e97f7", "f98ef233aa0e41899cf56d4b5b3be44a", "7194bb0770eb447d99eb40fed7f1f0bd"}},
		{"d26", new string[]
			{"1319c5a170c54629812cc26ede0554db", "c9cf3ac6fb3a43dcbbc3217f93d47784", "8bdceb0748b74b72898f58b1cb6e97f7", "f98ef233aa0e41899cf56d4b5b3be44a", "7194bb0770eb447d99eb40fed7f1f0bd"}},
		{"d29", new string[]
			{"1319c5a170c54629812cc26ede0554db", "c9cf3ac6fb3a43dcbbc3217f93d47784", "8bdceb0748b74b72898f58b1cb6e97f7", "f98ef233aa0e41899cf56d4b5b3be44a", "7194bb0770eb447d99eb40fed7f1f0bd"}},
		{"c3", new string[]
			{"3e8c498a1fbf48dda89ea3c9354b21eb", "2fa1c090b9584f1192a986ce72a0b5cd", "48e661ff22cd43788689e21200d758b4", "0eb503008b8f44179cf2b3ea05197553", "c5d39b383c744053ade45d8cfa2843db"}},
		{"c7", new string[]
			{"86befebe88b84c5fb61efbba6b29d177", "fd021638eee94106849bc92afa9b87b4", "a515c95b10e84510934fe0a03a2d0064", "6ad656c6a82e46c3bd8f699527b84dcb", "cf8c1a20346b4becbb36a8fb964c95c9"}},
		{"c14", new string[]
			{"2cf8b331c6fb44fe95158782209df120", "c4a27a887f8b4137bbad1a1a1d5306e7", "0aebaf00e3c54b099e14c968ad300f55", "b06ba682ed044a7c965ff842555b295d", "5f11ae32a4ba47489edff14c67a2c929"}},
		{"c11", new string[]
			{"2cf8b331c6fb44fe95158782209df120", "c4a27a887f8b4137bbad1a1a1d5306e7", "0aebaf00e3c54b099e14c968ad300f55", "b06ba682ed044a7c965ff842555b295d", "5f11ae32a4ba47489edff14c67a2c929"}},
		{"c18", new string[]
			{"f7273df372c34a4e92fe235d50cce161", "8d1c82e046b24b37a31d08ab57b2ad31", "d7ff034f21e94ac48efcfec8326ea799", "d9a0b958c2dd4077a34ae7c7fea0ead6", "c65bce2d55c54466acc479fe875ef7a3"}},
		{"c23", new string[]
			{"f7273df372c34a4e92fe235d50cce161", "8d1c82e046b24b37a31d08ab57b2ad31", "d7ff034f21e94ac48efcfec8326ea799", "d9a0b958c2dd4077a34ae7c7fea0ead6", "c65bce2d55c54466acc479fe875ef7a3"}},
		{"c26", new string[]
			{"f7273df372c34a4e92fe235d50cce161", "8d1c82e046b24b37a31d08ab57b2ad31", "d7ff034f21e94ac48efcfec8326ea799", "d9a0b958c2dd4077a34ae7c7fea0ead6", "c65bce2d55c54466acc479fe875ef7a3"}},
		{"c29", new string[]
			{"f7273df372c34a4e92fe235d50cce161", "8d1c82e046b24b37a31d08ab57b2ad31", "d7ff034f21e94ac48efcfec8326ea799", "d9a0b958c2dd4077a34ae7c7fea0ead6", "c65bce2d55c54466acc479fe875ef7a3"}},

		{"j0", new string[]
			{"095211aa0df24b7484e4e378b7dbfaf6", "b82ddd45a7864a8e95469002f33f8d58", "8798b18e3538491590cc36680b713b59", "17f376e227bc42fdba4c0280a90c3b7d", "c19d2317d1174c88835f5767faece324"}},
		{"j1", new string[]
			{"a0a5fbc4904c4c1faaa3ec0fb91276e8", "8a0767d85a9947c99c91f00e724df929", "90d09921998c4f1783de3efba6b344e9", "17a41d39f9644f8184eaa1586a2fa65a", "3c5c05ffdb2a4e0bbd9effeffb275b25"}},
		{"j2", new string[]
			{"7de5ecd7a2a646da9b3dd862ada39e29", "73a96eb848724a039a0118e3ada6ff52", "15b96b9e718e4a438657417e18c1f89e", "2119b27f16e5494fbf591d7cf30e6ede", "5b25aea9ebe946f297a890e7aed81e2e"}},
		{"j3", new string[]
			{"79048575a96e44148485934640bab987", "8913959dee9346628f666bbb308fc47a", "3b251f84c88146e38fb2c5279f015886", "f1351148373f462a98becb6dc8fa05a9", "635bac4f7c88404aba030feff871abc9"}},
	};

	/// <summary>
	/// Banner IDs indexed as [row, column]. ShowBannerAd picks row 2 for a phone, 3 for a tablet
	/// and 4 for AndroidStore.Amazon, and uses (int)location as the column, so AdLocation values
	/// outside 0 to 2 make the lookup throw IndexOutOfRangeException.
	/// </summary>
	public static readonly string[,] mopubBannerAdUnitIDs = new string[,]{
		{"30a7c10151b9415db3955d00661f36d8", "ad694cf99bc448afa509ea7f1de01e83", "670f4998a8534f949f27b8f6e28c66e3"},
		{"4063910e84d24a7ab775371819670694", "a7e2495dde1d444ca2df03fcc3fb931f", "749c93c16da74d309520bb6e2052c18b"},
		{"1be1940343fd4bb7868ed44ae790866a", "b8381f539f6b4e4eaaa9536118b9cf5f", "57b30624b29b4e2c9f565ea3139b4a55"},
		{"4682cf31002440ae818f825e5f21d257", "c1140f1775204387897731bcc173603b", "4af9c047ad7a47599249a9e81fa8f2b3"},
		{"8b70aad128da41b9a28f08194a27fdc2", "88d9928ed9ef4f069bdf56b7d1c237fb", "12d3c21e1baa41db8defd78b99de88d3"},
	};

    /// <summary>
    /// ID of the latest interstitial request made by PlayVideoAd; it is set only after a non-empty
    /// ID was found.
    /// </summary>
    private static string interstitialId = string.Empty;

    /// <summary>
    /// Private so no instance can be created; every member is reached through the type.
    /// </summary>
    private BJAdManager() {
    }

    /// <summary>
    /// Adds a MoPubManager component to a new, unnamed GameObject. No reference is kept, and each
    /// call creates another GameObject with its own component.
    /// </summary>
    public static void Init() {
        GameObject gameObject = new GameObject();
        gameObject.AddComponent<MoPubManager>();
    }
        

	public static void ShowBannerAd(bool showOnBottom, AdLocation location) 
	{
        if (SaveSystem.Instance.AreAdsDisabled()) 
        {
            return;
        }
		// Both handlers detach both subscriptions on whichever fires first, so together they see
		// only the first banner result after this call; each call attaches them again.
		MoPubAndroidManager.onAdFailedEvent += onAdFailedEvent;
		MoPubAndroidManager.onAdLoadedEvent += onAdLoadedEvent;

		AndroidTabletChecker tabletChecker = new AndroidTabletChecker();
		// Row choice, for example: AndroidStore.Amazon gives row 4 whatever the screen; otherwise
		// a tablet gives 3 and a phone 2. Every branch assigns id, so the initial 3 never survives
		// on its own.
		int id = 3;
		if (TuneMenu.Instance.store == InAppPurchaseManager.AndroidStore.Amazon) 
		{
			id = 4;
		}
		else 
		{
			if (tabletChecker.IsTablet())
			{
				id = 3;
			}
			else 
			{
				id = 2;
			}
		}
		// Results places the banner at top center; every other location places it at bottom
		// center.
		MoPubAndroid.createBanner(mopubBannerAdUnitIDs[id, (int)location], location == AdLocation.Results ? MoPubAdPlacement.TopCenter : MoPubAdPlacement.BottomCenter);
	}

	public static void HideBannerAd() 
	{
		// Hides and then destroys the native banner, so a later ShowBannerAd creates a new banner
		// instead of reshowing this one.
		MoPubAndroid.hideBanner(true);
		MoPubAndroid.destroyBanner();

	}

	/// <summary>
	/// Attaches the two logging handlers, which detach each other when either fires, so they report
	/// only the next interstitial load or failure, such as the one PlayVideoAd requests.
	/// </summary>
	public static void LoadAndDisplayInterstitialAd() 
	{
        if (SaveSystem.Instance.AreAdsDisabled()) 
        {
            return;
        }
		Debug.Log("Loading full-screen ad...");

		MoPubAndroidManager.onInterstitialLoadedEvent += onInterstitialLoadedEvent;
		MoPubAndroidManager.onInterstitialFailedEvent += onInterstitialFailedEvent;
	}

	public static void PlayVideoAd(string level) 
	{
        if (SaveSystem.Instance.AreAdsDisabled()) 
        {
            return;
        }
		string adUnitId = string.Empty;
		// An unknown level keeps five empty strings, so the index below stays in range and yields
		// an empty ID, which makes the method return before any request.
		string[] adUnitIds = new string[]{string.Empty, string.Empty, string.Empty, string.Empty, string.Empty};
		if (mopubInterstitialAdUnitIDs.ContainsKey(level)) 
		{
			adUnitIds = mopubInterstitialAdUnitIDs[level];
		}

		AndroidTabletChecker tabletChecker = new AndroidTabletChecker();

        // Same rule as the banner row: AndroidStore.Amazon gives index 4, a tablet 3, a phone 2.
        // For example, a phone outside that store playing "j0" gets the third ID in the j0 list.
        adUnitId = adUnitIds[TuneMenu.Instance.store == InAppPurchaseManager.AndroidStore.Amazon? 4 :tabletChecker.IsTablet() ? 3:2];

		if (adUnitId.Equals(string.Empty)) 
		{
			return;
		}

		interstitialId = adUnitId;
		// interstitialAdLoaded detaches itself when it fires. It is detached first here too, so a
		// failed request or two requests made before either one loads leave it attached once.
		MoPubAndroidManager.onInterstitialLoadedEvent -= interstitialAdLoaded;
		MoPubAndroidManager.onInterstitialLoadedEvent += interstitialAdLoaded;

		// The ID is stored and the one-shot handler attached before the request is sent, so the
		// handler is already in place whenever the load completes.
		MoPubAndroid.requestInterstitalAd(adUnitId);
	}

	public static void OnVideoAdStarted() 
	{
		// Pairs with OnVideoAdEnded, which restores sound; neither method checks whether an ad is
		// actually on screen.
		SoundManager.Instance.Mute();
	}

	public static void OnVideoAdEnded() 
	{
		SoundManager.Instance.Unmute();	
	}

	/// <summary>
	/// While attached, any interstitial load triggers this handler, not just the one PlayVideoAd
	/// requested, and the ad is shown at once without further checks.
	/// </summary>
	private static void interstitialAdLoaded() 
	{
		MoPubAndroidManager.onInterstitialLoadedEvent -= interstitialAdLoaded;

		MoPubAndroid.showInterstitalAd();
	}

	public enum OSDeviceType 
	{
		iPhone, iPad, AndroidPhone, AndroidTablet, Kindle
	}

	#region ad listener related callbacks

	#region banner ad related callbacks

	/// <summary>
	/// Removing both handlers together means one ShowBannerAd call gets one logged result, success
	/// or failure, and never both.
	/// </summary>
	public static void onAdLoadedEvent() 
	{
		Debug.Log("onAdLoadedEvent");

		// any subsequent banner loads will fire this event with errors due to no ad being ready to show

		MoPubAndroidManager.onAdFailedEvent -= onAdFailedEvent;
		MoPubAndroidManager.onAdLoadedEvent -= onAdLoadedEvent;

	}


	/// <summary>
	/// A failure ends the one-shot pair exactly as a load does, so only another ShowBannerAd
	/// attaches them again.
	/// </summary>
	public static void onAdFailedEvent() 
	{
		Debug.Log("onAdFailedEvent");

		// any subsequent banner loads will fire this event with errors due to no ad being ready to show
		MoPubAndroidManager.onAdFailedEvent -= onAdFailedEvent;
		MoPubAndroidManager.onAdLoadedEvent -= onAdLoadedEvent;

	}

	/// <summary>
	/// The click, expand and collapse callbacks only write to the log; they change no subscription
	/// or state.
	/// </summary>
	public static void onAdClickedEvent() 
	{
		Debug.Log("onAdClickedEvent");

	}

	public static void onAdExpandedEvent() 
	{
		Debug.Log("onAdExpandedEvent");

	}

	public static void onAdCollapsedEvent() 
	{
		Debug.Log("onAdCollapsedEvent");

	}

	#endregion

	#region interstitial ad related callbacks

	/// <summary>
	/// Detaches the logging pair attached by LoadAndDisplayInterstitialAd. It is separate from
	/// interstitialAdLoaded, which does the showing and manages its own subscription.
	/// </summary>
	public static void onInterstitialLoadedEvent() 
	{
		Debug.Log("onInterstitialLoadedEvent");
		MoPubAndroidManager.onInterstitialLoadedEvent -= onInterstitialLoadedEvent;
		MoPubAndroidManager.onInterstitialFailedEvent -= onInterstitialFailedEvent;

	}

	/// <summary>
	/// Failure detaches the same pair as a load, so LoadAndDisplayInterstitialAd must run again
	/// before the next interstitial result is logged.
	/// </summary>
	public static void onInterstitialFailedEvent() 
	{
		Debug.Log("onInterstitialFailedEvent");
		MoPubAndroidManager.onInterstitialLoadedEvent -= onInterstitialLoadedEvent;
		MoPubAndroidManager.onInterstitialFailedEvent -= onInterstitialFailedEvent;

	}

	/// <summary>
	/// The shown, clicked and dismissed callbacks only log and change no state.
	/// </summary>
	public static void onInterstitialShownEvent() 
	{
		Debug.Log("onInterstitialShownEvent");
	}

	public static void onInterstitialClickedEvent() 
	{
		Debug.Log("onInterstitialClickedEvent");

	}

	public static void onInterstitialDismissedEvent() 
	{
		Debug.Log("onInterstitialDismissedEvent");

	}

	#endregion
	#endregion
}
