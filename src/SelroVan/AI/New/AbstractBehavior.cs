/*
 * Shared decision making for AI behaviours. Decide stores the unit and level in fields, clears the
 * danger set and asks the subclass for candidate decisions, then keeps the one with the highest
 * positive weight that carries a request. The protected helpers each build candidates of one kind,
 * such as attacks from the current cell, a move that sets up an attack, running toward an enemy or
 * a power-up, defence, effort, area effects, equipping, reloading, discarding and special cards,
 * weighting them with the constants below scaled by the caller's coefficients. Card indexes below
 * HAND_SIZE point into the hand, and HAND_SIZE plus a slot points at an equipped card.
 */
using System;
using System.Collections.Generic;
using SelroVan.Areas;
using SelroVan.GameData;
using SelroVan.GameOperations;
using SelroVan.PathFind;

namespace SelroVan.AI.New
{
    public abstract class AbstractBehavior
    {
        protected const float MAIN_HERO_PVP_WEIGHT_INCREASE_COEFF = 1.5f;

        // a sure kill weighs this much; a hit that doesn't kill at most DAMAGE_WEIGHT
        private const float KILL_WEIGHT = 100f;
        private const float DAMAGE_WEIGHT = 50f;
        private const float MAIN_HERO_WEIGHT = 20f;
        private const float WOUNDED_TARGET_WEIGHT = 20f;
        /// <summary>
        /// Range passed to GameUtils.Random for the chance term in GetAttackWeight, which
        /// randomCoeff then scales.
        /// </summary>
        private const float RANDOM_WEIGHT = 100f;
        /// <summary>
        /// An attack reachable after moving is worth 80% of the same attack made from where the
        /// unit stands.
        /// </summary>
        private const float MOVE_TO_ATTACK_COEFF = 0.8f;
        /// <summary>
        /// Subtracted after the 0.8 scaling when the move ends on a cell in an enemy's overwatch
        /// area.
        /// </summary>
        private const float DANGEROUS_CELL_PENALTY = 20f;
        private const float DEFENCE_WEIGHT = 30f;
        private const float EFFORT_WEIGHT = 30f;
        private const float POWER_UP_WEIGHT = 20f;
        private const float EQUIP_WEIGHT = 30f;
        private const float RELOAD_EMPTY_WEIGHT = 35f;
        private const float RELOAD_WEIGHT = 10f;
        private const float RUN_TO_ENEMY_WEIGHT = 10f;
        private const float DISCARD_WEIGHT = 5f;
        private const float SPECIAL_CARD_WEIGHT = 100f;
        /// <summary>
        /// Defence cards are only considered while some enemy is within this many cells.
        /// </summary>
        private const int DANGER_DISTANCE = 8;

        /// <summary>
        /// The four facings tried at each move target when searching for an attack position.
        /// </summary>
        private static readonly ServerUnit.Direction[] Directions =
        {
            ServerUnit.Direction.Up,
            ServerUnit.Direction.Down,
            ServerUnit.Direction.Right,
            ServerUnit.Direction.Left
        };

        /// <summary>
        /// Set by Decide and briefly swapped by GetCurrentAttackRage; every helper reads the acting
        /// unit and level from these fields.
        /// </summary>
        protected ServerUnit _unit;
        protected LevelData _level;

        /// <summary>
        /// Cells covered by loaded enemy overwatch weapons; Decide clears the set, so it stays
        /// empty and no danger check has any effect unless a subclass calls BuildDangerousAreas
        /// inside CalculateDecisions.
        /// </summary>
        private readonly HashSet<CellData> _dangerousCells = new HashSet<CellData>();

        public Decision Decide(ServerUnit unit, LevelData level)
        {
            _unit = unit;
            _level = level;
            _dangerousCells.Clear();

            Decision best = null;
            foreach (Decision decision in CalculateDecisions())
            {
                // Skips null entries, entries without a request and weights of zero or below; only
                // a strictly greater weight replaces the best, so ties keep the earlier decision,
                // and null comes back when nothing qualifies.
                if (decision != null && decision.request != null && decision.weight > 0f &&
                    (best == null || decision.weight > best.weight))
                {
                    best = decision;
                }
            }
            return best;
        }

        protected abstract List<Decision> CalculateDecisions();

        protected bool IsHuman()
        {
            return _level.IsHuman(_unit.team);
        }

        protected bool CanSkipTurn()
        {
            if (_unit.HasUsedCards())
            {
                return false;
            }
            // A unit that has already used a card cannot skip; otherwise skipping is allowed while
            // the group is not aggred or no enemy is left.
            return !_level.IsUnitAggred(_unit) || GetEnemies().Count == 0;
        }

        #region Attacks

