using UnityEngine;

namespace QuestObjects.Visual
{
	// Plays a camera track of the level when its quest object is activated (an intro, a boss showing up).
	[AddComponentMenu("Quest Objects/Play Camera Track")]
	public class PlayCameraTrack : QuestObject
	{
		public int trackId;
		public Transform trackTransform;
		public bool hideUI = true;
		public bool hideStats = true;

		public override void ActivateQuestObject(bool activate)
		{
			if (!activate || !SingletonOneScene<GameLogic>.IsExists())
			{
				return;
			}

			LogicProcessor processor = SingletonOneScene<GameLogic>.Instance().GetLogicProcessor();
			if (processor == null)
			{
				return;
			}

			CameraGameAction track = new CameraGameAction(trackTransform != null ? trackTransform : transform, trackId);
			track.SetHideUI(hideUI);
			track.SetHideStats(hideStats);
			processor.AddGameAction(track);
		}
	}
}
