/*
 * Turns localization keys into text for NGUI labels: it swaps a numeric suffix onto a label's key,
 * looks keys up through Localization and fills placeholders. For card and quest texts, each {name}
 * token is replaced by a value from a CardData or QuestCondition, and names it does not know stay
 * in place without their braces. LocalizeText runs string.Format and then expands each <key>
 * marker into that key's text. It also counts loading hints and maps the system language to a
 * language name.
 */
using UnityEngine;
using System.Text.RegularExpressions;
using SelroVan.GameData;

/// <summary>
/// Localization helpers.
/// </summary>
public static class LocalizationUtils
{
	/// <summary>
	/// Default language.
	/// </summary>
	public static string DEFAULT_LANGUAGE = "English";

	/// <summary>
	/// Localize labels with 1 numeric parameter (e.g. difficulty level)
	/// </summary>
	/// <param name="label">Label.</param>
	/// <param name="parameter">Parameter.</param>
	public static void LocalizeLabel(UILabel label, int parameter)
	{
		UILocalize localized = label.GetComponent<UILocalize>();
		if (localized == null)
		{
			Debug.LogError("No localize component on label");
			return;
		}
		
		// Everything up to and including the last underscore is kept and the old suffix is
		// dropped, so key "difficulty_3" with parameter 5 becomes "difficulty_5". The component's
		// key is overwritten, so a later call swaps the suffix again instead of appending to it.
		int position = localized.key.LastIndexOf("_", System.StringComparison.Ordinal);
		if (position == -1)
		{
			Debug.LogError("Localize key does not contain '_' symbol");
			return;
		}
		
		localized.key = localized.key.Substring(0, position + 1) + parameter;
		
		// A missing key leaves the label blank instead of showing the raw key.
		if (!Localization.Exists(localized.key))
		{
			label.text = string.Empty;
		}
		else
		{
			LocalizationUtils.SetLabelText(label, localized.key);
		}		
	}
	
	/// <summary>
	/// Sets the label's text value.
	/// </summary>
	/// <param name="label">Label.</param>
	/// <param name="text">Text.</param>
	public static void SetLabelText(UILabel label, string text)
	{
		// Null or empty text is assigned as is, with no lookup; any other value is treated as a
		// key.
		if(!string.IsNullOrEmpty(text))
		{
			text = Localization.Get(text);
		}
		label.text = text;
	}
	
	/// <summary>
	/// Localizes the label with card attributes.
	/// Works with formula {attack}, {accuracy}, {action_parameter2}, {heal} etc.
	///
	/// Name of action parameters: actionParameters
	/// </summary>
	/// <param name="label">Label.</param>
	/// <param name="card">Card.</param>
	public static void LocalizeCardData(UILabel label, CardData card, int parameter)
	{
		// Order matters: the label must hold the localized template before its {name} tokens can
		// be filled from the card.
		LocalizeLabel(label, parameter);
		label.text = ConvertCardStringTemplate(label.text, card);
	}
	
	public static string LocalizeQuestCondition(SelroVan.QuestEvents.QuestCondition questCondition, SelroVan.QuestEvents.QuestEventManager qeManager = null)
	{
		string textId = questCondition.GetTextId();
		if (string.IsNullOrEmpty(textId))
		{
			return questCondition.ToString();
		}
		
		string localizedText = Localization.Get(textId);
		localizedText = Regex.Replace(localizedText, "&", string.Empty);
		// The lazy pattern matches each brace pair on its own, so "{a} of {b}" gives two tokens,
		// each passed without its braces.
		localizedText = Regex.Replace(localizedText, @"\{(.+?)\}", obj => GetParamFromQuestCondition(obj.Groups[1].Value, questCondition, qeManager));
		
		return localizedText;
	}

	private static string ConvertCardStringTemplate(string str, CardData card)
	{
		if (string.IsNullOrEmpty(str))
		{
			return str;
		}
		
		str = Regex.Replace(str, @"\{(.+?)\}", obj => GetParamFromCard(obj.Groups[1].Value, card));

		return str;
	}
	
