/*
 * Restarts a ranged-attack effect for a named attack; only "Deathmark_AttackGun" reacts, and any
 * other name does nothing.
 */
using UnityEngine;


public class fxManagerControlAttackRanged : MonoBehaviour {
    [SerializeField]
    GameObject fxRange;
    [SerializeField]
    GameObject NecronModel;
	// Use this for initialization
	void Start () {
      
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void setCameraActive(string s)
    {
    }

    public void SwitchFX(string s)
    {
        switch (s)
        {
            case "Deathmark_AttackGun":
                // Switching off then on restarts the effect even while it is still active, for
                // example on back-to-back shots, and the model's default legacy clip plays
                // alongside.
                fxRange.SetActive(false);
                fxRange.SetActive(true);
                NecronModel.animation.Play();

                break;
           
             default:
                break;
        }
       
        
                
    }
}
