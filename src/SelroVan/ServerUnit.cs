/*
 * Holds the state and rules of one unit on the level's grid: health, defence, rage, effort and
 * action points, a card cycle of deck, hand and used pile, two equipment slots, statuses, buffs
 * and the block of cells it occupies. Cards move from the deck into the hand through FillHand and
 * GrabCardFromDeck, and into the used pile when played, dropped or unequipped; an empty deck pulls
 * the used pile back in, shuffled. State changes are reported to an optional UnitEventsListener
 * and, where level data is present, as game events, and most of them let the unit's buffs react
 * through CheckAndApplyBuffs. The per-turn calls are PrepareForTurn, which re-arms overwatch and
 * wakes buffs, then CardUsed for each played card or DropCards instead, then EndTurn, which ticks
 * statuses and restores the action budget. Save and LoadUnit write and read the unit in one fixed
 * field order, and LoadUnit first rebuilds the unit through the constructor.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using static SelroVan.AI.Brain;
using SelroVan.Buffs;
using SelroVan.Events;
using SelroVan.GameData;
using SelroVan.GameEvents;
using SelroVan.GameOperations;
using SelroVan.Statuses;
using SelroVan.Utils;

#endregion

namespace SelroVan
{
    /// <summary>
    /// The quest object id goes to the base constructor; Save writes that id first so LoadUnit can
    /// pass it back in.
    /// </summary>
    public class ServerUnit : QuestObjectData
    {
        /// <summary>
        /// Almost every Is/Can predicate below tests this value, so a new member has to be checked
        /// against each of them. IsBlockingCell and CanVisitTriggerZone are written as exclusion
        /// lists, so a new type blocks cells and can visit trigger zones unless it is added there.
        /// </summary>
        public enum UnitType
        {
            Unit,
            Barrel,
            Chest,
            Mine,
            Grenade,
            StaticUnit,
            Pet,
            UnitWithAI,
            SemiStatic,
            PowerUp,
            UnitOneTurn,
            Ooze,
            Turret,
            None
        }

        /// <summary>
        /// Save writes the facing as a single byte and Load casts it back, so the order of the
        /// members is part of the save format. GetFrontCells uses it to pick which edge of a
        /// multi-cell unit faces forward.
        /// </summary>
        public enum Direction
        {
            Up,
            Down,
            Right,
            Left
        }

        /// <summary>
        /// Every call site checks for a null listener first, so a unit with no listener set still
        /// works and reports nothing. Effort, defence, action point and hand callbacks receive the
        /// requested change as a delta, while OnRageChanged receives the new absolute rage.
        /// </summary>
        public interface UnitEventsListener
        {
            void OnDamageReceived(int damage, ServerUnit user, CardData card);
            void OnHealReceived(int damage, ServerUnit user, CardData card);
            void OnDeath();
            void OnActionPointsChanged(int value);
            void OnHandChanged(int value);
            void OnEffortChanged(int value);
            void AccessoryAdded(int accesoryIndex);
            void OnRageChanged(float ragePercent);
            void OnDefenceChange(int defencePonits);
            void OnRevived();
            void OnSetStats();
            void OnEquipmentDestroyed();
            void OnStatusAdd(Status status);
            void OnStatusRemove(Status status);
        }

        /// <summary>
        /// One equipment slot: the equipped card, its remaining ammo and an optional card attached
        /// to a weapon. It is a class, so changes made through GetEquipment or through the local
        /// slot variables in Equip and CardUsed act on the unit directly.
        /// </summary>
        public class EquipmentSlot
        {
            public CardData card;
            public int ammoCapacity;
            public CardData weaponImprovement;

            public bool IsBusy()
            {
                return card != null;
            }

            public bool HasAmmo()
            {
                return ammoCapacity > 0;
            }

            public bool HasCard()
            {
                return card != null;
            }

            public bool HasWeaponImprovement()
            {
                return weaponImprovement != null;
            }
        };

        /// <summary>
        /// Besides the hand capacity, this is the boundary of the combined card index used by
        /// GetCard and CardUsed: 0 to 5 address the hand and 6 and 7 address equipment slots 0 and
        /// 1.
        /// </summary>
        public const int HAND_SIZE = 6;
        /// <summary>
        /// Limits each FillHand call after the first fill; the first fill may draw up to HAND_SIZE.
        /// </summary>
        private const int MAX_CARDS_FROM_DECK = 2;
        public const int ACTIONS_PER_TURN = 2;
        public const int SPECIAL_UNITS_ACTIONS_PER_TURN = 1;
        private const int EQUIPMENT_SIZE = 2;
        /// <summary>
        /// EndTurn adds SKIP_TURN_EFFORT when the turn had no card use and no drop; DropCards adds
        /// DROP_CARDS_EFFORT instead.
        /// </summary>
        private const int SKIP_TURN_EFFORT = 4;
        private const int DROP_CARDS_EFFORT = 6;
        public const int DROP_CARDS_COUNT = 2;
        /// <summary>
        /// Negative sentinels for deckId. PLAYER_DECK_ID marks a custom deck or one that was never
        /// loaded from a list entry. DECK_FROM_LIST_ID tells the constructor to pick a deck from
        /// the unit data's level table.
        /// </summary>
        public const int PLAYER_DECK_ID = -1;
        public const int DECK_FROM_LIST_ID = -2;
        /// <summary>
        /// Rage is stored on a 0 to 100 scale, so GetRagePercent returns the raw value.
        /// </summary>
        public const float MAX_RAGE = 100f;
        public const int SPAWNER_GROUP_OFFSET = 100000;
        /// <summary>
        /// Upper bound enforced by IncreaseDefence, DecreaseDefence and SetStats.
        /// </summary>
        public const int MAX_DEFENCE_POINTS = 3;

        /// <summary>
        /// Keeps 100 unless the constructor picks a deck from the level table, which also supplies
        /// the matching difficulty.
        /// </summary>
        public readonly int aiDifficulty = 100;
        private readonly UnitType _type;

        /// <summary>
        /// Effort is floored at zero by every method that changes it. _effortThisAction takes a
        /// snapshot at the start of CardUsed so that GetEffortForLastAction can report the growth
        /// since then.
        /// </summary>
        private int _effort;
        private int _effortThisAction;
        /// <summary>
        /// Anchor cell and the full size-by-size block of cells the unit covers; SetCell keeps the
        /// two in step.
        /// </summary>
        private CellData _cell;
        private CellData[] _cells;
        public readonly int maxHealth;
        private float _rage;
        public bool isEnraged;
        public readonly int movePoints;
        /// <summary>
        /// Card cycle: _deck is drawn from index 0, _hand holds the playable cards, and _usedCards
        /// collects played, dropped and unequipped cards until an empty deck takes them back.
        /// </summary>
        private List<CardData> _deck;
        private List<CardData> _usedCards;
        /// <summary>
        /// Counts cards played since PrepareForTurn. A nonzero count blocks DropCards, and the
        /// count decides whether EndTurn adds the skip-turn effort.
        /// </summary>
        private int _usedCardsInCurrentTurn;
        private List<CardData> _hand;
        /// <summary>
        /// Actions left this turn; CanUseCards requires it to be above zero.
        /// </summary>
        private int _actionsCount;
        private bool _droppedCards;
        /// <summary>
        /// Stays true until a FillHand call reaches its draw step. Only that first fill may draw
        /// more than MAX_CARDS_FROM_DECK. Save and Load keep its value.
        /// </summary>
        private bool _firstFill = true;
        public readonly int size;
        public readonly int team;
        public int creepGroup;
        private EquipmentSlot[] _equipment;
        private List<Status> _statuses;
        /// <summary>
        /// Supplies the per-unit status ids. It is saved, so after a load new ids continue above
        /// the restored ones.
        /// </summary>
        private int _statusIdCounter;
        /// <summary>
        /// Holds the status being applied by CheckAndApplyStatuses and is null at every other time.
        /// Damage reads it to credit a kill to that status's team.
        /// </summary>
        private Status _currentStatus;
        private List<Buff> _buffs;
        /// <summary>
        /// Limits overwatch to one shot between PrepareForTurn calls.
        /// </summary>
        private bool _overwatchUsed;
        public int spawnerUnitIndex;

        /// <summary>
        /// Can be null. Some methods check for null first, while others, such as AddActionPoints,
        /// SetDirection and CheckAndApplyStatuses, require level data to be set.
        /// </summary>
        private readonly LevelData _levelData;

        #region Unit parameters

        public ServerUnit owner { get; private set; }
        public int id { get; private set; }
        public int dataId { get; private set; }
        public int health { get; private set; }

        /// <summary>
        /// Truncates toward zero: health 7 of maxHealth 9 gives 77.77, which becomes 77.
        /// </summary>
        public int healthPercent
        {
            get { return (int) (health/((float) maxHealth)*100f); }
        }

        public int defencePoints { get; private set; }
        public int deckId { get; private set; }
        /// <summary>
        /// Toggled by StartChangeFromAction and EndChangeFromAction.
        /// </summary>
        public bool isChangeFromAction { get; private set; }
        public int killedByTeam { get; private set; } // Команда убившего
        public int unitLevel { get; private set; }
        /// <summary>
        /// A range of zero makes IsBlind true.
        /// </summary>
        public int visibilityRange { get; private set; }


        private UnitEventsListener _listener;
        public Direction direction { get; private set; }
        public CardData deathCard;
        public int deathCardModifierVal;
        /// <summary>
        /// Decides IsMainHero, which gates all rage gain, and whether the constructor upgrades deck
        /// cards for mate units.
        /// </summary>
        public readonly AccountData.PlayerUnits playerUnitType;
        public BehaviorType aiBehavior;
        public readonly AgressiveBehaviorType aiAgressiveBehavior;

        #endregion

        /// <summary>
        /// Builds the unit from its data record: health is scaled by level, up to two starting
        /// cards are equipped, and with DECK_FROM_LIST_ID the deck comes from the highest entry in
        /// data.levels not above unitLevel. For example, levels {1, 5, 10} with unitLevel 7 picks
        /// index 1. If no entry fits, deckId becomes PLAYER_DECK_ID and the deck stays empty. Any
        /// other deckId is stored without loading a deck here.
        /// </summary>
        public ServerUnit(int questObjectId, int id, UnitData data, int unitLevel, LevelData levelData, int team,
            int deckId = DECK_FROM_LIST_ID)
            : base(questObjectId)
        {
            this.id = id;
            this.team = team;
            this.deckId = deckId;
            this.unitLevel = unitLevel;

            _levelData = levelData;

            _deck = new List<CardData>();
            _usedCards = new List<CardData>();
            _hand = new List<CardData>();
            // Slots are created up front, so every later access can rely on a slot object being
            // present.
            _equipment = new EquipmentSlot[EQUIPMENT_SIZE];
            for (int i = 0; i < _equipment.Length; i++)
            {
                _equipment[i] = new EquipmentSlot();
            }
            _statuses = new List<Status>();
            _buffs = new List<Buff>();

            playerUnitType = data.playerUnitType;
            dataId = data.id;
            _type = data.type;
            size = data.size;
            maxHealth = OperationsCalculator.GetUnitHealth(data.health, unitLevel, data.maxHealthCoeff1,
                data.maxHealthCoeff2);
            health = maxHealth;
            movePoints = data.movePoints;
            defencePoints = data.defencePoints;
            visibilityRange = data.visibilityRange;
            deathCard = CardsDB.Get(data.deathCard);
            {
                CardData equipedCard = CardsDB.Get(data.equipedCard);
                if (equipedCard != null)
                    Equip(equipedCard, 0);
            }
            {
                CardData equipedCard = CardsDB.Get(data.equipedCard2);
                if (equipedCard != null)
                    Equip(equipedCard, 1);
            }
            if (deckId == DECK_FROM_LIST_ID)
            {
                int deckIndex = -1;
                int maxLevel = -1;
                for (int i = 0; i < data.levels.Length; i++)
                {
                    int level = data.levels[i];
                    // Keeps the greatest qualifying level whatever the array order is; on equal
                    // levels the first index wins.
                    if (level <= unitLevel && level > maxLevel)
                    {
                        maxLevel = level;
                        deckIndex = i;
                    }
                }

                if (deckIndex != -1)
                {
                    SetDeck(data.decks[deckIndex]);
                    aiDifficulty = data.aiDifficulties[deckIndex];

                    // Mate units above the chosen level get each deck card replaced by a greater
                    // version. The number of steps is the level surplus divided by
                    // GameParameters.mateCardUpgradeCoeff, using integer division: a surplus of 7
                    // with a coefficient of 3 gives 2 steps.
                    if (AccountData.IsMateType(playerUnitType))
                    {
                        int levelDif = unitLevel - maxLevel;
                        levelDif = GameUtils.Clamp(levelDif, 0, int.MaxValue);

                        int upgrade = levelDif/GameParameters.mateCardUpgradeCoeff;
                        if (upgrade > 0)
                        {
                            List<CardData> tempDeck = new List<CardData>();
                            foreach (CardData card in _deck)
                            {
                                CardData newCard = card;
                                // The loop body is empty because the header does the work: it
                                // follows greaterCardId up to upgrade times and stops early at a
                                // card whose greaterCardId is 0.
                                for (int u = upgrade;
                                    u > 0 && newCard.greaterCardId != 0;
                                    u--, newCard = CardsDB.Get(newCard.greaterCardId))
                                {
                                    ;
                                }
                                tempDeck.Add(newCard);
                            }
                            // The upgraded cards replace the deck in their original order.
                            _deck.Clear();
                            _deck.AddRange(tempDeck);
                        }
                    }
                }
                else
                {
                    this.deckId = PLAYER_DECK_ID;
                }
            }

            aiAgressiveBehavior = data.agressiveBehaviorType;

            killedByTeam = -1;

            // Starts with a full action budget: 1 for UnitOneTurn and Turret units, 2 for all
            // others.
            _actionsCount = GetActionsPerTurn();
            _droppedCards = false;
        }

        /// <summary>
        /// Only the level is taken. Health and deck, which the constructor already derived from the
        /// level, are not recomputed.
        /// </summary>
        public void ApplyUserConfig(AccountData.MateConfig config)
        {
            unitLevel = config.level;
        }

        public void SetDeathCard(CardData deathCard, int deathCardModifierVal)
        {
            this.deathCard = deathCard;
            this.deathCardModifierVal = deathCardModifierVal;
        }

        /// <summary>
        /// Start-of-turn hook: it announces the turn, re-arms overwatch, resets each buff for the
        /// turn and lets buffs react to the turn start and the current rage. The HandChanged check
        /// runs only for an empty hand after the first fill, so a unit that was never dealt cards
        /// does not trigger it. The used-card counter is reset last, after the buffs have run.
        /// </summary>
        public void PrepareForTurn()
        {
            if (_levelData != null)
                _levelData.SendGameEvent(new GameUnitEvent(GameEventType.UnitPreparedForTurn, this));
            _overwatchUsed = false;
            foreach (var buff in _buffs)
            {
                buff.PrepareForTurn();
            }
            CheckAndApplyBuffs(Buff.EventType.UnitTurn);
            CheckAndApplyBuffs(Buff.EventType.RageChanged);
            if (!_firstFill && _hand.Count == 0)
                CheckAndApplyBuffs(Buff.EventType.HandChanged);
            _usedCardsInCurrentTurn = 0;
        }

        /// <summary>
        /// Ignored unless the unit is a grenade or a mine, so owner stays null for every other
        /// type.
        /// </summary>
        public void SetOwner(ServerUnit owner)
        {
            if (CanHasOwner())
            {
                this.owner = owner;
            }
        }

        /// <summary>
        /// Replaces the deck and the used pile with the DecksDB entry, in listed order or shuffled
        /// according to isShuffle; the hand is kept. On a level that is not server side, the
        /// shuffled path inserts nothing, so the deck ends up empty there.
        /// </summary>
        public void SetDeck(int deckId)
        {
            this.deckId = deckId;

            _deck.Clear();
            _usedCards.Clear();

            DeckData deckData = DecksDB.Get(deckId);

            if (!deckData.isShuffle)
            {
                _deck.AddRange(deckData.cards);
            }
            else
            {
                InsertToDeckShuffled(deckData.cards);
            }
        }

        /// <summary>
        /// Marks the deck as PLAYER_DECK_ID and fills it shuffled from the given cards, with the
        /// same early exit when the level is not server side.
        /// </summary>
        public void SetCustomDeck(CardData[] deckCards)
        {
            deckId = PLAYER_DECK_ID;

            _deck.Clear();
            _usedCards.Clear();

            InsertToDeckShuffled(deckCards);
        }

        /// <summary>
        /// Puts the card at the front of the deck rather than in the hand, so the next
        /// DrawNextCardFromDeck returns it.
        /// </summary>
        public void InsertCardToHand(int cardId)
        {
            CardData card = CardsDB.Get(cardId);
            _deck.Insert(0, card);
        }

        /// <summary>
        /// Random insertion: each card goes in at a position chosen by GameUtils.Random with the
        /// current deck count plus one as its argument. Nothing is inserted when level data exists
        /// and is not server side; with no level data the insertion runs.
        /// </summary>
        public void InsertToDeckShuffled(CardData[] cards)
        {
            if (_levelData != null && !_levelData.isServerSide)
            {
                return;
            }

            foreach (CardData card in cards)
            {
                _deck.Insert(GameUtils.Random(_deck.Count + 1), card);
            }
        }

        /// <summary>
        /// Inserts count copies of one upgrade card at random positions.
        /// GameUtils.GetUpgradeCardForUnit chooses that card from the upgrade level, the unit's
        /// level and the card id. The same early exit applies when the level is not server side.
        /// </summary>
        public void InsertUpgradeCardsToDeckShuffled(int cardId, int count, int upgradeLevel)
        {
            if (_levelData != null && !_levelData.isServerSide)
            {
                return;
            }
            CardData upgradeCard = GameUtils.GetUpgradeCardForUnit(upgradeLevel, unitLevel, cardId);
            for (int i = 0; i < count; i++)
            {
                _deck.Insert(GameUtils.Random(_deck.Count), upgradeCard);
            }
        }

        /// <summary>
        /// Draws into the free hand space. After the first fill the draw is capped at
        /// MAX_CARDS_FROM_DECK, and it is always capped at the cards left in the deck plus the used
        /// pile. Example: a hand of 1 after the first fill wants 5 and is capped to 2; with 1 card
        /// in the deck and an empty used pile it draws 1. Returns the drawn ids, or an empty array
        /// when the hand is already full.
        /// </summary>
        public int[] FillHand()
        {
            int grabCount = HAND_SIZE - _hand.Count;
            if (grabCount <= 0)
            {
                return new int[0];
            }
            if (!_firstFill && grabCount > MAX_CARDS_FROM_DECK)
            {
                grabCount = MAX_CARDS_FROM_DECK;
            }

            // The used pile is counted because DrawNextCardFromDeck reshuffles it back in
            // mid-fill, so those cards are still drawable.
            int totalCards = _deck.Count + _usedCards.Count;

            if (grabCount > totalCards)
            {
                grabCount = totalCards;
            }

            int[] addedCards = new int[grabCount];
            for (int i = 0; i < grabCount; i++)
            {
                addedCards[i] = GrabCardFromDeck();
            }

            _firstFill = false;
            return addedCards;
        }

        /// <summary>
        /// Moves one card into the hand and runs HandChanged buffs once per card, so a fill of two
        /// cards fires them twice.
        /// </summary>
        public int GrabCardFromDeck()
        {
            CardData card = DrawNextCardFromDeck();
            _hand.Add(card);
            CheckAndApplyBuffs(Buff.EventType.HandChanged);
            return card.id;
        }

        /// <summary>
        /// Takes the card at index 0 after refilling an empty deck from the used pile. If both are
        /// empty, _deck[0] throws, so callers limit their draws the way FillHand does.
        /// </summary>
        public CardData DrawNextCardFromDeck()
        {
            if (_deck.Count == 0)
            {
                InsertToDeckShuffled(_usedCards.ToArray());
                // Clearing after the copy moves the cards rather than duplicating them.
                _usedCards.Clear();
            }
            var card = _deck[0];
            _deck.RemoveAt(0);

            return card;
        }

        /// <summary>
        /// Reads through the combined index: values below HAND_SIZE read the hand and throw past
        /// its current count, higher values read equipment slot index minus HAND_SIZE (7 gives slot
        /// 1), and an out-of-range slot returns null.
        /// </summary>
        public CardData GetCard(int cardIndex)
        {
            if (_deck == null)
            {
                return null;
            }
            if (cardIndex < HAND_SIZE)
            {
                return _hand[cardIndex];
            }
            return GetCardFromEquipment(cardIndex - HAND_SIZE);
        }

        public CardData GetCardFromEquipment(int equipmentSlot)
        {
            if (equipmentSlot < 0 || equipmentSlot >= _equipment.Length)
            {
                return null;
            }
            return _equipment[equipmentSlot].card;
        }

        /// <summary>
        /// Hand indexes give -1, so 3 gives -1 and 6 gives 0; there is no upper bound check.
        /// </summary>
        public static int ConvertToEquipmentSlot(int cardIndex)
        {
            int slot = cardIndex - HAND_SIZE;
            return slot < 0 ? -1 : slot;
        }

        /// <summary>
        /// Looks only at each slot's main card, not at weapon improvements.
        /// </summary>
        public bool IsEquipped(CardData card)
        {
            if (card == null)
            {
                return false;
            }
            return Array.FindIndex(_equipment, obj => obj.card == card) != -1;
        }

        /// <summary>
        /// Returns the live array, so changes made by callers affect the unit.
        /// </summary>
        public EquipmentSlot[] GetEquipment()
        {
            return _equipment;
        }

        /// <summary>
        /// Counts only destructible equipment, which is exactly what DestroyEquipment would remove.
        /// </summary>
        public bool HasEquipment()
        {
            for (int i = 0; i < _equipment.Length; i++)
            {
                var card = _equipment[i].card;
                if (card != null && !card.isIndestructibleEquipment)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Entry point for equipping, and a rejected card is ignored without any report. A weapon
        /// improvement attaches to the weapon in the slot; any other equipment goes through
        /// EquipNormal, which may evict cards.
        /// </summary>
        public void Equip(CardData card, int equipSlotId)
        {
            if (!CanEquipWithReplace(card, equipSlotId))
            {
                return;
            }
            if (!card.IsEquipOnWeapon())
            {
                EquipNormal(card, equipSlotId);
            }
            else
            {
                EquipWeaponImprovement(card, equipSlotId);
            }
        }

        /// <summary>
        /// Makes room before placing the card. The slot's own card is removed first, then slots are
        /// emptied from slot 0 upward until CanEquip passes. Example: putting a two-handed card
        /// into slot 1 while slot 0 holds a one-handed card clears slot 0. Each evicted card and
        /// its improvement go to the used pile, and the new card starts with full ammo.
        /// </summary>
        private void EquipNormal(CardData card, int equipSlotId)
        {
            // Удаляем то, что стояло на этом слоте.
            if (_equipment[equipSlotId].HasCard())
            {
                RemoveEquipment(equipSlotId);
            }
            // Чистим лишнее, чтобы на юните осталось достаточно слотов, для установки карты.
            for (int i = 0; !CanEquip(card, equipSlotId) && i < _equipment.Length; i++)
            {
                RemoveEquipment(i);
            }
            // Устанавливаем.
            var equipment = _equipment[equipSlotId];
            equipment.card = card;
            equipment.ammoCapacity = card.ammoCapacity;
        }

        /// <summary>
        /// Runs only after CanEquipWithReplace has confirmed that the slot holds a weapon; any
        /// earlier improvement in the slot is overwritten.
        /// </summary>
        private void EquipWeaponImprovement(CardData card, int equipSlotId)
        {
            var equipment = _equipment[equipSlotId];
            equipment.weaponImprovement = card;
        }

        /// <summary>
        /// Empties a slot and sends both the card and its weapon improvement to the used pile, so
        /// they return after a reshuffle. An empty or out-of-range slot is left alone. Ammo is left
        /// as it is and is reset by the next EquipNormal.
        /// </summary>
        private void RemoveEquipment(int equipSlotId)
        {
            if (equipSlotId < 0 || equipSlotId >= _equipment.Length)
            {
                return;
            }
            var slot = _equipment[equipSlotId];
            var card = slot.card;
            var weaponImprovement = slot.weaponImprovement;
            if (card == null)
            {
                return;
            }

            slot.card = null;
            slot.weaponImprovement = null;

            _usedCards.Add(card);
            if (weaponImprovement != null)
            {
                _usedCards.Add(weaponImprovement);
            }
        }

        /// <summary>
        /// Removes every card that lacks isIndestructibleEquipment, sending it to the used pile,
        /// and notifies the listener once, and only if something was removed.
        /// </summary>
        public void DestroyEquipment()
        {
            bool anyDestroyed = false;
            for (int i = 0; i < _equipment.Length; i++)
            {
                var card = _equipment[i].card;
                if (card != null && !card.isIndestructibleEquipment)
                {
                    RemoveEquipment(i);
                    anyDestroyed = true;
                }
            }
            if (_listener != null && anyDestroyed)
            {
                _listener.OnEquipmentDestroyed();
            }
        }

        /// <summary>
        /// Removes the first slot that holds this card, even an indestructible one, and makes no
        /// listener call. FindIndex gives -1 when the card is absent, which the range check turns
        /// into no action.
        /// </summary>
        public void DestroyEquippedCard(CardData card)
        {
            if (card == null)
            {
                return;
            }
            int i = Array.FindIndex(_equipment, obj => obj.card == card);
            if (i >= 0 && i < _equipment.Length)
            {
                RemoveEquipment(i);
            }
        }

        /// <summary>
        /// Checks whether the card fits without eviction, ignoring the target slot's current card
        /// because it would be replaced. Every other occupied slot uses one slot and its hands
        /// count of space. Example: with slot 1 holding a one-handed card, a two-handed card for
        /// slot 0 leaves spaceLeft 1, which is less than 2, so the check fails and EquipNormal
        /// would clear slot 1.
        /// </summary>
        public bool CanEquip(CardData card, int equipSlotId)
        {
            if (!CanEquipWithReplace(card, equipSlotId))
            {
                return false;
            }
            if (card.IsEquipOnWeapon())
            {
                return true;
            }
            int spaceLeft = _equipment.Length;
            int handsSlotsLeft = _equipment.Length;
            for (int i = 0; i < _equipment.Length; i++)
            {
                if (i == equipSlotId)
                {
                    continue;
                }
                if (_equipment[i].HasCard())
                {
                    handsSlotsLeft--;
                    spaceLeft -= _equipment[i].card.GetHandsCount();
                }
            }
            return handsSlotsLeft >= 1 && spaceLeft >= card.GetHandsCount();
        }

        /// <summary>
        /// Checks whether the card could go in if evictions are allowed. Equipment needs a valid
        /// slot, an equip card and a hands count of at most two; an improvement needs a weapon
        /// already in the slot.
        /// </summary>
        public bool CanEquipWithReplace(CardData card, int equipSlotId)
        {
            return card.IsEquipOnWeapon()
                ? CanEquipWithReplaceWeaponImprovement(card, equipSlotId)
                : CanEquipWithReplaceNormal(card, equipSlotId);
        }

        private bool CanEquipWithReplaceNormal(CardData card, int equipSlotId)
        {
            return !WrongEquipParams(card, equipSlotId)
                   && card.IsEquip()
                   && card.GetHandsCount() <= _equipment.Length;
        }

        private bool CanEquipWithReplaceWeaponImprovement(CardData card, int equipSlotId)
        {
            return !WrongEquipParams(card, equipSlotId) && card.IsEquipOnWeapon()
                   && _equipment[equipSlotId].HasCard() && _equipment[equipSlotId].card.IsWeapon();
        }

        /// <summary>
        /// Refills the slot to the equipped card's full ammo once CanReload passes. The card
        /// argument only takes part in the ammo-type check.
        /// </summary>
        public void Reload(CardData card, int equipSlotId)
        {
            if (!CanReload(card, equipSlotId))
            {
                Log.Error("Cant reload weapon!");
                return;
            }
            var equipment = _equipment[equipSlotId];
            equipment.ammoCapacity = equipment.card.ammoCapacity;
            _equipment[equipSlotId] = equipment;
        }

        /// <summary>
        /// Requires an occupied slot whose ammo is not already full, and weapon data on both cards
        /// with the same ammoType. Ammo 3 of capacity 3 cannot reload; 1 of 3 with matching types
        /// can.
        /// </summary>
        public bool CanReload(CardData card, int equipSlotId)
        {
            if (WrongEquipParams(card, equipSlotId) || !_equipment[equipSlotId].HasCard())
            {
                return false;
            }
            var equippedCard = _equipment[equipSlotId].card;
            bool canReload = !(_equipment[equipSlotId].ammoCapacity == equippedCard.ammoCapacity);
            canReload &= card.weapon != null && equippedCard.weapon != null &&
                         card.weapon.ammoType == equippedCard.weapon.ammoType;
            return canReload;
        }

        /// <summary>
        /// Validates only the slot index and logs an error when it fails; the card argument is not
        /// examined.
        /// </summary>
        private bool WrongEquipParams(CardData card, int equipSlotId)
        {
            if (equipSlotId < 0 || equipSlotId >= _equipment.Length)
            {
                Log.Error("Wrond equip params! slot: " + equipSlotId + ", unitId=" + id);
                return true;
            }
            return false;
        }

        /// <summary>
        /// DropCards sets the action count to zero, so dropping cards also ends card use for the
        /// turn.
        /// </summary>
        public bool CanUseCards()
        {
            return _actionsCount > 0;
        }

        /// <summary>
        /// Adds cards by id straight into the hand without drawing from the deck. The listener is
        /// then notified with the number added, and HandChanged buffs run once.
        /// </summary>
        public void AddCards(int[] cards)
        {
            foreach (int cardId in cards)
            {
                _hand.Add(CardsDB.Get(cardId));
            }
            if (_listener != null)
            {
                _listener.OnHandChanged(cards.Length);
            }
            CheckAndApplyBuffs(Buff.EventType.HandChanged);
        }

        /// <summary>
        /// Spends one action and the card's effort for a card at a combined index. A hand card
        /// leaves the hand and goes to the used pile unless action is 3, in which case it leaves
        /// the cycle. An equipment card stays equipped and loses one ammo. Buffs then see the card
        /// and the action.
        /// </summary>
        public void CardUsed(int cardIndex, int action)
        {
            // The snapshot is taken before AddEffort so that GetEffortForLastAction returns this
            // card's effort: effort 5 before a card with effort 2 gives 2.
            _effortThisAction = _effort;

            CardData card;
            if (cardIndex < HAND_SIZE)
            {
                card = _hand[cardIndex];
                _hand.RemoveAt(cardIndex);
                if (action != 3)
                {
                    _usedCards.Add(card);
                }
            }
            else
            {
                var equipment = _equipment[cardIndex - HAND_SIZE];
                equipment.ammoCapacity--;
                card = equipment.card;
            }
            AddEffort(card.effort);
            _actionsCount--;
            _usedCardsInCurrentTurn++;
            foreach (var buff in _buffs)
            {
                buff.CheckAndApplyCardUsed(card, action);
            }
        }

        /// <summary>
        /// Sends the use as a game event when level data exists and runs HandChanged buffs; the
        /// hand itself is not changed here.
        /// </summary>
        public void SendUnitUseCard(int cardId, int action)
        {
            if (_levelData != null)
                _levelData.SendGameEvent(new GameUnitUseCardEvent(GameEventType.UnitUseCard, this, cardId, action));
            CheckAndApplyBuffs(Buff.EventType.HandChanged);
        }

        /// <summary>
        /// Moves the listed hand cards to the used pile with no effort, action or buff effects.
        /// Every index is validated before anything moves, so a bad index throws with the hand
        /// intact. Entries are set to null first and removed together, so removing one does not
        /// shift the indexes still to be read.
        /// </summary>
        public void DropCardsFromHand(int[] cardIndexes)
        {
            if (cardIndexes == null || cardIndexes.Length == 0)
            {
                return;
            }
            foreach (int index in cardIndexes)
            {
                if (index < 0 || index >= _hand.Count)
                {
                    throw new Exception("Invalid drop cards index: " + index + ", handSize=" + _hand.Count);
                }
            }
            for (int i = 0; i < cardIndexes.Length; i++)
            {
                _usedCards.Add(this._hand[cardIndexes[i]]);
                this._hand[cardIndexes[i]] = null;
            }
            _hand.RemoveAll(obj => obj == null);
            if (_listener != null)
            {
                _listener.OnHandChanged(-cardIndexes.Length);
            }
        }

        /// <summary>
        /// Single-card version: a bad index is ignored and HandChanged buffs run, but the listener
        /// is not called.
        /// </summary>
        public void DropCardFromHand(int cardIndex)
        {
            if (cardIndex >= 0 && cardIndex < _hand.Count)
            {
                CardData tmp = _hand[cardIndex];
                _hand.RemoveAt(cardIndex);
                _usedCards.Add(tmp);
                CheckAndApplyBuffs(Buff.EventType.HandChanged);
            }
        }

        /// <summary>
        /// A unit counts as newly dead only when it goes from alive to dead, so hits on a dead unit
        /// never send a second death. The listener always gets the damage, and OnDeath too on that
        /// transition, and a game event is sent when level data exists.
        /// </summary>
        public void Damage(int damage, ServerUnit user, CardData card)
        {
            bool wasAlive = !IsDead();
            // Если не указано количество урона, то только показываем событие умирания
            if (damage != int.MinValue)
            {
                health -= damage;
            }

            bool died = wasAlive && IsDead();

            if (_listener != null)
            {
                _listener.OnDamageReceived(damage, user, card);
                if (died)
                {
                    _listener.OnDeath();
                }
            }
            if (died && _levelData != null)
            {
                if (user != null)
                {
                    // The kill goes to the user's team, or to the team that killed the user if the
                    // user is already dead. While a status is being applied, that status's team
                    // takes precedence. None of this runs without a user.
                    killedByTeam = user.IsDead() ? user.killedByTeam : user.team;

                    if (_currentStatus != null) // Попадает сюда, если юнит убегает
                    {
                        killedByTeam = _currentStatus.userTeam;
                    }
                }
                _levelData.SendGameEvent(new GameUnitDiedEvent(GameEventType.UnitDied, this, user));
            }
            // Если получает урон - восполняем часть ярости
            if (!died && !IsRageFull() && IsMainHero() && damage != int.MinValue)
            {
                AddRage(OperationsCalculator.GetRage(this, damage));
            }
        }

        /// <summary>
        /// Dead units ignore heals. In percent mode hp becomes a share of maxHealth using integer
        /// math, so 25 of 90 gives 22. The listener receives that converted amount, not the amount
        /// left after the clamp to maxHealth.
        /// </summary>
        public void Heal(int hp, ServerUnit user, CardData card, bool healInPercents = false)
        {
            if (IsDead())
            {
                return;
            }
            if (healInPercents && hp > 0)
            {
                hp = maxHealth*hp/100;
            }

            health += hp;
            health = GameUtils.Clamp(health, 0, maxHealth);

            if (_listener != null)
            {
                _listener.OnHealReceived(hp, user, card);
            }
        }

        /// <summary>
        /// Deals exactly the current health through Damage, so the normal death path, listener
        /// calls and kill credit all run. On an already dead unit health ends at 0 and no second
        /// death is sent.
        /// </summary>
        public void Kill(ServerUnit killer = null)
        {
            Damage(health, killer, null);
        }

        /// <summary>
        /// A negative value removes actions, with a floor of zero. The listener and the game event
        /// both receive the requested delta. Requires level data.
        /// </summary>
        public void AddActionPoints(int points)
        {
            _actionsCount += points;
            if (_actionsCount < 0)
            {
                _actionsCount = 0;
            }
            if (_listener != null)
            {
                _listener.OnActionPointsChanged(points);
            }
            _levelData.SendGameEvent(new GameUnitEventWithValue(GameEventType.UnitActionPointsAdded, this, points));
        }

        public bool IsDead()
        {
            return health <= 0;
        }

        public void SetListener(UnitEventsListener listener)
        {
            _listener = listener;
        }

        /// <summary>
        /// Stores the facing used by GetFrontCells and by overwatch attacks. Requires level data,
        /// because IsHuman is always called.
        /// </summary>
        public void SetDirection(Direction d)
        {
            direction = d;
            if (!_levelData.IsHuman(team) || IsDead() || IsControllerByAi() || IsGrenade())
            {
                return;
            }
        }

        /// <summary>
        /// Users that cannot visit trigger zones (grenades, mines, chests, power-ups and oozes)
        /// cause nothing. Otherwise this unit is killed with the user credited, and a mine or
        /// grenade also queues a KillUnitsEvent for itself on the server logic before it dies.
        /// </summary>
        public void Interact(ServerUnit user)
        {
            if (!user.CanVisitTriggerZone())
            {
                return;
            }

            switch (_type)
            {
                case UnitType.Mine:
                case UnitType.Grenade:
                    if (_levelData.GetServerLogic() != null)
                    {
                        _levelData.GetServerLogic().AddTriggeredEvent(new KillUnitsEvent(id, false));
                    }
                    Kill(user);
                    break;
                default:
                    Kill(user);
                    break;
            }
        }

        /// <summary>
        /// Restores full health and adds the missing rage. AddRage applies that only to a main
        /// hero, and for a main hero it also sets isEnraged. Statuses, hand and equipment are left
        /// unchanged.
        /// </summary>
        public void Revive()
        {
            health = maxHealth;
            AddRage(MAX_RAGE - _rage);

            if (_listener != null)
            {
                _listener.OnRevived();
            }
        }

        /// <summary>
        /// Moves the unit by releasing the old block of cells and then claiming the new one. Static
        /// units leave their old cells marked alwaysBusy. Non-blocking types (grenade, ooze,
        /// power-up, mine) never set occupant. A null cell takes the unit off the map with no
        /// occupied cells.
        /// </summary>
        public void SetCell(CellData cell)
        {
            if (_cell != null && IsBlockingCell())
            {
                foreach (CellData cellData in _cells)
                {
                    // The |= keeps a cell that is already always busy marked that way.
                    cellData.alwaysBusy |= IsNotRelieveCells();
                    cellData.occupant = null;
                }
            }
            _cell = cell;
            _cells = GetOccupiedCells(cell);
            if (_cell != null && IsBlockingCell())
            {
                foreach (CellData cellData in _cells)
                {
                    cellData.occupant = this;
                }
            }
        }

        public CellData GetCell()
        {
            return _cell;
        }

        public CellData[] GetOccupiedCells()
        {
            return _cells;
        }

        public CellData[] GetFrontCells()
        {
            return GetFrontCells(_cell);
        }

        /// <summary>
        /// Returns the size cells along the edge the unit faces, counted from the anchor (i, j) of
        /// its block. For size 2 at (4, 7): Up gives (4, 8) and (5, 8), Down gives (4, 7) and (5,
        /// 7), Right gives (5, 7) and (5, 8), and Left gives (4, 7) and (4, 8). Size 1 returns the
        /// cell itself.
        /// </summary>
        public CellData[] GetFrontCells(CellData cell)
        {
            if (size == 1)
            {
                return new CellData[] {cell};
            }
            CellData[] cells = new CellData[size];
            int incI = 0;
            int incJ = 0;
            int i = cell.i;
            int j = cell.j;
            switch (direction)
            {
                case Direction.Up:
                    incI = 1;
                    j += size - 1;
                    break;
                case Direction.Down:
                    incI = 1;
                    break;
                case Direction.Right:
                    incJ = 1;
                    i += size - 1;
                    break;
                case Direction.Left:
                    incJ = 1;
                    break;
            }
            for (int k = 0; k < size; k++)
            {
                cells[k] = _levelData.map.GetCellData(i, j);
                i += incI;
                j += incJ;
            }
            return cells;
        }

        /// <summary>
        /// Lists the size-by-size block whose lowest i and j corner is the given cell, with i in
        /// the outer loop. Size 2 at (3, 3) gives (3, 3), (3, 4), (4, 3), (4, 4). A size of 0 or
        /// less is treated as 1.
        /// </summary>
        public CellData[] GetOccupiedCells(CellData cell)
        {
            if (cell == null)
            {
                return null;
            }
            int scanSize = size > 0 ? size : 1;
            int index = 0;
            var cells = new CellData[scanSize*scanSize];
            for (int i = 0; i < scanSize; i++)
            {
                for (int j = 0; j < scanSize; j++)
                {
                    cells[index++] = _levelData.map.GetCellData(cell.i + i, cell.j + j);
                }
            }
            return cells;
        }

        /// <summary>
        /// Returns the live list; changes made through it skip buffs and the listener.
        /// </summary>
        public List<CardData> GetHand()
        {
            return _hand;
        }

        public List<CardData> GetDeck()
        {
            return _deck;
        }

        /// <summary>
        /// Replaces the hand from ids without touching the deck or the used pile and without buffs
        /// or listener calls; null leaves the hand as it is.
        /// </summary>
        public void SetHand(int[] cardsIds)
        {
            if (cardsIds == null)
            {
                return;
            }
            _hand.Clear();
            for (int j = 0, length = cardsIds.Length; j < length; j++)
            {
                _hand.Add(CardsDB.Get(cardsIds[j]));
            }
        }

        /// <summary>
        /// Applies given stats, each one only when in range, so -1 or any out-of-range value leaves
        /// that stat unchanged: hp 120 with maxHealth 100 is ignored. cardsCount trims the hand
        /// from its front into the used pile until that many cards remain; it never adds cards. The
        /// listener gets a single OnSetStats and buffs do not run.
        /// </summary>
        public void SetStats(int hp, int effort, int defence, int rage, int actionPoints, int cardsCount,
            int visibilityRange)
        {
            if (hp >= 0 && hp <= maxHealth)
            {
                health = hp;
            }
            if (effort >= 0)
            {
                _effort = effort;
            }
            if (defence >= 0 && defence <= MAX_DEFENCE_POINTS)
            {
                defencePoints = defence;
            }
            if (rage >= 0 && rage <= MAX_RAGE)
            {
                _rage = rage;
            }
            if (actionPoints >= 0)
            {
                _actionsCount = actionPoints;
            }
            if (_hand != null && cardsCount >= 0)
            {
                while (_hand.Count > cardsCount && _hand.Count >= 0)
                {
                    _usedCards.Add(_hand[0]);
                    _hand.RemoveAt(0);
                }
            }
            if (visibilityRange >= 0)
                this.visibilityRange = visibilityRange;
            if (_listener != null)
            {
                _listener.OnSetStats();
            }
        }

        public int GetEffort()
        {
            return _effort;
        }

        /// <summary>
        /// Floored at zero because effort can be lowered after the snapshot, for example through
        /// DecreaseEffort.
        /// </summary>
        public int GetEffortForLastAction()
        {
            int effort = _effort - _effortThisAction;
            if (effort < 0)
            {
                effort = 0;
            }
            return effort;
        }

        /// <summary>
        /// The listener receives the requested delta even when the floor at zero cut the change
        /// short.
        /// </summary>
        public void AddEffort(int value)
        {
            _effort += value;
            if (_effort < 0)
            {
                _effort = 0;
            }
            if (_listener != null)
            {
                _listener.OnEffortChanged(value);
            }
        }

        public void DecreaseEffort(int value)
        {
            _effort -= value;
            if (_effort < 0)
            {
                _effort = 0;
            }
            if (_listener != null)
            {
                _listener.OnEffortChanged(-value);
            }
        }

        /// <summary>
        /// Turn-level drop action. It throws unless no card has been used this turn and exactly
        /// DROP_CARDS_COUNT valid hand indexes are given. The cards go to the used pile,
        /// DROP_CARDS_EFFORT is added, the remaining actions become zero, and _droppedCards spares
        /// the unit the skip-turn effort in EndTurn. HandChanged buffs run, then DropCards buffs.
        /// CanDropCards is the matching pre-check.
        /// </summary>
        public void DropCards(int[] cardsToDrop)
        {
            if (HasUsedCards())
            {
                throw new Exception("Attempt to drop cards after card being used!");
            }
            if (cardsToDrop == null || cardsToDrop.Length != DROP_CARDS_COUNT)
            {
                throw new Exception("Invalid cardsToDrop array: " + cardsToDrop +
                                    (cardsToDrop != null ? (", length=" + cardsToDrop.Length) : string.Empty));
            }
            foreach (int index in cardsToDrop)
            {
                if (index < 0 || index >= _hand.Count)
                {
                    throw new Exception("Invalid drop cards index: " + index + ", handSize=" + _hand.Count);
                }
            }
            for (int i = 0; i < cardsToDrop.Length; i++)
            {
                _usedCards.Add(this._hand[cardsToDrop[i]]);
                this._hand[cardsToDrop[i]] = null;
            }
            _hand.RemoveAll(obj => obj == null);
            AddEffort(DROP_CARDS_EFFORT);
            _actionsCount = 0;
            _droppedCards = true;
            CheckAndApplyBuffs(Buff.EventType.HandChanged);
            CheckAndApplyBuffs(Buff.EventType.DropCards);
        }

        /// <summary>
        /// Ticks every status duration; ended statuses are removed later by CheckAndApplyStatuses.
        /// Adds SKIP_TURN_EFFORT when no card was used and no drop happened, restores the action
        /// budget and runs UnitEndTurn buffs. The ooze check compares cards used with the restored
        /// budget, so with a budget of 2 it runs after 0 or 1 cards.
        /// </summary>
        public void EndTurn()
        {
            foreach (var status in _statuses)
            {
                status.DecreaseDuration();
            }
            if (_usedCardsInCurrentTurn == 0 && !_droppedCards)
            {
                AddEffort(SKIP_TURN_EFFORT);
            }
            _actionsCount = GetActionsPerTurn();
            _droppedCards = false;
            CheckAndApplyBuffs(Buff.EventType.UnitEndTurn);
            if (_usedCardsInCurrentTurn < _actionsCount)
            {
                CheckAndApplyOozes();
            }
        }

        public List<Status> GetStatuses()
        {
            return _statuses;
        }

        public bool HasUsedCards()
        {
            return _usedCardsInCurrentTurn > 0;
        }

        public int GetActionsCount()
        {
            return _actionsCount;
        }

        public int GetActionsPerTurn()
        {
            return _type == UnitType.UnitOneTurn || _type == UnitType.Turret ? SPECIAL_UNITS_ACTIONS_PER_TURN : ACTIONS_PER_TURN;
        }

        /// <summary>
        /// Also requires actions left, so a second drop in the same turn is refused because
        /// DropCards sets them to zero.
        /// </summary>
        public bool CanDropCards()
        {
            return !HasUsedCards() && _hand.Count >= DROP_CARDS_COUNT && _actionsCount != 0;
        }

        public LevelData GetLevelData()
        {
            return _levelData;
        }

        /// <summary>
        /// Only a main hero whose rage is not already full gains rage. The result is clamped to 0
        /// to MAX_RAGE, so a negative value lowers rage. Reaching the maximum sets isEnraged, which
        /// stays set until IsEnraged reads it or ResetRage clears it. Example: 90 plus 25 gives 100
        /// and sets isEnraged.
        /// </summary>
        public void AddRage(float val)
        {
            if (!IsMainHero() || IsRageFull())
                return;
            _rage += val;
            _rage = GameUtils.Clamp(_rage, 0f, MAX_RAGE);
            if (_listener != null)
                _listener.OnRageChanged(_rage);
            if (IsRageFull())
            {
                isEnraged = true;
            }
            CheckAndApplyBuffs(Buff.EventType.RageChanged);
        }

        public bool IsRageFull()
        {
            return _rage >= MAX_RAGE;
        }

        public bool CanUseRage()
        {
            return IsRageFull() && !HasSpecialBuff(Buff.SpecialType.CantUseRageQte);
        }

        /// <summary>
        /// Empties rage and clears isEnraged for any unit type, without AddRage's hero check.
        /// </summary>
        public void ResetRage()
        {
            _rage = 0f;
            isEnraged = false;
            if (_listener != null)
            {
                _listener.OnRageChanged(_rage);
            }
            CheckAndApplyBuffs(Buff.EventType.RageChanged);
        }

        public float GetRagePercent()
        {
            return _rage;
        }

        /// <summary>
        /// Read-once flag: it returns true only on the first call after rage filled and clears
        /// itself, so calling it just to look consumes the signal.
        /// </summary>
        public bool IsEnraged()
        {
            if (isEnraged)
            {
                isEnraged = false;
                return true;
            }
            return false;
        }

        public bool HasDefence()
        {
            return defencePoints > 0;
        }

        /// <summary>
        /// Negative input counts as zero and is ignored, and the result is capped at
        /// MAX_DEFENCE_POINTS. The listener gets the requested amount, so adding 2 to 2 reports +2
        /// although only 1 fits. Passing false for checkBuffs keeps GainDefence buffs from
        /// reacting.
        /// </summary>
        public void IncreaseDefence(int val, bool checkBuffs = true)
        {
            val = GameUtils.Clamp(val, 0, int.MaxValue);

            if (val == 0)
            {
                return;
            }

            defencePoints += val;
            defencePoints = GameUtils.Clamp(defencePoints, 0, MAX_DEFENCE_POINTS);

            if (_listener != null)
            {
                _listener.OnDefenceChange(val);
            }
            if (checkBuffs)
            {
                CheckAndApplyBuffs(Buff.EventType.GainDefence);
            }
        }

        /// <summary>
        /// Mirror of IncreaseDefence: the result is floored at zero, the listener gets the negative
        /// requested amount, and LoseDefence buffs run unless checkBuffs is false.
        /// </summary>
        public void DecreaseDefence(int val, bool checkBuffs = true)
        {
            val = GameUtils.Clamp(val, 0, int.MaxValue);

            if (val == 0)
            {
                return;
            }

            defencePoints -= val;
            defencePoints = GameUtils.Clamp(defencePoints, 0, MAX_DEFENCE_POINTS);

            if (_listener != null)
            {
                _listener.OnDefenceChange(-val);
            }
            if (checkBuffs)
            {
                CheckAndApplyBuffs(Buff.EventType.LoseDefence);
            }
        }

        public UnitType GetUnitType()
        {
            return _type;
        }

        /// <summary>
        /// Covers the same set of types as CanInteractWithAI, CanInteractWithTriggerZone and
        /// IsUsingWeapon, each kept as a separate predicate.
        /// </summary>
        public bool IsMovable()
        {
            return _type == UnitType.Unit
                   || _type == UnitType.Pet
                   || _type == UnitType.UnitWithAI
                   || _type == UnitType.UnitOneTurn
                   || _type == UnitType.Turret;
        }

        public bool CanInteractWithAI()
        {
            return _type == UnitType.Unit
                   || _type == UnitType.Pet
                   || _type == UnitType.UnitWithAI
                   || _type == UnitType.UnitOneTurn
                   || _type == UnitType.Turret;
        }

        public bool CanInteractWithTriggerZone()
        {
            return _type == UnitType.Unit
                   || _type == UnitType.UnitWithAI
                   || _type == UnitType.Pet
                   || _type == UnitType.UnitOneTurn
                   || _type == UnitType.Turret;
        }

        public bool CanVisitTriggerZone()
        {
            return _type != UnitType.Grenade
                   && _type != UnitType.Mine
                   && _type != UnitType.Chest
                   && _type != UnitType.PowerUp
                   && _type != UnitType.Ooze;
        }

        /// <summary>
        /// Decides whether SetCell sets occupant, so a chest or a barrel blocks its cells and a
        /// mine does not.
        /// </summary>
        public bool IsBlockingCell()
        {
            return _type != UnitType.Grenade
                   && _type != UnitType.Ooze
                   && _type != UnitType.PowerUp
                   && _type != UnitType.Mine;
        }

        /// <summary>
        /// True for every type that cannot move, and also for turrets, which count as movable here.
        /// </summary>
        public bool IsNeverMissTarget()
        {
            return !IsMovable()
                   || _type == UnitType.Turret;
        }

        public bool IsReactsOnStep()
        {
            return _type == UnitType.Mine;
        }

        public bool IsReactOnLastStep()
        {
            return _type == UnitType.PowerUp;
        }

        public bool IsReactsOnSpawnerTurn()
        {
            return _type == UnitType.Grenade;
        }

        public bool IsReactsOnTouch()
        {
            return _type == UnitType.Chest;
        }

        /// <summary>
        /// Excludes chests, mines, grenades, power-ups, oozes and None.
        /// </summary>
        public bool IsTargetable()
        {
            return _type == UnitType.Unit
                   || _type == UnitType.Barrel
                   || _type == UnitType.StaticUnit
                   || _type == UnitType.Pet
                   || _type == UnitType.UnitWithAI
                   || _type == UnitType.SemiStatic
                   || _type == UnitType.UnitOneTurn
                   || _type == UnitType.Turret;
        }

        /// <summary>
        /// Static units keep the cells they leave permanently busy; see SetCell.
        /// </summary>
        public bool IsNotRelieveCells()
        {
            return _type == UnitType.StaticUnit;
        }

        public bool DontDestroyModelAfterDeath()
        {
            return _type == UnitType.StaticUnit || _type == UnitType.SemiStatic;
        }

        public bool IsMainHero()
        {
            return playerUnitType == AccountData.PlayerUnits.Hero;
        }

        public bool IsUsingWeapon()
        {
            return _type == UnitType.Unit
                   || _type == UnitType.Pet
                   || _type == UnitType.UnitWithAI
                   || _type == UnitType.UnitOneTurn
                   || _type == UnitType.Turret;
        }

        public bool IsOverwatchUsed()
        {
            return _overwatchUsed;
        }

        public bool CanHasOwner()
        {
            return _type == UnitType.Grenade || _type == UnitType.Mine;
        }

        public bool IsControllerByAi()
        {
            return _type == UnitType.UnitWithAI;
        }

        public bool IsGrenade()
        {
            return _type == UnitType.Grenade;
        }

        public bool IsPowerUp()
        {
            return _type == UnitType.PowerUp;
        }

        public bool IsMine()
        {
            return _type == UnitType.Mine;
        }

        public bool IsBlind()
        {
            return visibilityRange == 0;
        }

        public bool IsOoze()
        {
            return _type == UnitType.Ooze;
        }

        public bool IsAlwaysAggred()
        {
            return false;
        }

        public void AddVisualUpgrade(int accessoryIndex)
        {
            if (_listener != null)
            {
                _listener.AccessoryAdded(accessoryIndex);
            }
        }

        /// <summary>
        /// Ignores null and an instance the unit already holds. The first held status with the same
        /// effect decides: if it is more powerful the new one is dropped, otherwise it is removed
        /// and the new one takes its place. An accepted status is bound to this unit and takes the
        /// next counter id, so ids run 0, 1, 2 in the order statuses are added.
        /// </summary>
        public void AddStatus(Status status)
        {
            if (status == null || _statuses.Contains(status))
            {
                return;
            }
            bool skipStatus = false;
            foreach (Status prevStatus in _statuses)
            {
                if (prevStatus.IsSameStatusEffect(status))
                {
                    if (prevStatus.IsMorePowerfulThan(status))
                    {
                        skipStatus = true;
                    }
                    else
                    {
                        RemoveStatus(prevStatus.id);
                    }
                    break;
                }
            }
            if (skipStatus)
            {
                return;
            }
            // Create new status.
            status.SetUnit(this);
            status.id = _statusIdCounter++;
            _statuses.Add(status);
            if (_listener != null)
            {
                _listener.OnStatusAdd(status);
            }
        }

        /// <summary>
        /// Looks the status up by id; with an unknown id the list stays unchanged.
        /// </summary>
        public void RemoveStatus(int statusId)
        {
            Status status = _statuses.Find(obj => obj.id == statusId);
            _statuses.Remove(status);
            if (_listener != null)
            {
                _listener.OnStatusRemove(status);
            }
        }

        /// <summary>
        /// Runs only on the server side and only for a living unit. Each ended status is queued for
        /// removal; every other status is applied for the given type, and a returned processor
        /// becomes a CardUsedEvent from the unit's cell. The loop stops once the unit dies. Events
        /// go to the server logic in order, and removals happen after the loop so the list is not
        /// changed during iteration.
        /// </summary>
        public void CheckAndApplyStatuses(Status.Type type)
        {
            _currentStatus = null;
            if (!_levelData.isServerSide || IsDead())
            {
                return;
            }
            List<AbstractGameEvent> events = new List<AbstractGameEvent>();
            List<int> removeIds = new List<int>();
            foreach (Status status in _statuses)
            {
                if (status.IsEnd())
                {
                    events.Add(new RemoveStatusEvent(id, status.id));
                    removeIds.Add(status.id);
                }
                else
                {
                    // Set before applying, so that if this status kills the unit, Damage credits
                    // the kill to its team.
                    _currentStatus = status;
                    var useCardProcessor = status.CheckAndApply(type);
                    if (useCardProcessor != null)
                    {
                        events.Add(new CardUsedEvent(id, status.GetCard().id, _cell.i, _cell.j, useCardProcessor,
                            2, -1, -1, 0));
                    }
                }
                if (IsDead())
                    break;
            }
            ServerGameLogic logic = _levelData.GetServerLogic();
            events.ForEach(logic.AddTriggeredEvent);
            foreach (int id in removeIds)
            {
                RemoveStatus(id);
            }

            // A death caused by the statuses gives kill-buff credit to the living unit behind the
            // last applied status.
            if (IsDead())
            {
                ServerUnit creditedTo = _levelData.FindUnit(_currentStatus.userId);
                if (creditedTo != null && !creditedTo.IsDead())
                {
                    creditedTo.CheckAndApplyKillUnitsBuffs(null, new ServerUnit[] {this}, false, false);
                }
            }

            _currentStatus = null;
        }

        /// <summary>
        /// Gives this unit at most one overwatch shot per turn at a living unit, trying slots in
        /// order. A slot needs a card with ammo and a nonzero overwatch percent, which an
        /// IncreaseOverwatchPercent buff can raise. A GameUtils.Random(100) roll above the percent
        /// skips the slot, so at 30 a roll of 30 fires and 31 does not. The target must pass
        /// GameUtils.CanAttack, which can change it through ref.
        /// </summary>
        public void CheckAndApplyOverwatch(ServerUnit unit)
        {
            if (unit == null)
            {
                throw new ArgumentNullException();
            }
            if (_overwatchUsed)
            {
                return;
            }
            if (unit.IsDead())
            {
                return;
            }
            AbstractGameEvent triggerEvent = null;
            foreach (EquipmentSlot attacker in _equipment)
            {
                if (!attacker.HasCard() || !attacker.HasAmmo())
                {
                    continue;
                }
                CardData card = attacker.card;
                if (card.GetOverwatchPercent() == 0)
                {
                    continue;
                }

                int overwatchPercent = card.GetOverwatchPercent();
                Buff increaseOverwatchBuff = GetSpecialBuff(Buff.SpecialType.IncreaseOverwatchPercent);
                if (increaseOverwatchBuff != null)
                {
                    overwatchPercent += increaseOverwatchBuff.GetValue();
                }
                var percent = GameUtils.Random(100);
                if (percent > overwatchPercent)
                {
                    continue;
                }
                CellData target = unit.GetCell();
                if (!GameUtils.CanAttack(this, _cell, unit, card, direction, ref target))
                {
                    continue;
                }
                _overwatchUsed = true;
                // The event is created without a processor so it can be queued before UseCard
                // runs; the processor is attached afterwards.
                CardUsedEvent e = new CardUsedEvent(id, card.id, target.i, target.j, null,
                    2, -1, -1, 0);
                attacker.ammoCapacity--;
                // The slot index and the ammo left after this shot travel with the event.
                triggerEvent = new OverwatchUsedEvent(e, Array.IndexOf(_equipment, attacker), attacker.ammoCapacity);
                _levelData.GetServerLogic().AddTriggeredEvent(triggerEvent);
                UseCardProcessor useCardProcessor = UseCardRequest.UseCard(this, card, -1, target,
                    _levelData.GetServerLogic(),
                    -1, true, true, true);
                e.useCardProcessor = useCardProcessor;
                break;
            }
        }

        /// <summary>
        /// Null throws. The buff is bound to this unit before it is added, and duplicates are not
        /// checked.
        /// </summary>
        public void AddBuff(Buff buff)
        {
            if (buff == null)
            {
                throw new ArgumentNullException();
            }
            buff.SetOwner(this);
            _buffs.Add(buff);
        }

        /// <summary>
        /// Returns the first buff with the given special type, or null.
        /// </summary>
        public Buff GetSpecialBuff(Buff.SpecialType specialType)
        {
            return _buffs.Find(buff => buff.GetSpecialType() == specialType);
        }

        public bool HasSpecialBuff(Buff.SpecialType specialType)
        {
            return GetSpecialBuff(specialType) != null;
        }

        /// <summary>
        /// Fan-out used by most state changes; buffs run in the order they were added.
        /// </summary>
        public void CheckAndApplyBuffs(Buff.EventType eventType)
        {
            foreach (Buff buff in _buffs)
            {
                buff.CheckAndApply(eventType);
            }
        }

        /// <summary>
        /// Server side only, for living movable units. Each ooze whose anchor cell is this unit's
        /// anchor cell uses the card in its slot 0 on that cell. The CardUsedEvent is queued first
        /// and the processor is attached once UseCard returns.
        /// </summary>
        public void CheckAndApplyOozes()
        {
            if (!_levelData.isServerSide || !IsMovable() || IsDead())
            {
                return;
            }
            List<ServerUnit> oozes = _levelData.oozes;
            foreach (ServerUnit ooze in oozes)
            {
                CellData oozeCell = ooze.GetCell();
                if (oozeCell == GetCell())
                {
                    CardData oozeCard = ooze.GetCardFromEquipment(0);
                    CardUsedEvent e = new CardUsedEvent(ooze.id, oozeCard.id, oozeCell.i, oozeCell.j, null,
                        2, -1, -1, 0);
                    _levelData.GetServerLogic().AddTriggeredEvent(e);
                    UseCardProcessor useCardProcessor = UseCardRequest.UseCard(ooze, oozeCard, -1, oozeCell,
                        _levelData.GetServerLogic(), -1, true, true, false);
                    e.useCardProcessor = useCardProcessor;
                }
            }
        }

        public void CheckAndApplyMines()
        {
            if (!_levelData.isServerSide || !IsMovable() || IsDead())
            {
                return;
            }
        }

        public void CheckAndApplyKillUnitsBuffs(CardData card, ServerUnit[] killedUnits, bool killWithRage, bool overwatch)
        {
            foreach (Buff buff in _buffs)
            {
                buff.CheckAndApplyKillUnits(card, killedUnits, killWithRage, overwatch);
            }
        }

        public void CheckAndApplyTriggersUsed(int triggersNum)
        {
            foreach (Buff buff in _buffs)
            {
                buff.CheckAndApplyTriggersUsed(triggersNum);
            }
        }

        public void CheckAndApplySpawnUnit(ServerUnit spawnedUnit)
        {
            foreach (Buff buff in _buffs)
            {
                buff.CheckAndApplySpawnUnits(spawnedUnit);
            }
        }

        /// <summary>
        /// Collects each buff's card for the event in buff order, keeping only cards marked
        /// isTrigger; buffs with no card are skipped.
        /// </summary>
        public List<CardData> GetBuffsTriggerCards(Buff.EventType eventType)
        {
            var cards = new List<CardData>();
            foreach (Buff buff in _buffs)
            {
                var card = buff.GetCard(eventType);
                if (card == null || !card.isTrigger)
                {
                    continue;
                }
                cards.Add(card);
            }
            return cards;
        }

        public bool IsBuffCard(CardData card)
        {
            return _buffs.Exists(o => o.GetCard() == card);
        }

        public void StartChangeFromAction()
        {
            isChangeFromAction = true;
        }

        public void EndChangeFromAction()
        {
            isChangeFromAction = false;
        }

        #region Save/Load

        /// <summary>
        /// Reads the six constructor values in the order Save writes them and rebuilds the unit
        /// from its UnitsDB record, which reruns the level-based setup. Load then overwrites the
        /// saved state.
        /// </summary>
        public static ServerUnit LoadUnit(BinaryReader reader, LevelData levelData, byte version)
        {
            // Read constructor's params.
            int questObjectId = reader.ReadInt32();
            int unitId = reader.ReadInt32();
            int lvl = reader.ReadInt32();
            int team = reader.ReadInt32();
            int gameDeckId = reader.ReadInt32();
            int gameDataId = reader.ReadInt32();

            UnitData serverUnitData = UnitsDB.Get(gameDataId);
            ServerUnit unit = new ServerUnit(questObjectId, unitId, serverUnitData, lvl, levelData, team,
                gameDeckId);
            // Read saved fields.
            unit.Load(reader, version);
            return unit;
        }

        /// <summary>
        /// Reads fields in exactly the order Save writes them, so that order is the format. Health
        /// is clamped to the constructor's maxHealth. A death card id of -1 keeps the constructor's
        /// death card, and an owner id of 0 means no owner; other owners are looked up through
        /// level data. The deck is cleared first, while the used pile and the hand are appended to.
        /// </summary>
        private void Load(BinaryReader reader, byte version)
        {
            defencePoints = reader.ReadInt32();
            direction = (Direction) reader.ReadByte();
            health = reader.ReadInt32();
            health = GameUtils.Clamp(health, 0, maxHealth);
            _actionsCount = reader.ReadInt32();
            aiBehavior = (BehaviorType) reader.ReadByte();
            creepGroup = reader.ReadInt32();
            _effort = reader.ReadInt32();
            _firstFill = reader.ReadBoolean();
            isEnraged = reader.ReadBoolean();
            _overwatchUsed = reader.ReadBoolean();
            _rage = reader.ReadSingle();
            _statusIdCounter = reader.ReadInt32();
            spawnerUnitIndex = reader.ReadInt32();
            _usedCardsInCurrentTurn = reader.ReadInt32();
            // Death card.
            int deathCardId = reader.ReadInt32();
            if (deathCardId != -1)
                deathCard = CardsDB.Get(deathCardId);
            deathCardModifierVal = reader.ReadInt32();

            // Owner.
            int ownerId = reader.ReadInt32();
            if (ownerId != 0)
                owner = _levelData.FindUnit(ownerId);

            // Position.
            CellData cell = _levelData.map.GetCellData(reader.ReadByte(), reader.ReadByte());
            SetCell(cell);

            // Deck.
            int deckCardsCount = reader.ReadInt32();
            _deck.Clear();
            for (int i = 0; i < deckCardsCount; i++)
            {
                _deck.Add(CardsDB.Get(reader.ReadInt32()));
            }

            // Used cards.
            int usedCardsCount = reader.ReadInt32();
            for (int i = 0; i < usedCardsCount; i++)
            {
                _usedCards.Add(CardsDB.Get(reader.ReadInt32()));
            }

            // Hand.
            int handCardsCount = reader.ReadInt32();
            for (int i = 0; i < handCardsCount; i++)
            {
                _hand.Add(CardsDB.Get(reader.ReadInt32()));
            }

            // Equipment.
            foreach (var slot in _equipment)
            {
                int cardId = reader.ReadInt32();
                if (cardId == 0)
                {
                    slot.card = null;
                    continue;
                }
                slot.card = CardsDB.Get(cardId);
                slot.ammoCapacity = reader.ReadInt32();
                int weaponImprovementId = reader.ReadInt32();
                if (weaponImprovementId != 0)
                {
                    slot.weaponImprovement = CardsDB.Get(weaponImprovementId);
                }
            }

            // Status.
            int statusesCount = reader.ReadInt32();
            for (int i = 0; i < statusesCount; i++)
            {
                // Statuses are rebuilt directly with their saved ids, bypassing AddStatus, so no
                // merging or listener call takes place.
                Status status = new Status();
                status.id = reader.ReadInt32();
                Status.Type statusType = (Status.Type) reader.ReadByte();
                CardData statusCard = CardsDB.Get(reader.ReadInt32());
                int power = reader.ReadInt32();
                int duration = reader.ReadInt32();
                status.userId = reader.ReadInt32();
                status.userTeam = reader.ReadInt32();
                status.SetData(statusType, statusCard, power, duration);
                status.SetUnit(this);
                _statuses.Add(status);
            }

            // Buffs.
            int buffsCount = reader.ReadInt32();
            for (int i = 0; i < buffsCount; i++)
            {
                // Each buff reads its own data and is then bound to this unit through AddBuff.
                Buff buff = new Buff();
                buff.Load(reader, this);
                AddBuff(buff);
            }

            // visibilityRange exists only in saves of version 5 or later.
            if (version > 4)
                visibilityRange = reader.ReadInt32();
        }

        /// <summary>
        /// Writes the constructor values first so LoadUnit can rebuild the unit, then the state in
        /// Load's read order. Requires a cell, whose i and j are written as single bytes. A death
        /// card id of -1 and an owner id of 0 mean none, and an empty equipment slot is written as
        /// a single 0. visibilityRange is always written last.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            // Save constructor params.
            writer.Write(questObjectId);
            writer.Write(id);
            writer.Write(unitLevel);
            writer.Write(team);
            writer.Write(deckId);
            writer.Write(dataId);

            // Save fields.
            writer.Write(defencePoints);
            writer.Write((byte) direction);
            writer.Write(health);
            writer.Write(_actionsCount);
            writer.Write((byte) aiBehavior);
            writer.Write(creepGroup);
            writer.Write(_effort);
            writer.Write(_firstFill);
            writer.Write(isEnraged);
            writer.Write(_overwatchUsed);
            writer.Write(_rage);
            writer.Write(_statusIdCounter);
            writer.Write(spawnerUnitIndex);
            writer.Write(_usedCardsInCurrentTurn);

            // Save Death Card ID.
            if (deathCard != null)
                writer.Write(deathCard.id);
            else
                writer.Write(-1);
            writer.Write(deathCardModifierVal);

            // Save Owner ID.
            writer.Write(owner != null ? owner.id : 0);

            // Save position.
            writer.Write((byte) _cell.i);
            writer.Write((byte) _cell.j);

            // Save cards.
            writer.Write(_deck.Count);
            foreach (var card in _deck)
            {
                writer.Write(card.id);
            }
            writer.Write(_usedCards.Count);
            foreach (var card in _usedCards)
            {
                writer.Write(card.id);
            }
            writer.Write(_hand.Count);
            foreach (var card in _hand)
            {
                writer.Write(card.id);
            }

            // Save equipment.
            foreach (var slot in _equipment)
            {
                writer.Write(slot.card != null ? slot.card.id : 0);
                if (slot.card == null)
                {
                    continue;
                }
                writer.Write(slot.ammoCapacity);
                writer.Write(slot.weaponImprovement != null ? slot.weaponImprovement.id : 0);
            }

            // Save statuses.
            writer.Write(_statuses.Count);
            foreach (var status in _statuses)
            {
                writer.Write(status.id);
                writer.Write((byte) status.type);
                writer.Write(status.card.id);
                writer.Write(status.power);
                writer.Write(status.duration);
                writer.Write(status.userId);
                writer.Write(status.userTeam);
            }

            // Save buffs.
            writer.Write(_buffs.Count);
            foreach (var buff in _buffs)
            {
                buff.Save(writer);
            }

            writer.Write(visibilityRange);
        }

        #endregion

        /// <summary>
        /// Returns ids in hand order and throws on a null entry; the drop methods leave nulls only
        /// between setting entries to null and RemoveAll.
        /// </summary>
        public int[] GetCardsIdsFromHand()
        {
            int[] idsArray = new int[_hand.Count];
            for (int i = 0, length = _hand.Count; i < length; i++)
            {
                if (_hand[i] == null)
                {
                    throw new Exception("Null in hand! Unit " + id);
                }
                idsArray[i] = _hand[i].id;
            }
            return idsArray;
        }
    }
}
