/// <summary>
/// Where a banner ad is shown; the value is the column of BJAdManager.mopubBannerAdUnitIDs.
/// </summary>
public enum AdLocation
{
    Map,
    Results
}
