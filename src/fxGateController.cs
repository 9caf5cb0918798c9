/*
 * Animates a gate laser by flickering the _Power float on laserLine's material. HideLine and
 * ShowLine set the target state and rerun Start, which resets the timers and snaps power to 1 for
 * hide or 0 for show. Update then waits a random delay, stops the particles, and every stepTime
 * seconds alternates ramps down to 0–0.2 and up to 0.8–1 until stepCount steps have run, ending at
 * 0 for hide and 1 for show.
 */
using UnityEngine;


public class fxGateController : MonoBehaviour {

	[SerializeField]
	private float stepTime = 2f;
	[SerializeField]
	private float stepMinus =0.01f;
	[SerializeField]
	private int stepCount = 15;

	[SerializeField]
	private GameObject laserLine;
	[SerializeField]
	private ParticleSystem particleLaser;
	[SerializeField]
	private float startDelayMin;
	[SerializeField]
	private float endDelayMin;
	[SerializeField]
	private bool offLine ;

	private bool delayEnd =false;
	private float delayTime ;


	/// <summary>
	/// Start does not reset lightDirect, so the ramp direction carries over between HideLine and
	/// ShowLine calls.
	/// </summary>
	private bool lightDirect =false;
	private float dinamicAlpha;
	private float curentAlpha;

	private float stepMinusDinamic;

	private float stepLocal;
	private float currentStep;

	private bool startAction;

	private float localTime;

	private Material m1;



	public void HideLine(){
		offLine = true;
		startAction = true;
		Start ();
	}
	public void ShowLine(){
		offLine = false;
		startAction = true;
		Start ();
	}




	void Start(){
		delayEnd =false;
		localTime =0f;
		delayTime = Random.Range (startDelayMin, endDelayMin);
		dinamicAlpha =0f;
		currentStep =0f;
		stepMinusDinamic = stepMinus;

		dinamicAlpha = Random.Range(0f,0.5f);
		stepLocal =0f;

		// Renderer.material gives this renderer its own material instance, so changing _Power
		// affects only this laser.
		m1 = laserLine.GetComponent<Renderer> ().material;
		// curentAlpha is read before the snap below, so ramps start from the previous power value
		// rather than from 0 or 1.
		curentAlpha = 	m1.GetFloat("_Power");

		if (offLine == true) {
			m1.SetFloat ("_Power", 1f);
			particleLaser.Play ();
		
		} else {
			m1.SetFloat ("_Power", 0f);
			particleLaser.Stop ();
		
		}



	}

	void Update () {

		if (startAction) {
		
			if (delayEnd == false) {
			
				localTime += Time.deltaTime;
				if (localTime >= delayTime) {
					delayEnd = true;

					particleLaser.Stop ();

				}
			}

			if (delayEnd == true) {
			
				// localTime is not reset when the delay ends, so the delay counts toward the first
				// step; with delayTime at least stepTime, the first step begins at once.
				localTime += Time.deltaTime;

				if (localTime >= stepTime) {

					if (lightDirect == true) {

						dinamicAlpha = Random.Range(0.8f,1f);

						// stepLocal is a per-frame increment sized by this frame's deltaTime;
						// rising from 0.1 to 0.9 with stepTime 2, stepMinus 0.01 and deltaTime
						// 0.02 gives 0.8 / 1.99 × 0.02 ≈ 0.008 per frame.
						stepLocal= ((dinamicAlpha-curentAlpha)/(stepTime-stepMinusDinamic))*Time.deltaTime;

						lightDirect = false;

						if (offLine == true) {

							if (currentStep + 1f == stepCount) {
								lightDirect = true;
							}
						}

					} else {


						lightDirect = true;
						dinamicAlpha = Random.Range(0f,0.2f);

						if(currentStep == stepCount-1) dinamicAlpha=0f;


						stepLocal= ((curentAlpha-dinamicAlpha)/(stepTime-stepMinusDinamic))*Time.deltaTime;
					}
				
					localTime =0f;
					currentStep += 1;

				}
				// After a step flips lightDirect, false adds stepLocal and true subtracts it, so
				// the branch that computed stepLocal sets the direction.
				if (lightDirect == false) {
					curentAlpha	+= stepLocal;

				} else {
					curentAlpha	-= stepLocal;

				}
				m1.SetFloat ("_Power",curentAlpha);

				// Once stepCount steps have passed, the animation stops and power snaps to its
				// final value.
				if (currentStep == stepCount) {
					if (offLine == true) {
						startAction = false;
						m1.SetFloat ("_Power",0f);
					}
				}
				if (currentStep == stepCount) {
					if (offLine == false) {
						startAction = false;
						m1.SetFloat ("_Power",1f);
					}
				}



			}
		}
		
	}
}
