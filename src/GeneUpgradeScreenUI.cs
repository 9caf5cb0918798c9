using UnityEngine;

public class GeneUpgradeScreenUI : UpgradeScreenUI
{

}
