/*
 * Ramps a named material float on all child renderers from 0 toward 1 over time seconds after the
 * object is enabled. Enabling and disabling both reset the ramp. With retr set, once delta exceeds
 * time the ramp turns back down.
 */
using UnityEngine;
using System.Collections.Generic;
public class fxAnimationProxyMultiple : MonoBehaviour {
	[SerializeField]
	string paramName;
	
	Material m;
	List <Renderer> ListOfRenderer = new List<Renderer>();	
  
	public  float param = 0.0f;
	public	float time = 1.0f;
	public bool retr =false;
  private float delta = 0.0f;
  private bool reverse = false;
  
	void Start () 
	{
	GetComponentsInChildren<Renderer>(ListOfRenderer);
	}
  
  void OnEnable()
  {
    delta=0;
    param = 0.0f;
    reverse = false;
  }
  void OnDisable()
  {
    delta=0;
    param = 0.0f;
    reverse = false;
  }
  
	void Update () 
	{
      
      // Once set, reverse stays true until OnEnable or OnDisable clears it.
      if(retr && delta>time) reverse = true;

      if(reverse)
        delta -= Time.deltaTime;
      else
      delta +=Time.deltaTime;
  
      // Lerp clamps its factor to 0..1, so param stays in range even when delta overshoots time.
      param = Mathf.Lerp(0, 1, delta/time);
  
		   // An empty list is gathered again here, which covers renderers that were not present
		   // when Start ran.
		   if(ListOfRenderer.Count==0) 
       GetComponentsInChildren<Renderer>(ListOfRenderer);
        foreach (Renderer r in ListOfRenderer)
		    {
		      m = r.material;
          if(m!=null) 
          m.SetFloat (paramName, param);		
		    }
	}
}
