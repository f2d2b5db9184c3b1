using UnityEngine;

/// <summary>
/// Keeps a possessed character's effect on the node it follows (BlackJackPlayer adds it to the model).
/// </summary>
public class PossessionEffectScript : MonoBehaviour
{
    public GameObject fx;
    public Transform transformToFollow;

    void LateUpdate()
    {
        if (fx != null && transformToFollow != null)
        {
            fx.transform.position = transformToFollow.position;
        }
    }
}
