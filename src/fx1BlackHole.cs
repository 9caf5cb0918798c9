/*
 * Pulls a scene object found by name toward this effect's position while shrinking it to zero
 * scale over pullTime seconds, with the particles playing. When the pull ends, it hides the object
 * and stops the particles. startAction records the target's starting position and scale, activates
 * this object and resets the clock, and Update advances the pull each frame until it finishes.
 */
using UnityEngine;

public class fx1BlackHole : MonoBehaviour
{
	[SerializeField]
	private ParticleSystem[] particles;
	[SerializeField]
	private float pullTime = 2f;

	private Transform _target;
	private Vector3 _targetStartPosition;
	private Vector3 _targetStartScale;
	private float _time;
	private bool _isActive;

	public void startAction(string actionTarget)
	{
		GameObject target = string.IsNullOrEmpty(actionTarget) ? null : GameObject.Find(actionTarget);
		_target = target != null ? target.transform : null;
		if (_target != null)
		{
			_targetStartPosition = _target.position;
			_targetStartScale = _target.localScale;
		}

		gameObject.SetActive(true);
		SetParticlesPlaying(true);

		_time = 0f;
		_isActive = true;
	}

	void Update()
	{
		if (!_isActive)
		{
			return;
		}

		_time += Time.deltaTime;
		// For example, with pullTime 2, after 0.5 s the factor is 0.25, a quarter of the way. A
		// pullTime of zero or less finishes on the first frame.
		float factor = pullTime > 0f ? Mathf.Clamp01(_time / pullTime) : 1f;

		if (_target != null)
		{
			// The lerp starts from the recorded start position but aims at this object's current
			// position each frame, so the pull follows the effect if it moves.
			_target.position = Vector3.Lerp(_targetStartPosition, transform.position, factor);
			_target.localScale = Vector3.Lerp(_targetStartScale, Vector3.zero, factor);
		}

		if (factor >= 1f)
		{
			if (_target != null)
			{
				_target.gameObject.SetActive(false);
			}
			SetParticlesPlaying(false);
			_isActive = false;
		}
	}

	private void SetParticlesPlaying(bool play)
	{
		if (particles == null)
		{
			return;
		}

		foreach (ParticleSystem particle in particles)
		{
			if (particle == null)
			{
				continue;
			}
			if (play)
			{
				particle.Play();
			}
			else
			{
				particle.Stop();
			}
		}
	}
}