        // Attacks from where the unit stands. killCoeff weighs the hit itself (a kill is the best),
        // mainHeroCoeff prefers the main hero, randomCoeff adds chance, woundedCoeff prefers wounded targets.
        protected List<Decision> AttackSomeone(float killCoeff, float mainHeroCoeff, float randomCoeff, float woundedCoeff)
        {
            List<Decision> result = new List<Decision>();
            List<ServerUnit> enemies = GetEnemies();
            if (enemies.Count == 0)
            {
                return result;
            }

            // Each attack card, from the hand or a loaded active equipment slot, is paired with
            // every enemy it reaches, so one card can yield several decisions.
            foreach (KeyValuePair<int, CardData> attack in GetAttackCards())
            {
                CardData card = attack.Value;
                // The area is built from the unit's current cell and facing, so only targets
                // reachable without moving count here.
                Area area = BuildArea(card, _unit.GetCell(), _unit.direction);
                if (area == null)
                {
                    continue;
                }
                foreach (ServerUnit enemy in enemies)
                {
                    // The first cell the enemy occupies that lies in the area, is a valid target
                    // for the card and, where the card needs it, has a clear shot.
                    CellData targetCell = FindTargetCell(area, card, _unit.GetCell(), enemy);
                    if (targetCell == null)
                    {
                        continue;
                    }
                    float weight = GetAttackWeight(card, enemy, killCoeff, mainHeroCoeff, randomCoeff, woundedCoeff);
                    if (weight <= 0f)
                    {
                        continue;
                    }
                    UseCardRequest request = CreateUseRequest(attack.Key, card, targetCell);
                    if (_unit.CanUseRage())
                    {
                        // Units able to use rage attach a QTE percent that is a random multiple of
                        // 25 drawn from RandomRange(1, 4).
                        request.qtePercent = GameUtils.RandomRange(1, 4) * 25;
                    }
                    result.Add(new Decision(weight, request));
                }
            }
            return result;
        }

        protected List<Decision> RunSomewhereToAttack(float killCoeff, float mainHeroCoeff, float randomCoeff, float woundedCoeff)
        {
            List<Decision> result = new List<Decision>();
            List<ServerUnit> enemies = GetEnemies();
            Dictionary<int, CardData> moveCards = GetCardsForMoveDictionary();
            CardData moveCard = ChooseBestCardForMove(moveCards);
            if (enemies.Count == 0 || moveCard == null)
            {
                return result;
            }
            // Only the best move card is used; its hand index is looked up so it can be removed
            // from the attack pool.
            int moveCardIndex = GetBestMoveCardIndex(moveCard, moveCards);

            Dictionary<int, CardData> attacks = GetAttackCards();
            // The move spends this card, so it cannot also count as the follow-up attack; with no
            // other attack card left there is nothing to set up.
            attacks.Remove(moveCardIndex);
            if (attacks.Count == 0)
            {
                return result;
            }

            float bestWeight = 0f;
            CellData bestCell = null;
            ServerUnit.Direction bestDirection = _unit.direction;
            // Tries every reachable cell with every facing and keeps the best weight any remaining
            // attack card would have there against any enemy.
            foreach (CellData cell in GetMoveTargets(moveCard))
            {
                foreach (ServerUnit.Direction direction in Directions)
                {
                    float weight = 0f;
                    foreach (CardData card in attacks.Values)
                    {
                        Area area = BuildArea(card, cell, direction);
                        if (area == null)
                        {
                            continue;
                        }
                        foreach (ServerUnit enemy in enemies)
                        {
                            if (FindTargetCell(area, card, cell, enemy) != null)
                            {
                                weight = Math.Max(weight,
                                    GetAttackWeight(card, enemy, killCoeff, mainHeroCoeff, randomCoeff, woundedCoeff));
                            }
                        }
                    }
                    // Example: a kill worth 100 becomes 80 here, 60 on a dangerous cell, then 30
                    // when the unit has fewer than two actions left.
                    weight *= MOVE_TO_ATTACK_COEFF;
                    if (_dangerousCells.Contains(cell))
                    {
                        weight -= DANGEROUS_CELL_PENALTY;
                    }
                    if (_unit.GetActionsCount() < 2)
                    {
                        // the attack will wait for the next turn
                        weight *= 0.5f;
                    }
                    // Only strictly positive results count, so a spot with no target, or one the
                    // penalty pushes to zero or below, is never picked.
                    if (weight > bestWeight)
                    {
                        bestWeight = weight;
                        bestCell = cell;
                        bestDirection = direction;
                    }
                }
            }

            if (bestCell != null)
            {
                // Only the move is requested; the facing found here turns the unit toward the
                // attack it set up.
                result.Add(CreateMoveToDecision(bestWeight, moveCardIndex, bestCell, bestDirection, moveCard));
            }
            return result;
        }

