using UnityEngine;

namespace QuestObjects
{
	// A scene object that the quests of the level switch on and off by its id.
	public class QuestObject : MonoBehaviour
	{
		public int questObjectId;

		// set while a saved game is being restored: the object takes its state without playing its show
		[HideInInspector]
		public bool isLoading;

		public virtual void ActivateQuestObject(bool activate)
		{
			gameObject.SetActive(activate);
		}
	}
}
