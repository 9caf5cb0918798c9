/*
 * Level-up banner that shows the new level with an effect and, when OnEnd arrives, runs the
 * caller's callback and hides itself. Awake replaces the effectPrefab field with an instance
 * parented under the panel.
 */
using System;
using UnityEngine;

public class LevelUpUI : MonoBehaviour
{
	public UILabel levelLabel;
	public UIPanel panel;
	public GameObject effectPrefab;

	private Action _onAnimationEnd;
	private bool _init;
		
	private void Awake()
	{
		effectPrefab = (GameObject)Instantiate(effectPrefab);
		Utils.ParentTo(effectPrefab, panel.transform);
		effectPrefab.SetActive(false);
	}

	public void Show(int level, Action onAnimationEnd)
	{
		// _init is set only while Show runs, so any OnEnd call raised by the activation below is
		// ignored.
		_init = true;
		_onAnimationEnd = onAnimationEnd;

		levelLabel.text = LocalizationUtils.LocalizeText("label_levelup_level", level);

		UIUtils.SetActive(gameObject, true, false);
		effectPrefab.SetActive(true);

		_init = false;
	}
	
	public void OnEnd()
	{
		//Handle events during inited
		if (_init == true)
		{
			return;
		}

		if (_onAnimationEnd != null)
		{
			_onAnimationEnd.Invoke();
		}
		UIUtils.SetActive(gameObject, false, false);
		effectPrefab.SetActive(false);
	}
}