        /// <summary>
        /// Measures the given unit's longest attack and move ranges; a null unit gives zeros for
        /// both.
        /// </summary>
        protected void GetCurrentAttackRage(ServerUnit unit, out int maxAttackRange, out int maxMoveRange)
        {
            maxAttackRange = 0;
            maxMoveRange = 0;
            if (unit == null)
            {
                return;
            }
            // Swaps _unit so the card helpers read this unit's hand and equipment, then restores
            // it, since later helpers in the same Decide read _unit.
            ServerUnit saved = _unit;
            _unit = unit;
            foreach (CardData card in GetAttackCards().Values)
            {
                // Attack range is the largest MaxRange among attack cards; move range the largest
                // move points or jump range among move cards.
                maxAttackRange = Math.Max(maxAttackRange, card.MaxRange());
            }
            foreach (CardData card in GetCardsForMoveDictionary().Values)
            {
                maxMoveRange = Math.Max(maxMoveRange, card.GetMovePointsOrJumpRange(unit));
            }
            _unit = saved;
        }

        /// <summary>
        /// Moves toward the enemy with the cheapest path, stopping no nearer than the attack range.
        /// </summary>
        protected List<Decision> RunToEnemy(int maxAttackRange, int maxMoveRange)
        {
            List<Decision> result = new List<Decision>();
            Dictionary<int, CardData> moveCards = GetCardsForMoveDictionary();
            CardData moveCard = ChooseBestCardForMove(moveCards);
            if (moveCard == null || maxMoveRange <= 0)
            {
                return result;
            }

            CellData start = _unit.GetCell();
            CellPath nearestPath = null;
            ServerUnit nearestEnemy = null;
            foreach (ServerUnit enemy in GetEnemies())
            {
                // Searches a path from the unit to each enemy's cell; the lowest total cost picks
                // the enemy, and enemies with no path are skipped.
                CellPath path = PathFinder.FindPath(_level, _unit, start, enemy.GetCell(), false, -1, true);
                if (path != null && (nearestPath == null || path.TotalCost < nearestPath.TotalCost))
                {
                    nearestPath = path;
                    nearestEnemy = enemy;
                }
            }
            if (nearestPath == null)
            {
                return result;
            }

            CellData enemyCell = nearestEnemy.GetCell();
            // Costs spread outward from the enemy's cell with no unit passed, giving each
            // candidate cell's distance to that enemy.
            Dictionary<CellData, int> toEnemy = PathFinder.GetReachableCells(_level, null, enemyCell, -1, true);
            int currentDistance = nearestPath.TotalCost;
            // Cells nearer than this are skipped so the unit stops at attack range, and at least 1
            // keeps it off the enemy's own cell; with range 4 and the enemy 10 away, a reachable
            // cell at distance 4 wins, else the nearest one above it.
            int stopDistance = Math.Max(1, maxAttackRange);
            CellData goal = null;
            int goalDistance = currentDistance;
            foreach (CellData cell in GetMoveTargets(moveCard))
            {
                int distance;
                if (!toEnemy.TryGetValue(cell, out distance) || distance < stopDistance)
                {
                    continue;
                }
                // A cell wins if it is nearer than the current best, or equally near while the
                // current goal lies in overwatch and this cell does not; cells no nearer than the
                // unit's own spot are never taken.
                if (distance < goalDistance || distance == goalDistance && goal != null &&
                    _dangerousCells.Contains(goal) && !_dangerousCells.Contains(cell))
                {
                    goal = cell;
                    goalDistance = distance;
                }
            }
            if (goal == null)
            {
                return result;
            }

            // Fixed low weight, facing from the goal toward the enemy's cell.
            result.Add(CreateMoveToDecision(RUN_TO_ENEMY_WEIGHT, GetBestMoveCardIndex(moveCard, moveCards), goal,
                GameUtils.GetDirection(goal, enemyCell), moveCard));
            return result;
        }

        #endregion

        #region Other cards

        /// <summary>
        /// Returns a decision to play the first usable effort card in hand that can target the
        /// unit's own cell, or null.
        /// </summary>
        protected Decision CanSkipTurnByUseEffortCard(float coeff)
        {
            List<CardData> hand = _unit.GetHand();
            for (int k = 0; k < hand.Count; k++)
            {
                CardData card = hand[k];
                if (card.actionType == CardData.ActionType.Effort && card.IsUse() && CanTarget(card, _unit.GetCell()))
                {
                    return new Decision(coeff * EFFORT_WEIGHT, CreateUseRequest(k, card, _unit.GetCell()));
                }
            }
            return null;
        }

        protected Decision UseDefence(float coeff)
        {
            // No defence is played when defence points are already at the maximum or no enemy is
            // within DANGER_DISTANCE.
            if (_unit.defencePoints >= ServerUnit.MAX_DEFENCE_POINTS || !IsEnemyNear(DANGER_DISTANCE))
            {
                return null;
            }
            List<CardData> hand = _unit.GetHand();
            for (int k = 0; k < hand.Count; k++)
            {
                CardData card = hand[k];
                if (!IsDefenceCard(card) || !card.IsUse() || !CanTarget(card, _unit.GetCell()))
                {
                    continue;
                }
                // Wounded units value defence more: at 40% health the weight is 30 + 20 × 0.6 = 42
                // before coeff.
                float weight = DEFENCE_WEIGHT + WOUNDED_TARGET_WEIGHT * (1f - _unit.healthPercent / 100f);
                // Only the first suitable defence card in hand is used.
                return new Decision(coeff * weight, CreateUseRequest(k, card, _unit.GetCell()));
            }
            return null;
        }

