using UnityEngine;
using SelroVan.AI;

/// <summary>
/// Inspector data only: unit type, PvE creep group and AI behaviour.
/// </summary>
public class UnitParams : MonoBehaviour
{
	public UnitsTypes.DataType dataId; // тип юнита
	public int creepGroup;//типа группа для применения способностей, созданная для pve режима

 	public Brain.BehaviorType aiBehavior; //AI режим поведения юнита
}
