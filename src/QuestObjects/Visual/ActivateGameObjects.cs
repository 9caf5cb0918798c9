/*
 * Shows or hides the direct children of this object when the quest object is toggled, optionally
 * first moving it onto the unit whose questObjectId equals targetUnitQuestObjectId. With
 * waitForTargetUnitDestroy, showing is deferred: a destroy callback is registered on that unit,
 * and the children appear only when the callback reports that id. During loading, an attached
 * SkipAnimation turns off child animators.
 */
using UnityEngine;

namespace QuestObjects.Visual
{
	[AddComponentMenu("Quest Objects/Activate Game Objects")]
	public class ActivateGameObjects : QuestObject
	{
		public bool activateOnce;

		public bool waitForTargetUnitDestroy;
		public int targetUnitQuestObjectId = -1;
		public bool changePositionToTarget = true;

		public override void ActivateQuestObject(bool activate)
		{
			// While loading, an activate-once object does nothing, so its one-shot activation is
			// not replayed.
			if (isLoading && activate && activateOnce)
			{
				return;
			}
			
			var targetAppear = false;

			if (activate && targetUnitQuestObjectId != -1 && SingletonOneScene<GameLogic>.IsExists())
			{
				var gameLogic = SingletonOneScene<GameLogic>.Instance();
				var units = gameLogic.GetUnits();
				if (units != null)
				{
					var targetUnit = units.Find(u => u.questObjectId == targetUnitQuestObjectId);
					if (targetUnit != null)
					{
						if (changePositionToTarget)
						{
							transform.position = targetUnit.transform.position;
						}

						if (waitForTargetUnitDestroy)
						{
							targetUnit.SetOnDestroyCallback(OnTargetUnitDestroy);
							targetAppear = true;
						}
					}
				}
			}

			// When a destroy callback was registered, the children stay as they are until
			// OnTargetUnitDestroy shows them.
			if (!targetAppear)
			{
				ActivateObjects(activate);
			}

			if (activate && isLoading)
			{
				var skipAnimation = gameObject.GetComponent<SkipAnimation>();
				if (skipAnimation)
				{
					skipAnimation.Activate();
				}
			}
		}

		private void OnTargetUnitDestroy(int unitId)
		{
			if (unitId == targetUnitQuestObjectId)
			{
				ActivateObjects(true);
			}
		}

		private void ActivateObjects(bool activate)
		{
			foreach (Transform child in transform)
			{
				child.gameObject.SetActive(activate);
			}
		}
	}
}
