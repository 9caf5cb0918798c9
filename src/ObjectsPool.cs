/*
 * Pools instances of a prefab that is a GameObject or a Component, keeping them inactive under a
 * container created beneath the given transform. Get takes an instance from the queue, creating
 * one if the queue is empty, and activates it. Return deactivates an instance, reparents it to the
 * container, gives it the container's layer and queues it again. Get does not reparent, so the
 * caller places the instance and owns it until Return.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectsPool<T> where T : UnityEngine.Object {
    private readonly bool _isComponent;
    private readonly T _prefab;
    private readonly Queue<T> _pool = new Queue<T>();
    private readonly GameObject _gameObjectsContainer;

    /**
     * size - initial number of objects to instantiate
     */
    public ObjectsPool(Transform whereToStoreContainer, int size, T prefab) {
        // Chooses how GetGameObject reaches the GameObject; a T that is neither a GameObject nor a
        // Component fails that cast.
        _isComponent = typeof(T).IsSubclassOf(typeof(Component));

        _gameObjectsContainer = new GameObject("_gameObjectsPool_" + prefab.name);
        Utils.ParentTo(_gameObjectsContainer, whereToStoreContainer);
        // The container takes its parent's layer, and every pooled instance is set to that layer.
        _gameObjectsContainer.layer = whereToStoreContainer.gameObject.layer;
        _prefab = prefab;
        
        for (int i = 0; i < size; i++) {
            _pool.Enqueue(CreateNew());
        }
    }
    
    public T Get() {
        // When the queue is empty the pool grows by one, so a size of 0 just delays creation until
        // Get.
        if (_pool.Count == 0) // if empty, then create new item
        {
            _pool.Enqueue(CreateNew());
        }
        
        T instance = _pool.Dequeue();
        GetGameObject(instance).SetActive(true);

        return instance;
    }

    public void Return(T instance)
    {
        // A linear scan that rejects duplicate returns, so one instance is never handed out twice.
        if (_pool.Contains(instance))
        {
            Debug.LogError("Attemt to return instance already in pool");
            return;
        }
        
        GameObject instanceObject = GetGameObject(instance);
        instanceObject.SetActive(false);
        instanceObject.transform.parent = _gameObjectsContainer.transform;
        Utils.SetLayerRecursively(instanceObject, _gameObjectsContainer.layer); 
        _pool.Enqueue(instance);
    }

    private T CreateNew()
    {
        T instance = (T)Object.Instantiate(_prefab);
        
        GameObject instanceObject = GetGameObject(instance);
        instanceObject.SetActive(false);
        instanceObject.transform.parent = _gameObjectsContainer.transform;

        Utils.SetLayerRecursively(instanceObject, _gameObjectsContainer.layer);
        return instance;
    }

    private GameObject GetGameObject(T instance)
    {
        Object _instance = instance;
        return _isComponent
                ? ((Component) _instance).gameObject
            : (GameObject) _instance;
    }
}
