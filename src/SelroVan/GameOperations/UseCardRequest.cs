/*
 * Handles a unit playing one card from its hand. ExecuteImpl checks that the named unit is current
 * and may still act, and can replace its hand with the client's copy. It then verifies the card
 * id, marks the card used, and dispatches by action to moving, using, equipping or reloading.
 * Afterwards it applies card-use statuses and oozes, reports the use, sets the response and
 * broadcasts a CardUsedEvent. The static UseCard takes the game logic as a parameter, so it can
 * run a card effect without a request instance.
 */
using SelroVan.GameData;
using SelroVan.Operations;
using SelroVan.PathFind;
using SelroVan.Statuses;
using SelroVan.Utils;

namespace SelroVan.GameOperations {
    public class UseCardRequest : AbstractGameOperation {
        /// <summary>
        /// Codes for the action field; any other value matches no case, so only the shared steps
        /// after the switch run.
        /// </summary>
        public const byte ACTION_MOVE = 1;
        public const byte ACTION_USE = 2;
        public const byte ACTION_EQUIP = 3;
        public const byte ACTION_RELOAD = 4;

        [DataAttribute(code = 0)]
        public byte action;
        [DataAttribute(code = 1)]
        public int cardIndex;
        [DataAttribute(code = 2, isOptional = true)]
        public int equipSlot;
        [DataAttribute(code = 3, isOptional = true)]
        public int targetCellI;
        [DataAttribute(code = 4, isOptional = true)]
        public int targetCellJ;
        /// <summary>
        /// -1 means no rage attack; any other value makes UseItem require usable rage and reset it.
        /// </summary>
        [DataAttribute(code = 5, isOptional = true)]
        public int qtePercent = -1;
        /// <summary>
        /// -1 keeps the current facing; otherwise Move applies this direction once the unit is
        /// allowed to turn.
        /// </summary>
        [DataAttribute(code = 6, isOptional = true)]
        public int moveDirection = -1;
        [DataAttribute(code = 7, isOptional = true)]
        public int cardId = -1;
        /// <summary>
        /// With the default -1 no unit is looked up, so the request throws. cardId's -1, by
        /// contrast, just skips the card match check.
        /// </summary>
        [DataAttribute(code = 8, isOptional = true)]
        public int unitId = -1;
        /// <summary>
        /// When non-empty, it replaces the unit's hand before cardIndex is read, so the index
        /// follows the client's hand.
        /// </summary>
        [DataAttribute(code = 9, isOptional = true)]
        public int[] cardsInHand;

        public UseCardRequest() : base(OperationCodes.UseCard) {
        }
        

        protected override void ExecuteImpl() {
            ServerUnit unit = null;
            if (unitId >= 0) {
                unit = serverLogic.GetLevel().FindUnit(unitId);
            }
            // Passes when the found unit is the current one, or when no unit is current at all.
            if (unit == null || unit != serverLogic.GetCurrentUnit() && serverLogic.GetCurrentUnit() != null) {
                var currentUnit = serverLogic.GetCurrentUnit();
                throw new System.Exception("UseCardRequest: Unit not found or is not current. unitId = " + unitId + ", currentUnitId = " + (currentUnit != null ? currentUnit.id.ToString() : "null"));
            }

            if (!unit.CanUseCards()) {
                throw new System.Exception("Unit has no actions left!");
            }

            if (cardsInHand != null && cardsInHand.Length > 0) {
                unit.SetHand(cardsInHand);
            }

            var card = unit.GetCard(cardIndex);
            if (cardId >= 0 && card.id != cardId) {
                throw new System.Exception(string.Format("UseCardRequest: cards don't match! serverCard: {0}, clientCard: {1}", card.id, cardId));
            }

            // May be null; the broadcast step at the end then falls back to the unit's cell.
            var target = serverLogic.GetLevel().map.GetCellData(targetCellI, targetCellJ);
            unit.CardUsed(cardIndex, action);

            UseCardProcessor processor = null;

            switch (action) {
                case ACTION_MOVE:
                    Move(unit, card, target);
                    break;
                case ACTION_USE:
                    processor = UseItem(unit, card, cardIndex, target);
                    break;
                case ACTION_EQUIP:
                    EquipItem(unit, card, equipSlot, false);
                    break;
                case ACTION_RELOAD:
                    EquipItem(unit, card, equipSlot, true);
                    break;
            }
            serverLogic.CheckAndApplyStatuses(Status.Type.UnitUseCard, unit);
            serverLogic.CheckAndApplyOozes(unit);
            unit.SendUnitUseCard(card.id, action);
            response = new UseCardResponse(processor, action);
            // If the unit's cell is null too, no CardUsedEvent is broadcast, though the response
            // is already set.
            if (target == null) {
                target = unit.GetCell();
            }
            if (target != null) {
                serverLogic.BroadcastUserEvent(new Events.CardUsedEvent(unit.id, card.id, target.i, target.j, processor, action, cardIndex, qtePercent, equipSlot));
            }
        }

