/*
 * Replays one of three ranged-attack effects by attack name and plays the legacy clip of the same
 * name on NecronModel. Each known name restarts its effect by switching it off and on.
 */
using UnityEngine;
public class fxRangedManager : MonoBehaviour {
    [SerializeField]
    GameObject fxRanged1;
    [SerializeField]
    GameObject fxRanged2;
    [SerializeField]
    GameObject fxRanged3;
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
            case "AttackRanged01":
                fxRanged1.SetActive(false);
                fxRanged1.SetActive(true);

                break;
            case "AttackRanged02":
                fxRanged2.SetActive(false);
                fxRanged2.SetActive(true);
                Debug.Log("AttackRanged02");
                break;
            case "AttackRanged03":
                fxRanged3.SetActive(false);
                fxRanged3.SetActive(true);
                Debug.Log("AttackRanged03");
                break;
            default:
                break;
        }
        // Runs after the switch for every name, including names that have no effect.
        NecronModel.GetComponent<Animation>().Play(s);
        
                
    }
}
