/*
 * A shop screen split into folders, each shown by activating its GameObject and highlighting its
 * button. SetFolder only records the folder while the screen is inactive; OnActivated refreshes
 * store prices and then shows the recorded folder. Item and conversion-pack clicks start purchases
 * through CreditsUtil. OnPurchased then refreshes the window's cash and tells LobbyLogic that the
 * account cash changed.
 */
using System;
using UnityEngine;
using OnePF;
using SelroVan.GameData;
using SelroVan.Operations;

public class ShopScreenUI : SwitchableScreen
{
    public enum Folders
    {
        Credits,
        Boosters,
        CraftRunes,
        ReviveRunes,
        Mates,
        NecronsUnlock
    }

    // one per folder, in the order of Folders
    public GameObject[] folders;
    /// <summary>
    /// Also indexed by Folders value, both for highlighting and as OnFolderClick's fallback.
    /// </summary>
    public GameButtonUI[] folderButtons;
    public ShopScreenItem[] items;

    private Folders _currentFolder = Folders.Credits;

    public void SetFolder(Folders folder)
    {
        _currentFolder = folder;
        if (IsActive())
        {
            ShowFolder(folder);
        }
    }

    protected override void Prepare()
    {
        base.Prepare();
        windowFrame.SetLeftButtonListener(gameObject, BACK_FUNCTION_NAME);
        windowFrame.SetShopButtonVisible(false);
    }

    protected override void OnActivated()
    {
        UpdatePrices();
        ShowFolder(_currentFolder);
    }

    public void OnFolderClick(GameObject button)
    {
        Folders folder;
        // A button named after a folder, such as "Boosters", is matched by name, and Enum.TryParse
        // also accepts a numeric name. Otherwise, the button's position in folderButtons gives the
        // folder.
        if (button != null && Enum.TryParse(button.name, out folder))
        {
            ShowFolder(folder);
            return;
        }

        GameButtonUI buttonUI = button != null ? button.GetComponent<GameButtonUI>() : null;
        int index = buttonUI != null ? Array.IndexOf(folderButtons, buttonUI) : -1;
        if (index >= 0)
        {
            ShowFolder((Folders)index);
        }
    }

    public void OnItemClick(GameObject item)
    {
        // The click may come from a child of the item, so the ShopScreenItem is found with
        // FindInParents.
        ShopScreenItem shopItem = item != null ? NGUITools.FindInParents<ShopScreenItem>(item) : null;
        if (shopItem == null)
        {
            return;
        }
        CreditsUtil.PurchaseCredits(shopItem.product, OnPurchased);
    }

    public void OnConversionPackClick(GameObject button)
    {
        ConvertCashRequest.CashConversionPack pack;
        // The button's name must be a CashConversionPack name; otherwise the click is ignored.
        if (button == null || !Enum.TryParse(button.name, out pack))
        {
            return;
        }
        CreditsUtil.PurchaseCash(pack, OnPurchased);
    }

    private void ShowFolder(Folders folder)
    {
        _currentFolder = folder;

        for (int i = 0; i < folders.Length; i++)
        {
            UIUtils.SetActive(folders[i], i == (int)folder);
        }
        for (int i = 0; i < folderButtons.Length; i++)
        {
            folderButtons[i].SetHighlight(i == (int)folder);
        }

        // Checked with IsExists, so the shop is only told to show when one is already in the
        // scene.
        if (folder == Folders.NecronsUnlock && SingletonOneScene<NecronsShop>.IsExists())
        {
            SingletonOneScene<NecronsShop>.Instance().OnShow();
        }

        AnalyticsHelper.OnShopFolderOpen(folder);
    }

    private void UpdatePrices()
    {
        foreach (ShopScreenItem item in items)
        {
            SkuDetails details = InAppsManager.GetProductDetails(item.product);
            // Products without store details are skipped and keep whatever price they already
            // showed.
            if (details == null)
            {
                continue;
            }
            int discount = InappsDB.Contains((int)item.product) ? ServerRequest.GetDiscount((int)item.product) : 0;
            item.SetPrice(details.Price, details.PriceValue, details.CurrencyCode, discount);

            int credits = OperationsCalculator.GetCredits(OperationsCalculator.GetCashPack(item.product));
            // The credits text is shown only for products that map to a positive credit amount.
            if (credits > 0)
            {
                item.SetValueWithCreditsSymbol(credits);
            }
        }
    }

    private void OnPurchased()
    {
        if (windowFrame != null)
        {
            windowFrame.UpdateCash(true);
        }
        SingletonOneScene<LobbyLogic>.Instance().FireAccountCashChanged();
    }
}
