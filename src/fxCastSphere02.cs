/*
 * On each enable, shows or hides every LineRenderer object below it at random, including inactive
 * ones, keeping each with probability ligningRandom.
 */
using UnityEngine;

public class fxCastSphere02 : MonoBehaviour {

  [SerializeField]
  float ligningRandom = 0.6f;

  void OnEnable()
  {
      LineRenderer[] re = GetComponentsInChildren<LineRenderer>(true);
      if (re == null)
          return;
      for (int i = 0; i < re.Length; i++)
      {
          if (re[i] == null || re[i].gameObject == null)
              continue;
          // With the default 0.6, each line has roughly a 60% chance to be shown on this enable.
          bool active = ligningRandom > Random.Range(0.0f, 1.0f) ? true : false;   
          re[i].gameObject.SetActive(active);
      }
  }
}
