/*
 * Tags an effect prefab with the id that EffectsManager.PlayEffectOnObject looks it up by.
 */
using UnityEngine;

public class Effect : MonoBehaviour
{
	public int prefabId;
}
