/*
 * Inspector list of icon and text colours, including a negative text colour, for each damage text
 * icon type.
 */
using UnityEngine;
using System.Collections.Generic;

public class HUDTextColorTemplate : MonoBehaviour
{
	[System.Serializable]
	public class ColorTemplate
	{
		public DamageTextSpawner.SpawnText.IconType type;
		public Color iconColor = Color.white;
		public Color textColor = Color.white;
		public Color negativeTextColor= Color.white;
	}
	
	public List<ColorTemplate> templates;
}
