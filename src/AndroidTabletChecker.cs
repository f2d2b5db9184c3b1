using UnityEngine;

/// <summary>
/// Tells a tablet from a phone by the physical screen size: a diagonal of 6.5 inches or more is a
/// tablet. A device that reports no dpi counts as a phone.
/// </summary>
public class AndroidTabletChecker
{
	private const float TabletMinDiagonalInches = 6.5f;

	public AndroidTabletChecker()
	{
	}

	public bool IsTablet()
	{
		if (Screen.dpi <= 0.0f)
		{
			return false;
		}
		float diagonalPixels = Mathf.Sqrt((float)Screen.width * Screen.width + (float)Screen.height * Screen.height);
		return diagonalPixels / Screen.dpi >= TabletMinDiagonalInches;
	}
}
