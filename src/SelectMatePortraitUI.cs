/*
 * Holds the widgets of one mate button; SetNoPortrait swaps the portrait and icon for a
 * placeholder visual, or back.
 */
using UnityEngine;

public class SelectMatePortraitUI : MonoBehaviour
{
	public UILabel levelLabel;
	public UITexture portrait;
	public UISprite icon;
	public GameObject levelPanel;
	public GameObject noPortraitVisual;

	public void SetNoPortrait(bool isNoPortrait)
	{
		UIUtils.SetActive(portrait.gameObject, !isNoPortrait);
		UIUtils.SetActive(icon.gameObject, !isNoPortrait);
		UIUtils.SetActive(noPortraitVisual, isNoPortrait);
	}
}
