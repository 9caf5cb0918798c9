/*
 * Disables every Animator on this object and its children when Activate is called.
 */
using UnityEngine;

namespace QuestObjects.Visual
{
	[AddComponentMenu("Quest Objects/Skip Animation")]
	public class SkipAnimation : MonoBehaviour
	{
		public void Activate()
		{
			var animators = GetComponentsInChildren<Animator>();
			foreach (var animator in animators)
			{
				animator.enabled = false;
			}
		}
	}
}
