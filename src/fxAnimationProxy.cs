/*
 * Copies the public param value into a named float on a material every frame. The target is either
 * this object's renderer or, with Recursive, every renderer under it collected at Start, so param
 * can be animated from outside.
 */
using UnityEngine;
using System.Collections.Generic;
public class fxAnimationProxy : MonoBehaviour {
	[SerializeField]
	string paramName;
  public float param = 0.0f;
	Material m;
	List <Renderer> ListOfRenderer = new List<Renderer> () ;
	[SerializeField]	
	bool Recursive = false;
  
	void Start () 
	{
		if(Recursive)
		{
		GetComponentsInChildren<Renderer>(ListOfRenderer);
		}
		else
		{
		Renderer r = GetComponent<Renderer> ();
		if (r != null) 
		{
				m = r.material;
		}
		}
	}
  
	void setParam(Material m)
	{
			if(m!= null)
				m.SetFloat (paramName, param);
	}
	
	void Update () 
	{
		if(Recursive)
		{
		foreach (Renderer r in ListOfRenderer)
		{
		// Renderer.material returns a per-renderer instance, so each child gets the value
		// separately.
		m = r.material;
		setParam (m);		
		}
		}
		else
		{
			setParam (m);
		}
	}
}
