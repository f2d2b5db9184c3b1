using UnityEngine;

/// <summary>
/// Transform.Search: finds a descendant by name, depth first; null when there is none.
/// </summary>
public static class TransformExtensions
{
    public static Transform Search( this Transform target, string name )
    {
        for ( int i = 0; i < target.childCount; i++ )
        {
            Transform child = target.GetChild( i );
            if ( child.name == name )
                return child;
            Transform found = child.Search( name );
            if ( found != null )
                return found;
        }
        return null;
    }
}
