/*
 * Registers a short-lived light-probe effect with the scene's LightProbesEffectsManager when the
 * component is enabled. It removes that effect once lifeTime seconds pass or the component is
 * disabled, whichever comes first. The stored id, with -1 meaning none, is what ties the three
 * Unity callbacks together.
 */
using UnityEngine;

public class AffectLightProbes : MonoBehaviour 
{		
	int _effectId = -1;
	
	public Color color;
	public float colorScale = 1;
	public float size = 5;
	
	float _timer;
	public float lifeTime = 0.1f;
	
	void OnEnable()
	{
		_effectId = SingletonOneScene<LightProbesEffectsManager>.Instance().CreateEffect(color, colorScale, transform.position, size);
		_timer = 0;
	}
	
	void OnDisable()
	{
		// The manager lookup can return null, so it is checked before the effect is removed.
		if (SingletonOneScene<LightProbesEffectsManager>.Instance() != null)
        {
		    SingletonOneScene<LightProbesEffectsManager>.Instance().DestroyEffect(_effectId);
        }
		_effectId = -1;
	}
	
	void Update()
	{
		if (_effectId == -1)
			return;
	
		_timer += Time.deltaTime;
		if (_timer > lifeTime)
		{
            if (SingletonOneScene<LightProbesEffectsManager>.Instance() != null)
            {
                SingletonOneScene<LightProbesEffectsManager>.Instance().DestroyEffect(_effectId);
            }
			_effectId = -1;
			return;
		}		
	}	
}
