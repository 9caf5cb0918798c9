/*
 * Inspector data for one armor class button: object groups per armor, its armor type and lock.
 */
using UnityEngine;
using SelroVan.GameData;

public class ArmorClassButtonUI : GameButtonUI
{
	public GameObject[] powerArmorObjects;

	public GameObject[] scoutObjects;

	public GameObject[] terminatorObjects;

	public AccountData.ArmorType armorType;

	public ObjectReference armorLock;
}
