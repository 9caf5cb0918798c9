using UnityEngine;
using SelroVan.GameData;

/// <summary>
/// The helpers of Utils that need the mission's units or the player's account held by ServerRequest.
/// </summary>
public static partial class Utils
{
    #region persistence

    /// <summary>
    /// Writes the player's current account to this device.
    /// </summary>
    public static void SaveAccount()
    {
        AccountData account = ServerRequest.account;
        if (account == null)
        {
            return;
        }
        WriteAccount(account);
    }

    #endregion

    #region tutorial marks

    // Completed tutorials are marked in the account's prefs (bit N for tutorial N), which the
    // game rules read too; without an account the mark is kept on the device only.

    public static bool IsTutorialCompleted(int tutorialIndex)
    {
        AccountData account = ServerRequest.account;
        if (account != null)
        {
            return GameUtils.IsTutorialCompleted(account, tutorialIndex);
        }
        return PlayerPrefs.GetInt(TUTORIAL_KEY_PREFIX + tutorialIndex, 0) != 0;
    }

    public static void SetTutorialCompleted(int tutorialIndex)
    {
        if (tutorialIndex < 0)
        {
            return;
        }

        AccountData account = ServerRequest.account;
        if (account == null)
        {
            PlayerPrefs.SetInt(TUTORIAL_KEY_PREFIX + tutorialIndex, 1);
            PlayerPrefs.Save();
            return;
        }

        int byteIndex = tutorialIndex / 8;
        byte[] prefs = account.prefs ?? new byte[0];
        if (prefs.Length <= byteIndex)
        {
            byte[] larger = new byte[byteIndex + 1];
            prefs.CopyTo(larger, 0);
            prefs = larger;
        }
        prefs[byteIndex] |= (byte)(1 << (tutorialIndex % 8));
        account.prefs = prefs;

        SaveAccount();
    }

    #endregion

    #region units

    /// <summary>
    /// Where the target stands seen from the attacker's facing: -180..180, 0 straight ahead, positive to the right.
    /// </summary>
    public static float GetAttackAngle(Unit attacker, Unit target)
    {
        if (attacker == null || target == null)
        {
            return 0f;
        }

        Transform attackerTransform = attacker.GetTransform();
        return SignedYawBetween(attackerTransform.forward, target.GetTransform().position - attackerTransform.position);
    }

    /// <summary>
    /// The side of the target the damage comes from: 0 front, 1 right, 2 back, 3 left.
    /// </summary>
    public static int GetDamageSide(Unit damager, Unit target)
    {
        if (damager == null || target == null)
        {
            return 0;
        }

        Transform targetTransform = target.GetTransform();
        float angle = SignedYawBetween(targetTransform.forward, damager.GetTransform().position - targetTransform.position);
        if (Mathf.Abs(angle) <= 45f)
        {
            return 0;
        }
        if (Mathf.Abs(angle) >= 135f)
        {
            return 2;
        }
        return angle > 0f ? 1 : 3;
    }

    /// <summary>
    /// From the unit's chest to the point of the target it hits.
    /// </summary>
    public static Vector3 GetTargetDirection(Unit unit, Unit target)
    {
        if (unit == null || target == null)
        {
            return Vector3.zero;
        }

        Transform chest = unit.GetChestPoint();
        Vector3 from = chest != null ? chest.position : unit.GetTransform().position;
        return unit.GetHitPointPosition(target) - from;
    }

    #endregion
}