        protected List<Decision> UseAoeBuffsDebuffs(float weight)
        {
            List<Decision> result = new List<Decision>();
            List<CardData> hand = _unit.GetHand();
            for (int k = 0; k < hand.Count; k++)
            {
                CardData card = hand[k];
                // Leaves out damage, defence, jump, effort, spawn and no-action cards, so only
                // other effect cards remain.
                if (!card.IsUse() || card.HasDamage() || IsDefenceCard(card) || card.IsJump() ||
                    card.actionType == CardData.ActionType.None || card.actionType == CardData.ActionType.Effort ||
                    card.actionType == CardData.ActionType.SpawnUnit)
                {
                    continue;
                }
                Area area = BuildArea(card, _unit.GetCell(), _unit.direction);
                if (area == null)
                {
                    continue;
                }

                int reached = 0;
                CellData target = null;
                area.PrepareForIterate();
                int i, j;
                // Counts good targets in the area and aims at the first one; a card that does not
                // affect all targets stops after that one.
                while (area.GetNextCell(out i, out j))
                {
                    CellData cell = _level.map.GetCellData(i, j);
                    if (cell == null || cell.occupant == null || !IsGoodTarget(card, cell.occupant))
                    {
                        continue;
                    }
                    reached++;
                    if (target == null)
                    {
                        target = cell;
                    }
                    if (!card.AffectAllTargets())
                    {
                        break;
                    }
                }
                if (target != null)
                {
                    // Weight grows with the number of targets and caps at three: one target gives
                    // weight / 3, three or more the full weight.
                    result.Add(new Decision(weight * Math.Min(1f, reached / 3f), CreateUseRequest(k, card, target)));
                }
            }
            return result;
        }

        protected List<Decision> RunToPowerUp(float coeff, bool checkDanger)
        {
            List<Decision> result = new List<Decision>();
            Dictionary<int, CardData> moveCards = GetCardsForMoveDictionary();
            CardData moveCard = ChooseBestCardForMove(moveCards);
            if (moveCard == null)
            {
                return result;
            }

            CellData best = null;
            int bestDistance = int.MaxValue;
            foreach (ServerUnit powerUp in _level.units)
            {
                CellData cell = powerUp.GetCell();
                // Skips units that are not power-ups, dead ones, unplaced ones and, when
                // checkDanger is set, those on overwatch cells.
                if (!powerUp.IsPowerUp() || powerUp.IsDead() || cell == null || checkDanger && _dangerousCells.Contains(cell))
                {
                    continue;
                }
                // Picks the power-up nearest by AIUtils.Distance among those the best move card
                // can reach in this move.
                int distance = AIUtils.Distance(_unit.GetCell(), cell);
                if (distance < bestDistance && CanMoveTo(moveCard, cell))
                {
                    best = cell;
                    bestDistance = distance;
                }
            }
            if (best != null)
            {
                // The move keeps the unit's current facing.
                result.Add(CreateMoveToDecision(coeff * POWER_UP_WEIGHT, GetBestMoveCardIndex(moveCard, moveCards), best,
                    _unit.direction, moveCard));
            }
            return result;
        }

        protected Decision EquipSomething(float coeff)
        {
            Decision best = null;
            List<CardData> hand = _unit.GetHand();
            ServerUnit.EquipmentSlot[] equipment = _unit.GetEquipment();
            for (int k = 0; k < hand.Count; k++)
            {
                CardData card = hand[k];
                if (!card.IsEquip())
                {
                    continue;
                }
                // Tries each equip card in hand against every slot it can go into, with or without
                // replacing, keeping the highest weight.
                for (int slot = 0; slot < equipment.Length; slot++)
                {
                    if (!_unit.CanEquipWithReplace(card, slot))
                    {
                        continue;
                    }
                    float weight;
                    if (card.IsEquipOnWeapon())
                    {
                        // A weapon improvement is only worth equipping on a slot that lacks one.
                        weight = equipment[slot].HasWeaponImprovement() ? 0f : EQUIP_WEIGHT;
                    }
                    else if (!equipment[slot].HasCard())
                    {
                        // An empty slot gets full weight if the card fits without replacing
                        // anything.
                        weight = _unit.CanEquip(card, slot) ? EQUIP_WEIGHT : 0f;
                    }
                    else
                    {
                        // Replacing an occupied slot earns half weight, and only when the new card
                        // deals more damage or the old one is out of ammo while the new one holds
                        // some.
                        weight = AIUtils.GetCardDamage(card) > AIUtils.GetCardDamage(equipment[slot].card) ||
                                 !equipment[slot].HasAmmo() && card.ammoCapacity > 0
                            ? EQUIP_WEIGHT / 2f
                            : 0f;
                    }
                    // Compares scaled weights; only a strictly greater one replaces the best, so
                    // ties keep the earlier card and slot.
                    if (weight > 0f && (best == null || coeff * weight > best.weight))
                    {
                        best = new Decision(coeff * weight, CreateEquipRequest(UseCardRequest.ACTION_EQUIP, k, card, slot));
                    }
                }
            }
            return best;
        }

