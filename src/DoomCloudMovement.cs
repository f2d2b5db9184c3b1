using UnityEngine;

/// <summary>
/// Doom cloud over a realm map. It is hidden once the realm's vines are lifted, or drifts up and
/// off screen for LeaveTime seconds when the lift is shown.
/// </summary>
public class DoomCloudMovement : MonoBehaviour
{
	public float leaveSpeed = 3.0f;
	public const float LeaveTime = 2.0f;

	private float leaving = 0f;

	public void SetVisibility(bool val)
	{
		foreach (Renderer r in GetComponentsInChildren<Renderer>())
			r.enabled = val;
	}

	public void LeaveScreen()
	{
		leaving = LeaveTime;
	}

	void Update()
	{
		if (leaving > 0f)
		{
			transform.position = transform.position + Vector3.up * (leaveSpeed * Time.deltaTime);
			leaving -= Time.deltaTime;
			if (leaving <= 0f)
				SetVisibility(false);
		}
	}
}
