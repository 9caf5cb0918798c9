/*
 * Finds the child Renderers on the first call and returns that same cached array afterwards.
 */
using UnityEngine;

public class CameraHideGroup : MonoBehaviour
{
	private Renderer[] _cachedChildren;

	public Renderer[] GetChildren()
	{
		if (null == _cachedChildren)
		{
			_cachedChildren = GetComponentsInChildren<Renderer>();
		}

		return _cachedChildren;
	}
}
