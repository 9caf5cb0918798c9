/*
 * Flies toward a random point inside a box of size hitAreaSize around the target, arcing upward by
 * a random height between the minimum and maximum trajectory offsets, and turns to face along the
 * arc. Base Update still counts the distance down and handles destruction.
 */
using UnityEngine;

public class BulletMissile : Bullet
{
	public Vector3 hitAreaSize;

	
	private Vector3 _position;
	
	private float _overallDistance;
	private float _sign;
	
	private float _trajectoryOffset;
	private Vector3 _offsetDirection;
	
	public float minTrajectoryOffset = 0.2f;
	public float maxTrajectoryOffset = 0.5f;
	
	protected override void Update()
	{
		if (_distance > 0)
		{
			_position += _direction * speed * Time.deltaTime;
			
			Vector3 result = CalculateOffsetedPosition(_position, _distance);
				
			_transform.position = result;
			
			result = _position;
			result += _direction * speed * 0.0001f;
			// Samples the arc a tiny step ahead so that LookAt aims along the tangent of the path.
			result = CalculateOffsetedPosition(result, _distance - speed * 0.0001f);
			
			transform.LookAt(result);
		}

		base.Update();
	}

	private Vector3 CalculateOffsetedPosition(Vector3 currentPosition, float distance)
	{
		// For example, with 2.5 of 10 units left and an offset of 0.4 this gives sin(0.75π)·0.4 ≈
		// 0.28 up.
		float offset = _sign * Mathf.Sin(((1f - distance / _overallDistance)) * Mathf.PI) * _trajectoryOffset;
		
		currentPosition += offset * Vector3.up;
		
		return currentPosition;
	}
	
	public override float Init(Vector3 target)
	{
		Bounds b = new Bounds(target, hitAreaSize);
		target.x = Random.Range(b.min.x, b.max.x);
		target.y = Random.Range(b.min.y, b.max.y);
		target.z = Random.Range(b.min.z, b.max.z);
		
		float result = base.Init(target);

		_position = _transform.position;
		_changePosition = false;

		_overallDistance = _distance;

		_sign = 1;
		
		_trajectoryOffset = Random.Range(minTrajectoryOffset, maxTrajectoryOffset);
		
		Quaternion rotation = Quaternion.AngleAxis(Random.Range(-120f, 120f), Vector3.forward);
			
		_offsetDirection = rotation * Vector3.up;
		
		return result;
	}
}