        protected Decision ReloadSomething(float coeff)
        {
            List<CardData> hand = _unit.GetHand();
            ServerUnit.EquipmentSlot[] equipment = _unit.GetEquipment();
            Decision best = null;
            for (int slot = 0; slot < equipment.Length; slot++)
            {
                // Skips empty slots and slots whose ammo already matches the card's full capacity.
                if (!equipment[slot].HasCard() || equipment[slot].ammoCapacity >= equipment[slot].card.ammoCapacity)
                {
                    continue;
                }
                for (int k = 0; k < hand.Count; k++)
                {
                    if (!_unit.CanReload(hand[k], slot))
                    {
                        continue;
                    }
                    // An empty slot is 3.5 times as urgent as a partly loaded one: 35 against 10
                    // before coeff.
                    float weight = coeff * (equipment[slot].HasAmmo() ? RELOAD_WEIGHT : RELOAD_EMPTY_WEIGHT);
                    if (best == null || weight > best.weight)
                    {
                        best = new Decision(weight, CreateEquipRequest(UseCardRequest.ACTION_RELOAD, k, hand[k], slot));
                    }
                    // Only the first hand card able to reload a slot is tried; across slots the
                    // highest weight wins.
                    break;
                }
            }
            return best;
        }

        // Drops the two least useful cards of the hand for new ones (this ends the unit's actions)
        protected Decision DiscardSomeCards(float coeff)
        {
            if (!_unit.CanDropCards())
            {
                return null;
            }
            List<CardData> hand = _unit.GetHand();
            List<int> indexes = new List<int>();
            for (int k = 0; k < hand.Count; k++)
            {
                indexes.Add(k);
            }
            // Sorts hand indexes by usefulness, lowest first, so the first two are the cards worth
            // least; damage cards rank highest.
            indexes.Sort((a, b) => GetCardUsefulness(hand[a]).CompareTo(GetCardUsefulness(hand[b])));

            DropCardsRequest request = new DropCardsRequest();
            // Exactly two cards are dropped.
            request.cardsToDrop = new[] {indexes[0], indexes[1]};
            return new Decision(coeff * DISCARD_WEIGHT, request);
        }

        protected Decision UseSpecialCard(int cardId)
        {
            List<CardData> hand = _unit.GetHand();
            for (int k = 0; k < hand.Count; k++)
            {
                // A usable copy in hand is preferred over an equipped one.
                if (hand[k].id == cardId && hand[k].IsUse())
                {
                    return CreateSpecialCardDecision(k, hand[k]);
                }
            }
            ServerUnit.EquipmentSlot[] equipment = _unit.GetEquipment();
            for (int slot = 0; slot < equipment.Length; slot++)
            {
                if (equipment[slot].HasCard() && equipment[slot].card.id == cardId && equipment[slot].HasAmmo() &&
                    equipment[slot].card.IsActiveEquip())
                {
                    // Equipped cards are addressed as HAND_SIZE + slot, the same scheme
                    // GetAttackCards uses.
                    return CreateSpecialCardDecision(ServerUnit.HAND_SIZE + slot, equipment[slot].card);
                }
            }
            return null;
        }

        private Decision CreateSpecialCardDecision(int cardIndex, CardData card)
        {
            CellData target = null;
            // A self card targets the unit's own cell if allowed; any other card takes the
            // best-scoring cell in its area; no target means no decision.
            if (card.IsUseOnSelf())
            {
                target = CanTarget(card, _unit.GetCell()) ? _unit.GetCell() : null;
            }
            else
            {
                target = FindBestTarget(card);
            }
            return target != null ? new Decision(SPECIAL_CARD_WEIGHT, CreateUseRequest(cardIndex, card, target)) : null;
        }

        #endregion

        #region Moves

        protected Dictionary<int, CardData> GetCardsForMoveDictionary()
        {
            Dictionary<int, CardData> result = new Dictionary<int, CardData>();
            List<CardData> hand = _unit.GetHand();
            for (int k = 0; k < hand.Count; k++)
            {
                if (hand[k].CanBeUsedAsMove() || hand[k].IsJump())
                {
                    // Keyed by hand index so the chosen card can be sent together with its index.
                    result[k] = hand[k];
                }
            }
            return result;
        }

        protected CardData ChooseBestCardForMove(Dictionary<int, CardData> cards)
        {
            CardData best = null;
            foreach (CardData card in cards.Values)
            {
                // The first card is kept unless a later one compares strictly better.
                if (best == null || CompareMoveCards(card, best) > 0)
                {
                    best = card;
                }
            }
            return best;
        }

