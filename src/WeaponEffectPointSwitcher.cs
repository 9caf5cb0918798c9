/*
 * While enabled, points the holder's effectPoint at this component's own effectPoint; when
 * disabled it restores the point saved in Awake. Missing references turn it off.
 */
using UnityEngine;

public class WeaponEffectPointSwitcher : MonoBehaviour 
{
	public WeaponFxHolder holder;
	public Transform effectPoint;

	private Transform oldEffectPoint;

	void Awake()
	{
		if (holder == null || effectPoint == null)
		{
			Debug.LogWarning("Missing holder of effect point: " + name);
			enabled = false;
			return;
		}

		oldEffectPoint = holder.effectPoint;
	}

	void OnEnable()
	{
		holder.effectPoint = effectPoint;
	}

	void OnDisable()
	{
		holder.effectPoint = oldEffectPoint;
	}
}
