/*
 * Runs one level scene of a turn-based game on the client. Awake finds the scene's camera, map, UI
 * and spawners, registers for server messages and loads the level data, preferring a saved game
 * over the level export. Start then ties map cells to that data and scene units to server units.
 * Server events wait in _serverEvents, and Update plays them in order only while the
 * LogicProcessor allows it. Player commands pass CanGiveOrder and go to the processor or to
 * ServerRequest. Offline games are saved on pause, on quit and at each player-controlled turn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using SelroVan;
using SelroVan.Events;
using SelroVan.GameData;
using SelroVan.GameEvents;
using SelroVan.Operations;
using SelroVan.QuestEvents;
using SelroVan.Statuses;

public class GameLogic : SingletonOneScene<GameLogic>, IPhotonListener
{
	public enum Events
	{
		BulletHit,
		Death,
		EndMove,
		Hit,
		HitCollider,
		HitColliderInUnit,
		HitSpawnBullet,
		Jump,
		TakeDamage
	}

	/// <summary>
	/// Appended to the level name to form the persistent file of a resumed game; that one stream
	/// holds the level data followed by its quest events.
	/// </summary>
	private const string SAVED_GAME_SUFFIX = "_saved_game";
	/// <summary>
	/// Prefix for the level export and its quest file, so a level "L1" reads /Export/L1 and
	/// /Export/L1_events.
	/// </summary>
	private const string EXPORT_PATH = "/Export/";

	public GameUI gameUi;

	public int pvpOldLegendaryLadderPlace { get; set; }

	private LevelData _level;
	private CellMap _map;
	private CameraMovement _cameraMovement;
	private WavesCounterUI _wavesCounter;
	private LogicProcessor _logicProcessor;
	/// <summary>
	/// Client units on the board; each gets its ServerUnit through AddUnit, and none appears twice.
	/// </summary>
	private readonly List<Unit> _units = new List<Unit>();
	private readonly List<Spawner> _spawners = new List<Spawner>();
	/// <summary>
	/// Server events waiting to be played, taken from the front in arrival order.
	/// </summary>
	private readonly List<AbstractEvent> _serverEvents = new List<AbstractEvent>();

	private Unit _currentUnit;
	private float _groundHeight;
	/// <summary>
	/// True until the first unit turn arrives; SaveGame writes nothing while it is set.
	/// </summary>
	private bool _isMissionStarting = true;
	private bool _isGameFromSave;
	/// <summary>
	/// Set when the player passes, which blocks control of the current unit until the next UnitTurn
	/// clears it.
	/// </summary>
	private bool _isTurnPassed;
	private bool _gameEnded;
	/// <summary>
	/// Request to show the player's controls once logic and waiting server events are done;
	/// UpdateControls consumes it.
	/// </summary>
	private bool _needShowControls;
	/// <summary>
	/// The processor's working state on the previous frame, so UpdateControls can notice the frame
	/// where work ends.
	/// </summary>
	private bool _wasLogicWorking;
	/// <summary>
	/// While true, our team's dead main hero stays on the board so that it can be revived.
	/// </summary>
	private bool _mainHeroCanRevive = true;
	/// <summary>
	/// The mission's forced mate replaces only the first non-hero unit that a player spawner
	/// spawns.
	/// </summary>
	private bool _forcedMateSpawned;
	/// <summary>
	/// Set when a camera move locked input; Update unlocks input once the camera stops.
	/// </summary>
	private bool _unlockCameraInputAfterMove;

	// The client's level hears its own game events (quests, deaths, spawns) and hands them to the processor
	private class LevelEventsListener : IGameEventsListener
	{
		private readonly GameLogic _owner;

		public LevelEventsListener(GameLogic owner)
		{
			_owner = owner;
		}

		public void OnGameEvent(GameEvent e)
		{
			if (_owner._logicProcessor != null)
			{
				_owner._logicProcessor.OnGameEvent(e);
			}
			// A change of a quest global parameter also refreshes the waves counter, when the
			// scene has one.
			if (e.id == GameEventType.ChangeQuestGlobalParam && _owner._wavesCounter != null)
			{
				_owner._wavesCounter.QuestChanged();
			}
		}
	}

	#region Unity events

	/// <summary>
	/// LoadLevel must run before the listener is added and before Start, because LinkCells and
	/// CreateLevelUnits read _level. A level without an export throws here.
	/// </summary>
	private void Awake()
	{
		if (gameUi == null)
		{
			gameUi = (GameUI)FindObjectOfType(typeof(GameUI));
		}
		_map = (CellMap)FindObjectOfType(typeof(CellMap));
		_cameraMovement = (CameraMovement)FindObjectOfType(typeof(CameraMovement));
		foreach (UnityEngine.Object spawner in FindObjectsOfType(typeof(Spawner)))
		{
			_spawners.Add((Spawner)spawner);
		}

		ServerRequest.SetPhotonListener(this);
		ServerRequest.CheckLocalGameCreated();

		LoadLevel();
		_logicProcessor = new LogicProcessor();
		_level.AddGameEventsListener(new LevelEventsListener(this));
	}

	private void Start()
	{
		LinkCells();
		CreateLevelUnits();

		// A resumed game gets the processor's post-load preparation, with the loading flag raised
		// only for that call.
		if (_isGameFromSave)
		{
			_logicProcessor.SetIsLoading(true);
			_logicProcessor.PrepareAfterLoading();
			_logicProcessor.SetIsLoading(false);
		}

		if (_map != null)
		{
			_map.UpdateGrid();
		}
		_wavesCounter = (WavesCounterUI)FindObjectOfType(typeof(WavesCounterUI));
		if (_wavesCounter != null)
		{
			_wavesCounter.Init(_level.questEventManager);
		}
		// Controls stay hidden until a UnitTurn from the server makes a unit current.
		SetUnitControlsVisible(false);

		ServerRequest.SendGameReady();
	}

	private void Update()
	{
		// Pumps the server connection every frame, even when there is no processor.
		ServerRequest.LocalUpdate();

		if (_logicProcessor == null)
		{
			return;
		}

		// Each frame first advances running logic, then plays waiting server events, then decides
		// whether controls may reappear.
		_logicProcessor.Update();
		PlayServerEvents();
		UpdateControls();

		// Input locked by CenterCameraOnObject comes back once the camera stops moving, or at once
		// when there is no camera.
		if (_unlockCameraInputAfterMove && (_cameraMovement == null || !_cameraMovement.IsMove()))
		{
			_unlockCameraInputAfterMove = false;
			if (_cameraMovement != null)
			{
				_cameraMovement.SetLockInput(false);
			}
		}
	}

	private void OnDestroy()
	{
		ServerRequest.SetPhotonListener(null);
	}

	private void OnApplicationPause(bool paused)
	{
		if (paused)
		{
			SaveGame();
		}
	}

	private void OnApplicationQuit()
	{
		SaveGame();
	}

	#endregion

	#region Level and units

	/// <summary>
	/// Tries the persistent saved game first. A save that fails to load is logged, and the level is
	/// then built from its export, with quest events from the optional events file. Either way,
	/// challenge rewards are precalculated afterwards.
	/// </summary>
	private void LoadLevel()
	{
		string levelName = ApplicationWrapper.loadedLevelName;

		Stream savedGame = Utils.OpenPersistentFileInput(levelName + SAVED_GAME_SUFFIX);
		if (savedGame != null)
		{
			try
			{
				_level = new LevelData(false);
				_level.Load(savedGame);
				_level.questEventManager = new QuestEventManager(ServerRequest.account, _level);
				// Quest events are read from the same stream, right after the level data.
				_level.questEventManager.Load(savedGame);
				_isGameFromSave = true;
			}
			catch (Exception e)
			{
				// the server starts anew with a saved game it can't read; so does the client
				Debug.LogError("GameLogic: the saved game can't be restored: " + e);
				_isGameFromSave = false;
			}
			finally
			{
				savedGame.Close();
			}
		}

		if (!_isGameFromSave)
		{
			// A new LevelData is made here so that nothing from a half-read save remains.
			_level = new LevelData(false);
			Stream export = Utils.LoadBinary(EXPORT_PATH + levelName);
			if (export == null)
			{
				// Without an export the level can't be built, so Awake fails at this point.
				throw new Exception("GameLogic: no export of level " + levelName);
			}
			_level.Load(export);
			export.Close();

			_level.questEventManager = new QuestEventManager(ServerRequest.account, _level);
			Stream questEvents = Utils.LoadBinary(EXPORT_PATH + levelName + "_events");
			if (questEvents != null)
			{
				_level.questEventManager.Load(questEvents);
				questEvents.Close();
			}
		}

		_level.questEventManager.PrecalculateChallengeRewards();
	}

	/// <summary>
	/// Gives each scene cell the CellData at the same i and j, with i running over cellNumX and j
	/// over cellNumZ. It skips cells missing from either side and records the lowest cell height as
	/// _groundHeight, the plane used for cursor picking.
	/// </summary>
	private void LinkCells()
	{
		if (_map == null)
		{
			Debug.LogError("GameLogic: the level has no cell map");
			return;
		}

		bool first = true;
		for (int i = 0; i < _map.cellNumX; i++)
		{
			for (int j = 0; j < _map.cellNumZ; j++)
			{
				Cell cell = _map.GetCell(i, j);
				if (cell == null)
				{
					continue;
				}

				CellData data = _level.map.GetCellData(i, j);
				if (data == null)
				{
					Debug.LogError("GameLogic: the level has no cell " + i + ", " + j);
					continue;
				}
				cell.SetData(data);

				// The first linked cell seeds the minimum, so the default 0 can't win. Cells all
				// at height 1.0 give 1.0, and heights 0.5, 0.2 and 0.8 give 0.2.
				if (first || cell.position.y < _groundHeight)
				{
					_groundHeight = cell.position.y;
					first = false;
				}
			}
		}
	}

	// The units the level starts with: those placed in the scene stand on their cells; the others
	// (a resumed game's) are made of their prefabs
	private void CreateLevelUnits()
	{
		List<Unit> sceneUnits = new List<Unit>();
		foreach (UnityEngine.Object sceneUnit in FindObjectsOfType(typeof(Unit)))
		{
			sceneUnits.Add((Unit)sceneUnit);
		}

		foreach (ServerUnit serverUnit in _level.units.ToArray())
		{
			CellData cellData = serverUnit.GetCell();
			// Dead units and units off the board get no scene object.
			if (cellData == null || serverUnit.IsDead())
			{
				continue;
			}

			Cell cell = _map != null ? _map.GetCell(cellData.i, cellData.j) : null;
			// A scene unit is matched by standing on the server unit's cell. Each match is removed
			// from the list so that it can't serve twice.
			Unit unit = sceneUnits.Find(u => u != null && _map != null && _map.FindCell(u.GetTransform().position) == cell);
			if (unit != null)
			{
				sceneUnits.Remove(unit);
			}
			else
			{
				unit = CreateUnit(serverUnit.dataId, serverUnit.id, cell);
			}

			if (unit == null)
			{
				Debug.LogError("GameLogic: no unit for " + serverUnit.id);
				continue;
			}
			AddUnit(unit, serverUnit);
		}

		// a scene unit the level does not have takes no part
		foreach (Unit unit in sceneUnits)
		{
			if (!_units.Contains(unit))
			{
				Destroy(unit.gameObject);
			}
		}
	}

	/// <summary>
	/// Instantiates the prefab for the unit data id at the cell, or at the origin when there is no
	/// cell. The copy is named prefab name, "_" and unit id, so prefab "Orc" with id 12 becomes
	/// "Orc_12". Returns null when no prefab loads.
	/// </summary>
	private Unit CreateUnit(int unitDataId, int unitId, Cell cell)
	{
		Unit prefab = Resources.Load<Unit>(Spawner.GetUnitPath(unitDataId));
		if (prefab == null)
		{
			return null;
		}

		Vector3 position = cell != null ? cell.position : Vector3.zero;
		GameObject unitObj = (GameObject)Instantiate(prefab.gameObject, position, Quaternion.identity);
		unitObj.name = prefab.name + "_" + unitId;
		return unitObj.GetComponent<Unit>();
	}

	/// <summary>
	/// Binds the client unit to its server unit and shows the enemy marker for other teams. The
	/// unit is added to _units only once, so a second call just rebinds it.
	/// </summary>
	private void AddUnit(Unit unit, ServerUnit serverUnit)
	{
		unit.SetUnit(serverUnit);
		unit.EnableEnemyHead(!IsOurTeam(serverUnit.team));
		if (!_units.Contains(unit))
		{
			_units.Add(unit);
		}
	}

	/// <summary>
	/// Plays a server spawn, ignoring a unit id that is already on the board. It builds the
	/// ServerUnit from the spawner data, with player upgrades or creep AI settings and the spawn
	/// cell, then lets the scene Spawner make the model.
	/// </summary>
	private void SpawnUnit(SpawnEvent e)
	{
		if (FindUnit(e.unitId) != null)
		{
			return;
		}

		// spawnerId indexes the level's spawner list; an index out of range finds no spawner, and
		// the event is dropped.
		SpawnerData spawnerData = e.spawnerId >= 0 && e.spawnerId < _level.spawners.Count ? _level.spawners[e.spawnerId] : null;
		Spawner spawner = spawnerData != null ? FindSpawner(spawnerData.questObjectId) : null;
		if (spawner == null)
		{
			Debug.LogError("GameLogic: no spawner " + e.spawnerId + " for unit " + e.unitId);
			return;
		}

		bool isForcedMate;
		UnitData unitData = UnitsDB.Get(GetSpawnedUnitDataId(spawnerData, e.unitIndex, out isForcedMate));
		if (unitData == null)
		{
			Debug.LogError("GameLogic: no unit data for unit " + e.unitId);
			return;
		}

		ServerUnit serverUnit = new ServerUnit(spawnerData.unitsQuestObjectId, e.unitId, unitData, e.unitLevel, _level, spawnerData.team, e.deckId);
		serverUnit.spawnerUnitIndex = e.unitIndex;
		// Player units get account upgrades, except the forced mate. Other units get their creep
		// group and AI, and an aggressive spawner registers its group through AddAggredGroup.
		if (spawnerData.isPlayerSpawn)
		{
			if (!isForcedMate && ServerRequest.account != null)
			{
				ServerGameLogic.ApplyUpgrades(serverUnit, ServerRequest.account, (AccountData.PlayerUnits)e.unitIndex);
			}
		}
		else
		{
			serverUnit.creepGroup = GameUtils.GetCreepGroup(spawnerData.id);
			serverUnit.aiBehavior = spawnerData.aiBehavior;
			if (spawnerData.aiBehavior == SelroVan.AI.Brain.BehaviorType.Agressive)
			{
				_level.AddAggredGroup(serverUnit.creepGroup);
			}
		}
		// cellIndex selects the facing here and, below, the fallback cell, both from the spawner's
		// lists.
		if (e.cellIndex >= 0 && e.cellIndex < spawnerData.directions.Count)
		{
			serverUnit.SetDirection(spawnerData.directions[e.cellIndex]);
		}

		Unit unit = spawner.Spawn(e.unitIndex, e.unitId, e.cellIndex, e.cellI, e.cellJ);
		if (unit == null)
		{
			Debug.LogError("GameLogic: spawner " + spawner.name + " did not spawn unit " + e.unitId);
			return;
		}

		// The event's i, j cell comes first; the spawner's own cell at cellIndex is used only when
		// the map has none there.
		CellData cell = _level.map.GetCellData(e.cellI, e.cellJ);
		if (cell == null && e.cellIndex >= 0 && e.cellIndex < spawnerData.cells.Count)
		{
			cell = spawnerData.cells[e.cellIndex];
		}
		serverUnit.SetCell(cell);
		_level.AddUnit(serverUnit);
		AddUnit(unit, serverUnit);
	}

	// The UnitData of a spawned unit. A player's spawner spawns by the player's units (hero, mates),
	// the mission's forced mate coming first of the mates.
	private int GetSpawnedUnitDataId(SpawnerData spawnerData, int unitIndex, out bool isForcedMate)
	{
		isForcedMate = false;
		if (!spawnerData.isPlayerSpawn)
		{
			// A creep spawner lists unit data ids; a unitIndex out of range gives 0.
			return unitIndex >= 0 && unitIndex < spawnerData.units.Count ? spawnerData.units[unitIndex] : 0;
		}

		// For a player spawner, unitIndex is a PlayerUnits value.
		AccountData.PlayerUnits playerUnit = (AccountData.PlayerUnits)unitIndex;
		MissionData mission = ServerRequest.missionData;
		// Only the first non-hero spawn becomes the forced mate. Later ones, and every spawn when
		// forcedMateId is not above 0, use the account's unit. For a hero and two mates with
		// forcedMateId 7, the hero comes from the account, the first mate gets 7 and the second
		// comes from the account.
		if (playerUnit != AccountData.PlayerUnits.Hero && !_forcedMateSpawned && mission != null && mission.forcedMateId > 0)
		{
			_forcedMateSpawned = true;
			isForcedMate = true;
			return mission.forcedMateId;
		}
		return ServerRequest.account != null ? ServerRequest.account.GetPlayerUnitDataId(playerUnit) : 0;
	}

	/// <summary>
	/// Makes a unit created during play by a card, with quest object id 0. It belongs to the
	/// current unit's server unit, which is then told about it through CheckAndApplySpawnUnit.
	/// </summary>
	private void SpawnCardUnit(SpawnedUnitEvent e)
	{
		if (FindUnit(e.unitId) != null)
		{
			return;
		}

		UnitData unitData = UnitsDB.Get(e.unitDataId);
		CellData cellData = _level.map.GetCellData(e.cellI, e.cellJ);
		Cell cell = _map != null ? _map.GetCell(e.cellI, e.cellJ) : null;
		Unit unit = unitData != null ? CreateUnit(e.unitDataId, e.unitId, cell) : null;
		if (unit == null)
		{
			Debug.LogError("GameLogic: can't make unit " + e.unitId + " of unit data " + e.unitDataId);
			return;
		}

		ServerUnit owner = _currentUnit != null ? _currentUnit.GetServerUnit() : null;
		ServerUnit serverUnit = new ServerUnit(0, e.unitId, unitData, e.unitLevel, _level, e.team, e.deckId);
		serverUnit.SetOwner(owner);
		serverUnit.SetDirection((ServerUnit.Direction)e.direction);
		serverUnit.SetCell(cellData);
		_level.AddUnit(serverUnit);
		AddUnit(unit, serverUnit);

		if (owner != null)
		{
			owner.CheckAndApplySpawnUnit(serverUnit);
		}
	}

	/// <summary>
	/// Takes a dead unit off the board and out of the level. Our main hero stays while revival is
	/// allowed, so that OnMainHeroRevived can still find it. A model kept by
	/// DontDestroyModelAfterDeath stays in the scene although the unit leaves _units.
	/// </summary>
	public void RemoveUnit(Unit unit)
	{
		if (unit == null)
		{
			return;
		}

		if (unit.IsMainHero() && IsOurTeam(unit.team) && _mainHeroCanRevive)
		{
			return;
		}

		_units.Remove(unit);
		if (unit.GetServerUnit() != null)
		{
			_level.RemoveDeadUnit(unit.GetServerUnit(), false);
		}
		if (unit == _currentUnit)
		{
			_currentUnit = null;
		}
		if (!unit.DontDestroyModelAfterDeath())
		{
			Destroy(unit.gameObject);
		}
	}

	#endregion

	#region Lookup

	public Unit FindUnit(int unitId)
	{
		// Only units already bound to a ServerUnit match, so a model that isn't set up yet is
		// never found by id.
		return _units.Find(unit => unit != null && unit.GetServerUnit() != null && unit.id == unitId);
	}

	/// <summary>
	/// Resolves the cell through the level's data to a server unit, then to its client unit; it
	/// returns null when any step is missing.
	/// </summary>
	public Unit FindUnit(Cell cell)
	{
		if (cell == null || cell.data == null || _level == null)
		{
			return null;
		}
		ServerUnit serverUnit = _level.FindUnit(cell.data);
		return serverUnit != null ? FindUnit(serverUnit.id) : null;
	}

	public Spawner FindSpawner(int questObjectId)
	{
		return _spawners.Find(spawner => spawner != null && spawner.questObjectId == questObjectId);
	}

	public List<Unit> GetUnits()
	{
		// Returns the live list, so a caller that changes it changes the board.
		return _units;
	}

	public Unit GetCurrentUnit()
	{
		return _currentUnit;
	}

	public Unit GetUnitUnderCursor()
	{
		return FindUnit(GetCellUnderCursor());
	}

	public Cell GetCellUnderCursor()
	{
		// Finds the board cell under the pointer by casting the pointer ray onto a horizontal
		// plane at _groundHeight. Returns null without a map, input manager or camera, or when the
		// ray misses the plane, for example when it points above the horizon.
		if (_map == null || !SingletonOneScene<InputManager>.IsExists())
		{
			return null;
		}

		// Prefers the camera of CameraMovement and falls back to Camera.main.
		Camera camera = _cameraMovement != null && _cameraMovement.mainCamera != null ? _cameraMovement.mainCamera : Camera.main;
		if (camera == null)
		{
			return null;
		}

		Vector2 touch = SingletonOneScene<InputManager>.Instance().GetPosition();
		Ray ray = camera.ScreenPointToRay(new Vector3(touch.x, touch.y, 0f));
		Plane board = new Plane(Vector3.up, new Vector3(0f, _groundHeight, 0f));
		float distance;
		if (!board.Raycast(ray, out distance))
		{
			return null;
		}
		return _map.FindCell(ray.GetPoint(distance));
	}

	public CellMap Map()
	{
		return _map;
	}

	public LevelData GetLevel()
	{
		return _level;
	}

	public LogicProcessor GetLogicProcessor()
	{
		return _logicProcessor;
	}

	public CameraMovement GetCameraMovement()
	{
		return _cameraMovement;
	}

	#endregion

	#region State

	public bool IsOurTeam(int team)
	{
		return team == ServerRequest.recievedTeam;
	}

	public bool IsUnitAbleToMove()
	{
		// Outside PvP, or without a UI, units may always move; in PvP the UI decides.
		return !ServerRequest.isPvp || gameUi == null || gameUi.IsUnitAbleToMove();
	}

	public bool IsMissionStarting()
	{
		return _isMissionStarting;
	}

	private void SaveGame()
	{
		// Only offline games are saved, and only between the first unit turn and the end of the
		// game.
		if (ServerRequest.isOfflinePlay && !_gameEnded && !_isMissionStarting)
		{
			ServerRequest.SaveGame();
		}
	}

	public bool IsGameFromSave()
	{
		return _isGameFromSave;
	}

	public bool LogicProcessorIsWorking()
	{
		return _logicProcessor != null && _logicProcessor.IsWorking();
	}

	private bool CanControlCurrentUnit()
	{
		// The player controls the current unit only when it is alive, ours and not AI-driven, the
		// game has not ended and the turn was not passed.
		return _currentUnit != null && !_gameEnded && !_isTurnPassed && !_currentUnit.IsDead() &&
		       IsOurTeam(_currentUnit.team) && !_currentUnit.IsControllerByAi();
	}

	private bool CanReviveMainHero()
	{
		// Revival is never offered in PvP or after SetMainHeroCanRevive turned it off. Otherwise
		// it needs our main hero on the board and dead, which RemoveUnit keeps it for.
		if (ServerRequest.isPvp || !_mainHeroCanRevive)
		{
			return false;
		}
		return _units.Exists(unit => unit != null && unit.IsMainHero() && IsOurTeam(unit.team) && unit.IsDead());
	}

	#endregion

	#region Display

	/// <summary>
	/// Moves the camera to obj. With evenIfInputLocked false, the move is skipped while input is
	/// locked. With lockInputWhileMoving and no force, input stays locked until Update sees the
	/// camera stop.
	/// </summary>
	public void CenterCameraOnObject(GameObject obj, bool force = false, bool dropVelocity = true, bool evenIfInputLocked = true, bool lockInputWhileMoving = false)
	{
		if (_cameraMovement == null || obj == null)
		{
			return;
		}
		if (!evenIfInputLocked && _cameraMovement.IsInputLocked())
		{
			return;
		}

		_cameraMovement.MoveTo(obj, force, dropVelocity);
		if (lockInputWhileMoving && !force)
		{
			_cameraMovement.SetLockInput(true);
			_unlockCameraInputAfterMove = true;
		}
	}

	public bool SetUnitControlsVisible(bool visible, bool hideGameSpeedButton = false)
	{
		if (gameUi == null)
		{
			return false;
		}
		// A request to show controls becomes a request to hide them when the player can't control
		// the current unit. Returns the UI's result, or false when there is no UI.
		if (visible && !CanControlCurrentUnit())
		{
			visible = false;
		}
		return gameUi.SetControlsVisible(visible, hideGameSpeedButton);
	}

	public void SetUnitsHighlightVisible(bool visible)
	{
		if (_currentUnit != null)
		{
			// Only the current unit is highlighted, and never after the game has ended.
			_currentUnit.SetHighlightVisible(visible && !_gameEnded);
		}
	}

	public void SetUnitsStatsVisible(bool visible)
	{
		foreach (Unit unit in _units)
		{
			if (unit != null && unit.GetHUD() != null)
			{
				unit.GetHUD().SetStatsVisible(visible);
			}
		}
	}

	public void UpdateRageProgress(Unit unit)
	{
		// Rage progress is shown only for the current unit, and only when it is ours and
		// player-driven.
		if (gameUi == null || unit == null || unit != _currentUnit || !IsOurTeam(unit.team) || unit.IsControllerByAi())
		{
			return;
		}
		gameUi.SetRageProgress(unit.GetRagePercent());
	}

	public void ResetGameSpeed(bool withEffect)
	{
		if (gameUi != null)
		{
			gameUi.ResetSpeed(withEffect);
		}
	}

	public void SetMainHeroCanRevive(bool canRevive)
	{
		_mainHeroCanRevive = canRevive;
		// After the game has ended, the revive button follows the new setting at once.
		if (_gameEnded && gameUi != null)
		{
			gameUi.SetReviveButtonVisible(CanReviveMainHero());
		}
	}

	#endregion

	#region Player's commands

	public void UseCard(int cardIndex, bool asMove)
	{
		// Every player command first passes CanGiveOrder. asMove selects the Move action instead
		// of Use for the same hand card.
		if (!CanGiveOrder())
		{
			return;
		}

		CardData card = _currentUnit.GetCardFromHand(cardIndex);
		if (card == null)
		{
			return;
		}
		_logicProcessor.Add(_currentUnit, card, cardIndex, -1, asMove ? (int)PlayerActions.Move : (int)PlayerActions.Use);
	}

	public void UseEquip(int slot)
	{
		if (!CanGiveOrder())
		{
			return;
		}

		CardData card = _currentUnit.GetCardFromEquipment(slot);
		if (card == null)
		{
			return;
		}
		// Equipment cards are addressed after the hand: slot s uses card index HAND_SIZE + s, so
		// slot 0 uses HAND_SIZE.
		_logicProcessor.Add(_currentUnit, card, ServerUnit.HAND_SIZE + slot, slot, (int)PlayerActions.Use);
	}

	public void EquipCard(int cardIndex, int slot, bool isReload)
	{
		if (!CanGiveOrder())
		{
			return;
		}

		CardData card = _currentUnit.GetCardFromHand(cardIndex);
		if (card == null)
		{
			return;
		}
		_logicProcessor.Add(_currentUnit, card, cardIndex, slot, isReload ? (int)PlayerActions.UseFov : (int)PlayerActions.Reload);
	}

	public void DropCards(int[] cardIndices)
	{
		if (!CanGiveOrder() || cardIndices == null || !_currentUnit.CanDropCards())
		{
			return;
		}

		// The hand changes locally at once. The server's DropCards reply later adds the drawn
		// cards through OnCardsDrawn.
		_currentUnit.DropCards(cardIndices);
		ServerRequest.DropCards(cardIndices);
	}

	public void PassTurn()
	{
		// Passing is refused while the processor holds any logic.
		if (!CanControlCurrentUnit() || _logicProcessor.HasLogic())
		{
			return;
		}

		// Set before the server answers, so controls and order checks stop at once.
		_isTurnPassed = true;
		SetUnitControlsVisible(false);
		SetUnitsHighlightVisible(false);
		if (gameUi != null)
		{
			gameUi.StopTimer();
		}
		ServerRequest.EndTurn();
	}

	public bool CancelCurrentLogic()
	{
		if (_logicProcessor == null || !_logicProcessor.CanBeCanceled())
		{
			return false;
		}

		_logicProcessor.Clear();
		SetUnitsHighlightVisible(true);
		return true;
	}

	public bool StopCurrentLogic()
	{
		if (_logicProcessor == null || !_logicProcessor.CanBeStopped())
		{
			return false;
		}

		_logicProcessor.Stop();
		return true;
	}

	/// <summary>
	/// Marks the game ended, drops waiting server events and any cancellable logic, hides controls,
	/// and then tells the server.
	/// </summary>
	public void AbortGame()
	{
		_gameEnded = true;
		_serverEvents.Clear();
		CancelCurrentLogic();
		SetUnitControlsVisible(false);
		ServerRequest.AbortGame();
	}

	private bool CanGiveOrder()
	{
		return CanControlCurrentUnit() && _logicProcessor != null && !_logicProcessor.HasLogic();
	}

	#endregion

	#region Events

	public void SendEvent(Events eventId, object arg = null)
	{
		if (_logicProcessor != null)
		{
			_logicProcessor.OnEvent(eventId, arg);
		}
	}

	// A unit walks onto a cell: true when its walk stops there. The client only asks; what happens
	// there comes from the server.
	public bool VisitCell(ServerUnit unit, CellData cell, bool isLastStep)
	{
		return _level != null && _level.VisitCell(unit, cell, isLastStep, true);
	}

	public void VisitTriggers(ServerUnit unit, CellData cell, bool isLastStep)
	{
		if (_level != null)
		{
			_level.VisitTriggers(unit, cell, isLastStep);
		}
	}

	/// <summary>
	/// force plays the event at once without waiting for the processor; otherwise the event joins
	/// _serverEvents for PlayServerEvents.
	/// </summary>
	public void OnServerEvent(AbstractEvent e, bool force)
	{
		if (e == null)
		{
			return;
		}
		if (force)
		{
			PlayServerEvent(e);
		}
		else
		{
			_serverEvents.Add(e);
		}
	}

	void IPhotonListener.OnServerEvent(AbstractEvent e)
	{
		// Events from the connection always wait their turn in the queue.
		OnServerEvent(e, false);
	}

	void IPhotonListener.OnServerResponse(AbstractResponse response)
	{
		if (_logicProcessor == null)
		{
			return;
		}

		// UseCard and ChangeUnitDirection replies go to running logic. When there is no logic,
		// only their triggered events are played, as happens for most other replies.
		switch (response.code)
		{
			case OperationCodes.UseCard:
			case OperationCodes.ChangeUnitDirection:
				if (_logicProcessor.HasLogic())
				{
					_logicProcessor.OnServerResponse(response);
				}
				else
				{
					PlayTriggeredEvents(response.triggeredEvents);
				}
				break;
			case OperationCodes.DropCards:
				OnCardsDrawn((DropCardsResponse)response);
				PlayTriggeredEvents(response.triggeredEvents);
				break;
			case OperationCodes.ReviveMainHero:
				OnMainHeroRevived();
				PlayTriggeredEvents(response.triggeredEvents);
				break;
			case OperationCodes.EndArenaGame:
				if (gameUi != null)
				{
					gameUi.OnEndArenaGame();
				}
				break;
			case OperationCodes.RestartGame:
				// A restart makes the stored game obsolete.
				ServerRequest.DeleteSavedGame();
				break;
			default:
				PlayTriggeredEvents(response.triggeredEvents);
				break;
		}
	}

	void IPhotonListener.OnPhotonStateChanged(PhotonClientState state)
	{
		if (state == PhotonClientState.Disconnected || state == PhotonClientState.ConnectionError)
		{
			Debug.LogWarning("GameLogic: connection lost: " + state);
		}
	}

	// The waiting events, each when the previous ones are played. A direction a move waits for can't wait.
	private void PlayServerEvents()
	{
		while (_serverEvents.Count > 0)
		{
			AbstractEvent e = _serverEvents[0];
			// A direction change that running logic waits for plays even while the processor
			// works. Any other front event stops the loop and keeps later events behind it, so
			// with [UnitChangedDirection, CardUsed] the first plays and CardUsed waits.
			bool awaited = e.id == EventId.UnitChangedDirection && _logicProcessor.HasLogicThatWaitingForUnitChangeDirectionEvent();
			if (_logicProcessor.IsWorking() && !awaited)
			{
				return;
			}

			// The event is removed before it plays, so OnUnitTurn, which reads the queue, sees
			// only what follows.
			_serverEvents.RemoveAt(0);
			PlayServerEvent(e);
		}
	}

	private void PlayServerEvent(AbstractEvent e)
	{
		// Dispatches by id with a cast to the matching event type; unknown ids are only logged.
		switch (e.id)
		{
			case EventId.UnitTurn:
				OnUnitTurn((UnitTurnEvent)e);
				break;
			case EventId.UnitPassedTurn:
				OnUnitPassedTurn((UnitPassedTurnEvent)e);
				break;
			case EventId.CardUsed:
				OnCardUsed((CardUsedEvent)e);
				break;
			case EventId.CardsDropped:
				OnCardsDropped((CardsDroppedEvent)e);
				break;
			case EventId.UnitChangedDirection:
				OnUnitChangedDirection((UnitChangedDirectionEvent)e);
				break;
			case EventId.Spawn:
				SpawnUnit((SpawnEvent)e);
				break;
			case EventId.SpawnedUnit:
				SpawnCardUnit((SpawnedUnitEvent)e);
				break;
			case EventId.RemoveStatus:
				RemoveStatus((RemoveStatusEvent)e);
				break;
			case EventId.TurnTimeEnded:
				// When turn time runs out, cancellable logic is dropped and controls are hidden.
				CancelCurrentLogic();
				SetUnitControlsVisible(false);
				break;
			case EventId.MissionCompleted:
				OnMissionCompleted((MissionCompletedEvent)e);
				break;
			case EventId.MessageFromServer:
				Debug.LogWarning("GameLogic: message from server: " + ((MessageFromServerEvent)e).systemMessage);
				break;
			default:
				Debug.LogWarning("GameLogic: event not played: " + e.id);
				break;
		}
	}

	private void PlayTriggeredEvents(AbstractGameEvent[] triggeredEvents)
	{
		if (triggeredEvents == null || triggeredEvents.Length == 0)
		{
			return;
		}

		// Triggered events that have no event of their own travel in a new UnitTurnEvent, so the
		// processor plays them like any other event's.
		UnitTurnEvent carrier = new UnitTurnEvent();
		carrier.triggeredEvents = triggeredEvents;
		_logicProcessor.Add(carrier);
	}

	private void OnUnitTurn(UnitTurnEvent e)
	{
		// A unit turn ends the mission start, which enables saving, and clears a pass.
		ServerRequest.unitTurnIndex = e.unitTurnIndex;
		_level.currentTurn = e.currentTurn;
		_isMissionStarting = false;
		_isTurnPassed = false;

		_logicProcessor.Add(e);
		// the spawns it carries come to the board before the turn of a spawned unit
		while (_serverEvents.Count > 0 && _serverEvents[0].id == EventId.Spawn)
		{
			SpawnUnit((SpawnEvent)_serverEvents[0]);
			_serverEvents.RemoveAt(0);
		}

		Unit unit = FindUnit(e.unitId);
		if (unit == null)
		{
			Debug.LogError("GameLogic: no unit " + e.unitId + " for its turn");
			return;
		}

		// Only a different previous unit loses its current flag; the same unit taking another turn
		// keeps it.
		if (_currentUnit != null && _currentUnit != unit)
		{
			_currentUnit.SetIsCurrentUnit(false);
		}
		_currentUnit = unit;

		// Turn setup runs in this order: prepare, add drawn cards, apply start-of-turn statuses,
		// then mark the unit current.
		unit.PrepareForTurn();
		if (e.cardsDrawed != null && e.cardsDrawed.Length > 0)
		{
			unit.AddCards(e.cardsDrawed);
		}
		unit.GetServerUnit().CheckAndApplyStatuses(Status.Type.UnitStartTurn);
		unit.SetIsCurrentUnit(true);

		// Decided after statuses apply, so a unit they leave dead or AI-driven gets no controls.
		bool isPlayersTurn = CanControlCurrentUnit();
		if (isPlayersTurn && gameUi != null)
		{
			gameUi.SetUnit(unit);
			if (ServerRequest.isPvp)
			{
				gameUi.PrepareTimer(e.isAFK);
				gameUi.StartTimer();
			}
		}

		// With a camera, the turn opens through the processor by moving the camera to the unit;
		// without one, the team-turn popup is shown.
		if (_cameraMovement != null)
		{
			_logicProcessor.AddGameAction(new CameraGameAction(unit.gameObject, true));
		}
		else if (gameUi != null)
		{
			gameUi.ShowPopupTeamTurnFx(unit.team);
		}

		// Controls appear later in UpdateControls, once the camera move and the waiting events are
		// done.
		_needShowControls = isPlayersTurn;
		if (isPlayersTurn)
		{
			SaveGame();
		}
	}

	/// <summary>
	/// Ends the current unit's turn, plays its triggered events and hides controls and timer. No
	/// unit is current until the next UnitTurn.
	/// </summary>
	private void OnUnitPassedTurn(UnitPassedTurnEvent e)
	{
		if (_currentUnit != null)
		{
			_currentUnit.EndTurn();
			_currentUnit.SetIsCurrentUnit(false);
		}
		PlayTriggeredEvents(e.triggeredEvents);

		SetUnitControlsVisible(false);
		if (gameUi != null)
		{
			gameUi.StopTimer();
		}
		_currentUnit = null;
	}

	private void OnCardUsed(CardUsedEvent e)
	{
		Unit unit = FindUnit(e.unitId);
		// With a negative cardIndex the unit's cards are not touched, but the event still plays.
		if (unit != null && e.cardIndex >= 0)
		{
			unit.CardUsed(e.cardIndex, e.action);
		}

		_logicProcessor.Add(e, true);

		if (unit != null)
		{
			unit.GetServerUnit().SendUnitUseCard(e.cardId, e.action);
		}
	}

	private void OnCardsDropped(CardsDroppedEvent e)
	{
		// Drops and draws apply to the current unit only.
		if (_currentUnit != null)
		{
			_currentUnit.DropCards(e.cardsDropped);
			_currentUnit.AddCards(e.cardsDrawed);
		}
		PlayTriggeredEvents(e.triggeredEvents);
	}

	private void OnCardsDrawn(DropCardsResponse response)
	{
		// Adds the cards drawn after our own drop. The hand UI is refreshed, and end turn is
		// enabled again, only while controls are visible.
		if (_currentUnit == null || response.cardsDrawed == null)
		{
			return;
		}

		_currentUnit.AddCards(response.cardsDrawed);
		if (gameUi != null && gameUi.IsUnitControlsVisible())
		{
			gameUi.ResetUnitUI();
			gameUi.CardsAdded(response.cardsDrawed.Length);
			gameUi.EnableEndTurn();
		}
	}

	private void OnUnitChangedDirection(UnitChangedDirectionEvent e)
	{
		// Running logic takes the direction change itself; otherwise the current unit turns at
		// once.
		if (_logicProcessor.HasLogic())
		{
			_logicProcessor.OnServerEvent(e);
		}
		else if (_currentUnit != null)
		{
			_currentUnit.SetDirection(e.direction);
			_currentUnit.RotateByCurrentDirection();
		}
		PlayTriggeredEvents(e.triggeredEvents);
	}

	private void RemoveStatus(RemoveStatusEvent e)
	{
		Unit unit = FindUnit(e.unitId);
		if (unit != null)
		{
			unit.RemoveStatus(e.statusId);
		}
		PlayTriggeredEvents(e.triggeredEvents);
	}

	/// <summary>
	/// Revives our dead main hero, charges the revive cost, saves the account, reopens the game and
	/// asks for controls again. Does nothing when the hero is alive or missing.
	/// </summary>
	private void OnMainHeroRevived()
	{
		Unit hero = _units.Find(unit => unit != null && unit.IsMainHero() && IsOurTeam(unit.team));
		if (hero == null || !hero.IsDead())
		{
			return;
		}

		hero.GetServerUnit().Revive();
		ServerRequest.account.ChargeCash(OperationsCalculator.GetReviveCost());
		Utils.SaveAccount();
		_gameEnded = false;
		_needShowControls = true;
	}

	// The reward is already in the account the game was played with; it is kept, and the end is shown
	private void OnMissionCompleted(MissionCompletedEvent e)
	{
		_gameEnded = true;

		QuestEventManager quests = _level.questEventManager;
		quests.SetReward(e.reward);
		if (ServerRequest.isPvp)
		{
			pvpOldLegendaryLadderPlace = e.originalLadderPlace;
		}

		Utils.SaveAccount();
		// A finished mission leaves no saved game to resume.
		ServerRequest.DeleteSavedGame();

		// Victory is the quest outcome, or any reward with cash; after a loss, the revive button
		// is offered when revival is possible.
		bool victory = quests.IsWonMission() || (e.reward != null && e.reward.cash != null);

		SetUnitControlsVisible(false);
		SetUnitsHighlightVisible(false);
		if (gameUi != null)
		{
			if (!victory)
			{
				gameUi.SetReviveButtonVisible(CanReviveMainHero());
			}
			gameUi.ShowLevelEnd(victory);
		}
	}

	/// <summary>
	/// Shows controls once per request. A request comes from a new player turn, a revive, or the
	/// processor going from working to idle, and it survives frames in which logic works or server
	/// events wait.
	/// </summary>
	private void UpdateControls()
	{
		bool working = _logicProcessor.IsWorking();
		if (_wasLogicWorking && !working)
		{
			_needShowControls = true;
		}
		_wasLogicWorking = working;

		if (!_needShowControls || working || _serverEvents.Count > 0)
		{
			return;
		}
		// The request is consumed even when controls can't be shown, for example on another team's
		// turn, so it can't resurface on a later turn.
		_needShowControls = false;

		if (!CanControlCurrentUnit() || gameUi == null)
		{
			return;
		}
		gameUi.LogicEnded();
		SetUnitControlsVisible(true);
		SetUnitsHighlightVisible(true);
	}

	#endregion
}
