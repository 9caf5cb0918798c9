/*
 * Revives an effect by restarting every FXEnergyFieldEffect below it and activating itself, then
 * plays each legacy Animation under ObjectForRevive.
 */
using UnityEngine;

public class FXNecronWarriorFXresset : fxBaseAnimation 
{
  [SerializeField]
  GameObject ObjectForRevive;

	// Use this for initialization
	void Start () {
	
	}
  public override void Play()
  {
    // Passing true includes inactive children, so effects on hidden objects are also restarted.
    FXEnergyFieldEffect[] _children = this.GetComponentsInChildren<FXEnergyFieldEffect>(true);
    for (int i = 0; i < _children.Length; i++)
    {
      _children[i].RessetFXligth();
    }
    gameObject.SetActive(true);

    foreach (Animation anim in ObjectForRevive.GetComponentsInChildren<Animation>())
      anim.Play();
  }
}
