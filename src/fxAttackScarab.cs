/*
 * After being enabled, waits timeToAlign seconds and then activates the particle object once. It
 * also plays the attached AudioSource once, on the first frame when sound is not muted in
 * SettingsUI.
 */
using UnityEngine;

public class fxAttackScarab : MonoBehaviour {
  
  [SerializeField]
  float timeToAlign = 0.5f;
  [SerializeField]
  GameObject fxPointAlign;  
  [SerializeField]
  GameObject fxParticles;
  float localTime = 0;
  bool fxStarted = false;

  AudioSource audioSource;
  bool soundStarted = false;
	
  void OnEnable()
  {
    localTime = 0;
    fxStarted = false;
    audioSource = GetComponent<AudioSource>();
    soundStarted = false;
  }
  
	void Update () {
    
    localTime+=Time.deltaTime;
    // The fxStarted flag keeps the particles from being activated again on later frames.
    if(localTime >= timeToAlign && !fxStarted)
    {
      fxParticles.SetActive(true);
      fxStarted = true;
    }

    //play sound
    if(!soundStarted && !SettingsUI.IsSoundMuted() && audioSource)
    {
      audioSource.Play();
      soundStarted=true;
    }
	}
}
