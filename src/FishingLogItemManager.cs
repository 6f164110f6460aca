/*
 * Runs the fishing inventory pane with two grids: one of log entries and a fixed-size grid of
 * caught fish. UpdatePane rebuilds both from SaveManager.CurrentSlotData on Awake and each time
 * the pane starts, reusing existing slot objects and instantiating more from the templates.
 * Selecting a slot fills the side panel from that fish's log entry. Submit on a log entry jumps to
 * the next entry, while Submit on a catch slot is handled in Update to lock or unlock it with a
 * sound and a new control label. The pane is offered only once the slot data has the fishing kit.
 */
using InControl;
using System.Collections.Generic;
using System.Linq;
using TeamCherry.Localization;
using TMProOld;
using UnityEngine;

namespace PharloomFishing;

public class FishingLogItemManager : InventoryItemManager, IInventoryPaneAvailabilityProvider
{
    public FishingLogEntryItem entryTemplate;
    public FishingLogCollectableItem collectableTemplate;
    
    public InventoryItemGrid logGrid;
    public InventoryItemGrid collectableGrid;
    
    public SpriteRenderer descriptionSpriteRenderer;

    public TextMeshPro rarityText;
    public TextMeshPro completionText;
    public TextMeshPro numCaughtText;
    public TextMeshPro largestCaughtText;
    public TextMeshPro controlText;
    
    public AudioEvent lockAudioEvent;
    public AudioEvent unlockAudioEvent;
    
    /// <summary>
    /// Records that the catch grid's leftover children were cleared once, so later rebuilds reuse
    /// the existing slots.
    /// </summary>
    private bool _isInventorySetup;
    
    public bool IsAvailable() => SaveManager.CurrentSlotData.HasFishingKit;
    
    private static FishingLogEntry[] GetEntries()
    {
        // Without ConstructedFarsight only caught entries are listed. With it every entry is
        // listed, and uncaught ones show as empty icons.
        return !PlayerData.instance.ConstructedFarsight
            ? [..SaveManager.CurrentSlotData.LogEntries.Values.Where(entry => entry.NumCaught > 0)]
            : [..SaveManager.CurrentSlotData.LogEntries.Values];
    }
    
    private static FishingLogCollectable[] GetInventory()
    {
        // There are always 42 slots. With 5 caught fish, indexes 0 to 4 hold them and 5 to 41 stay
        // null and become empty slots; fish past the 42nd are not shown.
        var inventory = new FishingLogCollectable[DataManager.MaxInventory];
        for (int i = 0; i < Mathf.Min(SaveManager.CurrentSlotData.Inventory.Count, DataManager.MaxInventory); i++)
        {
            inventory[i] = SaveManager.CurrentSlotData.Inventory[i];
        }
        return inventory;
    }
    
    public override void Awake()
    {
        base.Awake();
        // Subscribing here rebuilds the grids each time the pane starts, so catches and lock
        // changes made since the last view appear.
        GetComponent<InventoryPaneBase>().OnPaneStart += UpdatePane;
        // Passing the pane's own object clears the side panel before anything is selected.
        SetDisplay(gameObject);
        UpdatePane();
    }
    
    private void UpdatePane()
    {
        UpdateEntryList();
        UpdateCollectableList();

        largestCaughtText.gameObject.SetActive(PlayerData.instance.ConstructedFarsight);
        completionText.gameObject.SetActive(PlayerData.instance.ConstructedFarsight);
        // Counts entries caught at least once against all known fish, for example 7 / 30.
        completionText.text = $"{SaveManager.CurrentSlotData.LogEntries.Values.Count(entry => entry.NumCaught > 0)} / {DataManager.Fishes.Count}";
    }
    
    private void UpdateEntryList()
    {
        var list = new List<FishingLogEntryItem>();
        foreach (Transform child in logGrid.transform)
        {
            FishingLogEntryItem item = child.GetComponent<FishingLogEntryItem>();
            // The template is also a grid child, so it is skipped here and never set up or shown
            // as an entry.
            if (item != null && item != entryTemplate)
            {
                list.Add(item);
            }
        }
        FishingLogEntry[] entries = GetEntries();
        // This loop only adds objects; existing children are reused in their current order.
        while (list.Count < entries.Length)
        {
            FishingLogEntryItem item = Instantiate(entryTemplate, logGrid.transform);
            item.gameObject.SetActive(true);
            list.Add(item);
        }
        for (var i = 0; i < entries.Length; i++)
        {
            list[i].gameObject.SetActive(true);
            list[i].SetupEntry(entries[i]);
        }
        
        var grid = new List<InventoryItemGrid.GridSection>(1) { new() { Items = [.. list] } };
        logGrid.Setup(grid);
    }
    
    private void UpdateCollectableList()
    {
        var itemList = new List<FishingLogCollectableItem>(collectableGrid.transform.childCount);
        
        foreach (Transform child in collectableGrid.transform)
        {
            FishingLogCollectableItem item = child.GetComponent<FishingLogCollectableItem>();
            if (item != null)
            {
                itemList.Add(item);
            }
        }

        itemList.Remove(collectableTemplate);

        // On the first rebuild, or outside play mode, every existing slot except the template is
        // destroyed, so the grid is rebuilt from the template alone.
        if (!Application.isPlaying || !_isInventorySetup)
        {
            _isInventorySetup = true;
            for (var i = itemList.Count - 1; i >= 0; i--)
            {
                DestroyImmediate(itemList[i].gameObject);
            }
            
            itemList.Clear();
        }

        FishingLogCollectable[] collectableList = GetInventory();
        // GetInventory always returns 42 slots, so this is 42 after the first clear and normally 0
        // on later rebuilds, when those slots are reused.
        var itemsToAdd = collectableList.Length - itemList.Count;
        while (itemsToAdd > 0)
        {
            FishingLogCollectableItem item = Instantiate(collectableTemplate, collectableGrid.transform);
            itemList.Add(item);
            itemsToAdd--;
        }
        while (itemsToAdd < 0)
        {
            FishingLogCollectableItem item = itemList.Last();
            item.gameObject.SetActive(false);
            itemList.Remove(item);
            itemsToAdd++;
        }
        for (var i = 0; i < collectableList.Length; i++)
        {
            itemList[i].gameObject.SetActive(true);
            itemList[i].SetupCollectable(collectableList[i]);
        }
        
        var grid = new List<InventoryItemGrid.GridSection> (1) { new() { Items = [.. itemList] } };
        collectableGrid.Setup(grid);
    }

