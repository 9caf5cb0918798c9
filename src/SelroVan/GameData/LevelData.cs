/*
 * Holds one level's live state: the cell map, all units with oozes and land mines kept as
 * sublists, spawners, trigger zones, the turn counter and the aggroed creep groups. Game events go
 * to the quest manager first and then to the registered listeners. Movement code calls VisitCell
 * and VisitTriggers for each step, which set off mines, power-ups and chests. Load and Save read
 * and write one versioned binary layout in the same order: map, units, spawners, trigger zones,
 * turn, then groups. Zones name units by id, so units must be read before zones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelroVan.AI;
using SelroVan.GameEvents;
using SelroVan.QuestEvents;

namespace SelroVan.GameData
{
    public class LevelData
    {
        public enum SpecialParameters
        {
            /// <summary>
            /// Random is another name for RND; both are 0.
            /// </summary>
            RND = 0,
            Random = RND
        }

        // 5: units are written with their visibility range
        public const byte VERSION = 5;

        /// <summary>
        /// Bit flags packed into one byte per cell by SaveMap and tested by LoadMap; each is a
        /// distinct bit, so a shootable, always busy cell is written as 1 | 4 = 5.
        /// </summary>
        private const byte CELL_SHOOTABLE = 1;
        private const byte CELL_CAN_JUMP_OVER = 2;
        private const byte CELL_ALWAYS_BUSY = 4;

        /// <summary>
        /// Load swaps in a new CellMapData, so a reference taken to the old map keeps pointing at
        /// the previous level's cells.
        /// </summary>
        public CellMapData map;
        public readonly bool isServerSide;
        public int currentTurn;

        /// <summary>
        /// Holds every added unit, dead ones included; oozes and landMines are subsets kept in step
        /// by AddUnit and RemoveDeadUnit.
        /// </summary>
        public readonly List<ServerUnit> units = new List<ServerUnit>();
        public readonly List<ServerUnit> oozes = new List<ServerUnit>();
        public readonly List<ServerUnit> landMines = new List<ServerUnit>();
        public readonly List<SpawnerData> spawners = new List<SpawnerData>();
        public readonly List<TriggerZoneData> triggerZones = new List<TriggerZoneData>();
        public QuestEventManager questEventManager;

        /// <summary>
        /// Null on the client; IsHuman and Touch branch on it.
        /// </summary>
        private readonly ServerGameLogic _serverLogic;
        private readonly List<IGameEventsListener> _listeners = new List<IGameEventsListener>();
        /// <summary>
        /// Creep groups that have turned hostile; group 0 is never stored, since IsUnitAggred
        /// treats it as always hostile.
        /// </summary>
        private readonly List<int> _aggredGroups = new List<int>();
        /// <summary>
        /// True only while Load runs; SendGameEvent drops every event in that window.
        /// </summary>
        private bool _isLoading;

        public LevelData(bool isServerSide, ServerGameLogic serverLogic = null)
        {
            this.isServerSide = isServerSide;
            _serverLogic = serverLogic;
            map = new CellMapData();
        }

        public ServerGameLogic GetServerLogic()
        {
            return _serverLogic;
        }

        #region Units

        /// <summary>
        /// Returns the first unit with this id, dead or alive, or null when none has it.
        /// </summary>
        public ServerUnit FindUnit(int id)
        {
            return units.Find(unit => unit.id == id);
        }

        /// <summary>
        /// A registered occupant wins; otherwise the method scans for a living unit whose own cell
        /// is this one.
        /// </summary>
        public ServerUnit FindUnit(CellData cell)
        {
            if (cell == null)
            {
                return null;
            }
            if (cell.occupant != null)
            {
                return cell.occupant;
            }
            return units.Find(unit => !unit.IsDead() && unit.GetCell() == cell);
        }

        /// <summary>
        /// Null and already listed units are ignored. The ooze test comes first, so a unit that
        /// reports both ooze and mine lands only in oozes.
        /// </summary>
        public void AddUnit(ServerUnit unit)
        {
            if (unit == null || units.Contains(unit))
            {
                return;
            }
            units.Add(unit);
            if (unit.IsOoze())
            {
                oozes.Add(unit);
            }
            else if (unit.IsMine())
            {
                landMines.Add(unit);
            }
        }

        /// <summary>
        /// The unit stays in units; it only leaves the ooze and mine subsets and every trigger
        /// zone. With keepCells false its cell is cleared, and Save then leaves it out.
        /// </summary>
        public void RemoveDeadUnit(ServerUnit unit, bool keepCells)
        {
            oozes.Remove(unit);
            landMines.Remove(unit);
            foreach (TriggerZoneData zone in triggerZones)
            {
                zone.RemoveUnit(unit);
            }
            if (!keepCells && unit.GetCell() != null)
            {
                unit.SetCell(null);
            }
        }

        /// <summary>
        /// Takes the highest id over all units, dead ones included, plus one: ids 3 and 7 give 8,
        /// and an empty list gives 1.
        /// </summary>
        public int GetNextUnitId()
        {
            int maxId = 0;
            foreach (ServerUnit unit in units)
            {
                if (unit.id > maxId)
                {
                    maxId = unit.id;
                }
            }
            return maxId + 1;
        }

        /// <summary>
        /// The server logic answers when present. A client uses the team table received from the
        /// server, and without an entry only team 0 counts as human, so team 1 gives false.
        /// </summary>
        public bool IsHuman(int team)
        {
            if (_serverLogic != null)
            {
                return _serverLogic.IsHumanTeam(team);
            }
            bool isHuman;
            if (ServerRequest.recievedTeamsHumanity != null &&
                ServerRequest.recievedTeamsHumanity.TryGetValue(team, out isHuman))
            {
                return isHuman;
            }
            return team == 0;
        }

        public bool IsUnitAggred(ServerUnit unit)
        {
            if (unit == null)
            {
                return false;
            }
            // A unit is hostile if it is flagged always hostile, has no creep group (0), or its
            // group was added by AddAggredGroup.
            return unit.IsAlwaysAggred() || unit.creepGroup == 0 || _aggredGroups.Contains(unit.creepGroup);
        }

        public void AddAggredGroup(int creepGroup)
        {
            // Group 0 and repeats are ignored, keeping the list free of duplicates.
            if (creepGroup != 0 && !_aggredGroups.Contains(creepGroup))
            {
                _aggredGroups.Add(creepGroup);
            }
        }

        public bool IsArena()
        {
            return questEventManager != null && questEventManager.IsArena();
        }

        #endregion

        #region Game events

        public void AddGameEventsListener(IGameEventsListener listener)
        {
            // Null and duplicate listeners are skipped, so each listener hears an event once.
            if (listener != null && !_listeners.Contains(listener))
            {
                _listeners.Add(listener);
            }
        }

        public void RemoveGameEventsListener(IGameEventsListener listener)
        {
            _listeners.Remove(listener);
        }

        // Quests hear an event first, then the other listeners (the game logic on the server, the scene on the client).
        public void SendGameEvent(GameEvent e)
        {
            // Events raised while Load runs are discarded.
            if (e == null || _isLoading)
            {
                return;
            }
            if (questEventManager != null)
            {
                questEventManager.OnGameEvent(e);
            }
            // Walks a snapshot, so a listener may add or remove listeners from inside OnGameEvent
            // without breaking the loop.
            foreach (IGameEventsListener listener in _listeners.ToArray())
            {
                listener.OnGameEvent(e);
            }
        }

        #endregion

        #region Movement

        // Returns true when the walk stops on this cell (an enemy mine). onlyCheck answers without
        // making anything happen (the client replica, which gets the results from the server).
        public bool VisitCell(ServerUnit unit, CellData cell, bool isLastStep, bool onlyCheck)
        {
            // Staying on the own cell, being unable to move, or being unable to enter trigger
            // zones means no step effects and no stop.
            if (unit == null || cell == null || cell == unit.GetCell() || !unit.IsMovable() || !unit.CanVisitTriggerZone())
            {
                return false;
            }

            // Walks a snapshot because Interact may change the list. Only the first living enemy
            // mine on the cell that reacts to steps fires, and it ends the walk even in check
            // mode.
            foreach (ServerUnit mine in landMines.ToArray())
            {
                if (mine.IsDead() || mine.GetCell() != cell || mine.team == unit.team || !mine.IsReactsOnStep())
                {
                    continue;
                }
                if (!onlyCheck)
                {
                    mine.Interact(unit);
                }
                return true;
            }

            // Power-ups and chests react only at the end of a real walk, and never on a cell where
            // a mine already stopped the unit.
            if (isLastStep && !onlyCheck)
            {
                foreach (ServerUnit powerUp in units.ToArray())
                {
                    if (powerUp.IsReactOnLastStep() && !powerUp.IsDead() && powerUp.GetCell() == cell)
                    {
                        Touch(powerUp, unit);
                    }
                }
                TouchChests(unit, cell);
            }
            return false;
        }

        /// <summary>
        /// Every zone sees every step; each zone decides from isLastStep whether to react.
        /// </summary>
        public void VisitTriggers(ServerUnit unit, CellData cell, bool isLastStep)
        {
            foreach (TriggerZoneData zone in triggerZones.ToArray())
            {
                zone.Visit(unit, cell, isLastStep);
            }
        }

        private void TouchChests(ServerUnit unit, CellData cell)
        {
            // A unit larger than one cell is treated as standing on all the cells it would cover
            // from this cell, and chests next to any of them are touched.
            CellData[] occupied = unit.size > 1 ? unit.GetOccupiedCells(cell) : new[] {cell};
            foreach (CellData c in occupied)
            {
                if (c == null || c.neighbours == null)
                {
                    continue;
                }
                foreach (CellData neighbour in c.neighbours)
                {
                    // Only a living occupant that reacts to touch is opened; empty neighbour cells
                    // have a null occupant.
                    ServerUnit chest = neighbour.occupant;
                    if (chest != null && chest.IsReactsOnTouch() && !chest.IsDead())
                    {
                        Touch(chest, unit);
                    }
                }
            }
        }

        private void Touch(ServerUnit touched, ServerUnit user)
        {
            // On the server a KillUnitsEvent for the touched unit is queued before Interact runs,
            // so the touched unit is removed after it gives its effect.
            if (_serverLogic != null)
            {
                _serverLogic.AddTriggeredEvent(new Events.KillUnitsEvent(touched.id, false));
            }
            touched.Interact(user);
        }

        #endregion

        #region Load/Save

        /// <summary>
        /// Reads exactly what Save writes and in the same order. The reader is not disposed, so the
        /// caller's stream stays open.
        /// </summary>
        public void Load(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            BinaryReader reader = new BinaryReader(stream);
            byte version = reader.ReadByte();
            // With VERSION at 5, only version 5 passes; an older or newer file raises before any
            // state changes.
            if (version < 5 || version > VERSION)
            {
                throw new Exception("LevelData: unsupported version " + version);
            }

            // The flag is reset in finally even when reading throws. Lists already cleared by then
            // stay partly filled.
            _isLoading = true;
            try
            {
                LoadMap(reader);

                // The subsets are cleared together with units, because AddUnit refills all three.
                units.Clear();
                oozes.Clear();
                landMines.Clear();
                int unitsCount = reader.ReadInt32();
                for (int k = 0; k < unitsCount; k++)
                {
                    // Each unit reads its own fields and is given the file version to pick the
                    // layout.
                    AddUnit(ServerUnit.LoadUnit(reader, this, version));
                }

                LoadSpawners(reader);
                // Zones look up their units by id through FindUnit, so this must follow the unit
                // loop.
                LoadTriggerZones(reader);

                currentTurn = reader.ReadInt32();
                // AddAggredGroup drops 0 and duplicates, so a stored list is rebuilt without them.
                _aggredGroups.Clear();
                int groupsCount = reader.ReadInt32();
                for (int k = 0; k < groupsCount; k++)
                {
                    AddAggredGroup(reader.ReadInt32());
                }
            }
            finally
            {
                _isLoading = false;
            }
        }

        public void Save(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            BinaryWriter writer = new BinaryWriter(stream);
            // The leading version byte is what Load checks first.
            writer.Write(VERSION);

            SaveMap(writer);

            // a unit off the board (died, its cells freed) has no place to be put back on
            List<ServerUnit> placed = units.FindAll(unit => unit.GetCell() != null);
            // The count covers only units still on a cell, matching the loop below.
            writer.Write(placed.Count);
            foreach (ServerUnit unit in placed)
            {
                unit.Save(writer);
            }

            writer.Write(spawners.Count);
            foreach (SpawnerData spawner in spawners)
            {
                writer.Write(spawner.id);
                writer.Write(spawner.questObjectId);
                writer.Write(spawner.team);
                writer.Write(spawner.unitsQuestObjectId);
                writer.Write(spawner.spawnUnitsCount);
                writer.Write(spawner.spawnOnStart);
                writer.Write(spawner.isPlayerSpawn);
                // The behavior is stored in one byte, and LoadSpawners reads it back the same way.
                writer.Write((byte) spawner.aiBehavior);
                writer.Write(spawner.cells.Count);
                for (int k = 0; k < spawner.cells.Count; k++)
                {
                    // Coordinates go out as single bytes, the width LoadMap and LoadSpawners read.
                    writer.Write((byte) spawner.cells[k].i);
                    writer.Write((byte) spawner.cells[k].j);
                    // A cell without a matching direction entry is written as facing Up, so the
                    // file always has one direction per cell.
                    writer.Write((byte) (k < spawner.directions.Count ? spawner.directions[k] : ServerUnit.Direction.Up));
                }
                writer.Write(spawner.units.Count);
                for (int k = 0; k < spawner.units.Count; k++)
                {
                    writer.Write(spawner.units[k]);
                    // Missing level entries default to 0 and missing weights to 1, so each unit
                    // entry always has three ints.
                    writer.Write(k < spawner.unitsLevel.Count ? spawner.unitsLevel[k] : 0);
                    writer.Write(k < spawner.unitsWeight.Count ? spawner.unitsWeight[k] : 1);
                }
            }

            writer.Write(triggerZones.Count);
            foreach (TriggerZoneData zone in triggerZones)
            {
                writer.Write(zone.questObjectId);
                writer.Write(zone.reactOnLastStep);
                writer.Write(zone.cells.Count);
                foreach (CellData cell in zone.cells)
                {
                    writer.Write((byte) cell.i);
                    writer.Write((byte) cell.j);
                }
                // Only units that were saved above are listed, so every id the zone stores can be
                // found by FindUnit on Load.
                List<ServerUnit> inZone = zone.GetUnitsInZone().FindAll(unit => placed.Contains(unit));
                writer.Write(inZone.Count);
                foreach (ServerUnit unit in inZone)
                {
                    writer.Write(unit.id);
                }
            }

            writer.Write(currentTurn);
            writer.Write(_aggredGroups.Count);
            foreach (int group in _aggredGroups)
            {
                writer.Write(group);
            }
            // Flushes so all bytes reach the stream; the writer is not disposed, leaving the
            // stream open.
            writer.Flush();
        }

        /// <summary>
        /// Builds a fresh map of the stored size, but only listed cells exist, so the grid may have
        /// holes.
        /// </summary>
        private void LoadMap(BinaryReader reader)
        {
            int cellNumI = reader.ReadInt32();
            int cellNumJ = reader.ReadInt32();
            map = new CellMapData();
            map.Build(cellNumI, cellNumJ);

            int cellsCount = reader.ReadInt32();
            for (int k = 0; k < cellsCount; k++)
            {
                CellData cell = new CellData();
                cell.i = reader.ReadByte();
                cell.j = reader.ReadByte();
                byte flags = reader.ReadByte();
                cell.isShootable = (flags & CELL_SHOOTABLE) != 0;
                cell.canJumpOver = (flags & CELL_CAN_JUMP_OVER) != 0;
                // An always busy cell also starts busy; SaveMap stores only alwaysBusy, not the
                // current busy state.
                if ((flags & CELL_ALWAYS_BUSY) != 0)
                {
                    cell.alwaysBusy = true;
                    cell.isBusy = true;
                }
                map.AddCellData(cell);
            }

            // Neighbours are linked only after all cells exist. Each cell gets its existing
            // orthogonal cells in the order j+1, j-1, i+1, i-1, so in a full grid corner (0,0)
            // gets (0,1) then (1,0).
            for (int i = 0; i < map.cellNumI; i++)
            {
                for (int j = 0; j < map.cellNumJ; j++)
                {
                    CellData cell = map.GetCellData(i, j);
                    if (cell == null)
                    {
                        continue;
                    }
                    List<CellData> neighbours = new List<CellData>(4);
                    AddIfExists(neighbours, i, j + 1);
                    AddIfExists(neighbours, i, j - 1);
                    AddIfExists(neighbours, i + 1, j);
                    AddIfExists(neighbours, i - 1, j);
                    cell.neighbours = neighbours.ToArray();
                }
            }
        }

        /// <summary>
        /// Adds the cell at (i, j) only when the map holds one there.
        /// </summary>
        private void AddIfExists(List<CellData> cells, int i, int j)
        {
            CellData cell = map.GetCellData(i, j);
            if (cell != null)
            {
                cells.Add(cell);
            }
        }

        private void SaveMap(BinaryWriter writer)
        {
            writer.Write(map.cellNumI);
            writer.Write(map.cellNumJ);

            List<CellData> cells = new List<CellData>();
            // Cells are collected row by row, i outer and j inner, skipping holes.
            for (int i = 0; i < map.cellNumI; i++)
            {
                for (int j = 0; j < map.cellNumJ; j++)
                {
                    CellData cell = map.GetCellData(i, j);
                    if (cell != null)
                    {
                        cells.Add(cell);
                    }
                }
            }

            writer.Write(cells.Count);
            foreach (CellData cell in cells)
            {
                byte flags = 0;
                if (cell.isShootable)
                {
                    flags |= CELL_SHOOTABLE;
                }
                if (cell.canJumpOver)
                {
                    flags |= CELL_CAN_JUMP_OVER;
                }
                if (cell.alwaysBusy)
                {
                    flags |= CELL_ALWAYS_BUSY;
                }
                writer.Write((byte) cell.i);
                writer.Write((byte) cell.j);
                writer.Write(flags);
            }
        }

        /// <summary>
        /// Spawners must be stored with ids 0, 1, 2 in order; a mismatch raises, since a spawner's
        /// id is its index in the list.
        /// </summary>
        private void LoadSpawners(BinaryReader reader)
        {
            spawners.Clear();
            int spawnersCount = reader.ReadInt32();
            for (int k = 0; k < spawnersCount; k++)
            {
                int id = reader.ReadInt32();
                int questObjectId = reader.ReadInt32();
                int team = reader.ReadInt32();
                int unitsQuestObjectId = reader.ReadInt32();
                int spawnUnitsCount = reader.ReadInt32();
                bool spawnOnStart = reader.ReadBoolean();
                bool isPlayerSpawn = reader.ReadBoolean();
                Brain.BehaviorType aiBehavior = (Brain.BehaviorType) reader.ReadByte();
                if (id != k)
                {
                    throw new Exception("LevelData: spawner " + id + " is written at index " + k);
                }

                SpawnerData spawner = new SpawnerData(id, team, unitsQuestObjectId, spawnUnitsCount, spawnOnStart,
                    isPlayerSpawn, questObjectId, aiBehavior);
                int cellsCount = reader.ReadInt32();
                for (int c = 0; c < cellsCount; c++)
                {
                    // C# evaluates arguments left to right, so the first byte read is i and the
                    // second is j.
                    CellData cell = map.GetCellData(reader.ReadByte(), reader.ReadByte());
                    ServerUnit.Direction direction = (ServerUnit.Direction) reader.ReadByte();
                    // The direction byte has already been read, but a spawner cell outside the map
                    // stops the whole load with an error.
                    if (cell == null)
                    {
                        throw new Exception("LevelData: spawner " + id + " has a cell out of the map");
                    }
                    spawner.cells.Add(cell);
                    spawner.directions.Add(direction);
                }
                int unitsCount = reader.ReadInt32();
                for (int u = 0; u < unitsCount; u++)
                {
                    spawner.units.Add(reader.ReadInt32());
                    spawner.unitsLevel.Add(reader.ReadInt32());
                    // Each unit entry is three ints: unit, level and weight, in the order Save
                    // writes them.
                    spawner.unitsWeight.Add(reader.ReadInt32());
                }
                spawners.Add(spawner);
            }
        }

        /// <summary>
        /// Unlike spawners, zone cells outside the map and unit ids that match no loaded unit are
        /// skipped without an error.
        /// </summary>
        private void LoadTriggerZones(BinaryReader reader)
        {
            triggerZones.Clear();
            int zonesCount = reader.ReadInt32();
            for (int k = 0; k < zonesCount; k++)
            {
                int questObjectId = reader.ReadInt32();
                bool reactOnLastStep = reader.ReadBoolean();
                TriggerZoneData zone = new TriggerZoneData(questObjectId, reactOnLastStep);
                int cellsCount = reader.ReadInt32();
                for (int c = 0; c < cellsCount; c++)
                {
                    CellData cell = map.GetCellData(reader.ReadByte(), reader.ReadByte());
                    if (cell != null)
                    {
                        zone.cells.Add(cell);
                    }
                }
                int unitsCount = reader.ReadInt32();
                for (int u = 0; u < unitsCount; u++)
                {
                    ServerUnit unit = FindUnit(reader.ReadInt32());
                    if (unit != null)
                    {
                        // Units are added straight to the zone's own list, without calling any
                        // visit logic.
                        zone.GetUnitsInZone().Add(unit);
                    }
                }
                triggerZones.Add(zone);
            }
        }

        #endregion
    }
}
