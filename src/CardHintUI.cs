/*
 * Turns a card's action types and flags into a set of glossary hint kinds, and shows one hint by
 * looking up the localized text under "glossary_" plus the kind's lowercased name. ShowHint splits
 * that text at '|' into icon, header and body. FindHints is static and needs no instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SelroVan.GameData;

public class CardHintUI : MonoBehaviour
{
    /// <summary>
    /// Member names become localization keys in lowercase, so renaming a member changes its key.
    /// For example, Damage looks up "glossary_damage".
    /// </summary>
    public enum HintType
    {
        Damage,
        Hit,
        Overwatch,
        Chain,
        Defence,
        Heal,
        Effort,
        Action,
    }

    public UIWidget background;
    public UILabel icon;
    public UILabel header;
    public UILabel text;

    public void ShowHint(HintType type)
    {
        gameObject.SetActive(true);
        string txt = FindHintDescription(type);
        // The expected form is "icon|header|body", and parts after the third are ignored. With
        // fewer than three parts, the whole string goes into the body, and icon and header keep
        // whatever an earlier hint left in them.
        string[] split = txt.Split("|".ToCharArray());
        if (split.Length >= 3)
        {
            icon.text = split[0];
            header.text = split[1];
            text.text = split[2];
        }
        else
        {
            text.text = txt;
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public static CardHintUI.HintType[] FindHints(CardData card)
    {
        // The set drops duplicates when several actions map to one hint. For example, a Defence
        // action plus EffortForDefence gives Defence only once. The array order follows HashSet
        // enumeration, not insertion.
        HashSet<HintType> hashSet = new HashSet<HintType>();

        ConvertToHint(card.actionType, hashSet);
        ConvertToHint(card.additionalActionType, hashSet);
        // triggerAction is converted even when isTrigger is false.
        ConvertToHint(card.triggerAction, hashSet);

        if (card.isTrigger && card.triggerAction != CardData.ActionType.None)
        {
            hashSet.Add(HintType.Chain);
        }
        // Overwatch needs all three conditions: the card deals damage, has an overwatch percent
        // above zero, and is an equip card.
        if (card.HasDamage() && card.GetOverwatchPercent() > 0 && card.IsEquip())
        {
            hashSet.Add(HintType.Overwatch);
        }

        HintType[] hints = new HintType[hashSet.Count];
        hashSet.CopyTo(hints);
        return hints;
    }

    /// <summary>
    /// Actions not listed, None included, add nothing. As a result, FindHints never yields Damage,
    /// Hit or Heal.
    /// </summary>
    private static void ConvertToHint(CardData.ActionType action, HashSet<HintType> hashSet)
    {
        switch (action)
        {
            case CardData.ActionType.AddActionPoints:
                hashSet.Add(HintType.Action);
                break;

            case CardData.ActionType.Defence:
            case CardData.ActionType.DecreaseDefenceReceiveHealth:
            case CardData.ActionType.AddDefenceIfLessCards:
            case CardData.ActionType.AddDefenceIfMoreCards:
            case CardData.ActionType.AddDefenceIfLessHealthPercent:
            case CardData.ActionType.AddDefenceIfMoreHealthPercent:
                hashSet.Add(HintType.Defence);
                break;

            case CardData.ActionType.AddHealthForEffort:
            case CardData.ActionType.DrawCardsIfLessEffort:
            case CardData.ActionType.DrawCardsIfMoreEffort:
            case CardData.ActionType.Effort:
                hashSet.Add(HintType.Effort);
                break;

            // This is the only action that maps to two hints.
            case CardData.ActionType.EffortForDefence:
                hashSet.Add(HintType.Defence);
                hashSet.Add(HintType.Effort);
                break;
        }
    }


    string FindHintDescription(CardHintUI.HintType type)
    {
        string term = "glossary_" + type.ToString().ToLower();
        string description = LocalizationUtils.LocalizeText(term);

        return description;
    }
}
