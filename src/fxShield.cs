/*
 * Reveals the effects in fxList one after another, every delayShot seconds, each at a random
 * uniform scale between scaleMin and scaleMax. Start hides them all and resets the counter; Update
 * then shows one per interval until shotCount have appeared.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


public class fxShield : MonoBehaviour {

    [SerializeField]
    List<GameObject> fxList = new List<GameObject>();

    [SerializeField]
    int shotCount = 3;

    [SerializeField]
    float delayShot = 0.5f;

    [SerializeField]
    float scaleMin = 1;
    [SerializeField]
    float scaleMax = 3;

    int curShot;
    float localTime;

    void setVisibleFxObject(bool f)
    {
        for (int i = 0; i < fxList.Count; i++)
        {
            fxList[i].SetActive(f);
        }
    }

    void setActionFx()
    {
        setVisibleFxObject(false);
        float locScale = 0;
        curShot = 0;

        
        
    }

	// Use this for initialization
	void Start ()
    {
        setActionFx();
	}
	
	// Update is called once per frame
	void Update ()
    {
        if (curShot < shotCount)
        {
            localTime += Time.deltaTime;

            // With delayShot at 0.5 and shotCount at 3, the objects appear about 0.5, 1.0 and 1.5
            // s after start.
            if (localTime >= delayShot)
            {
                localTime = 0;
                float scale =UnityEngine.Random.Range(scaleMin, scaleMax);
                fxList[curShot].transform.localScale=new Vector3(scale,scale,scale);
                fxList[curShot].SetActive(true);
                curShot++;
            }
        }
	}
}