    public override void InstantScroll()
    {
        // Only log entries scroll; catch slots are left where they are.
        if (CurrentSelected as FishingLogEntryItem == null)
            return;
        
        logGrid.ScrollTo(CurrentSelected, true);
    }

    public override void SetDisplay(GameObject selectedGameObject)
    {
        base.SetDisplay(selectedGameObject);
        descriptionSpriteRenderer.gameObject.SetActive(false);
        rarityText.text = string.Empty;
        numCaughtText.text = string.Empty;
        largestCaughtText.text = string.Empty;
    }

    public override void SetDisplay(InventoryItemSelectable selectable)
    {
        base.SetDisplay(selectable);
        if (selectable is not FishingLogItemBase item)
            return;

        // Catch slots show a lock or unlock prompt, hidden on empty slots, while log entries show
        // the next prompt.
        if (selectable is FishingLogCollectableItem collectableItem)
        {
            controlText.text = collectableItem.locked ? new LocalisedString("UI", "CTRL_UNLOCK") : new LocalisedString("UI", "CTRL_LOCK");
            controlText.transform.parent.gameObject.SetActive(collectableItem.fish != null);
        }
        else
        {
            controlText.text = new LocalisedString("UI", "CTRL_NEXT");
            controlText.transform.parent.gameObject.SetActive(true);
        }

        // Uncaught entries and empty slots stop here without filling the side panel.
        if (!item.ShouldDisplayFish())
            return;
        
        if (item.fish == null)
            return;

        descriptionSpriteRenderer.gameObject.SetActive(true);
        descriptionSpriteRenderer.sprite = item.fish.FishSprite;
        rarityText.text = new LocalisedString("UI", $"RARITY_{item.fish.Rarity.ToString().ToUpper()}");
        rarityText.color = item.fish.GetRarityColor();

        var numCaught = new LocalisedString("UI", "FISH_NUM_CAUGHT");
        var largestCaught = new LocalisedString("UI", "FISH_LARGEST_CAUGHT");

        // The indexer needs the fish to be in LogEntries, which a successful load fills for every
        // fish in DataManager.Fishes. A catch slot therefore shows the fish's totals and record,
        // not its own weight.
        FishingLogEntry entry = SaveManager.CurrentSlotData.LogEntries[item.fish];
        numCaughtText.text = string.Format(numCaught, entry.NumCaught);

        Color color = entry.LargestCaught >= 1.0 ? GlobalSettings.UI.MaxItemsTextColor : Color.white;
        largestCaughtText.text = string.Format(largestCaught, entry.Fish.GetWeightText(entry.LargestCaught), ColorUtility.ToHtmlStringRGB(color));
    }

    public override bool SubmitButtonSelected()
    {
        if (IsActionsBlocked) 
            return false;

        InventoryItemSelectable selected = CurrentSelected;
        // Only log entries are handled here. Catch slots fall through to the base, and their
        // locking is done in Update.
        if (selected as FishingLogEntryItem)
        {
            InventoryItemSelectable nextSelectable;
            // Steps through entries in reading order. The last entry wraps to the first. Otherwise
            // the move goes right when the right neighbour is an entry, or else down one row and
            // then left to that row's first entry.
            if (selected == logGrid.GetLast())
                nextSelectable = logGrid.GetFirst();
            else if (selected.GetNextSelectable(SelectionDirection.Right) as FishingLogEntryItem)
                nextSelectable = selected.GetNextSelectable(SelectionDirection.Right);
            else
            {
                nextSelectable = selected.GetNextSelectable(SelectionDirection.Down);
                while (nextSelectable.GetNextSelectable(SelectionDirection.Left) as FishingLogEntryItem)
                    nextSelectable = nextSelectable.GetNextSelectable(SelectionDirection.Left);
            }

            SetSelected(nextSelectable);
            PlayMoveSound();
            return true;
        }
        
        return base.SubmitButtonSelected();
    }

    private void Update()
    {
        if (IsActionsBlocked)
            return;

        HeroActions actions = ManagerSingleton<InputHandler>.Instance.inputActions;
        Platform.MenuActions menuActions = Platform.Current.GetMenuAction(actions);
        
        if (menuActions != Platform.MenuActions.Submit)
            return;

        // Only catch slots react here. ToggleLock returns false on empty ones, so no sound or
        // label change follows.
        if (CurrentSelected as FishingLogCollectableItem is not { } item)
            return;

        if (!item.ToggleLock())
            return;

        // The label switches to offer the opposite action to the state just set.
        if (item.locked)
        {
            lockAudioEvent.SpawnAndPlayOneShot(GlobalSettings.Audio.DefaultUIAudioSourcePrefab, transform.position);
            controlText.text = new LocalisedString("UI", "CTRL_UNLOCK");
        }
        else
        {
            unlockAudioEvent.SpawnAndPlayOneShot(GlobalSettings.Audio.DefaultUIAudioSourcePrefab, transform.position);
            controlText.text = new LocalisedString("UI", "CTRL_LOCK");
        }
    }
}