	private static string GetParamFromCard(string param, CardData card)
	{
		if (string.IsNullOrEmpty(param))
		{
			return param;
		}
		
		string toReplace = param;
		// This is the trailing digit of the token, or -1, used by the indexed branches;
		// "action_parameter2" gives 2.
		int lastChar = ConvertLastCharToInt(param);
		
		if (param.Equals("attack"))
		{
			toReplace = card.GetDamage().ToString();
		}
		else if (param.Equals("accuracy"))
		{
			toReplace = card.accuracy.ToString();
		}
		else if (param.Equals("heal"))
		{
			// Heal shows as "*" plus the first action parameter, with "%" when the second is
			// non-zero: parameters {20, 1} give "*20%".
			toReplace = "*" + card.actionParameters[0].ToString();
			if (card.actionParameters[1] != 0)
			{
				toReplace += "%";
			}
		}
		else if (param.Equals("chance_damage"))
		{
			int damageVal = card.actionParameters[0];
			bool inMult = (card.actionParameters[2] != 0);                
			toReplace = damageVal.ToString() + (inMult ? "%" : string.Empty);
		}
		else if (param.Equals("overwatch"))
		{
			toReplace = card.actionParameters[1].ToString();
		}
		else if (param.Equals("effort"))
		{
			toReplace = Mathf.Abs(card.actionParameters[0]).ToString();
		}
		else if (param.Equals("ammo_capacity"))
		{
			toReplace = card.ammoCapacity.ToString();
		}
		else if (param.Equals("move_points_bonus"))
		{
			toReplace = card.movePoints.ToString();
		}
		else if (param.Equals("range"))
		{
			// A positive minimum shows a span such as "2-5"; otherwise only the maximum is shown.
			toReplace = card.MinRange() > 0
				? card.MinRange().ToString() + "-" + card.MaxRange().ToString() 
				: card.MaxRange().ToString();
		}
		else if (param.StartsWith("action_parameter") && IndexInsideRange(lastChar, card.actionParameters))
		{
			// This runs only when the digit indexes into the array; an out-of-range index matches
			// no branch and leaves the token name.
			toReplace = card.actionParameters[lastChar].ToString();
		}
		else if (param.StartsWith("additional_action_parameter") && IndexInsideRange(lastChar, card.additionalActionParameters))
		{
			toReplace = card.additionalActionParameters[lastChar].ToString();
		}
		else if (param.StartsWith("trigger_action_parameter") && card.isTrigger)
		{
			// The index is clamped, not range-checked: a token with no trailing digit (-1) reads
			// index 0, and a digit past the end reads the last element.
			int index = Mathf.Clamp(lastChar, 0, card.triggerActionParameters.Length - 1);
			toReplace = card.triggerActionParameters[index].ToString();
		}
		else if (param.StartsWith("trigger_condition1_param") && card.isTrigger && IndexInsideRange(lastChar, card.triggerParameters))
		{
			toReplace = card.triggerParameters[lastChar].ToString();
		}
		else if (param.StartsWith("trigger_condition2_param") && card.isTrigger && IndexInsideRange(lastChar + 2, card.triggerParameters))
		{
			// Second-condition parameters sit two slots after the first, so
			// "trigger_condition2_param1" reads triggerParameters[3].
			toReplace = card.triggerParameters[lastChar + 2].ToString();
		}
		
		return toReplace;
	}

	private static string GetParamFromQuestCondition(string param, SelroVan.QuestEvents.QuestCondition condition, SelroVan.QuestEvents.QuestEventManager mgr)
	{
		if (string.IsNullOrEmpty(param))
		{
			return param;
		}
		
		string toReplace = param;

		if (param.StartsWith("quest_condition_param"))
		{
			int conditionParamIndex = ConvertLastCharToInt(param);
			if (condition.parameters.ContainsKey(conditionParamIndex))
			{
				toReplace = condition.parameters[conditionParamIndex].ToString();
			}
		}
		else if (param.StartsWith("global_") && mgr != null)
		{
			// This drops the seven-character "global_" prefix, so "global_kills" asks the manager
			// for "kills"; with no manager the token name stays.
			param = param.Remove(0, 7);
			toReplace = mgr.GetGlobalParameterValueByName(param).ToString();
		}
		
		return toReplace;
	}

