/*
 * Follows the base straight path in _position, with base movement turned off in Init, and lifts
 * the transform by sin(progress·π). For example, with 5 of 10 units left the lift is 1, its peak.
 */
using UnityEngine;

public class BulletGrenade : Bullet
{
	private Vector3 _position;
	
	private float _overallDistance;

	protected override void Update()
	{
		if (_distance > 0)
		{
			_position += _direction * speed * Time.deltaTime;

			Vector3 position = _position;
			position.y += Mathf.Sin(((1f - _distance / _overallDistance)) * Mathf.PI);
			
			_transform.position = position;
		}

		base.Update();
	}
		
	public override float Init(Vector3 target)
	{
		float result = base.Init(target);

		_position = _transform.position;
		_changePosition = false;
		
		_overallDistance = _distance;
		
		return result;
	}
}
