using System.Collections.Generic;
using UnityEngine;

// Coloured light from explosions and fire, kept while the effect lasts: each lights the light probes
// within its size around its position.
public class LightProbesEffectsManager : SingletonOneScene<LightProbesEffectsManager>
{
	private class Effect
	{
		public Color color;
		public float colorScale;
		public Vector3 position;
		public float size;
	}

	private readonly Dictionary<int, Effect> _effects = new Dictionary<int, Effect>();
	private int _nextId = 1;

	public int CreateEffect(Color color, float colorScale, Vector3 pos, float size)
	{
		Effect effect = new Effect();
		effect.color = color;
		effect.colorScale = colorScale;
		effect.position = pos;
		effect.size = size;

		int id = _nextId++;
		_effects[id] = effect;
		return id;
	}

	public void DestroyEffect(int id)
	{
		_effects.Remove(id);
	}
}