        /// <summary>
        /// A jump first checks the straight line: a teleport needs only existing cells, and a
        /// normal jump also needs cells it can jump over. The found path must cost no more than the
        /// card's points, or the method throws with diagnostics. Walking stops at the first path
        /// cell whose VisitCell returns true. If no visit does, the unit is put on target and
        /// allowed to turn.
        /// </summary>
        private void Move(ServerUnit unit, CardData card, CellData target) {

            // The unit's own cell counts as free, and targeting it skips movement and only allows
            // turning.
            if (target.isBusy && target.occupant != unit) {
                throw new System.Exception(string.Format("Target cell ({0} : {1}) is busy! Occupant = {2}, Card = {3}", target.i, target.j, target.occupant, card.name));
            }

            bool moved = false;

            if (unit.GetCell() != target) {
                bool canJump = card.IsJump();
                bool isTeleport = card.IsTeleport();
                // Move points when walking and jump range when jumping; the same number bounds
                // both FindPath and the cost check.
                int movePoints = card.GetMovePointsOrJumpRange(unit);

                if (canJump) {
                    bool unreachable;
                    if (isTeleport) {
                        unreachable = !BulletTracer.TraceNullAndJumpOver(unit.GetCell().i, unit.GetCell().j, target.i, target.j, serverLogic.GetLevel().map.IsExist);
                    } else {
                        unreachable = !BulletTracer.TraceNullAndJumpOver(unit.GetCell().i, unit.GetCell().j, target.i, target.j, serverLogic.GetLevel().map.IsExistAndCanJumpOver);
                    }
                    if (unreachable) {
                        throw new System.Exception("Target cell is unreachable for jump! " + target);
                    }
                }

                var path = PathFinder.FindPath(serverLogic.GetLevel(), unit, unit.GetCell(), target, canJump, movePoints, false);

                // For example, with 4 points a path of cost 5 throws just as a missing path does.
                // The message collects mission, PvP flag and cells for the logs.
                if (path == null || path.TotalCost > movePoints) {
                    int missionId = serverLogic.GetLevel() != null && serverLogic.GetLevel().GetServerLogic() != null && serverLogic.GetLevel().GetServerLogic().GetMission() != null ? serverLogic.GetLevel().GetServerLogic().GetMission().id : -1;
                    bool isPvp = missionId > 0 ? serverLogic.GetLevel().GetServerLogic().IsPvpGame : false;
                    throw new System.Exception("target cell is too far! path=" + (path == null ? "null" : path.TotalCost.ToString()) + ";card_id: " + card.id + "; mission: " + missionId + "; is_pvp: " + isPvp + "; start_cell: " + unit.GetCell() + "; end_cell: " + target + "; isJump: " + canJump + "; move_points: " + movePoints + ";");
                }

                var toVisit = unit.GetLevelData();

                // Starts at target, so after a jump, which skips the walking loop, triggers run
                // along the path up to target.
                var lastCell = target;

                if (canJump) {
                    moved = toVisit.VisitCell(unit, target, true, false);
                    if (moved) {
                        var current = unit.GetCell();
                        unit.SetCell(target);
                        unit.SetDirection(GameUtils.GetDirection(current, target));
                    }
                } else {
                    foreach (CellData pathCell in path) {
                        if (toVisit.VisitCell(unit, pathCell, pathCell.Equals(target), false)) {
                            unit.SetCell(pathCell);
                            unit.SetDirection(GameUtils.GetDirection(lastCell, pathCell));
                            moved = true;
                            lastCell = pathCell;
                            break;
                        } else {
                            lastCell = pathCell;
                        }
                    }
                }

                // When a visit returned true, canUnitTurn is left as it was.
                if (moved == false) {
                    unit.SetCell(target);
                    serverLogic.canUnitTurn = true;
                }

                // Triggers run for each path cell up to and including lastCell, flagging only that
                // one, so cells beyond the stop cell trigger nothing.
                foreach (CellData cell in path) {
                    toVisit.VisitTriggers(unit, cell, cell == lastCell);
                    if (cell == lastCell) {
                        break;
                    }
                }

                serverLogic.CheckAndApplyOverwatch(unit);

			} else {
                serverLogic.canUnitTurn = true;
            }

            // The facing change is added as a triggered event rather than broadcast here.
            if (serverLogic.canUnitTurn && moveDirection != -1) {
                serverLogic.ChangeUnitDirecton((ServerUnit.Direction)moveDirection);
                serverLogic.AddTriggeredEvent(new Events.UnitChangedDirectionEvent((ServerUnit.Direction)moveDirection));
            }
        }

