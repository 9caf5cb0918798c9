/*
 * Plays a ranged shot as a sequence keyed by shotState. After BulletDelay seconds, "delay" snaps
 * the effect to StartPoint. "start" shows the bullet, plays the trail and shot particles and moves
 * the bullet toward TargetPoint. On arrival, "targeting" plays the impact particles once and waits
 * out their duration before the sequence settles in "none". OnEnable resets the sequence, so each
 * enable fires one shot.
 */
using UnityEngine;



public class fxWraithAttackRanged : MonoBehaviour, IFXUseTargetDirection
{
    [SerializeField]
    float BulletDelay=1;
    [SerializeField]
    float BulletSpeed=1;
    [SerializeField]
    GameObject BulletObject;
    [SerializeField]
    Transform TargetPoint;
    [SerializeField]
    Transform StartPoint;

    [SerializeField]
    ParticleSystem ParticleTrail;

    [SerializeField]
    ParticleSystem ParticleShot;

    [SerializeField]
    ParticleSystem ParticleTargetFX;

    string shotState = "delay";

    float EffectTime;
    bool startShot;
    float SizeOverLifeTril;
    float sizePSStarted;
    bool targetFx;
	// Use this for initialization
	void Start () {
	
	}

    void OnDisable()
    {
        
    }

    void OnEnable()
    {
        targetFx = false;
        EffectTime = 0;

        SizeOverLifeTril = 0;
        shotState = "delay";
        startShot = false;
        BulletObject.SetActive(false);
        BulletObject.transform.position = transform.position;
        // The trail's starting size is saved so it can be restored after the bullet lands, since
        // "start" adds to it every frame.
        sizePSStarted=ParticleTrail.startSize;

    }
    // Update is called once per frame
	void Update () 
	{
        EffectTime += Time.deltaTime;
        switch (shotState)
        {

            case "delay":
                if (EffectTime >= BulletDelay)
                {
                    shotState = "start";
                    EffectTime = 0;

                    transform.position = StartPoint.position;
                    transform.rotation = StartPoint.rotation;
                    BulletObject.transform.position = Vector3.MoveTowards(BulletObject.transform.position, TargetPoint.position,0);
                }
                break;
            case "start":
                if (!startShot)
                {
                    startShot = true;
                    BulletObject.SetActive(true);
                    ParticleTrail.Play();
                    ParticleShot.Play();
                }
                
                ParticleTrail.startSize += SizeOverLifeTril;
                // MoveTowards never overshoots, so the bullet lands exactly on TargetPoint and the
                // equality check below can succeed; at speed 4 with 0.02 s frames it covers 0.08
                // units per frame.
                BulletObject.transform.position = Vector3.MoveTowards(BulletObject.transform.position, TargetPoint.position, Time.deltaTime * BulletSpeed);

                if (BulletObject.transform.position == TargetPoint.position)
                {
                    shotState = "targeting";
                    ParticleTrail.Stop();
                    ParticleTrail.startSize = sizePSStarted;
                    EffectTime = 0;
                }
               
                break;
            case "targeting":

                // targetFx makes the impact play only once, even after the system stops again.
                if (ParticleTargetFX.isStopped==true && !targetFx)
                {
                    targetFx = true;
                    ParticleTargetFX.Play();
                }

                // With a duration of 1 and a start lifetime of 0.5, the state ends 1.5 s after
                // landing.
                if (EffectTime >= ParticleTargetFX.duration + ParticleTargetFX.startLifetime)
                {
                    shotState = "none";                    
                }

                break;
        }
	}

    #region IFXUseTargetDirection implementation

    public void SetTargetDirection(Vector3 targetDirection)
    {
        // Only the distance is used; the target sits that far along the local Z axis.
        TargetPoint.localPosition = new Vector3(0, 0, targetDirection.magnitude);
    }

    #endregion


}
