/*
 * Reply that syncs game state: a list of UnitInfo snapshots built from ServerUnit objects, plus an
 * error string. Each UnitInfo copies a unit's id, type, team, stats, cell, direction, hand card
 * ids and two equipment slots. Snapshots can be compared with Equals and printed with ToString.
 */
using System;
using System.Collections.Generic;
using SelroVan.GameData;

namespace SelroVan.Operations
{
    public class SyncGameResponse : AbstractResponse
    {
        [DataAttribute(code = 0)]
        public List<UnitInfo> units;
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        [DataAttribute(code = 1)]
        public string error = string.Empty;

        public SyncGameResponse() : base(OperationCodes.SyncGame)
        {
            // units starts as an empty list, so entries can be added without a null check.
            this.units = new List<UnitInfo>();
        }

        /// <summary>
        /// Snapshot of one unit. The constructor taking a ServerUnit fills it through Init.
        /// </summary>
        [SendableClass]
        public class UnitInfo : IEquatable<UnitInfo>
        {
            [DataAttribute(code = 0)]
            public int id;
            [DataAttribute(code = 1)]
            public ServerUnit.UnitType type;
            [DataAttribute(code = 2)]
            public int team;
            [DataAttribute(code = 3)]
            public int health;
            [DataAttribute(code = 4)]
            public int effort;
            [DataAttribute(code = 5)]
            public int defence;
            /// <summary>
            /// Taken from GetRagePercent. Equals compares it with a tolerance rather than exactly.
            /// </summary>
            [DataAttribute(code = 6)]
            public float rage;
            /// <summary>
            /// cellI and cellJ are the i and j of the unit's GetCell result.
            /// </summary>
            [DataAttribute(code = 7)]
            public int cellI;
            [DataAttribute(code = 8)]
            public int cellJ;
            [DataAttribute(code = 9)]
            public ServerUnit.Direction direction;
            /// <summary>
            /// Defaults to an empty list. Init replaces it only when the unit's hand is non-null,
            /// so a unit without a hand gives an empty list.
            /// </summary>
            [DataAttribute(code = 10, isOptional = true)]
            public List<int> hand = new List<int>();

            /// <summary>
            /// A slot value of 0 means the slot was missing or empty when Init ran.
            /// </summary>
            [DataAttribute(code = 11, isOptional = true)]
            public int slot1Card;
            [DataAttribute(code = 12, isOptional = true)]
            public int slot1Ammo;
            [DataAttribute(code = 13, isOptional = true)]
            public int slot2Card;
            [DataAttribute(code = 14, isOptional = true)]
            public int slot2Ammo;


            /// <summary>
            /// Leaves every field at its default, with hand as an empty list.
            /// </summary>
            public UnitInfo()
            {

            }

            public UnitInfo(ServerUnit unit)
            {
                Init(unit);
            }

            private void Init(ServerUnit unit)
            {
                this.id = unit.id;
                this.type = unit.GetUnitType();
                this.team = unit.team;
                this.effort = unit.GetEffort();
                this.cellI = unit.GetCell().i;
                this.cellJ = unit.GetCell().j;
                this.health = unit.health;
                this.defence = unit.defencePoints;
                this.rage = unit.GetRagePercent();
                this.direction = unit.direction;

                // The hand becomes the card ids in the hand's own order, sized to its count.
                // Equals compares them in that same order.
                if (unit.GetHand() != null)
                {
                    this.hand = new List<int>(unit.GetHand().Count);
                    foreach (CardData cardData in unit.GetHand())
                    {
                        this.hand.Add(cardData.id);
                    }
                }

                // Slot 1 is equipment index 0 and slot 2 is index 1. A card id falls back to 0
                // when the array is null or too short, the entry is null, or the entry has no
                // card. Ammo falls back to 0 in the same cases, except that an entry without a
                // card still gives its ammoCapacity. Example: an array of length 1 gives slot2Card
                // 0 and slot2Ammo 0.
                this.slot1Card = unit.GetEquipment() != null && unit.GetEquipment().Length > 0 && unit.GetEquipment()[0] != null && unit.GetEquipment()[0].card != null ? unit.GetEquipment()[0].card.id : 0;
                this.slot1Ammo = unit.GetEquipment() != null && unit.GetEquipment().Length > 0 && unit.GetEquipment()[0] != null ? unit.GetEquipment()[0].ammoCapacity : 0;
                this.slot2Card = unit.GetEquipment() != null && unit.GetEquipment().Length > 1 && unit.GetEquipment()[1] != null && unit.GetEquipment()[1].card != null ? unit.GetEquipment()[1].card.id : 0;
                this.slot2Ammo = unit.GetEquipment() != null && unit.GetEquipment().Length > 1 && unit.GetEquipment()[1] != null ? unit.GetEquipment()[1].ammoCapacity : 0;
            }

            /// <summary>
            /// Checks id, type, health, effort, defence, rage, cell, direction, hand and slots in
            /// that order. It returns false at the first difference, and also when other is null.
            /// </summary>
            public bool Equals(UnitInfo other)
            {
                if (other == null)
                {
                    return false;
                }
                if (this.id != other.id)
                {
                    return false;
                }
                if (this.type != other.type)
                {
                    return false;
                }
                if (this.health != other.health)
                {
                    return false;
                }
                if (this.effort != other.effort)
                {
                    return false;
                }
                if (this.defence != other.defence)
                {
                    return false;
                }
                if (this.defence != other.defence)
                {
                    return false;
                }
                // Rage differences up to 1e-05 are ignored, so 0.5 and 0.500001 count as equal,
                // while 0.5 and 0.501 do not.
                if (Math.Abs(this.rage - other.rage) > 1e-05f)
                {
                    return false;
                }
                if (this.cellI != other.cellI)
                {
                    return false;
                }
                if (this.cellJ != other.cellJ)
                {
                    return false;
                }
                if (this.direction != other.direction)
                {
                    return false;
                }

                // A null hand is treated as empty, so null and an empty list compare equal. Hands
                // must match in length and order, so [1,2] differs from [2,1].
                var myHand = this.hand ?? new List<int>();
                var otherHand = other.hand ?? new List<int>();
                if (myHand.Count != otherHand.Count)
                {
                    return false;
                }
                for (int i = 0; i < myHand.Count; i++)
                {
                    if (myHand[i] != otherHand[i])
                    {
                        return false;
                    }
                }
                if (this.slot1Card != other.slot1Card)
                {
                    return false;
                }
                if (this.slot1Ammo != other.slot1Ammo)
                {
                    return false;
                }
                if (this.slot2Card != other.slot2Card)
                {
                    return false;
                }
                if (this.slot2Ammo != other.slot2Ammo)
                {
                    return false;
                }
                return true;
            }

            public override string ToString()
            {
                // The comma in rage is replaced with a dot, so cultures that use a comma decimal
                // separator print the same text: 0,5 becomes 0.5.
                return "UnitInfo{id:" + id +
                    "; type:" + type +
                    "; team:" + team +
                    "; health:" + health +
                    "; effort:" + effort +
                    "; defence:" + defence +
                    "; rage:" + this.rage.ToString().Replace(',', '.') +
                    "; cell(" + cellI + "," + cellJ + ")" +
                    "; direction:" + direction +
                    "; slot1Card:" + slot1Card +
                    "; slot1Ammo:" + slot1Ammo +
                    "; slot2Card:" + slot2Card +
                    "; slot2Ammo:" + slot2Ammo +
                    ";hand:" + ArrayUtils.ToString(hand) +
                    "; }";
            }
        }
    }
}
