/*
 * Scene-wide lookup and spawner for combat visual effects, all instantiated through
 * SpawnObjectManager. Start pre-creates pools for the default, action, listed, rage,
 * QTE-preparation and main-target effects, and CreatePoolForUnit adds pools for one unit type's
 * hit effects on demand. The Get methods resolve which prefab to use from inspector tables with
 * fallbacks, and the Play methods spawn a prefab at an object's position and rotation, parenting
 * most of them to it. The single preparing-QTE instance is remembered so that
 * StopPrepareQteEffectOnObject can deactivate it.
 */
using UnityEngine;
using SelroVan.GameData;
using System;

public class EffectsManager : SingletonOneScene<EffectsManager>
{
	[Serializable]
	public class HitEffect
	{
		public Weapon.Type weaponType;
		public GameObject effect;
	}
	
	public enum UnitType 
	{
		None = -1,
		SpaceMarine,
		XRaySkull,
		Necron,		
		Machine,
	}	
	
	[Serializable]
	public class UnitHitEffect
	{
		public UnitType type;
		public GameObject defaultEffect;
		public HitEffect[] effects;
	}
	
	/// <summary>
	/// Hit effects per unit type, keyed by weapon type; Array.Find takes the first matching entry,
	/// so any later duplicates are ignored.
	/// </summary>
	public UnitHitEffect[] onHitEffects;
	
	public GameObject defaultOnHitEffect;
	
	public HitEffect[] xRayAdditionalEffects;	
	public GameObject defaultXRayAdditionalEffect;
	
	[Serializable]
	public class ActionEffect
	{
		public CardData.ActionType action;
		public Effect effect;
	}
	
	public ActionEffect[] defaultActionEffects;
	
	public Effect[] effects;
	
	public GameObject rageEffect;
	public GameObject preparingQteEffect;
	public GameObject mainTargetEffect;
	
	private GameObject _preparingQteEffectInstance;
	
	
	
	void Start()
	{        
		if (SpawnObjectManager.Instance() != null)
		{
			// Pool sizes are fixed here: 5 for most prefabs, and 1 for the rage and
			// QTE-preparation effects.
			SpawnObjectManager.Instance().CreateObjectsPool(defaultOnHitEffect, 5);
			
			foreach (var ace in defaultActionEffects)
			{
				SpawnObjectManager.Instance().CreateObjectsPool(ace.effect.gameObject, 5);
			}
			
			foreach (Effect effect in effects)
			{
				if(effect != null && effect.gameObject != null)
				{
					SpawnObjectManager.Instance().CreateObjectsPool(effect.gameObject, 5);
				}
			}

			SpawnObjectManager.Instance().CreateObjectsPool(rageEffect, 1);
			SpawnObjectManager.Instance().CreateObjectsPool(preparingQteEffect, 1);
			SpawnObjectManager.Instance().CreateObjectsPool(mainTargetEffect, 5);
		}
	}

	public void CreatePoolForUnit(UnitType type)
	{
		if (SpawnObjectManager.Instance() == null)
			return;
		var ue = Array.Find<UnitHitEffect>(onHitEffects, (obj) => obj.type == type);
		
		if (ue == null)
			return;
		
		foreach (var effect in ue.effects)
		{
			if (effect.effect != null)
			{
				SpawnObjectManager.Instance().CreateObjectsPool(effect.effect, 5);
			}
		}
	}
	
	/// <summary>
	/// Falls back from the weapon-specific entry to the unit's defaultEffect, and then to
	/// defaultOnHitEffect. For example, a Necron with no entry for the given weapon type returns
	/// the Necron defaultEffect, or defaultOnHitEffect if that is unset.
	/// </summary>
	public GameObject GetOnHitEffect(UnitType type, Weapon.Type weaponType)
	{
		var ue = Array.Find<UnitHitEffect>(onHitEffects, (obj) => obj.type == type);
		
		if (ue == null)
			return defaultOnHitEffect;
		
		var e = Array.Find<HitEffect>(ue.effects, (obj) => obj.weaponType == weaponType);
		
		if (e == null)
			return ue.defaultEffect ?? defaultOnHitEffect;
		
		return e.effect ?? ue.defaultEffect ?? defaultOnHitEffect;
	}
	
	/// <summary>
	/// An entry that matches but holds no effect returns null rather than the default.
	/// </summary>
	public GameObject GetXRayAdditionalEffect(Weapon.Type weaponType)
	{
		var e = Array.Find<HitEffect>(xRayAdditionalEffects, (obj) => obj.weaponType == weaponType);
		if (e == null)
			return defaultXRayAdditionalEffect;
		return e.effect;
	}
	
	public void PlayEffectOnObject(int effectPrefabId, GameObject obj)
	{
		if (obj == null)
			return;
		
		// Finds the first Effect whose prefabId matches; an unknown id only logs a warning.
		var effect = Array.Find<Effect>(effects, (Effect o) => o.prefabId == effectPrefabId);
		if (effect == null)
		{
			Debug.LogWarning("EffectsManager: Can't find effect with prefab id : " + effectPrefabId);
			return;
		}
		
		PlayEffectOnObject(effect, obj);
	}
	
	public void PlayDefaultActionEffectOnObject(CardData.ActionType actionType, GameObject obj)
	{
		if (obj == null)
			return;
		
		var action = Array.Find<ActionEffect>(defaultActionEffects, (ActionEffect o) => o.action == actionType);
		if (action == null || action.effect == null)
		{
			Debug.LogWarning("EffectsManager: Can't find effect for action with type : " + actionType);
			return;
		}
		
		PlayEffectOnObject(action.effect, obj);		
	}
	
	public void PlayRageEffectOnObject(GameObject obj)
	{
		if (obj == null)
			return;
		
		SpawnObjectManager.Instance().Spawn(rageEffect, obj.transform.position, obj.transform.rotation);
	}
	
	public void PlayPrepareQteEffectOnObject(GameObject obj)
	{
		if (obj == null)
			return;
		
		// A second call overwrites the stored instance, so only the latest one can be stopped.
		_preparingQteEffectInstance = SpawnObjectManager.Instance().Spawn(preparingQteEffect, obj.transform.position, obj.transform.rotation);        
	}
	
	public void StopPrepareQteEffectOnObject()
	{
		if (_preparingQteEffectInstance == null)
			return;
		
		_preparingQteEffectInstance.SetActive(false);
	}
	
	public GameObject CreateAndParentMainTargetEffect(GameObject obj)
	{
		if (obj == null)
			return null;
		
		var e = SpawnObjectManager.Instance().Spawn(mainTargetEffect, obj.transform.position, obj.transform.rotation);
		// Parented to obj so that it follows it, and the instance is returned to the caller.
		Utils.ParentTo(e, obj.transform);
		
		return e;
	}
		
	/// <summary>
	/// Shared by both public PlayEffectOnObject paths: it spawns the prefab at obj's pose and
	/// parents it to obj.
	/// </summary>
	private void PlayEffectOnObject(Effect effect, GameObject obj)
	{
		var g = SpawnObjectManager.Instance().Spawn(effect.gameObject, obj.transform.position, obj.transform.rotation);
		Utils.ParentTo(g, obj.transform);
	}	
}
