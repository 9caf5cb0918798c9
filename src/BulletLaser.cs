/*
 * Draws a line from the firing position, set in Init, to the bullet's current position, which
 * LateUpdate refreshes after movement.
 */
using UnityEngine;

public class BulletLaser : Bullet
{
	public LineRenderer lineRenderer;
	
	void LateUpdate()
	{
		if (lineRenderer != null)
		{
			lineRenderer.SetPosition(1, transform.position);
		}
	}
	
	public override float Init(Vector3 target)
	{
		float result = base.Init(target);

		if (lineRenderer != null)
		{
			lineRenderer.SetPosition(0, transform.position);
		}
		
		return result;
	}
}
