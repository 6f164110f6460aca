/*
 * Tests the plug-in's rules by calling its data and helper methods directly: selling fish, the
 * catch tables, save file failures, embedded resources and weight text. The remaining tests drive
 * the fishing spot and the lock toggle through the Game helper. Catch and sell results land in
 * SaveManager.CurrentSlotData, so each test first makes a slot current, either through
 * Game.NewSlot or by setting a hand-built slot.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using PharloomFishing;
using TeamCherry.Localization;
using TeamCherry.SharedUtils;
using Xunit;

namespace PharloomFishing.Tests;

public class RuleTests
{
    /// <summary>
    /// Builds a fish from only its rules fields: its name and description keys follow from the id,
    /// and the four null arguments leave it without resources.
    /// </summary>
    private static Fish MakeFish(string id, FishRarity rarity, float min, float max) =>
        new(id, new LocalisedString("Fishes", "NAME_" + id), new LocalisedString("Fishes", "DESC_" + id), rarity,
            new MinMaxFloat(min, max), null, null, null, null);

    [Fact]
    public void SellFish_PaysByRarityAndWeight_AndKeepsLockedFish()
    {
        var rare = MakeFish("rare", FishRarity.Rare, 1f, 2f);
        var common = MakeFish("common", FishRarity.Common, 1f, 2f);
        var slot = new SaveData
        {
            Inventory = new List<FishingLogCollectable> { new(rare, 0.4f, false), new(common, 1f, true) },
            LogEntries = new Dictionary<Fish, FishingLogEntry> { [rare] = new(rare), [common] = new(common) }
        };
        // The hand-built slot is made current in the same way as a loaded one.
        SaveManager.CurrentSlotData = slot;

        // Only the unlocked rare fish at weight 0.4 is sold, for 16 geo; the locked common stays
        // in the inventory, and its fed count stays at zero.
        Assert.Equal(16, slot.SellFish());
        Assert.Single(slot.Inventory);
        Assert.True(slot.Inventory[0].Locked);
        Assert.Equal(1, slot.LogEntries[rare].NumFed);
        Assert.Equal(0, slot.LogEntries[common].NumFed);
    }

    /// <summary>
    /// A test spot in a room named Room, placed at zero, that offers the listed fish from the
    /// loaded data.
    /// </summary>
    private static FishingSpot Spot(params string[] ids) =>
        new("Room", "Map/Room", Vector2.zero, Vector2.zero, true, 0f, 0f, ids.Select(id => DataManager.Fishes[id]).ToArray());

    [Fact]
    public void CatchFish_PicksByWeightTables_FromAvailableFishOnly()
    {
        Game.NewSlot();
        var common = DataManager.Fishes["mossfin"];
        var rare = DataManager.Fishes["silverscale"];
        // Void carp is on the spot's table but left out of the available list, so it must never be
        // caught.
        var spot = Spot("mossfin", "silverscale", "voidcarp");
        var available = new List<Fish> { common, rare };

        // A first quick catch never gives a common fish (weight 0) while another is available.
        for (var i = 0; i < 50; i++) Assert.Equal(rare, Spot("mossfin", "silverscale").CatchFish(available, true).Item1);
        // Normal catches take only the available fish, and commons come up (weight 14 of 23).
        var caught = Enumerable.Range(0, 200).Select(_ => spot.CatchFish(available, false).Item1).ToList();
        Assert.DoesNotContain(DataManager.Fishes["voidcarp"], caught);
        Assert.Contains(common, caught);
        // Every catch counts in the log, 50 quick catches plus 200 normal ones, making 250. The
        // fresh slot from NewSlot starts both counts at zero.
        Assert.Equal(250, SaveManager.CurrentSlotData.LogEntries[rare].NumCaught + SaveManager.CurrentSlotData.LogEntries[common].NumCaught);
        // A spot with one available fish gives it again, also when the roll would leave the last catch out.
        var single = Spot("mossfin");
        // Twenty tries leave no room for the roll to skip the only fish.
        for (var i = 0; i < 20; i++) Assert.Equal(common, single.CatchFish(new List<Fish> { common }, false).Item1);
    }

    [Fact]
    public void CatchFish_FullInventoryKeepsLogOnly_AndFlagsNewHeaviest()
    {
        Game.NewSlot();
        var fish = DataManager.Fishes["lanternfish"];
        var spot = Spot("lanternfish");
        // The first catch of a fish always sets a new largest weight.
        var (_, weight, record) = spot.CatchFish(new List<Fish> { fish }, false);
        Assert.True(record);
        Assert.Equal(weight, SaveManager.CurrentSlotData.LogEntries[fish].LargestCaught);

        // Raising the record to 1, the top of the fraction range, keeps the next catch from being
        // flagged as a new heaviest.
        SaveManager.CurrentSlotData.LogEntries[fish].LargestCaught = 1f;
        while (!SaveManager.CurrentSlotData.IsInventoryFull())
            SaveManager.CurrentSlotData.Inventory.Add(new FishingLogCollectable(fish, 0f, false));
        (_, _, record) = Spot("lanternfish").CatchFish(new List<Fish> { fish }, false);
        Assert.False(record);
        // A full inventory drops the caught fish, but the catch is still counted in the log.
        Assert.Equal(DataManager.MaxInventory, SaveManager.CurrentSlotData.Inventory.Count);
        Assert.Equal(2, SaveManager.CurrentSlotData.LogEntries[fish].NumCaught);
    }

    [Fact]
    public void UnreadableSaveFile_LeavesEmptyData_AndIsNeverOverwritten()
    {
        // Adding 1000 keeps this slot clear of the numbers that NewSlot hands out.
        int slot = Game.NewSlot() + 1000;
        File.WriteAllText(Game.SlotFile(slot), "{ not json");
        GameManager.instance.LoadGame(slot);
        Assert.True(SaveManager.FailedToLoad);
        Assert.Empty(SaveManager.CurrentSlotData.LogEntries);
        SaveManager.CurrentSlotData.HasFishingKit = true;
        GameManager.instance.SaveGame();
        // After a failed load, saving leaves the unreadable file exactly as it was.
        Assert.Equal("{ not json", File.ReadAllText(Game.SlotFile(slot)));
    }

    [Fact]
    public void ResourceUtil_ReadsEmbeddedWav_AndFailsOnMissingResource()
    {
        // quick_catch.wav holds 4 samples and a LIST chunk after them, which is not audio.
        var clip = ResourceUtil.LoadEmbeddedAudioClip("quick_catch");
        Assert.Equal(1, clip.channels);
        Assert.Equal(8000, clip.frequency);
        // Only the 4 audio samples count; the trailing LIST chunk adds none.
        Assert.Equal(4, clip.samples);
        Assert.Equal(6, ResourceUtil.LoadEmbeddedAnimation("Eat", 6, 64f, ResourceUtil.AssetType.Craw).Length);
        Assert.NotNull(ResourceUtil.LoadEmbeddedSprite("pin_fish", 64f, ResourceUtil.AssetType.UI).texture);
        Assert.Throws<FileNotFoundException>(() => ResourceUtil.LoadEmbeddedAudioClip("no_such_clip"));
        // Mossfin has no embedded clip, so the OrNull variant returns null where the plain loader
        // throws.
        Assert.Null(ResourceUtil.LoadEmbeddedAudioClipOrNull("mossfin", ResourceUtil.AssetType.Fishes));
    }

    [Fact]
    public void GetWeightText_MapsFractionOntoRange()
    {
        var fish = MakeFish("f", FishRarity.Common, 2f, 6f);
        // A fraction of 0.25 over the range 2 to 6 gives 2 + 0.25 × 4 = 3, shown as "3.0".
        Assert.Equal("3.0", fish.GetWeightText(0.25f));
        // 2 + 0.583 × 4 = 4.332, shown with two decimals as "4.33".
        Assert.Equal("4.33", fish.GetWeightText(0.583f));
    }

    [Fact]
    public void Fishing_CancelIsBlockedWhileReeling_AndDamageEndsIt()
    {
        Game.NewSlot();
        Game.WithKitInCrawRoom();
        Game.Goto(60f, 5f);
        Game.Interact();
        Game.Press(Platform.MenuActions.Super);
        Assert.True(Game.RunUntil("Control shown: [MENU_SUPER] Catch"));
        // Cancel is pressed while the Catch control is shown, and the spot must stay in its
        // dialogue.
        Game.Press(Platform.MenuActions.Cancel);
        Game.Frames(2);
        var spot = HostObjects.FindAny<FishingSpotInteractable>();
        Assert.True(spot.InDialogue);
        Game.Hero.TakeDamage();
        Game.Frames(2);
        Assert.False(spot.InDialogue);
        // Once damage ends the fishing, the spot becomes the prompted interactable again and the
        // Catch control is hidden.
        Assert.Equal(spot, Game.Hero.PromptedNpc);
        Assert.Contains("Control hidden: [MENU_SUPER] Catch", Game.Log);
    }

    [Fact]
    public void ToggleLock_OnEmptySlotDoesNothing()
    {
        Game.NewSlot();
        Game.WithKitInCrawRoom();
        var paneList = GameHost.Inventory.GetComponent<InventoryPaneList>();
        GameHost.Inventory.SetActive(true);
        Game.Frames();
        paneList.Show("Fishing Log");
        // A fresh slot holds no fish, so the first collectable slot is empty.
        var slot = paneList.Current.GetComponent<FishingLogItemManager>().collectableGrid.Items[0] as FishingLogCollectableItem;
        // Toggling an empty slot reports false and leaves it unlocked.
        Assert.False(slot.ToggleLock());
        Assert.False(slot.locked);
        GameHost.Inventory.SetActive(false);
    }
}
