// The Unity scene "multiPlayerSetupScene" (the multiplayer lobby), built for the host.
using UnityEngine;

namespace Host
{
	public static partial class SceneTable
	{
		static partial void RegisterMultiplayer()
		{
			Scenes["multiPlayerSetupScene"] = () =>
			{
				MainCamera();
				// UIManagerComponent finds the lobby by this name to pass it the lobby's UI events.
				new GameObject("MultiplayerLobbyManager").AddComponent<MultiplayerLobbyManager>();
			};
		}
	}
}
