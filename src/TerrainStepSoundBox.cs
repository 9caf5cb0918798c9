/*
 * Tags a box collider volume with a terrain type; it registers itself with SoundManager on Start,
 * which then calls Contains to choose step sounds by position.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class TerrainStepSoundBox : MonoBehaviour {

	public SoundManager.TerrainType terrainType;

	//------------------------------------------------------------------
	private void Start() {
		SoundManager.Instance().RegisterStepSoundBox(this);
	}

	//------------------------------------------------------------------
	public bool Contains(Vector3 position) {
		return collider.bounds.Contains(position);
	}
}
