using UnityEngine;

/// <summary>
/// Lives on SoundManager's persistent GameObject, holding its AudioSources and running its fades.
/// </summary>
public class SoundManagerComponent : MonoBehaviour
{
}
