/*
 * Fires bullet objects one per shot, each when its delay is reached. Update steps a string state
 * machine: "delay" waits for the reloadTime entry of the current bullet, "shot" activates that
 * bullet and plays both glows, and "none" ends the sequence after the last bullet. OnEnable
 * rewinds it, so each enable replays the volley.
 */
using System.Collections.Generic;
using UnityEngine;

public class fxNecronDestroyerAttackRanged : MonoBehaviour,IFXUseTargetDirection
{
    [SerializeField]
    List<GameObject> bulletsObject;
    [SerializeField]
    List<float> reloadTime;
    [SerializeField]
    ParticleSystem GlowOnShot;
    [SerializeField] GameObject WeaponGlowObject;
    [SerializeField]
    Transform Target;

    string stateFx;
    float fxTime;
    int curentBullet;

    private void Start()
    {
        stateFx = "delay";
        fxTime = 0;
    }
    private void OnEnable()
    {
        stateFx = "delay";
        fxTime = 0;
        curentBullet = 0;
    }
    // Update is called once per frame
    void Update()
    {
        // fxTime is not reset between shots, so the delays count from enable; delays of 0.2 and
        // 0.5 fire the bullets at 0.2 s and 0.5 s.
        fxTime += Time.deltaTime;
        switch (stateFx)
        {
            case "delay":
                if (fxTime >= reloadTime[curentBullet])
                {
                    stateFx = "shot";
                }
                break;
            case "shot":
                bulletsObject[curentBullet].SetActive(true);
                GlowOnShot.Play();
                
                WeaponGlowObject.GetComponent<Animation>().Play("fxDestroyerWeaponGlassGlow");
                curentBullet++;
                if (curentBullet > bulletsObject.Count - 1)
                {
                    stateFx = "none";
                }
                else
                {
                    stateFx = "delay";
                }
                break;
        }

    }

    #region IFXUseTargetDirection implementation

    public void SetTargetDirection(Vector3 targetDirection)
    {
        if (Target != null)
        {
            // Only the distance is used; the target sits that far along the local Z axis.
            Target.localPosition = new Vector3(0, 0, targetDirection.magnitude);
        }
    }

    #endregion
}
