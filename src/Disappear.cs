/*
 * Base for effects that swap every visible renderer's materials for copies of disappearMaterial,
 * run a timed fade driven by a subclass, and can later put the original shared materials back.
 * Awake finds the renderers under the child Animator, or on this object when there is none, and
 * records their shared materials. StartDisappear builds the replacement copies and enables the
 * component, Update advances _timer and calls OnUpdate until disappearTime passes, and Restore
 * reinstalls the recorded originals. _canRestore keeps StartDisappear and Restore alternating.
 */
using UnityEngine;
using System.Collections.Generic;
using SelroVan.GameData;

public abstract class Disappear : MonoBehaviour 
{
	public Material disappearMaterial;    
    public float disappearTime = 1f;
        
    /// <summary>
    /// _materials holds the copies made by StartDisappear, which DestroyMaterials destroys;
    /// _originalMaterials lists shared materials flattened in renderer order, which Restore reads
    /// back with one running index.
    /// </summary>
    protected List<Renderer>   _renderers;
    protected List<Material>   _materials;
	private  List<Material>    _originalMaterials;
    protected float _timer;

	bool _canRestore;
	
	private Animator _meshAnimator;
	private Transform _root;
    
	void Awake()
	{
        enabled = false;
		_meshAnimator = transform.GetComponentInChildren<Animator>();
		if (_meshAnimator == null)
		{
			_root = transform;			
		}
        GrabRenderers();        
        OnAwake();
	}
    
    protected abstract void OnAwake();
    
    protected abstract void OnUpdate();
    
    protected abstract void OnSetupNewMaterial(Material oldMaterila, Material newMaterial);
    
    void Update()
    {
        _timer += Time.deltaTime;
        
        OnUpdate();
        
        if (_timer > disappearTime)
        {
            enabled = false;
        }
    }
    
    void OnDestroy()
    {
        DestroyMaterials();
    }


    public virtual void StartDisappear()
    {				
		// Returns early when no renderers were found, or when a disappear is already applied and
		// has not yet been restored.
		if (_renderers == null || _canRestore)
			return;
				
		// Re-scans the renderers, this time including particle renderers, which are disabled
		// rather than skipped, so the recorded originals match the renderers whose materials are
		// replaced below.
		GrabRenderers(true);
		DestroyMaterials();
		
		_materials.Clear();
        foreach(var renderer in _renderers)
        {			
			if (renderer.gameObject.activeSelf == false)
				continue;	
			
			var newMats = new Material[renderer.materials.Length];
			for (int i = 0, imax = newMats.Length; i < imax; ++i)
			{
				// Each slot gets its own copy carrying over the old texture, offset and scale, so
				// a renderer with two materials gets two copies.
				newMats[i] = Instantiate(disappearMaterial) as Material;
				newMats[i].mainTexture = renderer.materials[i].mainTexture;
				newMats[i].mainTextureOffset = renderer.materials[i].mainTextureOffset;
				newMats[i].mainTextureScale = renderer.materials[i].mainTextureScale;
                
                OnSetupNewMaterial(renderer.materials[i], newMats[i]);
			}			
			renderer.materials = newMats;
			
			_materials.AddRange(renderer.materials);
        }
              
        _timer = 0;
		_canRestore = true;
		
		enabled = true;	
    }
    
	public virtual void StartDisappearByIndex(int meshIndex)
	{
	}

    public void Restore()
    {     
		if (_renderers == null || _canRestore == false)
			return;
		
		DestroyMaterials();
		
		int q = 0;
		// Walks the renderers in the order GrabRenderers recorded them; for renderers with 2 and
		// then 1 materials, q reads originals 0 and 1, then 2.
		for (int i = 0, imax = _renderers.Count; i < imax; ++i)
		{
			var renderer = _renderers[i];
			var mats = new Material[renderer.materials.Length];
			for (int j = 0, jmax = mats.Length; j < jmax; ++j)
			{
				mats[j] = _originalMaterials[q++];
			}
			renderer.materials = mats;
		}
		_canRestore = false;
		enabled = false;
		if (_meshAnimator != null)
			_meshAnimator.gameObject.SetActive(true);
		else if (_root != null)
			_root.gameObject.SetActive(true);
    }
    
	public virtual void RestoreByIndex(int meshIndex)
	{
	}
    
    private void GrabRenderers(bool turnOffParticles = false)
    {
		if (_meshAnimator == null && _root == null)	
			return;
		
        var renders = (_meshAnimator != null) ? _meshAnimator.transform.GetComponentsInChildren<Renderer>() : _root.GetComponents<Renderer>();
        if (renders != null && renders.Length > 0)
        {
            _renderers = new List<Renderer>();
			_originalMaterials = new List<Material>();
			
            foreach(var renderer in renders)
            {			
				if (renderer.gameObject.activeSelf == false || (turnOffParticles == false && renderer.particleSystem != null))
					continue;				
				
				if (turnOffParticles && renderer.particleSystem != null)
				{
					renderer.enabled = false;
				}
				
				_renderers.Add(renderer);
				_originalMaterials.AddRange(renderer.sharedMaterials);
			}
			
			_materials = new List<Material>();
        }
    }    
    
    private void DestroyMaterials()
    {
        if (_materials == null)
            return;
        
        foreach(var mat in _materials)
        {
            Destroy(mat);
        }
        _materials.Clear();        
    }
}
