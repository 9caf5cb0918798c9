/*
 * Speeds up the units the AI moves while a saved player preference asks for it. Each Update
 * rereads that preference only on the first call or after SetDirty, then gives every enemy or
 * AI-controlled unit's animation a move speed of at least hastedMoveSpeed. The speed a unit had
 * before is kept in a dictionary keyed by its animation, so it can be put back once haste is off
 * or the unit no longer qualifies. A changed preference is only seen after SetDirty is called.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIHasteManager : SingletonOneScene<AIHasteManager>
{
	private const string HASTE_AI_KEY = "haste_ai";

	public class HastedAIDefaults
	{
		public float moveSpeed;
	}

	public float hastedMoveSpeed = 12f;

	private HastedAIDefaults _defaults;
	private bool _isHasteOn;
	private bool _isDirty = true;
	private readonly Dictionary<UnitAnimation, float> _normalSpeeds = new Dictionary<UnitAnimation, float>();

	public HastedAIDefaults GetHastedAIDefaults()
	{
		UpdateSetting();
		return _defaults;
	}

	public void SetDirty()
	{
		_isDirty = true;
	}

	private void UpdateSetting()
	{
		if (!_isDirty && _defaults != null)
		{
			return;
		}
		_isDirty = false;
		_isHasteOn = PlayerPrefs.GetInt(HASTE_AI_KEY, 0) == 1;
		_defaults = new HastedAIDefaults();
		_defaults.moveSpeed = hastedMoveSpeed;
	}

	private void Update()
	{
		UpdateSetting();
		if (!SingletonOneScene<GameLogic>.IsExists() || SingletonOneScene<GameLogic>.Instance().GetUnits() == null)
		{
			return;
		}

		foreach (Unit unit in SingletonOneScene<GameLogic>.Instance().GetUnits())
		{
			UnitAnimation animation = unit != null ? unit.GetAnimation() : null;
			if (animation == null)
			{
				continue;
			}

			bool hasted = _isHasteOn && (unit.IsEnemy() || unit.IsControllerByAi());
			float normalSpeed;
			// Having an entry in the dictionary is what marks an animation as hasted; the stored
			// value is the speed to restore.
			bool isHasted = _normalSpeeds.TryGetValue(animation, out normalSpeed);
			if (hasted && !isHasted)
			{
				_normalSpeeds[animation] = animation.moveSpeed;
				// Max never slows a unit down: a speed of 15 stays 15, while 8 becomes 12 with the
				// default hastedMoveSpeed.
				animation.moveSpeed = Mathf.Max(animation.moveSpeed, _defaults.moveSpeed);
			}
			else if (!hasted && isHasted)
			{
				animation.moveSpeed = normalSpeed;
				_normalSpeeds.Remove(animation);
			}
		}
	}
}
