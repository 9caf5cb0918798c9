/*
 * Fades the replacement materials through their Alpha float: downward for a disappear, or upward
 * for a reappear that ends by restoring the original materials.
 */
using UnityEngine;

public class DisappearNecron : Disappear
{
	private float alpha;
	private bool appear;
	
	protected override void OnSetupNewMaterial(Material oldMaterila, Material newMaterial)
    {
    }
	
	protected override void OnAwake() 
	{		
	}	
	
	public override void StartDisappear()
	{
		enabled = true;
		appear = false;
		base.StartDisappear();
	}
    
	public override void StartDisappearByIndex(int meshIndex)
	{		
		enabled = true;
		appear = false;
		base.StartDisappear();
	}
	
	/// <summary>
	/// After a disappear, base.StartDisappear returns early because _canRestore is set, so the
	/// existing copies stay while the enabled component replays the timer with alpha rising; once
	/// _timer passes disappearTime, OnUpdate calls Restore.
	/// </summary>
	public override void RestoreByIndex(int meshIndex)
	{
		enabled = true;
		appear = true;
		base.StartDisappear();
		_timer = 0f;
	}
	
	protected override void OnUpdate()
	{
		// This adds frame time on top of the base Update's own increment each frame.
		_timer += Time.deltaTime;	
		
		alpha = appear ? (_timer / disappearTime) : (1f - (_timer / disappearTime));
		foreach (var mat in _materials)
		{
			mat.SetFloat("Alpha", alpha);
		}
		
		if (_timer > disappearTime && appear)
		{
			Restore();
		}
	}		
}
