/*
 * Inspector-set settings for a mission: whether mates are excluded, a creep level range, a forced
 * mate, two test mates and a test hero armor.
 */
using UnityEngine;
using static UnitsTypes;
using static SelroVan.GameData.AccountData;

public class MissionParams : MonoBehaviour {

	public enum Chapter
	{
		None = 0,
		Chapter1,
		Chapter2,
		Chapter3,
		Chapter4
	}

	[Readonly] public int sceneIdReadOnly = 0;
	
	public bool noMates = false;
	public int minCreepsLevel = 0;
	public int maxCreepsLevel = 0;
	public DataType forcedMateId = DataType.None;

	public PlayerUnits testMate1;
	public PlayerUnits testMate2;

	public ArmorType testHeroArmor = ArmorType.None;
}
