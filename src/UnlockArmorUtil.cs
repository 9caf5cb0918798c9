/*
 * Runs armor unlocking as a chain of callbacks: a confirm dialog, then a cash check for that
 * armor's price, then the unlock itself. The unlock updates and saves the local account, plays the
 * lock animation if a lock object was given, and reports to the server and analytics.
 */
using System;
using UnityEngine;
using SelroVan.GameData;

public static class UnlockArmorUtil
{
    // each armor have it's own cost
    public static bool Open(Action<AccountData.ArmorType> unlockCallback, AccountData.ArmorType armorType, GameObject armorLock)
    {
        // Returns whatever the dialog call returns; nothing is unlocked until the player confirms
        // and CreditsUtil runs the continuation.
        return LobbyUI.ShowArmorUnlockDialog(armorType, () => OnUnlockConfirm(unlockCallback, armorType, armorLock));
    }

    private static void OnUnlockConfirm(Action<AccountData.ArmorType> unlockCallback, AccountData.ArmorType armorType, GameObject armorLock)
    {
        CreditsUtil.CheckEnoughCash(OperationsCalculator.GetArmorUnlockPrice(armorType),
            () => PerformUnlock(unlockCallback, armorType, armorLock));
    }

    private static void PerformUnlock(Action<AccountData.ArmorType> unlockCallback, AccountData.ArmorType armorType, GameObject armorLock)
    {
        AccountUtils.UnlockArmor(ServerRequest.account, armorType);
        Utils.SaveAccount();

        // wait before unlock anim is done and then call the callback
        if (armorLock != null)
        {
            ArmorLockUI armorLockUI = armorLock.GetComponent<ArmorLockUI>();

            if (unlockCallback != null)
                armorLockUI.animEndCallback = () => unlockCallback(armorType);

            armorLockUI.LaunchAnimation();
        }
        else if (unlockCallback != null)
        {
            unlockCallback(armorType);
        }

        // The server request goes out only after the local account is saved and the callback has
        // been run or scheduled.
        ServerRequest.UnlockArmor(armorType);
        SingletonCrossScene<AnalyticsHelper>.Instance().OnUnlockArmor(armorType);
    }
}
