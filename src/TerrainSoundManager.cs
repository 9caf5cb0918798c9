/*
 * Keeps a serialized table of step sounds per terrain and unit type, and a list of registered step
 * sound boxes. The component turns off its own per-frame updates as soon as it wakes, while its
 * methods can still be called directly.
 */
using UnityEngine;
using System.Collections.Generic;

public class TerrainSoundManager : SingletonOneScene<TerrainSoundManager> {

	//------------------------------------------------------------------
	public enum UnitType {
		Humanoid,
	}

	public enum TerrainType {
		JungleGround_0,
	}

	//------------------------------------------------------------------
	[System.Serializable]
	public class StepSounds {
		public UnitType type;
		public AudioClip[] sounds;
		public string[] soundsId;
	}
	
	[System.Serializable]
	public class TerrainStepSounds {
		public TerrainType type;
		public StepSounds[] sounds; 
	}

	//------------------------------------------------------------------
	public TerrainStepSounds[] stepSounds;
	
	//------------------------------------------------------------------
	private List<TerrainStepSoundBox> _stepSoundBoxes = null;

	//------------------------------------------------------------------
	private void Awake() {
		// The list is created in Awake, so boxes should register only after this component has
		// woken.
		_stepSoundBoxes = new List<TerrainStepSoundBox>();
		enabled = false;
	}

	//------------------------------------------------------------------
	public void RegisterStepSoundBox(TerrainStepSoundBox box) {
		// Null and already-registered boxes are skipped, so each box appears in the list at most
		// once even if it is registered several times.
		if (box == null || _stepSoundBoxes.Contains(box)) {
			return;
		}
		
		_stepSoundBoxes.Add(box);
	}

	//------------------------------------------------------------------
	public void PlayStepSound(UnitType unitType, Vector3 position)
	{
	}
}
