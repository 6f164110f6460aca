/*
 * Shows the collection message for one catch. ShowPopup stores the fish sprite, spawns a
 * CollectableUIMsg for this item and fills its name text from a localised format, with colours for
 * rarity and for a new heaviest catch.
 */
using TeamCherry.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace PharloomFishing;

public class CatchFishPopup : SavedItem, ICollectableUIMsgItem, IUIMsgPopupItem
{
    private readonly LocalisedString _popupFormat = new LocalisedString("UI", "POPUP_CATCH_FISH");
    private readonly LocalisedString _fullText = new LocalisedString("UI", "POPUP_INVENTORY_FULL");
    
    private Sprite _fishSprite;

    public void ShowPopup(Fish fish, float weight, bool newLargest)
    {
        // Stored first so GetUIMsgSprite returns this catch's sprite.
        _fishSprite = fish.FishSprite;

        CollectableUIMsg collectableUIMsg = CollectableUIMsg.Spawn(this);
        collectableUIMsg.nameText.text = PopupText(fish, weight, newLargest, SaveManager.CurrentSlotData.IsInventoryFull());
        LayoutElement le = collectableUIMsg.transform.Find("Text Container").GetComponent<LayoutElement>();
        le.minWidth = 7.5f;
        le.minHeight = 1.7f;
    }

    private string PopupText(Fish fish, float weight, bool newLargest, bool inventoryFull)
    {
        string rarityColor = ColorUtility.ToHtmlStringRGB(fish.GetRarityColor());
        // The note argument is empty unless the inventory is full.
        string fullText = inventoryFull ? _fullText : string.Empty;
        
        string newLargestColor = ColorUtility.ToHtmlStringRGB(GlobalSettings.UI.MaxItemsTextColor);
        // Argument 4 is the highlight colour on a new heaviest catch and white otherwise; argument
        // 5 is always the highlight colour.
        string largestColor = newLargest ? newLargestColor : ColorUtility.ToHtmlStringRGB(Color.white);

        // The arguments are positional, so placeholders 0 to 6 in the localised format depend on
        // this order.
        return string.Format(_popupFormat, fish.Name, fish.GetWeightText(weight), fullText, rarityColor, largestColor, newLargestColor, "80%");
    }

    public override void Get(bool showPopup = true) { }
    public override bool CanGetMore() => true;
    public Object GetRepresentingObject() => this;
    public Sprite GetUIMsgSprite() => _fishSprite;
    public string GetUIMsgName() => string.Empty;
    public float GetUIMsgIconScale() => 1.1f;
}