        /// <summary>
        /// Throws unless rage is usable, then resets rage before the card effect runs with that
        /// percent.
        /// </summary>
        private UseCardProcessor UseItem(ServerUnit unit, CardData card, int cardIndex, CellData target) {
            if (qtePercent != -1) { // we use rage
                if (unit.CanUseRage() == false) {
                    throw new System.Exception("Can't use qte rage with buff SpecialType.CantUseRageQte or Rage not full");
                }
                unit.ResetRage();
            }
            var processor = UseCard(unit, card, cardIndex, target, serverLogic, qtePercent);
            return processor;
        }

        /// <summary>
        /// Sets up a processor for the level and adds any extra modifier parameters; with use false
        /// it returns the processor unapplied. After applying, checkKilledUnits processes delayed
        /// events and then reads the logic's died units. Kill-unit buffs go to the unit's owner
        /// when that owner is alive, else to the unit itself, and a rage attack also triggers
        /// RageAttack buffs.
        /// </summary>
        public static UseCardProcessor UseCard(ServerUnit unit, CardData card, int cardIndex, CellData target, ServerGameLogic serverLogic, int qtePercent = -1, bool use = true, bool checkKilledUnits = true, bool isOverwatch = false, int[] additionalParamenetrs = null) {
            var processor = new UseCardProcessor();
            processor.Setup(unit, card, cardIndex, target, serverLogic.GetLevel(), qtePercent, true);
            if (additionalParamenetrs != null && additionalParamenetrs.Length > 0) {
                processor.AddCustomModifierParameters(additionalParamenetrs);
            }
            if (use) {
                processor.Use();
                //apply killUnit buffs only for current unit
                if (checkKilledUnits) {
                    serverLogic.ProcessDelayedEvents();
                    var usedUnit = unit;
                    if (unit.owner != null && unit.owner.IsDead() == false) {
                        usedUnit = unit.owner;
                    }
                    usedUnit.CheckAndApplyKillUnitsBuffs(card, serverLogic.GetDiedUnits().ToArray(), qtePercent != -1, isOverwatch);
                    if (qtePercent != -1) {
                        usedUnit.CheckAndApplyBuffs(SelroVan.Buffs.Buff.EventType.RageAttack);
                    }
                }
            }
            return processor;
        }

        private void EquipItem(ServerUnit unit, CardData card, int equipSlot, bool reload) {
            if (reload) {
                unit.Reload(card, equipSlot);
            } else {
                unit.Equip(card, equipSlot);
            }
        }
    }
}
