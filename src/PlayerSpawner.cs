/*
 * Instantiates a player unit from the spawner's list, loading the prefab from Resources when no
 * direct reference is set, and optionally places it on a spawn cell.
 */
using UnityEngine;

public class PlayerSpawner : Spawner
{
	public override Unit Spawn(int unitIndex, int _unitId, int cellIndex = -1, int cellI = -1, int cellJ = -1) 
	{
		// A disabled spawner or out-of-range index returns null instead of throwing.
		if (!this._canSpawn || (unitIndex >= this.spawnUnits.Length) || unitIndex < 0)
		{
			return null;
		}
		Unit _unit = null;
		if (spawnUnits[unitIndex].unit == null)
		{
			_unit = Resources.Load<Unit>(spawnUnits[unitIndex].path);
            if (_unit == null)
            {
                throw new System.Exception("PlayerSpawner: " + name + " missing unit prefab!");
            }			
		}
		else
		{
			_unit = spawnUnits[unitIndex].unit;
		}
		GameObject unitObj = (GameObject) GameObject.Instantiate(_unit.gameObject);

		Unit unit = (unitObj).GetComponent<Unit>();
		// cellIndex -1 leaves the unit unplaced; a busy cell returns null.
		if (cellIndex != -1 && unit != null)
		{
			Cell nextCell = spawnCells[cellIndex].cell;
			if (nextCell.isBusy)
			{
				UnityEngine.Debug.LogError("Spawner: Cell is busy " + nextCell.name + " unitIndex " + unitIndex);
				return null;
			}
			unit.SetCell(nextCell);
		}
		return unit;
	}
}
