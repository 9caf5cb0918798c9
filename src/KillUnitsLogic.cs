/*
 * Plays the death of units reported by a kill event. Preparation resolves every unit id and picks
 * one unit for the camera. Update, when main logic, moves the camera and locks input, then kills
 * each unit with the given weapon set for its damage animation. It then waits for a Death or
 * TakeDamage event and for tracked damage and death animations to end, and optionally reverts the
 * camera. OnEvent feeds that waiting. Non-main logic skips the camera and input steps.
 */
using System.Collections.Generic;

public class KillUnitsLogic : AbstractLogic
{
	public enum State
	{
		None,
		GoToUnit,
		KillUnits,
		WaitEndAllAnimations,
		RestoreCamera
	};

	public bool needRestoreCameraPosition = false;

	private State _state;
	private bool _confirmed;

	List<Unit> _units = new List<Unit>();
	List<Unit> _damagedUnits = new List<Unit>();

	int _weaponId = -1;

	public KillUnitsLogic() {}

	public override void Prepare(Unit unit, SelroVan.GameData.CardData card, int cardIndex, bool isMainLogic)
	{
		// The card-based Prepare overloads always throw; only the kill-event overload may be used.
		throw new System.Exception("You should use Prepare(KillUnitsEvent e, bool isMainLogic) method!");
	}

	public override void Prepare(SelroVan.Events.CardUsedEvent e, bool isMainLogic)
	{
		throw new System.Exception("You should use Prepare(KillUnitsEvent e, bool isMainLogic) method!");
	}

	public static bool IsEventValid(SelroVan.Events.KillUnitsEvent e)
	{
		// Null event is valid.
		if (e == null)
			return true;
		
		// Validation fails at the first unit id that has no unit in the scene.
		foreach (int unitId in e.unitIds)
		{
			Unit unit = SingletonOneScene<GameLogic>.Instance().FindUnit(unitId);
			if (unit == null)
			{
				Utils.DebugLogError("KillUnitEvent isn't valid: unit: " + unitId);
				return false;
			}
		}

		return true;
	}

	public void Prepare(SelroVan.Events.KillUnitsEvent e, bool isMainLogic)
	{
		if (e == null)
		{
			_isEnd = true;
			return;
		}

		// The base is prepared with no unit or card, and _unit is set below from the killed units.
		base.Prepare(null, null, -1, true);

		foreach (int unitId in e.unitIds)
		{
			Unit unit = SingletonOneScene<GameLogic>.Instance().FindUnit(unitId);
			if (unit != null)
			{
				_units.Add(unit);
				Utils.DebugLog("Unit killed: " + unitId + ": " + isMainLogic);
			}
			else
			{
				// A missing unit drops the connection and loads the connection scene instead of
				// running the kill.
				Utils.DebugLogError("Prepare: Trying to kill ne unit: " + unitId + ": " + e.unitIds.Length + ": " + isMainLogic);
				ServerRequest.Disconnect();
				ApplicationWrapper.LoadLevel("ConnectionScene");
				return;
			}
		}

		if (_units.Count > 0)
		{
			// The first friendly movable unit wins; failing that, the last movable unit; else the
			// first. For enemy A and enemy B, both movable, and friendly C not movable, the pick
			// is B.
			_unit = _units[0]; // Focus on first unit, because it's the only one camera can follow.
			foreach (Unit unit in _units)
			{
				if (!unit.IsEnemy() && unit.IsMovable())
				{
					_unit = unit;
					break;
				}
				else if (unit.IsMovable())
					_unit = unit;
			}
		}

		_prepareFromServerEvent = true;
		_isMainLogic = isMainLogic;
		// An event with no unit ids ends the logic right away.
		_isEnd = (_units.Count == 0);
		_confirmed = false;
		_state = State.GoToUnit;
	}

	public void SetDamageWeaponId(int weaponId)
	{
		_weaponId = weaponId;
	}

	public override void Clear()
	{
		base.Clear();
		SingletonOneScene<GameLogic>.Instance().SetUnitsHighlightVisible(true);
		if (IsMainLogic())
		{
			SetUnitsStatsVisible(true, false);
		}
	}

	public override void Update()
	{
		if (IsEnd())
			return;

		if (IsMainLogic() && IsCameraMoveToPosition())
			return;

		switch (_state)
		{
			case State.GoToUnit:
				if (IsMainLogic())
				{
					MoveCameraToPosition(_unit.gameObject.transform.position);
					SingletonOneScene<GameLogic>.Instance().SetUnitControlsVisible(false, false);
					SetUnitsStatsVisible(false, false);
					SetLockInput(true);
				}
				SingletonOneScene<GameLogic>.Instance().SetUnitsHighlightVisible(false);
				_state = State.KillUnits;
				break;
			case State.KillUnits:
				Weapon weapon = SingletonOneScene<WeaponManager>.Instance().GetWeaponById(_weaponId);
				foreach (Unit unit in _units)
				{
					SelroVan.ServerUnit serverUnit = unit.GetServerUnit();
					Unit gameUnit = SingletonOneScene<GameLogic>.Instance().FindUnit(serverUnit.id);
					if (gameUnit != null && gameUnit.GetAnimation() != null)
					{
						gameUnit.GetAnimation().SetDamageWeapon(weapon);
					}

					// Kill runs for every listed unit, whether or not its scene object and
					// animation were found.
					serverUnit.Kill(serverUnit);

					if (gameUnit != null && gameUnit.GetHealth() != null)
					{
						gameUnit.GetHealth().ClearDamageQueue();
					}

					// Main heroes keep their cell; other killed units are taken off the board.
					if (!serverUnit.IsMainHero())
					{
						serverUnit.SetCell(null);
					}
				}
				_state = State.WaitEndAllAnimations;
				break;
			case State.WaitEndAllAnimations:
				// Remove from queue all units that ends animation.
				for (int i = 0; i < _damagedUnits.Count; i++)
				{
					Unit unit = _damagedUnits[i];
					UnitAnimation animation = unit.GetAnimation();
					if (animation == null || (!animation.IsTakeDamage() && !animation.IsDeath()))
					{
						_damagedUnits.RemoveAt(i);
						i--;
					}
				}
				// In non-main logic no damaged units are tracked, so only the confirmation from
				// OnEvent is awaited.
				if (_confirmed && _damagedUnits.Count == 0)
				{
					if (IsMainLogic() && needRestoreCameraPosition)
						RevertCameraToStartPosition();
					_state = State.RestoreCamera;
				}
				break;
			case State.RestoreCamera:
				// The end waits for any camera movement, including the revert above, to stop
				// before input is unlocked.
				if (_cameraMovement != null && !_cameraMovement.IsMove())
				{
					SetLockInput(false);
					_isEnd = true;
				}
				break;
		}
	}

	public override void OnEvent(GameLogic.Events eventId, object args)
	{
		switch (eventId)
		{
			case GameLogic.Events.Death:
				_confirmed = true;
				break;
			case GameLogic.Events.TakeDamage:
				Unit damagedUnit = (Unit) args;
				_confirmed = true;
				// Each damaged unit is tracked only once, and only for main logic.
				if (_isMainLogic && damagedUnit != null && !_damagedUnits.Contains(damagedUnit))
					_damagedUnits.Add(damagedUnit);
				break;
		}
	}
	
	public override bool CanBeCanceled()
	{
		return false;
	}
	
	public override bool CanBeStopped()
	{
		return false;
	}

	public override void OnServerResponse(SelroVan.Operations.AbstractResponse response)
	{
	}

	public override void OnServerEvent(SelroVan.Events.AbstractEvent e)
	{
	}
}
