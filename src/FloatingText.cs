/*
 * Shows text that rises from a target's position and fades out, then destroys itself. Prepare sets
 * the text and target and enables the component. Each Update raises a world-space y offset by
 * speed per second, repositions the text and turns it to face the same way as the main camera. It
 * also lowers alpha by Time.deltaTime / lifeTime, so with lifeTime 1 the alpha reaches zero after
 * about one second.
 */
using UnityEngine;

public class FloatingText : MonoBehaviour
{    
    public TextMesh textMesh;
    
    public float speed = 2;
    public float lifeTime = 1;
    
    Transform _target;
    Vector3 _offset;
    
    Vector3 _screenOffset;
    
    float _alpha = 1f;
            
    void Awake()
    {
        // Stays idle until Prepare is called with a non-null target.
        enabled = false;
    }
    
    void Update()
    {
        _screenOffset.y += speed * Time.deltaTime;
        
        CalcPosition();
        
        if (_alpha > 0)
        {
             _alpha -= Time.deltaTime / lifeTime;
            
            var col = textMesh.renderer.material.color;
            col.a = _alpha;
            textMesh.renderer.material.color = col;
        }
        else
        {
            Destroy(gameObject);            
        }
    }    
    
    public void Prepare(string text, Transform target, Vector3 offset)
    {
		if (target == null)
			return;

        textMesh.text = text;
        _target = target;
        _offset = offset;
        
        _screenOffset = Vector3.zero;
        
        CalcPosition();
        
        enabled = true;
    }
    
    void CalcPosition()
    {        
        if(_target == null)
            return;

        var newPos = _target.transform.position + _offset;        
        newPos += _screenOffset;
        
        transform.position = newPos;
        transform.LookAt(transform.position + Camera.main.transform.rotation * Vector3.forward, Camera.main.transform.rotation * Vector3.up);        
    }
}
