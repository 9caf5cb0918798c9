/*
 * Fades the renderers under showHideObj by driving a float material property named by paramName.
 * init collects the renderers and sets the value to 1 when show is set, or 0 otherwise. Play
 * restarts the fade from that value; Update then adds increment every frame and pushes the result
 * to each renderer's material.
 */
using UnityEngine;
using System.Collections.Generic;

public class fxShowHideObjectExample : fxBaseAnimation
{
    [SerializeField]
    GameObject showHideObj;

    [SerializeField]
    bool show = true;

    [SerializeField]
    string paramName;

    List<Renderer> ListOfRenderer;

    private float param;
    private float increment;

    private bool isInit;

    void Start()
    {
        init();
    }

    private void init()
    {
        ListOfRenderer = new List<Renderer>();

        showHideObj.GetComponentsInChildren<Renderer>(ListOfRenderer);

        isInit = true;

        param = show ? 1f : 0f;

        UpdateMater();
    }

    public override void Play()
    {
        if ( !isInit )
            init();

        gameObject.SetActive(true);
        if ( show )
        {
            param = 1f;
            // The step is applied per frame, not per second, so a full fade from 1 to 0 takes 100
            // frames at any frame rate.
            increment = -0.01f;
        }
        else
        {
            param = 0f;
            increment = 0.01f;
        }
        UpdateMater();
    }

    public override void Hide()
    {
        param = !show ? 1f : 0f;
    }

    void Update()
    {
        base.Update();

        param += increment;

        UpdateMater();
    }

    private Material m;

    void UpdateMater()
    {
        if ( ListOfRenderer == null )
            return;

        foreach ( var i in ListOfRenderer )
        {
            m = i.material;

            if ( m != null )
            {
                m.SetFloat(paramName, param);
            }
        }
    }
}
