using UnityEngine;

namespace QuestObjects.Visual
{
	// Lava that rises when its quest object is activated and sinks back when it is deactivated.
	// A restored game puts it at once where the saved quests left it.
	[AddComponentMenu("Quest Objects/Lava")]
	public class LavaQuestObject : QuestObject
	{
		public Transform lava;
		public float riseHeight = 1f;
		public float riseTime = 3f;

		private Vector3 _loweredPosition;
		private Vector3 _startPosition;
		private bool _raised;
		private float _timer;

		private void Awake()
		{
			if (lava == null)
			{
				lava = transform;
			}
			_loweredPosition = lava.localPosition;
			enabled = false;
		}

		public override void ActivateQuestObject(bool activate)
		{
			_raised = activate;
			if (isLoading || riseTime <= 0f)
			{
				lava.localPosition = GetTargetPosition();
				enabled = false;
				return;
			}

			_startPosition = lava.localPosition;
			_timer = 0f;
			enabled = true;
		}

		private void Update()
		{
			_timer += Time.deltaTime;
			float progress = Mathf.Clamp01(_timer / riseTime);
			lava.localPosition = Vector3.Lerp(_startPosition, GetTargetPosition(), progress);
			if (progress >= 1f)
			{
				enabled = false;
			}
		}

		private Vector3 GetTargetPosition()
		{
			return _raised ? _loweredPosition + Vector3.up * riseHeight : _loweredPosition;
		}
	}
}
