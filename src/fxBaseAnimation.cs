/*
 * Base for effect components: Play restarts a timer, and when useTimer is set, Update deactivates
 * the object and calls Hide once timeToDeath seconds have passed. Enabling the object also
 * restarts the timer.
 */
using UnityEngine;

public class fxBaseAnimation : MonoBehaviour
{
  [SerializeField]
  float timeToDeath;
  [SerializeField]
  bool useTimer;
  float timeCount;
	
  public virtual void Play()
  {
    timeCount= 0;
  }
  
  public virtual void Hide()
  {

  }

	
  void Start()
  {
    timeCount = 0;
  }
  
  void OnEnable()
  {
    timeCount = 0;
  }
  
	protected void Update()
  {
    if(!useTimer)
      return;

    timeCount+=Time.deltaTime;
    // Deactivating stops further Update calls, so Hide runs once per enabled period.
    if(timeCount >= timeToDeath)
      {
        gameObject.SetActive(false);
        Hide();
      }
	}
}