        protected int GetBestMoveCardIndex(CardData card, Dictionary<int, CardData> cards)
        {
            foreach (KeyValuePair<int, CardData> pair in cards)
            {
                // Matches by reference, giving the index the same card object was stored under, or
                // -1 if it is absent.
                if (pair.Value == card)
                {
                    return pair.Key;
                }
            }
            return -1;
        }

        /// <summary>
        /// Builds a move request that takes the given hand card to the cell with the given facing.
        /// </summary>
        protected Decision CreateMoveToDecision(float weight, int cardIndex, CellData cell, ServerUnit.Direction direction,
            CardData card)
        {
            UseCardRequest request = new UseCardRequest();
            request.action = UseCardRequest.ACTION_MOVE;
            request.cardIndex = cardIndex;
            request.cardId = card.id;
            request.targetCellI = cell.i;
            request.targetCellJ = cell.j;
            request.moveDirection = (int) direction;
            request.unitId = _unit.id;
            return new Decision(weight, request);
        }

        protected void BuildDangerousAreas()
        {
            _dangerousCells.Clear();
            foreach (ServerUnit enemy in GetEnemies())
            {
                // Enemies whose overwatch is already used add no cells.
                if (enemy.IsOverwatchUsed())
                {
                    continue;
                }
                foreach (ServerUnit.EquipmentSlot slot in enemy.GetEquipment())
                {
                    // Only loaded equipped cards with a positive overwatch percent mark cells.
                    if (!slot.HasCard() || !slot.HasAmmo() || slot.card.GetOverwatchPercent() <= 0)
                    {
                        continue;
                    }
                    // The area is built from the enemy's own cell, facing and size, not the acting
                    // unit's.
                    Area area = BuildArea(slot.card, enemy.GetCell(), enemy.direction, enemy);
                    if (area == null)
                    {
                        continue;
                    }
                    area.PrepareForIterate();
                    int i, j;
                    while (area.GetNextCell(out i, out j))
                    {
                        CellData cell = _level.map.GetCellData(i, j);
                        if (cell != null)
                        {
                            _dangerousCells.Add(cell);
                        }
                    }
                }
            }
        }

        private List<CellData> GetMoveTargets(CardData moveCard)
        {
            int range = moveCard.GetMovePointsOrJumpRange(_unit);
            List<CellData> result = new List<CellData>();
            // Walking cards take the path finder's reachable cells within the move points; jump
            // cards scan the square around the unit, 5 × 5 for range 2, and keep the cells
            // CanMoveTo accepts.
            if (!moveCard.IsJump())
            {
                result.AddRange(PathFinder.GetReachableCells(_level, _unit, _unit.GetCell(), range, false).Keys);
                return result;
            }

            CellData start = _unit.GetCell();
            for (int i = start.i - range; i <= start.i + range; i++)
            {
                for (int j = start.j - range; j <= start.j + range; j++)
                {
                    CellData cell = _level.map.GetCellData(i, j);
                    if (cell != null && cell != start && CanMoveTo(moveCard, cell))
                    {
                        result.Add(cell);
                    }
                }
            }
            return result;
        }

        private bool CanMoveTo(CardData moveCard, CellData cell)
        {
            CellData start = _unit.GetCell();
            if (cell == null || cell == start || !PathFinder.CanStand(_level, _unit, cell, false))
            {
                return false;
            }
            if (moveCard.IsJump())
            {
                // A teleport only needs each cell on the line to exist; other jumps also need
                // every cell on it to be jumpable.
                Func<int, int, bool> canPass = moveCard.IsTeleport()
                    ? (Func<int, int, bool>) _level.map.IsExist
                    : _level.map.IsExistAndCanJumpOver;
                if (!BulletTracer.TraceNullAndJumpOver(start.i, start.j, cell.i, cell.j, canPass))
                {
                    return false;
                }
            }
            int range = moveCard.GetMovePointsOrJumpRange(_unit);
            // After the line check, the path cost must also fit within the card's range.
            CellPath path = PathFinder.FindPath(_level, _unit, start, cell, moveCard.IsJump(), range, false);
            return path != null && path.TotalCost <= range;
        }

        private int CompareMoveCards(CardData a, CardData b)
        {
            int rangeA = a.GetMovePointsOrJumpRange(_unit);
            int rangeB = b.GetMovePointsOrJumpRange(_unit);
            if (rangeA != rangeB)
            {
                // Longer range wins; at equal range the less useful card wins, so more valuable
                // cards stay in hand.
                return rangeA.CompareTo(rangeB);
            }
            return GetCardUsefulness(b).CompareTo(GetCardUsefulness(a));
        }

        #endregion

        #region Targets

        private List<ServerUnit> GetEnemies()
        {
            // Everyone on another team that is alive, placed on a cell, targetable and open to AI
            // interaction.
            return _level.units.FindAll(unit => unit.team != _unit.team && !unit.IsDead() && unit.GetCell() != null &&
                                                unit.IsTargetable() && unit.CanInteractWithAI());
        }

