/*
 * Fades the replacement materials out by setting their main color to white, with alpha falling
 * linearly from 1 to 0 over disappearTime; a quarter of the way through, alpha is 0.75.
 */
using UnityEngine;

public class DisappearAlpha : Disappear
{    
    private Color _color;
    
    protected override void OnAwake()
    {
        _color = new Color(1, 1, 1, 1);        
    }
    
    protected override void OnUpdate()
    {                        
            _color.a = (1f - (_timer / disappearTime));
                    
            foreach(var material in _materials)
            {                
                material.color = _color;
            }        
    }
    
    protected override void OnSetupNewMaterial(Material oldMaterila, Material newMaterial)
    {
    }
}
