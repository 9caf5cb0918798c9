/*
 * Stages a teleport-in effect. Start hides this object, clones ObjectForTeleport under
 * TargetToAtach, disables the clone's fxAnimationProxy components and gives every renderer
 * MaterialTeleportObject. Play restarts the effect, hides ObjectForTeleport, spins the floor light
 * to a random yaw and plays AnimationName on the clone's Animator. Update then shows
 * ObjectForTeleport again after TimeToShowObject seconds. Play relies on Start having created the
 * clone.
 */
using System;
using UnityEngine;

public class fxTeleportActivation : fxBaseAnimation
{

    [SerializeField]
    GameObject ObjectForTeleport;
    [SerializeField]
    GameObject TargetToAtach;
    [SerializeField]
    Material MaterialTeleportObject;
    [SerializeField]
    Transform LightOnFloor;
    [SerializeField]
    string AnimationName = "NecronWarrior_Idle";
	[SerializeField]
	string TextureName = "_MainTex";

    GameObject GeneratedObject;

    float TimeTostart;
    bool playAnim;
    [SerializeField]
    float  TimeToShowObject= 1;
    // Use this for initialization
    void Start () 
	{
        gameObject.SetActive(false);
        if (ObjectForTeleport == null) return;
        TimeTostart = 0;
        GeneratedObject = (GameObject)Instantiate(ObjectForTeleport, new Vector3(0, 0, 0), transform.rotation);
        GeneratedObject.transform.SetParent(TargetToAtach.transform);
        GeneratedObject.transform.localPosition= Vector3.zero;
        
        GeneratedObject.SetActive(true);

        fxAnimationProxy[] animationProxies = GeneratedObject.GetComponentsInChildren<fxAnimationProxy>(true);
        foreach (var animationProxy in animationProxies)
        {
            animationProxy.enabled = false;
        }
        
        Renderer[] r1 = GeneratedObject.GetComponentsInChildren<Renderer>(true);

        foreach (var rend in r1)
        {
			// The texture is read before the material swap and written back after, so the clone
			// keeps its own look under the teleport material.
			Texture tempText= rend.material.GetTexture("_MainTex");
            rend.material = MaterialTeleportObject;
			rend.material.SetTexture("_MainTex",tempText);
            rend.enabled = true;

        }

      

    }

    public override void Hide()
    {
    }


    public override void Play()
    {
        TimeTostart = 0;
        // Deactivating before activating restarts the child effects when Play is called while the
        // effect is already visible.
        playAnim = true;
		gameObject.SetActive(false);
        ObjectForTeleport.SetActive(false);
		gameObject.SetActive(true);

        LightOnFloor.localRotation = Quaternion.AngleAxis(UnityEngine.Random.Range(0,360),Vector3.up);

        Animator anim = GeneratedObject.GetComponent<Animator>();

        if (anim != null)
            anim.Play(AnimationName);
    }



    // Update is called once per frame
    void Update () 
	{
        base.Update();

        if (playAnim)
        {
            TimeTostart += Time.deltaTime;
            if (TimeTostart >= TimeToShowObject)
            {
                ObjectForTeleport.SetActive(true);
                playAnim = false;
            }

        }



    }
}
