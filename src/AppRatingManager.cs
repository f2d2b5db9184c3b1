using UnityEngine;

/// <summary>
/// Rate-the-app prompts on the map. The immediate prompt follows a level whose data asks for one
/// (SaveSystem.pendingImmAppRating); the progressive one comes once, after a first-time win, if
/// the player was never asked. The store's review dialog is not part of this build: the prompt is
/// logged.
/// </summary>
public static class AppRatingManager
{
	public static bool RateAppImmediate()
	{
		if (!SaveSystem.Instance.pendingImmAppRating)
			return false;
		SaveSystem.Instance.pendingImmAppRating = false;
		Prompt();
		return true;
	}

	public static void RateAppProgressive()
	{
		if (!SaveSystem.Instance.initialRatePrompted && SaveSystem.Instance.wonLastBattle)
			Prompt();
	}

	private static void Prompt()
	{
		SaveSystem.Instance.initialRatePrompted = true;
		SaveSystem.Instance.wonLastBattle = false;
		SaveSystem.Instance.Save();
		Debug.Log("AppRatingManager: rate-the-app prompt");
	}
}