        private bool IsEnemyNear(int distance)
        {
            foreach (ServerUnit enemy in GetEnemies())
            {
                if (AIUtils.IsEnemyInRange(_unit, enemy, distance))
                {
                    return true;
                }
            }
            return false;
        }

        private Dictionary<int, CardData> GetAttackCards()
        {
            Dictionary<int, CardData> result = new Dictionary<int, CardData>();
            List<CardData> hand = _unit.GetHand();
            for (int k = 0; k < hand.Count; k++)
            {
                // Hand attack cards are keyed by their hand index.
                if (hand[k].IsUse() && hand[k].HasDamage())
                {
                    result[k] = hand[k];
                }
            }
            ServerUnit.EquipmentSlot[] equipment = _unit.GetEquipment();
            for (int slot = 0; slot < equipment.Length; slot++)
            {
                if (equipment[slot].HasCard() && equipment[slot].HasAmmo() && equipment[slot].card.IsActiveEquip() &&
                    equipment[slot].card.HasDamage())
                {
                    // Loaded active equipment with damage is keyed HAND_SIZE + slot, after the
                    // hand range.
                    result[ServerUnit.HAND_SIZE + slot] = equipment[slot].card;
                }
            }
            return result;
        }

        private float GetAttackWeight(CardData card, ServerUnit target, float killCoeff, float mainHeroCoeff,
            float randomCoeff, float woundedCoeff)
        {
            int damage = card.GetDamage();
            if (target.HasDefence())
            {
                // Defence halves damage with integer division, so 5 becomes 2 and 1 becomes 0,
                // which gives no weight.
                damage /= 2;
            }
            if (damage <= 0)
            {
                return 0f;
            }
            // Accuracy is clamped to 0 to 100 and read as a probability; never-miss targets count
            // as certain hits.
            float hitChance = target.IsNeverMissTarget() ? 1f : Math.Max(0, Math.Min(100, card.accuracy)) / 100f;

            // Example: damage 6, accuracy 80 against 12 health gives 50 × 0.8 × 0.5 = 20; against
            // 6 health it is a kill worth 100 × 0.8 = 80, both then scaled by killCoeff.
            float weight = damage >= target.health
                ? KILL_WEIGHT * hitChance
                : DAMAGE_WEIGHT * hitChance * Math.Min(1f, damage / (float) Math.Max(1, target.health));
            weight *= killCoeff;
            if (target.IsMainHero())
            {
                // The bonus terms are added after killCoeff, so they still count when killCoeff is
                // zero.
                weight += mainHeroCoeff * MAIN_HERO_WEIGHT;
            }
            // The random term lets similar targets swap places between turns.
            weight += randomCoeff * GameUtils.Random((int) RANDOM_WEIGHT);
            weight += woundedCoeff * WOUNDED_TARGET_WEIGHT * (1f - target.healthPercent / 100f);
            return weight;
        }

        private Area BuildArea(CardData card, CellData cell, ServerUnit.Direction direction, ServerUnit user = null)
        {
            if (cell == null)
            {
                return null;
            }
            Area area = AreaFactory.Create(card.areaType);
            if (area == null)
            {
                return null;
            }
            CellData[] frontCells = GetFrontCells(user ?? _unit, cell, direction);
            for (int k = 0; k < frontCells.Length; k++)
            {
                // Each front cell adds to the same area; the first passes false as the last
                // argument and later ones true, which is how a wide unit's area covers its whole
                // front.
                area.Init(frontCells[k].i, frontCells[k].j, direction, card.MinRange(), card.MaxRange(), k != 0);
            }
            return area;
        }

        private CellData[] GetFrontCells(ServerUnit unit, CellData cell, ServerUnit.Direction direction)
        {
            if (unit.size <= 1)
            {
                return new[] {cell};
            }
            int i = cell.i;
            int j = cell.j;
            int incI = 0;
            int incJ = 0;
            // For a unit of size n, walks n cells along its front edge; facing Up from (3, 4) with
            // size 2 gives (3, 5) and (4, 5), Right starts at i + n − 1 and steps j, Down and Left
            // start at the cell itself.
            switch (direction)
            {
                case ServerUnit.Direction.Up:
                    incI = 1;
                    j += unit.size - 1;
                    break;
                case ServerUnit.Direction.Down:
                    incI = 1;
                    break;
                case ServerUnit.Direction.Right:
                    incJ = 1;
                    i += unit.size - 1;
                    break;
                default:
                    incJ = 1;
                    break;
            }
            List<CellData> cells = new List<CellData>();
            for (int k = 0; k < unit.size; k++, i += incI, j += incJ)
            {
                CellData front = _level.map.GetCellData(i, j);
                if (front != null)
                {
                    cells.Add(front);
                }
            }
            // Cells off the map are dropped; if none remain the given cell is used alone.
            return cells.Count > 0 ? cells.ToArray() : new[] {cell};
        }

