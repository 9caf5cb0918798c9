/*
 * Death effect with a teleport: Play shows ObjectForTeleport, the dynamic part and this object.
 * After TimeToHideObject seconds, it asks the scene's SpawnObjectManager to destroy this object.
 * Disabling this object hides the dynamic part again.
 */
using UnityEngine;

public class fxDeathWithTeleport : fxBaseAnimation 
{

  [SerializeField]
  GameObject DinamicFxPart;
  [SerializeField]
  GameObject ObjectForTeleport;
  [SerializeField]
  float TimeToHideObject = 1.0f;
  float TimeTostart;
  bool playAnim;

  // Use this for initialization
  void Start () 
  {
    gameObject.SetActive(false);
    DinamicFxPart.SetActive(false);
    TimeTostart=0;
  }
  
  public override void Hide()
  {
  }
  
  public override void Play()
  {
	TimeTostart=0;
    playAnim = true;
    // Deactivating first makes the later SetActive(true) re-run enable logic, including the base
    // timer reset.
    gameObject.SetActive(false);
    
    ObjectForTeleport.SetActive(true);
    DinamicFxPart.SetActive(true);
    gameObject.SetActive(true);
    
  }
  void OnDisable()
  {
    DinamicFxPart.SetActive(false);
  }
  void Update()
  {
    // Runs the base timer, which can deactivate the object if useTimer is set.
    base.Update();

    if (playAnim)
    {
        TimeTostart += Time.deltaTime;
        if (TimeTostart >= TimeToHideObject)
        {
            DinamicFxPart.SetActive(true);
            // This runs on every frame once the delay has passed, until the object is destroyed or
            // disabled.
            SingletonOneScene<SpawnObjectManager>.Instance().DestroyObject(gameObject);
        }
    }
  }
}
