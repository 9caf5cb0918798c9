/*
 * Drives a dissolve by writing _timer / disappearTime into each replacement material's
 * _ProgressTime, so the value rises from 0 to about 1. When the copies are made, old materials
 * that have a _RimColor property pass their color, specular and rim settings on to the copy.
 * Otherwise the copy is switched to fallbackShader and given the old color and black specular.
 */
using UnityEngine;

public class DisappearDissolve : Disappear
{
    public Shader fallbackShader;
    public bool shaderSupportSpecAndRim = true;
	
    protected override void OnAwake()
    {
    }
    
    protected override void OnUpdate()
    {
        var alpha = (_timer / disappearTime);        
        
        foreach (var mat in _materials)
        {
            mat.SetFloat("_ProgressTime", alpha);
        }        
    }
    
    protected override void OnSetupNewMaterial(Material oldMaterila, Material newMaterial)
    {
        // With this flag off, the copies keep disappearMaterial's own settings.
        if (!shaderSupportSpecAndRim)
            return;
        
        if (oldMaterila.HasProperty("_RimColor"))
        {
            if (oldMaterila.HasProperty("_Color"))
                newMaterial.SetColor("_Color", oldMaterila.GetColor("_Color"));			
            if (oldMaterila.HasProperty("_SpecColor"))
            {
                newMaterial.SetColor("_SpecColor", oldMaterila.GetColor("_SpecColor"));
                newMaterial.SetFloat("_Shininess", oldMaterila.GetFloat("_Shininess"));
            }
            if (oldMaterila.HasProperty("_RimColor"))
            {
                newMaterial.SetColor("_RimColor", oldMaterila.GetColor("_RimColor"));
                newMaterial.SetFloat("_RimPower", oldMaterila.GetFloat("_RimPower"));
            }
        }
        else if (fallbackShader != null)
        {
            // Used only for old materials without _RimColor; if fallbackShader is unset, the copy
            // keeps disappearMaterial's shader.
            newMaterial.shader = fallbackShader;
            if (oldMaterila.HasProperty("_Color"))
                newMaterial.SetColor("_Color", oldMaterila.GetColor("_Color"));
            newMaterial.SetColor("_SpecColor", Color.black);
        }
    }
}
