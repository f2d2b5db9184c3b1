// Stand-in for the A* Pathfinding Project's AstarPath component (a Unity asset-store package that
// can't be had here). The game only finds it on a map and destroys it; it holds no graph.
using UnityEngine;

public class AstarPath : MonoBehaviour
{
}
