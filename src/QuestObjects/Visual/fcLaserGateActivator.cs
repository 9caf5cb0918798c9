/*
 * Maps quest activation onto a laser gate: activating calls ShowLine on the fxGateController of
 * every listed object, and deactivating calls HideLine on each.
 */
using System.Collections.Generic;

using UnityEngine;


namespace QuestObjects.Visual
{
	public class fcLaserGateActivator : QuestObject
	{

		[SerializeField]
		private List<GameObject>lasrtList;



		public override void ActivateQuestObject(bool activate)
		{
			if(activate){
				CloseGate();
			}else{

				OpenGate();
			}
		}

		public void CloseGate()
		{
			for (int i = 0; i <lasrtList.Count; i++)
			{
				// Each listed object needs an fxGateController, since the result of GetComponent
				// is used directly.
				lasrtList[i].GetComponent<fxGateController>().ShowLine();
			}


		}

		public void OpenGate()
		{
			for (int i = 0; i <lasrtList.Count; i++)
			{
				lasrtList[i].GetComponent<fxGateController>().HideLine();
			}
		}


		void Update()
		{

		}

	}
}
