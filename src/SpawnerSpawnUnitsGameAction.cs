/*
 * Spawns units from a batch of spawn events as a passable action. Each event is passed to the game
 * logic. The spawner found from the first event's spawner id decides whether a camera track or
 * spawn animation follows. If so, a ShowUnitsController runs each frame with unit stats hidden
 * until it reports done. A null or empty batch ends on the first update.
 */
using System.Collections.Generic;

public class SpawnerSpawnUnitsGameAction : AbstractGameAction
{
	private enum State
	{
		None,
		Spawn,
		UpdateSpawnCamera
	}

	private List<SelroVan.Events.SpawnEvent> _spawnEvents;
	private State _state;
	private ShowUnitsController _showUnitsController;

	public SpawnerSpawnUnitsGameAction(List<SelroVan.Events.SpawnEvent> spawnEvents)
	{
		_spawnEvents = spawnEvents;
		
		if (_spawnEvents != null && _spawnEvents.Count > 0)
			_state = State.Spawn;
		SetPassable(true);
	}

	protected override bool OnUpdate()
	{
		bool result = true;
		switch (_state)
		{
			case State.None:
				result = false;
				break;
			case State.Spawn:
				SpawnUnits();
				break;
			case State.UpdateSpawnCamera:
				result = _showUnitsController.Update();
				if (!result)
				{
					SingletonOneScene<GameLogic>.Instance().SetUnitsStatsVisible(true);
					_state = State.None;
				}
				break;
		}

		return result;
	}

	private void SpawnUnits()
	{
		List<int> unitIds = new List<int>();
		SelroVan.GameData.LevelData levelData = SingletonOneScene<GameLogic>.Instance().GetLevel();

		// Get spawner object.
		SelroVan.GameData.SpawnerData spawnerData = levelData.spawners[_spawnEvents[0].spawnerId];
		Spawner spawner = SingletonOneScene<GameLogic>.Instance().FindSpawner(spawnerData.questObjectId);

		foreach (SelroVan.Events.SpawnEvent e in _spawnEvents)
		{
			SingletonOneScene<GameLogic>.Instance().OnServerEvent(e, true);
			unitIds.Add(e.unitId);
		}
		// None is the default result; the showcase below replaces it only when the spawner asks
		// for a track or animation.
		_state = State.None;

		if (spawner.playTrackOnSpawn || spawner.playSpawnAnimation)
		{
			_showUnitsController = new ShowUnitsController();
			_showUnitsController.Init(unitIds, spawner.playTrackOnSpawn, spawner.playSpawnAnimation);
			SingletonOneScene<GameLogic>.Instance().SetUnitsStatsVisible(false);
			_state = State.UpdateSpawnCamera;
		}
	}
}
