/*
 * Checks whether the current unit has used no cards yet and holds a usable weapon card whose
 * effort is below the lowest effort among movable, aggroed enemies on other teams. It then picks a
 * card and target through CanAttackSomeone. When both are found, OnPrepare writes that card's hand
 * index into each ChooseCardTutorial of this tutorial's sequence, and NeedEndTutorial reports done
 * immediately.
 */
using System.Collections.Generic;
using UnityEngine;
using SelroVan;
using SelroVan.GameData;

public class EffortTutorial : AbstractTutorial
{
	/// <summary>
	/// Re-armed whenever the base start check fails, so CanAttackAndSkipTurn evaluates only once
	/// per stretch of passing base checks.
	/// </summary>
	private bool _needRecheckStartTutorialCondition = true;

	private ServerUnit _unitForAttack;
	private CardData _cardForAttack;

	protected override bool NeedStartTutorial()
	{
		if (!base.NeedStartTutorial())
		{
			_needRecheckStartTutorialCondition = true;
			return false;
		}

		return CanAttackAndSkipTurn();
	}

	protected override void OnPrepare()
	{
		TutorialManager.TutorialSequence sequence = _owner.GetTutorialSequence(this);
		if (sequence == null)
		{
			// Without a sequence there are no follow-up tutorials to configure, so this one ends.
			End();
			return;
		}

		foreach (AbstractTutorial tutorial in sequence.tutorials)
		{
			if (tutorial.GetType() == typeof(ChooseCardTutorial))
			{
				Unit currentUnit = SingletonOneScene<GameLogic>.Instance().GetCurrentUnit();
				ChooseCardTutorial chooseCardTutorial = (ChooseCardTutorial) tutorial;
				chooseCardTutorial.cardIndex = currentUnit.GetHand().IndexOf(_cardForAttack);
			}
		}
	}

	protected override void OnProcess()
	{
	}

	protected override bool NeedEndTutorial()
	{
		return true;
	}

	protected override void OnEnd()
	{
	}

	private bool CanAttackAndSkipTurn()
	{
		if (!_needRecheckStartTutorialCondition)
		{
			return false;
		}

		_needRecheckStartTutorialCondition = false;

		Unit unit = SingletonOneScene<GameLogic>.Instance().GetCurrentUnit();

		if (unit == null)
		{
			return false;
		}
		
		ServerUnit serverUnit = unit.GetServerUnit();
		if (serverUnit.HasUsedCards())
		{
			return false;
		}

		LevelData levelData = serverUnit.GetLevelData();
		ServerUnit enemyWithMinEffort = null;
		
		// find enemy with min effort

		foreach (ServerUnit genericUnit in levelData.units)
		{
			if (genericUnit.team == serverUnit.team || !genericUnit.IsMovable() || !levelData.IsUnitAggred(genericUnit))
			{
				continue;
			}
			// Example: enemies with effort 5, 3 and 4 leave the one with 3. On a tie the first one
			// found is kept, since the comparison is strict.
			if (enemyWithMinEffort == null || genericUnit.GetEffort() < enemyWithMinEffort.GetEffort())
			{
				enemyWithMinEffort = genericUnit;
			}
		}

		if (enemyWithMinEffort == null)
		{
			return false;
		}

		int minEffort = enemyWithMinEffort.GetEffort();

		// find all usable weapon cards in a hand with less effort than the min enemy effort

		List<CardData> cardsMaybeForAttack = new List<CardData>();
		foreach (CardData card in serverUnit.GetHand())
		{
			// Only cards strictly below the minimum pass; with minEffort 3, a card of effort 3 is
			// excluded.
			if (card.IsWeapon() && card.IsUse() && card.effort < minEffort && !cardsMaybeForAttack.Contains(card))
			{
				cardsMaybeForAttack.Add(card);
			}
		}

		if (cardsMaybeForAttack.Count == 0)
		{
			return false;
		}

		// choose card and unit to attack

		CardData cardForAttack;
		ServerUnit unitForAttack;
		CanAttackSomeone(cardsMaybeForAttack, true, out cardForAttack, out unitForAttack);
		
		_unitForAttack = unitForAttack;
		_cardForAttack = cardForAttack;

		return _unitForAttack != null && _cardForAttack != null;
	}
}