	private static int ConvertLastCharToInt(string str)
	{
		int lastCharval = -1; 
		// Both callers pass only non-empty strings, since Substring on an empty one would throw.
		// TryParse sets its out value to 0 on failure, so -1 is restored by hand; the result is 0
		// to 9 or -1.
		if (!int.TryParse(str.Substring(str.Length - 1, 1), out lastCharval))
		{ // last char is not a number
			lastCharval = -1;
		}		
		
		return lastCharval;
	}
	
	private static bool IndexInsideRange(int index, int[] array)
	{
		return array != null && index >= 0 && index < array.Length;
	}

	public static void LocalizeLabelText(UILabel label, params object[] args)
	{
		UILocalize localized = label.GetComponent<UILocalize>();
		if (localized == null)
		{
			Debug.LogError("No localize component on label");
			return;
		}
		
		label.text = LocalizeText(localized.key, args);
	}
	
	public static string LocalizeText(string textId, params object[] args)
	{
		string localizedText = Localization.Get(textId);
		
		if (args != null)
		{
			// Formatting runs first, so <key> markers that come in through the arguments are
			// expanded too.
			localizedText = string.Format(localizedText, args);
		}

		int closeBrace;
		// Each pass replaces one marker, taking the first '>' and the nearest '<' before it, so
		// nested markers resolve from the inside out.
		while ((closeBrace = localizedText.IndexOf('>')) > 0)
		{
			int openBrace = localizedText.LastIndexOf('<', closeBrace);
			if (openBrace == -1)
			{
				Debug.LogError("No matching opening brace in text: " + localizedText);
				break;
			}
			
			string key = localizedText.Substring(openBrace + 1, closeBrace - openBrace - 1);
			localizedText = localizedText.Substring(0, openBrace) + Localization.Get(key) + localizedText.Substring(closeBrace + 1, localizedText.Length - closeBrace - 1);
		}
		
		return localizedText;
	}

	/// <summary>
	///    localized loading hints: loading_hint_*
	/// </summary>
	/// <returns></returns>
	public static int FindMaxLoadingHintId()
	{
		const string prefix = "loading_hint_";
		int id = 0;		
		string nextId = prefix + id;
		// A lookup that returns the key itself counts as missing. With hints 0 to 4 defined, the
		// loop stops at 5 and 4 is returned; with none, -1 is returned.
		while (!Localization.Get(nextId).Equals(nextId))
		{
			id++;
			nextId = prefix + id;
		}

		return id > 0 ? id - 1 : -1;
	}
	
	public static string GetDefaultLanguageName()
	{
		string lang = LocalizationUtils.DEFAULT_LANGUAGE;
		// Only the eight listed system languages are mapped; every other one keeps
		// DEFAULT_LANGUAGE.
		switch (Application.systemLanguage)
		{
		case SystemLanguage.Russian:
			lang = "Russian";
			break;
		case SystemLanguage.German:
			lang = "German";
			break;
		case SystemLanguage.Spanish:
			lang = "Spanish";
			break;
		case SystemLanguage.Italian:
			lang = "Italian";
			break;
		case SystemLanguage.French:
			lang = "French";
			break;
		case SystemLanguage.Chinese:
			lang = "Chinese";
			break;
		case SystemLanguage.Korean:
			lang = "Korean";
			break;
		case SystemLanguage.Japanese:
			lang = "Japanese";
			break;
		}
		return lang;
	}

	public static bool IsNewLang(string langName)
	{
		string[] newLangs = { "German", "Spanish", "Italian", "French", "Chinese", "Korean", "Japanese" };
		// The match is exact and case-sensitive; "English" and "Russian" are not in the list, so
		// they give false.
		return System.Array.Exists(newLangs, lang => lang.Equals(langName));
	}
}
