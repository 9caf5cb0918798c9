/*
 * Places blood decals on skinned unit meshes using the Edelweiss decal system.
 * GenerateBloodSplatters aims a ray from the attacker at a random point inside the receiver's
 * collider bounds and passes it to GenerateSplatter, which raycasts against the BloodSplatters
 * layer, adds a projector and rebuilds the decal mesh. Projectors are kept in one global list,
 * capped at 50 with the oldest dropped first, and also per receiving unit so that
 * RemoveBloodSplatters can clear one unit's decals. Start must have created the decals instance
 * from decalsPrefab before any splatters can be made.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkinnedBloodSplatters : MonoBehaviour
{	
	public GameObject decalsPrefab;
	
	private DS_SkinnedDecals _decals;
	
	private Edelweiss.DecalSystem.SkinnedDecalsMesh _decalsMesh;
	private Edelweiss.DecalSystem.SkinnedDecalsMeshCutter _decalsMeshCutter;
	
	public float decalProjectorOffset = 0.5f;
	public Vector3 decalProjectorScale = new Vector3(0.2f, 2.0f, 0.2f);
	public float cullingAngle = 90f;
	public float meshOffset = 0.001f;
	
	/// <summary>
	/// Index of the UV rectangle the next decal uses, cycled through the decals' rectangles.
	/// </summary>
	private int _UVRectangleIndex;
	
	private List<Edelweiss.DecalSystem.SkinnedDecalProjector> _decalProjectors = new List<Edelweiss.DecalSystem.SkinnedDecalProjector>();
	private Dictionary<UnitColliders, List<Edelweiss.DecalSystem.SkinnedDecalProjector>> _unitProjectors;
	
	/// <summary>
	/// Wraps to 0 at the end, so with 4 rectangles the sequence is 0, 1, 2, 3, 0.
	/// </summary>
	private void NextUVRectangleIndex()
	{
		_UVRectangleIndex++;
		if (_UVRectangleIndex >= _decals.CurrentUvRectangles.Length)
		{
			_UVRectangleIndex = 0;
		}
	}
	
	private static SkinnedBloodSplatters _instance;
	/// <summary>
	/// Returns the cached instance, or else one found in the scene, or else a new empty GameObject
	/// carrying this component, with a warning. A newly created one has no decalsPrefab, so its
	/// splatter calls return immediately.
	/// </summary>
	public static SkinnedBloodSplatters Instance()
	{
		if (_instance == null)
		{
			_instance = GameObject.FindObjectOfType(typeof(SkinnedBloodSplatters)) as SkinnedBloodSplatters;
			
			if (_instance == null)
			{
				var g = new GameObject("SkinnedBloodSplatters", typeof(SkinnedBloodSplatters));
				_instance = g.GetComponent<SkinnedBloodSplatters>();
				Debug.LogWarning("Missing SkinnedBloodSplatters, create empty");
			}
		}
		return _instance;
	}

	void Awake()
	{
		_instance = this;
	}

	// Use this for initialization
	void Start ()
	{	
		if (decalsPrefab == null)
			return;
		var g = GameObject.Instantiate(decalsPrefab) as GameObject;
		
		_decals = g.GetComponentInChildren<DS_SkinnedDecals>();
		if (_decals == null)
		{
			Debug.LogError("The 'decalsPrefab' does not contain a 'DS_SkinnedDecals' instance!");
		}
		else
		{
			_decalsMesh = new Edelweiss.DecalSystem.SkinnedDecalsMesh(_decals);
			_decalsMeshCutter = new Edelweiss.DecalSystem.SkinnedDecalsMeshCutter();
		}
		_unitProjectors = new Dictionary<UnitColliders, List<Edelweiss.DecalSystem.SkinnedDecalProjector>>();
	}
	
	void OnDestroy()
	{
		_instance = null;
	}
	
	public void GenerateBloodSplatters(UnitColliders reciever, Transform from)
	{
		if (decalsPrefab == null || reciever == null || from == null)
			return;
		
		// Without a collider, the ray aims at the receiver's pivot; with one, it aims at a
		// uniformly random point in the bounds box, each axis drawn between bounds.min and
		// bounds.max.
		var recieverPointTo = reciever.transform.position;
		if (reciever.collider != null)
		{
			var b = reciever.collider.bounds;
			recieverPointTo = Vector3.zero;
			recieverPointTo.x = Random.Range(b.min.x, b.max.x);
			recieverPointTo.y = Random.Range(b.min.y, b.max.y);
			recieverPointTo.z = Random.Range(b.min.z, b.max.z);
		}
		var fromPos = from.position;
		if (from.collider != null)
		{
			fromPos = from.collider.bounds.center;
		}
		
		var raydss = (recieverPointTo - fromPos); 
		raydss.Normalize();
		var ray = new Ray(fromPos, raydss);
		GenerateSplatter(ray, reciever);
	}
	
	public void RemoveBloodSplatters(UnitColliders reciever)
	{
		List<Edelweiss.DecalSystem.SkinnedDecalProjector> list;
		if (_unitProjectors != null && _unitProjectors.TryGetValue(reciever, out list))
		{
			foreach (var projector in list) 
			{
				_decalProjectors.Remove(projector);
				_decalsMesh.RemoveProjector(projector);
			}
			_decals.UpdateDecalsMeshes(_decalsMesh);
		}
	}
	
	private void GenerateSplatter(Ray ray, UnitColliders reciever)
	{
		if (reciever == null)
			return;
		RaycastHit hit;
		
		// A mask with only the BloodSplatters layer's bit set, so the raycast hits only colliders
		// on that layer.
		var bloodSplattersLayerMask = 1 << LayerMask.NameToLayer("BloodSplatters");
		if (Physics.Raycast(ray, out hit, Mathf.Infinity, bloodSplattersLayerMask))
		{
			// No decal is made when reciever.IsUnitCollider rejects the hit collider.
			if (reciever.IsUnitCollider(hit.collider) == false)
			{
				return;
			}
			// At 50 projectors, the oldest is dropped from the global list, from every unit's list
			// and from the decal mesh before the new one is added, which keeps the count at 50.
			if (_decalProjectors.Count >= 50)
			{
				var projector = _decalProjectors[0];
				_decalProjectors.RemoveAt(0);
				
				foreach (var group in _unitProjectors)
				{
					group.Value.Remove(projector);
				}
				
				_decalsMesh.RemoveProjector(projector);
			}
			
			var pos = hit.point;
			// Backs the projector off along the ray; a hit at (0, 1, 0) with direction (0, 0, 1)
			// and offset 0.5 gives (0, 1, -0.5).
			pos = pos - decalProjectorOffset * ray.direction.normalized;
			
			var rotation = Edelweiss.DecalSystem.ProjectorRotationUtility.ProjectorRotation(ray.direction, Vector3.up);
			var randomRotation = Quaternion.Euler(0, Random.Range(0f, 360f), 0);
			rotation *= randomRotation;
			
			var skinnedMesh = reciever.GetSkinnedMesh(hit.collider);
			if (skinnedMesh != null)
			{
				var mesh = skinnedMesh.sharedMesh;
				var time = Time.realtimeSinceStartup;
				if (mesh != null)
				{
					var newProjector = new Edelweiss.DecalSystem.SkinnedDecalProjector(pos, rotation, decalProjectorScale, cullingAngle, meshOffset, _UVRectangleIndex, _UVRectangleIndex);
					_decalProjectors.Add(newProjector);
					_decalsMesh.AddProjector(newProjector);
					
					List<Edelweiss.DecalSystem.SkinnedDecalProjector> bloodForUnit;
					if (!_unitProjectors.TryGetValue(reciever, out bloodForUnit))
					{
						bloodForUnit = new List<Edelweiss.DecalSystem.SkinnedDecalProjector>();
						_unitProjectors.Add(reciever, bloodForUnit);                        
					}
					bloodForUnit.Add(newProjector);
					
					var worldToLocal = skinnedMesh.transform.worldToLocalMatrix;
					var localToWorld = skinnedMesh.transform.localToWorldMatrix;
					
					// Registers the hit skinned mesh with its bones and both transform matrices;
					// the next calls cut and offset the decal geometry before UpdateDecalsMeshes
					// displays it.
					_decalsMesh.Add(mesh, skinnedMesh.bones, skinnedMesh.quality, worldToLocal, localToWorld);
					
					
					_decalsMeshCutter.CutDecalsPlanes(_decalsMesh);
					_decalsMesh.OffsetActiveProjectorVertices();
					
					_decals.UpdateDecalsMeshes(_decalsMesh);
					
					
					NextUVRectangleIndex();
				}
				
				// Logs the elapsed milliseconds, so 0.004 s elapsed prints 4.
				Debug.Log("Generate Blood Time: " + (Time.realtimeSinceStartup - time) * 1000);                
			}            
		}
	}
}
