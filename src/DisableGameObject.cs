/*
 * Sets each non-null object in GameObjects active or inactive to follow the quest activation flag.
 */
using UnityEngine;

public class DisableGameObject : QuestObjects.QuestObject
{
	public GameObject[] GameObjects;
	public override void ActivateQuestObject(bool activate)
	{
		
		foreach (GameObject go in GameObjects)
			{
				
			if (go == null) continue;
			go.SetActive(activate);
			}
		
	}
}
