/*
 * Drives an obelisk's particle effects. Start rotates one child object once, caches the control
 * particle system's base scale, emission rate and start color, and precomputes the differences to
 * the attack scale and target color. fxAtack switches the state to Atack. Update then grows the
 * scale and shifts the color linearly over timeAtack seconds, restores the base values and returns
 * to the none state. fxStopAction stops every particle system and plays the energy line's
 * animation.
 */
using UnityEngine;
using System.Collections.Generic;

public class fxObeliscController : MonoBehaviour 
{
	[SerializeField] 
	private float timeAtack = 2;
	[SerializeField] 
	private int particlesForAtack = 500;
	[SerializeField] 
	private ParticleSystem ParticlesForControl;
	[SerializeField] 
	private ParticleSystem ParticlesForAtackFx;
	[SerializeField] 
	private List<ParticleSystem> ParticlesLoop;
	[SerializeField] 
	private ParticleSystem ParticlesCircle;
	[SerializeField] 
	private GameObject EnergyLine;
	[SerializeField] 
	private Vector3 sizeAtack;
	[SerializeField] 
	private Color targeColor;
	[SerializeField] 
	private bool psLoopPlay;
	[SerializeField] 
	private float timeToShowFloorGlow = 2;
	[SerializeField] 
	private GameObject ObjectForRotation;
	[SerializeField]
	private Vector3 directionForRotaion = new Vector3(0, 1, 0);
	[SerializeField]
	private float angleForRotaion = 90f;
	private Color tColor;
	private Color startColor;
	private bool flag1;
	private float localTime;
	private Vector3 sizePs;
	private float particleCount;
	private Vector3 tempVector;
	private string obeliskState = "none";

	// Use this for initialization
	void Start () 
	{
		ObjectForRotation.transform.Rotate(directionForRotaion, angleForRotaion);
		sizePs = ParticlesForControl.transform.localScale;
		if (!psLoopPlay)
		{
			ParticlesForControl.loop = false;
			ParticlesForControl.Stop();
		}

		// Stored as differences so Update can interpolate: with timeAtack 2 and localTime 1, the
		// scale is sizePs plus half of tempVector, halfway to sizeAtack.
		tempVector = sizeAtack - sizePs;

		particleCount = ParticlesForControl.emissionRate;

		ParticlesForAtackFx.gameObject.SetActive(false);

		startColor = ParticlesForControl.startColor;
		tColor = targeColor - startColor;
	}

	public void fxStopAction()
	{
		ParticlesForControl.Stop();
		ParticlesForAtackFx.Stop();
		ParticlesCircle.Stop();
		for (int i = 0; i < ParticlesLoop.Count; ++i)
		{
			ParticlesLoop[i].Stop();
		}
		EnergyLine.GetComponent<Animation>().Play();
	}

	public void fxAtack()
	{
		obeliskState = "Atack";
		ParticlesForControl.emissionRate = particlesForAtack;
		ParticlesForControl.loop = false;
		flag1 = false;
		ParticlesForControl.Play();
		localTime = 0;
		// The attack effect's particles live for the attack plus the floor-glow time, for example
		// 2 + 2 = 4 seconds.
		ParticlesForAtackFx.startLifetime = timeAtack + timeToShowFloorGlow;
		ParticlesForAtackFx.gameObject.SetActive(true);
	}

	// Update is called once per frame
	void Update () 
	{
		if (obeliskState == "hide")
		{
			obeliskState = "none";
		}

		if (obeliskState == "Atack")
		{
			// localTime is advanced before it is used, so on the last step the factor can exceed
			// 1. The block below then runs in the same frame and restores the base scale and
			// color.
			if (localTime <= timeAtack)
			{
				localTime += Time.deltaTime;
				ParticlesForControl.transform.localScale = sizePs + tempVector * localTime / timeAtack; 
				ParticlesForControl.startColor = startColor + tColor * localTime / timeAtack;
			}
			// flag1 makes this reset run once per attack, and fxAtack clears it. Emission drops to
			// a fixed 40, and the system loops and plays again only when psLoopPlay is set.
			if (localTime > timeAtack && !flag1)
			{
				flag1 = true;
				ParticlesForControl.emissionRate = 40;
				ParticlesForControl.transform.localScale = sizePs;
				ParticlesForControl.startColor = startColor;
				if (psLoopPlay)
				{
					ParticlesForControl.loop = true;
					ParticlesForControl.Play();
				}
				ParticlesForAtackFx.Stop();
				obeliskState = "none";
			}
		}
	}
}
