using UnityEngine;

public class fxLightningResset : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
    /// <summary>
    /// Runs on every activation, so reused lightning effects are reset each time they are shown.
    /// </summary>
    void OnEnable()
    {
        FXEnergyFieldEffect[] tempFX = GetComponentsInChildren<FXEnergyFieldEffect>();
        for (int i = 0; i < tempFX.Length; i++)
        {
            tempFX[i].RessetFXligth();
        }
    }
	// Update is called once per frame
	void Update () {
	
	}
}
