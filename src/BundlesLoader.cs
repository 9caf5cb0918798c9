using UnityEngine;

/// <summary>
/// Base of the loaders of downloadable content bundles.
/// </summary>
public class BundlesLoader : MonoBehaviour
{
}
