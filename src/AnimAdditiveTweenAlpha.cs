/*
 * Tweens the alpha of this object's renderer material between from and to, as a UITweener subclass
 * driven through OnUpdate with an interpolation factor.
 */
using UnityEngine;

public class AnimAdditiveTweenAlpha : UITweener
{
	private const string COLOR_NAME = "Main Color";
	
	private Material _material;
	
	[Range(0.0f, 1.0f)]
	public float from = 1f;
	[Range(0.0f, 1.0f)]
	public float to = 1f;
	
	/// <summary>
	/// Caches the material on first success; with no renderer it logs an error, returns null and
	/// retries on the next call.
	/// </summary>
	public Material GetMaterial()
	{
		if(_material == null)
		{
			Renderer renderer = GetComponent<Renderer>();
			if(renderer != null && renderer.material != null)
			{
				_material = renderer.material;
			}
			else
			{
				Debug.LogError("AnimAdditiveTweenAlpha: renderer not fount or shader doesn't have Main Color");
			}
		}
		return _material;
	}
	
	/// <summary>
	/// Only the alpha channel changes; without a material the getter yields 0 and the setter does
	/// nothing.
	/// </summary>
	public float value
	{
		get
		{
			return GetMaterial() != null ? GetMaterial().color.a : 0f ;
		}
		set
		{
			if(GetMaterial() == null)
			{
				return;
			}
			Color color = GetMaterial().color;
			color.a = value;
			GetMaterial().color = color;
		}
	}
	
	protected override void OnUpdate (float factor, bool isFinished)
	{
		// Example: from 1, to 0, factor 0.25 gives alpha 0.75.
		value = Mathf.Lerp(from, to, factor);
	}
	
	static public AnimAdditiveTweenAlpha Begin (GameObject go, float duration, float alpha)
	{
		AnimAdditiveTweenAlpha comp = UITweener.Begin<AnimAdditiveTweenAlpha>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;
		
		// A zero or negative duration jumps straight to the end value and stops.
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
	
	public override void SetStartToCurrentValue () { from = value; }
	public override void SetEndToCurrentValue () { to = value; }
}
