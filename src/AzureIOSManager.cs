/*
 * Declares an empty MonoBehaviour with no fields, methods or Unity callbacks.
 */
using UnityEngine;

public class AzureIOSManager : MonoBehaviour
{
}
