/*
 * An empty MonoBehaviour with no fields or methods.
 */
using UnityEngine;
using SelroVan.GameData;

public class DailyRewardsListUI : MonoBehaviour
{
}
