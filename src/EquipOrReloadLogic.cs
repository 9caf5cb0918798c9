/*
 * Runs a card that equips or reloads a weapon slot on a unit. The steps are Prepare, then
 * SetSlotIndex, which hides UI and highlights and moves the camera to the unit. Update then sends
 * the equip request and locks input, and waits for confirmation, either a UseCard response or a
 * server event at preparation. Once confirmed it applies the equip or reload locally and plays a
 * sound. It unlocks input after END_DELAY seconds. It cannot be cancelled or stopped.
 */
using UnityEngine;

public class EquipOrReloadLogic : AbstractLogic
{
	public const float END_DELAY = 0.7f;

	public enum State
	{
		None,
		EquipOrReload,
		WaitingConfirm,
		EndDelay
	};

	protected int _slotIndex;
	protected bool _reload;

	private State _state;
	private bool _confirmed;
	private float _timer;

	public EquipOrReloadLogic() {}

	public override void Prepare(Unit unit, SelroVan.GameData.CardData card, int cardIndex, bool isMainLogic)
	{
		base.Prepare(unit, card, cardIndex, isMainLogic);
		// The base preparation may already end the logic, in which case the fields are left as
		// they were.
		if (IsEnd())
			return;

		_confirmed = false;
		_slotIndex = -1;
		_reload = false;
		_state = State.None;
	}

	public override void Prepare(SelroVan.Events.CardUsedEvent e, bool isMainLogic)
	{
		if (e.id != SelroVan.Events.EventId.CardUsed)
		{
			Debug.LogError("Wrong server event id for prepare : " + e.id);
			return;
		}

		Unit unit = SingletonOneScene<GameLogic>.Instance().FindUnit(e.unitId);
		SelroVan.GameData.CardData card = SelroVan.GameData.CardsDB.Get(e.cardId);
		if (unit != null && card != null)
		{
			// A server-driven use is already confirmed, so Update skips sending a request and goes
			// straight through WaitingConfirm.
			_prepareFromServerEvent = true;
			Prepare(unit, card, -1, isMainLogic);
			// A ReloadWeapon action means reload; any other action equips the card into the given
			// slot.
			SetSlotIndex(e.equipSlotIndex, e.action == SelroVan.Operations.ActionType.ReloadWeapon);
			AddUsedCard(card, false, true);
			_confirmed = true;
		}
	}


	public override void SetSlotIndex(int slotIndex, bool reaload)
	{
		// Prepare must run first, because the camera move below needs the unit.
		if (_unit == null || _card == null)
			throw new System.Exception("Logic not prepared!");

		_slotIndex = slotIndex;
		_reload = reaload;

		SingletonOneScene<GameLogic>.Instance().SetUnitControlsVisible(false, false);
		
		SingletonOneScene<GameLogic>.Instance().SetUnitsHighlightVisible(false);
		SetUnitsStatsVisible(false, false);

		MoveCameraToPosition(_unit.GetTransform().position);

		_state = State.EquipOrReload;
	}

	public override void Clear()
	{
		base.Clear();
		SingletonOneScene<GameLogic>.Instance().SetUnitsHighlightVisible(true);
		SetUnitsStatsVisible(true, false);
	}

	public override void Update()
	{
		if (IsEnd())
			return;

		// No step runs while the camera is still travelling to the unit.
		if (IsCameraMoveToPosition())
			return;

		switch (_state)
		{
			case State.EquipOrReload:
				if (!_prepareFromServerEvent)
					ServerRequest.EquipCard(_cardIndex, _card != null ? _card.id : -1, _slotIndex, _reload, _unit.GetServerUnit().id);
				SetLockInput(true);
				_state = State.WaitingConfirm;
				break;
			case State.WaitingConfirm:
				if (_confirmed)
				{
					string sound = "weapons_reload";
					if (!_reload)
					{
						_unit.Equip(_card, _slotIndex);
						sound = "weapons_equip";
					}
					else
					{
						_unit.Reload(_card, _slotIndex);
					}
					SingletonOneScene<SoundManager>.Instance().PlayFxSoundAtPosition(sound, Vector3.zero);
					_timer = 0;
					_state = State.EndDelay;
				}
				break;
			case State.EndDelay:
				_timer += Time.deltaTime;
				// With END_DELAY 0.7 and frames about 0.02 s, the logic ends about 36 frames after
				// the equip sound.
				if (_timer > END_DELAY)
				{
					SetLockInput(false);
					_isEnd = true;
				}
				break;
		}
	}
	
	public override void OnEvent(GameLogic.Events eventId, object args)
	{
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
		switch (response.code)
		{
			case SelroVan.Operations.OperationCodes.UseCard:
				_confirmed = true;
				break;
		}
	}

	public override void OnServerEvent(SelroVan.Events.AbstractEvent e)
	{
	}
}
