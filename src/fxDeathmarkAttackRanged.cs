/*
 * Ranged attack effect driven by a string state machine. In "delay", it waits BulletDelay seconds,
 * then snaps to StartPoint. In "start", it shows the bullet, plays the trail, shot particles and
 * StartPoint's animation once, and moves the bullet toward TargetPoint at BulletSpeed per second.
 * On arrival it switches to "targeting", which plays the optional target particles and waits out
 * their duration plus start lifetime before deactivating. Play resets the timer and state,
 * attaching the effect under StartPoint and, by default, detaching it to world space. Hide
 * restores the original parent. SetTargetDirection sets how far ahead the target lies.
 */
using UnityEngine;

public class fxDeathmarkAttackRanged : fxBaseAnimation , IFXUseTargetDirection
{
    [SerializeField]
    GameObject BulletObject;
  [SerializeField]
  float BulletDelay = 1.0f;
  
  [SerializeField]
  float BulletSpeed = 1.0f;
  [SerializeField]
    Transform TargetPoint;
  [SerializeField]
  Transform StartPoint;
  [SerializeField]
  bool SetParentNull = true;
  [SerializeField]
  ParticleSystem ParticleTrail;
  [SerializeField]
  ParticleSystem ParticleShot;
  [SerializeField]
  ParticleSystem ParticleTargetFX;
  /// <summary>
  /// Seconds spent in the current state; it is reset to zero on each state change.
  /// </summary>
  private float EffectTime = 0.0f;
  /// <summary>
  /// Known states are "delay", "start" and "targeting"; "none" matches no case, so nothing runs
  /// after the effect finishes.
  /// </summary>
  string shotState = "delay";
  bool startShot;
  float SizeOverLifeTril = 0;
  float sizePSStarted =0;
  Transform firstParent;
  // Use this for initialization
  void Start()
  {
    gameObject.SetActive(false);
    firstParent = gameObject.transform.parent;
    // Stores the trail's initial size so it can be restored after each shot.
    sizePSStarted = ParticleTrail.startSize;
  }

  public override void Hide()
  {
    gameObject.SetActive(false);
    gameObject.transform.parent = firstParent;
  }

  [ContextMenu("Play")]
  public override void Play()
  {
    EffectTime = 0.0f;
    SizeOverLifeTril = 0;
    shotState = "delay";
    startShot = false;

    // Parenting then zeroing local position places the effect exactly at StartPoint; detaching
    // afterwards keeps that world position.
    gameObject.transform.parent = StartPoint;
    gameObject.transform.localPosition = Vector3.zero;
    if (SetParentNull)
      gameObject.transform.parent = null;

    gameObject.SetActive(true);

    if (BulletObject)
    {
      BulletObject.SetActive(false);
      // The bullet starts hidden at the effect's position until the shot begins.
      BulletObject.transform.position = transform.position;
    }

  }

  void Update()
  {
    EffectTime += Time.deltaTime;

    switch (shotState)
    {
      case "delay":
        if (EffectTime >= BulletDelay)
        {
          shotState = "start";
          EffectTime = 0;
          // The effect is moved to StartPoint again here, in case it was detached and StartPoint
          // has moved during the delay.
          transform.position = StartPoint.position;
          transform.rotation = StartPoint.rotation;
          if (BulletObject)
            BulletObject.transform.position = Vector3.MoveTowards(BulletObject.transform.position, TargetPoint.position, 0);
        }
        break;
        case "start":
        if (!startShot)
        {
          startShot = true;
          if (BulletObject)
            BulletObject.SetActive(true);

          ParticleTrail.Play();

          if (ParticleShot)
            ParticleShot.Play();

          if (StartPoint.gameObject.animation)
            StartPoint.gameObject.animation.Play();
        }

        // SizeOverLifeTril is set to zero by Play.
        ParticleTrail.startSize += SizeOverLifeTril;

          if (BulletObject)
          BulletObject.transform.position = Vector3.MoveTowards(BulletObject.transform.position, TargetPoint.position, Time.deltaTime * BulletSpeed);

          // MoveTowards lands exactly on the target once within one step, so the distance reaches
          // zero and this check can succeed.
          if (BulletObject && Vector3.Distance(BulletObject.transform.position, TargetPoint.position) <= 0.0f)
          {
              shotState = "targeting";
              ParticleTrail.Stop();
              // Restores the size captured in Start for the next shot.
              ParticleTrail.startSize = sizePSStarted;
              EffectTime = 0.0f;
          }
        break;
        case "targeting":
        if (ParticleTargetFX && ParticleTargetFX.isStopped)
        {
          ParticleTargetFX.Play();
        }
        // Without target particles, the wait falls back to the trail's duration plus start
        // lifetime.
        if (
          ((ParticleTargetFX && EffectTime >= (ParticleTargetFX.duration + ParticleTargetFX.startLifetime)))
          ||
          ((!ParticleTargetFX && EffectTime >= (ParticleTrail.duration + ParticleTrail.startLifetime)))
          )
        {
          shotState = "none";
          gameObject.SetActive(false);
        }
        break;
    }
    // The base timer runs after the state logic and may also deactivate the object.
    base.Update();
  }

  public void SetTargetDirection(Vector3 targetDirection)
  {
    // Only the length of the direction is used: the target is placed that far along its parent's
    // local Z axis, e.g. (3,0,4) puts it 5 units ahead.
    TargetPoint.localPosition = new Vector3(0, 0, targetDirection.magnitude);
  }
}
