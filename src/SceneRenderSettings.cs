/*
 * Keeps a copy of the scene's global render settings. Apply pushes the fields into RenderSettings
 * on Awake and again on every OnEnable. Grab works in reverse by reflection, copying each public
 * field from the RenderSettings property of the same name. lightProbes is handled separately:
 * Awake assigns an instantiated copy to LightmapSettings, and Grab skips it.
 */
using UnityEngine;

using System.Reflection;

public class SceneRenderSettings : MonoBehaviour
{
	public bool fog;
	public Color fogColor;
	public FogMode fogMode;
	public float fogDensity;
	public float fogStartDistance;
	public float fogEndDistance;
	public Color ambientLight;
	public Material skybox;
	public float haloStrength;
	public float flareStrength;
	public LightProbes lightProbes;

	public void Awake()
	{
		Apply();
		if (lightProbes != null)
		{
			LightmapSettings.lightProbes = (LightProbes) Object.Instantiate(lightProbes);
		}
	}

	public void OnEnable()
	{
		Apply();
	}

	public void Apply()
	{
		RenderSettings.fog = fog;
		RenderSettings.fogColor = fogColor;
		RenderSettings.fogMode = fogMode;
		RenderSettings.fogDensity = fogDensity;
		RenderSettings.fogStartDistance = fogStartDistance;
		RenderSettings.fogEndDistance = fogEndDistance;
		RenderSettings.ambientLight = ambientLight;
		RenderSettings.skybox = skybox;
		RenderSettings.haloStrength = haloStrength;
		RenderSettings.flareStrength = flareStrength;
	}

	public void Grab()
	{
		System.Type rsType = typeof(RenderSettings);
		foreach (FieldInfo fInfo in this.GetType().GetFields())
		{
			if (fInfo.Name == "lightProbes")
			{
				continue;
			}

			// Field names must match RenderSettings property names exactly; an unmatched field is
			// logged and left unchanged.
			PropertyInfo property = rsType.GetProperty(fInfo.Name);
			if (property == null)
			{
				Debug.LogError("Property not found in RenderSettings: " + fInfo.Name);
				continue;
			}
			fInfo.SetValue(this, property.GetValue(null, null));
		}
	}
}
