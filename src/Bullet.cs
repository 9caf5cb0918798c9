/*
 * Moves a pooled projectile straight toward a target point and returns it to SpawnObjectManager
 * when it arrives or its lifetime ends. Init must run before any movement: Awake disables the
 * component and Init enables it. Subclasses clear _changePosition so they can place the object
 * themselves, while base Update still counts the distance down and destroys the object.
 */
using UnityEngine;

public class Bullet : MonoBehaviour
{
	public float speed = 5;
	
	public float lifeTime;
	public bool useLifeTime;

	public GameObject onSpawnEffect;
	public GameObject onDestroyEffect;

	protected float _timer;
	
	protected float _distance;
	protected Vector3 _direction;
	protected bool _changePosition = true;
	
	protected Transform _transform;
	
	
	void Awake()
	{
		_transform = transform;
		// Keeps Update from running until Init supplies a direction and a distance.
		enabled = false;
		
		if (onDestroyEffect != null)
		{
			SingletonOneScene<SpawnObjectManager>.Instance().CreateObjectsPool(onDestroyEffect, 5);
		}
		if (onSpawnEffect != null)
		{
			SingletonOneScene<SpawnObjectManager>.Instance().CreateObjectsPool(onSpawnEffect, 5);
		}
	}
	
	protected virtual void Update()
	{
		_timer += Time.deltaTime;

		if (_distance > 0)
		{
			if (_changePosition)
			{
				_transform.position += _direction * speed * Time.deltaTime;
			}
			_distance -= speed * Time.deltaTime;
		}
		
		// When useLifeTime is set, reaching the target does not end the bullet; only the timer
		// does.
		if ((_timer > lifeTime && useLifeTime) || (_distance < 0 && !useLifeTime))
		{
			if (onDestroyEffect != null)
			{
				SingletonOneScene<SpawnObjectManager>.Instance().Spawn(onDestroyEffect, _transform.position, _transform.rotation);
			}

			SingletonOneScene<SpawnObjectManager>.Instance().DestroyObject(gameObject);
		}
	}
	
	public virtual float Init(Vector3 target)
	{
		enabled = true;
		
		_direction = target - _transform.position;
		
		_distance = _direction.magnitude;
		_direction.Normalize();
		
		_timer = 0;
		
		if (onSpawnEffect != null)
		{
			SingletonOneScene<SpawnObjectManager>.Instance().Spawn(onSpawnEffect, _transform.position, _transform.rotation);
		}
		
		// Travel time in seconds: for example, 10 units at speed 5 gives 2.
		return _distance / speed;
	}
}