        private CellData FindTargetCell(Area area, CardData card, CellData from, ServerUnit target)
        {
            CellData[] cells = target.GetOccupiedCells();
            if (cells == null)
            {
                return null;
            }
            foreach (CellData cell in cells)
            {
                if (cell == null || !area.IsInside(cell.i, cell.j) || !card.IsValidTarget(_unit, cell))
                {
                    continue;
                }
                // Cards that need a clear line also require the bullet trace from the attacker's
                // cell to succeed.
                if (card.NeedCheckShootable() && !BulletTracer.Trace(from.i, from.j, cell.i, cell.j, _level.map.IsShootable))
                {
                    continue;
                }
                return cell;
            }
            return null;
        }

        private bool CanTarget(CardData card, CellData cell)
        {
            // The area uses the unit's current cell and facing, so this only checks targets
            // reachable without moving.
            Area area = BuildArea(card, _unit.GetCell(), _unit.direction);
            if (area == null || cell == null || !card.IsValidTarget(_unit, cell))
            {
                return false;
            }
            // Unit-targeted cards need an occupant in the cell.
            if (card.IsUnitTargeted() && cell.occupant == null)
            {
                return false;
            }
            return area.IsInside(cell.i, cell.j);
        }

        private CellData FindBestTarget(CardData card)
        {
            Area area = BuildArea(card, _unit.GetCell(), _unit.direction);
            if (area == null)
            {
                return null;
            }
            CellData best = null;
            float bestScore = 0f;
            area.PrepareForIterate();
            int i, j;
            while (area.GetNextCell(out i, out j))
            {
                CellData cell = _level.map.GetCellData(i, j);
                if (cell == null || !CanTarget(card, cell))
                {
                    continue;
                }
                // An empty valid cell scores 0.5, a good occupant 2, any other occupant or a
                // blocked shot 0; the first highest score wins and a score of 0 never does.
                float score = 0.5f;
                if (cell.occupant != null)
                {
                    score = IsGoodTarget(card, cell.occupant) ? 2f : 0f;
                    if (card.NeedCheckShootable() && !BulletTracer.Trace(_unit.GetCell().i, _unit.GetCell().j, cell.i,
                            cell.j, _level.map.IsShootable))
                    {
                        score = 0f;
                    }
                }
                if (score > bestScore)
                {
                    best = cell;
                    bestScore = score;
                }
            }
            return best;
        }

        private bool IsGoodTarget(CardData card, ServerUnit target)
        {
            if (target.IsDead() || !target.IsTargetable() || !card.IsValidTarget(_unit, target))
            {
                return false;
            }
            bool isEnemy = target.team != _unit.team;
            // Damage and enemy-target cards want enemies, heals want wounded allies, and anything
            // else wants allies.
            if (card.HasDamage() || card.targetType == CardData.TargetType.Enemy)
            {
                return isEnemy;
            }
            if (card.actionType == CardData.ActionType.Heal)
            {
                return !isEnemy && target.health < target.maxHealth;
            }
            return !isEnemy;
        }

        private static bool IsDefenceCard(CardData card)
        {
            switch (card.actionType)
            {
                case CardData.ActionType.Defence:
                case CardData.ActionType.AddDefenceIfLessCards:
                case CardData.ActionType.AddDefenceIfMoreCards:
                case CardData.ActionType.AddDefenceIfLessHealthPercent:
                case CardData.ActionType.AddDefenceIfMoreHealthPercent:
                    return true;
            }
            return false;
        }

        private static int GetCardUsefulness(CardData card)
        {
            // Ranks damage cards at 4 plus damage, so a 3 damage card scores 7, equipment at 3,
            // other actions at 2, moves and jumps at 1, anything else at 0.
            if (card.HasDamage())
            {
                return 4 + card.GetDamage();
            }
            if (card.IsEquip())
            {
                return 3;
            }
            if (card.actionType != CardData.ActionType.None && card.actionType != CardData.ActionType.Jump)
            {
                return 2;
            }
            return card.CanBeUsedAsMove() || card.IsJump() ? 1 : 0;
        }

        private UseCardRequest CreateUseRequest(int cardIndex, CardData card, CellData target)
        {
            UseCardRequest request = new UseCardRequest();
            request.action = UseCardRequest.ACTION_USE;
            request.cardIndex = cardIndex;
            request.cardId = card.id;
            request.targetCellI = target.i;
            request.targetCellJ = target.j;
            request.unitId = _unit.id;
            return request;
        }

        private UseCardRequest CreateEquipRequest(byte action, int cardIndex, CardData card, int slot)
        {
            UseCardRequest request = new UseCardRequest();
            request.action = action;
            request.cardIndex = cardIndex;
            request.cardId = card.id;
            request.equipSlot = slot;
            request.unitId = _unit.id;
            // The target cell is the unit's own cell.
            CellData cell = _unit.GetCell();
            request.targetCellI = cell.i;
            request.targetCellJ = cell.j;
            return request;
        }

        #endregion
    }
}
