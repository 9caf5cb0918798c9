/*
 * A quest object that instantiates unit prefabs at a chosen cell or at its own position, but only
 * while quest activation allows it. Spawn takes the prefab from the inspector list and falls back
 * to loading it from Resources by path. It finds the cell either by index in spawnCells or by map
 * coordinates through the scene's GameLogic, and it refuses busy cells. It then names the unit,
 * binds it to the cell and can play its spawn animation.
 */
using System;
using UnityEngine;

public class Spawner : QuestObjects.QuestObject
{
	[Serializable]
	public class SpawnCell
	{
		public Cell cell;
	}

	[Serializable]
	public class SpawnUnit
	{
		public Unit unit;
		public string path;
	}

	// Resources folder of the units' prefabs, one per UnitData id (UnitsTypes.DataType)
	public const string UNITS_PATH = "Units/";

	public SpawnCell[] spawnCells = new SpawnCell[0];
	public SpawnUnit[] spawnUnits = new SpawnUnit[0];

	public bool spawnOnStart;
	public bool playSpawnAnimation;
	public bool playTrackOnSpawn;

	protected bool _canSpawn = true;

	/// <summary>
	/// The path ends with the enum member's name for the id; an id with no enum member is appended
	/// as its digits.
	/// </summary>
	public static string GetUnitPath(int unitDataId)
	{
		return UNITS_PATH + (UnitsTypes.DataType)unitDataId;
	}

	public override void ActivateQuestObject(bool activate)
	{
		_canSpawn = activate;
	}

	/// <summary>
	/// Returns null when spawning is switched off, the index is out of range or the target cell is
	/// busy. Throws when neither the prefab field nor the path yields a prefab. With no cell found,
	/// the unit appears at the spawner's position and no cell is set on it.
	/// </summary>
	public virtual Unit Spawn(int unitIndex, int _unitId, int cellIndex = -1, int cellI = -1, int cellJ = -1)
	{
		if (!_canSpawn || unitIndex < 0 || unitIndex >= spawnUnits.Length)
		{
			return null;
		}

		Unit prefab = spawnUnits[unitIndex].unit;
		if (prefab == null && !string.IsNullOrEmpty(spawnUnits[unitIndex].path))
		{
			prefab = Resources.Load<Unit>(spawnUnits[unitIndex].path);
		}
		if (prefab == null)
		{
			throw new Exception("Spawner: " + name + " has no prefab for unit " + unitIndex);
		}

		Cell cell = FindSpawnCell(cellIndex, cellI, cellJ);
		if (cell != null && cell.isBusy)
		{
			Debug.LogError("Spawner: Cell is busy " + cell.name + " unitIndex " + unitIndex);
			return null;
		}

		// The rotation always comes from the spawner, even when the position comes from the cell.
		GameObject unitObj = (GameObject)Instantiate(prefab.gameObject, cell != null ? cell.position : transform.position, transform.rotation);
		unitObj.name = prefab.name + "_" + _unitId;

		Unit unit = unitObj.GetComponent<Unit>();
		if (unit != null && cell != null)
		{
			unit.SetCell(cell);
		}
		if (unit != null && playSpawnAnimation && unit.GetAnimation() != null)
		{
			unit.GetAnimation().Spawn();
		}
		return unit;
	}

	/// <summary>
	/// An index into spawnCells wins over map coordinates. Coordinates are used only when both are
	/// non-negative and a GameLogic exists in the scene.
	/// </summary>
	protected Cell FindSpawnCell(int cellIndex, int cellI, int cellJ)
	{
		if (cellIndex >= 0 && cellIndex < spawnCells.Length && spawnCells[cellIndex] != null && spawnCells[cellIndex].cell != null)
		{
			return spawnCells[cellIndex].cell;
		}

		if (cellI >= 0 && cellJ >= 0 && SingletonOneScene<GameLogic>.IsExists())
		{
			CellMap map = SingletonOneScene<GameLogic>.Instance().Map();
			return map != null ? map.GetCell(cellI, cellJ) : null;
		}
		return null;
	}
}
