using UnityEngine;

/// <summary>
/// The player's icon on the map, made at run time by MapLoadManager. It stands over a node and
/// walks from node to node at WalkSpeed; PathOverCallback fires when a walk ends.
/// </summary>
public class JackAvatar : MonoBehaviour
{
	public delegate void PathOver();
	public static event PathOver PathOverCallback;

	public const float WalkSpeed = 1.5f;
	public const string IconTexture = "NewMap/Textures/jackIcon";
	// Stands a little above the node and in front of it, toward the camera.
	private static readonly Vector3 Offset = new Vector3(0f, 0.3f, -1f);

	private Vector3 target;
	private bool walking = false;

	void Awake()
	{
		gameObject.AddComponent<MeshRenderer>();
		AssetManager.Instance.LoadAsset(IconTexture, AssetLoadedCb, "icon");
	}

	public void AssetLoadedCb(Object o, string identifier)
	{
		renderer.material.mainTexture = o as Texture;
	}

	public void SetPosition(Vector3 nodePos)
	{
		transform.position = nodePos + Offset;
	}

	public void PathToPosition(Vector3 nodePos)
	{
		target = nodePos + Offset;
		walking = true;
	}

	void Update()
	{
		if (!walking)
			return;
		transform.position = Vector3.MoveTowards(transform.position, target, WalkSpeed * Time.deltaTime);
		if (Vector3.Distance(transform.position, target) < 0.001f)
		{
			walking = false;
			if (PathOverCallback != null)
				PathOverCallback();
		}
	}
}
