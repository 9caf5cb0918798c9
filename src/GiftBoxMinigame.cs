/*
 * Runs a gift box lock minigame for a promo code suggestion, where the code is the part of the
 * suggestion id after its last dot and each character goes to one GiftBoxButton. On submit the
 * letters are compared with the code. A match plays the box animation, waits
 * openBoxDelayInSeconds, sends the code through PromoCodeManager and marks the suggestion
 * completed on reply. While active, the screen subscribes to RewardsScreenUI so that hiding the
 * rewards screen also hides this one.
 */
using UnityEngine;
using System.Collections;

public class GiftBoxMinigame : StarterPackScreenUI, RewardsScreenUI.IListener
{
	[SerializeField] private GiftBoxButton[] buttons;
	
	[SerializeField] private string giftBoxObjectName;

	private string _promoCode;
	private string _socialURL;
	private Animator _giftBoxAnimator;
	private bool _isOpened;
	private bool _isWaitingForAnimation;
	
	[SerializeField] private GameObject[] socialButtons;
	
	[SerializeField] private float openBoxDelayInSeconds = 3;

	protected override void Prepare()
	{
		base.Prepare();
		
		windowFrame.SetHexBorderVisible(true);
		windowFrame.AttachToCorner(3, socialButtons[0].transform.parent.gameObject);
	}
	
	protected override void OnActivated() 
	{
		// The box is looked up by name only until an Animator is found; after that the cached one
		// is reused, and clearing Death resets the box for a new attempt.
		if (_giftBoxAnimator == null)
		{
			GameObject box = GameObject.Find(giftBoxObjectName);
			if (box != null)
			{
				_giftBoxAnimator = box.GetComponent<Animator>();
			}
		}
		
		if (_giftBoxAnimator != null)
		{
			_giftBoxAnimator.SetBool("Death", false);
		}
		
		_isWaitingForAnimation = false;
		
		ShowSocialButtons();
		
		_isOpened = false;
		
		_socialURL = Localization.Get("gift_box_url");
		
		SingletonOneScene<RewardsScreenUI>.Instance().Subscribe(this);
		
		if (_suggestionInfo != null)
		{
			ServerRequest.ReportShowedSuggestion(_suggestionInfo.GetStrId(), null);
			AnalyticsHelper.OnSpecialOfferScreenOpen(_suggestionInfo.GetProduct().ToString());
		}
	}
	
	protected override void OnDeactivated() 
	{
		SingletonOneScene<RewardsScreenUI>.Instance().Unsubscribe(this);
		
		ShowSocialButtons(false);
	}

	public static bool IsGiftBoxSuggestion(string suggestionId)
	{
		return suggestionId.Contains("gift_box");		// while can't find another way
	}
	
	public override bool OnDataResponse(SelroVan.GameData.SuggestionState suggestion, bool canShowNow)
	{
		// For an id "offer.ABCDE" the code is "ABCDE". With no dot, LastIndexOf returns -1 and
		// Remove(0, 0) keeps the whole id. Characters beyond the button count are ignored.
		int index = suggestion.strId.LastIndexOf('.');
		string promo = suggestion.strId.Remove(0, index + 1);
		Debug.Log("Catch promocode: "+promo);
		
		_promoCode = promo;
		
		for (int i = 0, len = Mathf.Min(_promoCode.Length, buttons.Length); i < len; i++)
		{
			buttons[i].SetRightCode(_promoCode[i]);
		}
		
		return base.OnDataResponse(suggestion, canShowNow);
	}
	
	/// <summary>
	/// Reports success after showing the screen and refreshing the timers, without calling the base
	/// Show.
	/// </summary>
	public override bool Show(bool showScreen)
	{
		ShowScreen(showScreen);
		UpdateTimers();
		
		return true;
	}
	
	private void ShowSocialButtons(bool show = true)
	{
		string currentLang = PlayerPrefs.GetString("Language", "English");
		bool russian = currentLang == "Russian";
			
		for (int i = 0; i < socialButtons.Length; i++)
		{
			// For Russian only the first social button shows, and for any other language every
			// button except the first; show = false hides them all.
			UIUtils.SetActive(socialButtons[i], show && ((russian && i == 0) || (!russian && i > 0)), false);
		}
	}
	
	public void OnSubmitClick()
	{
		if (_isOpened || _isWaitingForAnimation)
		{
			return;
		}

		if (CheckCombination())
		{
			PlayOpenAnimation();
			
			// Open runs only after the delay, so the animation plays before the code is sent, and
			// _isWaitingForAnimation blocks submit and back in the meantime.
			StartCoroutine(OpenDelayed());
		}
		else
		{
			OnWrongCombination();
		}
	}
	
	public void OnSocialButtonClick()
	{
		Application.OpenURL(_socialURL);
	}
	
	private IEnumerator OpenDelayed()
	{
		yield return new WaitForSeconds(openBoxDelayInSeconds);
		
		Open();
	}
	
	private void PlayOpenAnimation()
	{
		ShowSocialButtons(false);
		
		_isWaitingForAnimation = true;
		
		if (_giftBoxAnimator != null)
		{
			_giftBoxAnimator.SetBool("Death", true);
			_giftBoxAnimator.SetFloat("Health", 0);
			
			UIPlaySound sound = _giftBoxAnimator.GetComponent<UIPlaySound>();
			if (sound != null)
			{
				sound.Play();
			}
		}
	}

	private void Open()
	{
		_isWaitingForAnimation = false;
		
		// This flag is set before the request, so later submits return early even if no reply
		// comes.
		_isOpened = true;
		
		SingletonOneScene<PromoCodeManager>.Instance().SubmitPromoCode(_promoCode, OnServerResponse);
	}
	
	private void OnWrongCombination()
	{
		for (int i = 0; i < buttons.Length; i++)
		{
			buttons[i].OnWrongCode();
		}
	}
	
	private bool CheckCombination()
	{
		// Only the first min(buttons, code length) positions are compared, so an empty code passes
		// at once.
		for (int i = 0, len = Mathf.Min(buttons.Length, _promoCode.Length); i < len; i++)
		{
			if (buttons[i].GetCharCode() != _promoCode[i])
			{
				return false;
			}
		}
		
		return true;
	}
	
	public override void OnBackClick()
	{
		// Back is handled in this order: it is ignored during the box animation, then it closes an
		// open rewards screen, then it hides this screen once the box is opened, and only
		// otherwise falls to the base handling.
		if (_isWaitingForAnimation)
		{
			return;
		}
		
		if (SingletonOneScene<RewardsScreenUI>.Instance().isActiveAndEnabled)
		{
			// also will be called OnRewardsScreenShow (if Subscribe to this)
			SingletonOneScene<RewardsScreenUI>.Instance().Close();
			
			return;
		}
		
		if (_isOpened)
		{
			OnRewardsScreenShow(false);
			
			return;
		}
		
		base.OnBackClick();
	}
	
	private void OnServerResponse()
	{
		if (_suggestionInfo != null)
		{
			ServerRequest.MarkSuggestionAsCompleted(_suggestionInfo.GetStrId(), null);
		}
	}
	
	public void OnRewardsScreenShow(bool show)
	{
		if (!show && gameObject.activeInHierarchy)
		{
			Hide();		// close gift box minigame too
		}
	}
}
