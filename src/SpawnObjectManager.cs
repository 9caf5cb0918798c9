/*
 * Keeps one pool per prefab under this object's transform. It also records which prefab each
 * handed-out instance came from, so DestroyObject can return the instance to the right pool. Spawn
 * creates a prefab's pool on first use, detaches the instance from the pool's parent and records
 * it. Instances that were never recorded, or whose pool is missing, are destroyed instead.
 */
using System.Collections.Generic;
using UnityEngine;

// Pools of the objects a scene spawns again and again (effects, bullets), one pool per prefab.
// A spawned object goes back to its pool through DestroyObject.
public class SpawnObjectManager : SingletonOneScene<SpawnObjectManager>
{
	private readonly Dictionary<GameObject, ObjectsPool<GameObject>> _pools = new Dictionary<GameObject, ObjectsPool<GameObject>>();
	/// <summary>
	/// Spawn adds an entry for each instance it hands out, and DestroyObject removes it when the
	/// instance goes back to its pool.
	/// </summary>
	private readonly Dictionary<GameObject, GameObject> _prefabsOfInstances = new Dictionary<GameObject, GameObject>();

	public void CreateObjectsPool(GameObject prefab, int count)
	{
		// A second call for a known prefab keeps the first pool, so its count argument is ignored.
		if (prefab == null || _pools.ContainsKey(prefab))
		{
			return;
		}
		_pools[prefab] = new ObjectsPool<GameObject>(transform, count, prefab);
	}

	public GameObject Spawn(GameObject prefab)
	{
		if (prefab == null)
		{
			return null;
		}

		CreateObjectsPool(prefab, 1);
		GameObject instance = _pools[prefab].Get();
		instance.transform.parent = null;
		_prefabsOfInstances[instance] = prefab;
		return instance;
	}

	public GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		GameObject instance = Spawn(prefab);
		if (instance != null)
		{
			instance.transform.position = position;
			instance.transform.rotation = rotation;
		}
		return instance;
	}

	public void DestroyObject(GameObject instance)
	{
		if (instance == null)
		{
			return;
		}

		GameObject prefab;
		if (_prefabsOfInstances.TryGetValue(instance, out prefab) && _pools.ContainsKey(prefab))
		{
			_prefabsOfInstances.Remove(instance);
			_pools[prefab].Return(instance);
		}
		else
		{
			Destroy(instance);
		}
	}
}
