/*
 * Plays the configured sound as a positioned one-shot when the object starts, and again on each
 * re-enable after a disable; if no SoundManager exists it disables itself instead of playing.
 */
using UnityEngine;

public class SMPlaySound : MonoBehaviour {

	public string soundId;
	
	//------------------------------------------------------------------
	private bool _playOnEnable = false;
	
	private void OnEnable() {
		if (_playOnEnable) {
			Play();
			_playOnEnable = false;
		}
	}
	
	private void OnDisable() {
		_playOnEnable = true;
	}

	//------------------------------------------------------------------
	private void Start() {		
		Play();
	}

	//------------------------------------------------------------------
	private void Play() {
		if (!SoundManager.IsExists()) {
			enabled = false;
			return;
		}
		
		SoundManager.Instance().PlayOneShotSoundAtPosition(soundId, transform.position);
	}
}
