/*
 * Store overlay: Initialize instantiates the store prefab, moves it to z = 100 and hides the map
 * while disabling its controls; Dispose destroys the prefab and restores the map UI and controls.
 */
using UnityEngine;

public class SceneStore : SceneGeneric
{
    private GameObject mPrefab;

    public SceneStore () : base (SceneTypes.Store)
    {
    }

    public override void Initialize ()
    {
        mPrefab = (GameObject)GameObject.Instantiate(Resources.Load("Prefab/StoreScene"));

        Vector3 pos = mPrefab.transform.position;
        // Only z changes; x and y keep the prefab's own position.
        pos.z = 100f;
        mPrefab.transform.position = pos;

        // hide map
        MapManager.Instance.LeavingMap();

        MapManager.Instance.DisableMapControls(true);
    }

    public override void Dispose ()
    {
        MonoBehaviour.DestroyImmediate(mPrefab);
        mPrefab = null;

        MapUIManager.Instance.Show();

        MapManager.Instance.DisableMapControls(false);
    }
}
