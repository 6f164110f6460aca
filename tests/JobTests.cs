using System.IO;
using System.Linq;
using TeamCherry.Localization;
using UnityEngine;
using Xunit;

namespace PharloomFishing.Tests;

/// <summary>One test per feature, through the stand-in game with the plug-in loaded.</summary>
public class JobTests
{
    [Fact]
    public void ModStart_LoadsDataAndLogs()
    {
        // First use of Game runs its static constructor, which boots the host and loads the
        // plug-in before the slot is created.
        Game.NewSlot();
        Assert.True(DataManager.Initialized);
        Assert.Equal(5, DataManager.Fishes.Count);
        Assert.Equal(2, DataManager.FishingSpots.Count);
        Assert.Contains(BepInEx.Bootstrap.Chainloader.Plugins, p => p is PharloomFishing);
    }

    [Fact]
    public void SaveSlot_LoadCreatesWriteSavesClearDeletes()
    {
        int slot = Game.NewSlot();
        // Loading a slot writes its file straight away, before any save.
        Assert.True(File.Exists(Game.SlotFile(slot)));
        SaveManager.CurrentSlotData.HasFishingKit = true;
        GameManager.instance.SaveGame();
        // Matches the serializer's layout, with a space after the colon, so a change in JSON
        // formatting fails this check.
        Assert.Contains("\"HasFishingKit\": true", File.ReadAllText(Game.SlotFile(slot)));
        GameManager.instance.ClearSaveFile(slot);
        Assert.False(File.Exists(Game.SlotFile(slot)));
    }

    [Fact]
    public void Craw_MeetingGivesKit_ThenFeedingPaysGeo()
    {
        Game.NewSlot();
        Game.Scene("Greymoor_flooded_corridor");
        var relicPickup = HostObjects.FindAny<CollectableItemPickup>();
        // This is where the Craw stands; it gives no prompt until its bone record has been
        // collected.
        Game.Goto(71f, 8f);
        Assert.False(Game.Hero.PromptedNpc);
        relicPickup.Collect();
        // The prompt appears on a later frame after collecting, so the test runs frames until the
        // log shows it.
        Assert.True(Game.RunUntil("Prompt shown: SPEAK"));

        Game.Interact();
        Assert.Contains(Game.Log, l => l.Contains("These bones have nothing left on them."));
        // Two steps take the meeting dialogue to its end, where the kit pickup is spawned.
        DialogueBox.Next();
        DialogueBox.Next();
        Assert.True(Game.RunUntil("Pickup spawned: Fishing Kit"));
        Assert.Equal(CrawState.GaveFishingKit, SaveManager.CurrentSlotData.CrawState);

        // An unlocked mossfin at weight fraction 1, the top of its range; it is the only fish the
        // Craw is offered.
        SaveManager.CurrentSlotData.Inventory.Add(new FishingLogCollectable(DataManager.Fishes["mossfin"], 1f, false));
        HostObjects.FindAny<CollectableItemPickup>().Collect();
        // The prompt may already be showing after the pickup, so the test waits only when it is
        // not.
        Assert.True(Game.Hero.PromptedNpc || Game.RunUntil("Prompt shown: SPEAK"));
        int geo = Game.Hero.geo;
        Game.Interact();
        DialogueBox.Next();
        Assert.Contains("Yes/No: Feed the Craw your 1 unlocked fish?", Game.Log);
        DialogueYesNoBox.Answer(true);
        Assert.True(Game.RunUntil("Geo +"));
        // One mossfin at full weight pays exactly 15 geo over the amount held before the Craw was
        // fed.
        Assert.Equal(geo + 15, Game.Hero.geo);
        Assert.Empty(SaveManager.CurrentSlotData.Inventory);
        Assert.Equal(1, SaveManager.CurrentSlotData.LogEntries[DataManager.Fishes["mossfin"]].NumFed);
    }

    [Fact]
    public void KitPickup_SetsKitAndPins()
    {
        Game.NewSlot();
        // A bare pickup built from the game's prefab at the origin shows that the kit item itself
        // sets both flags, whatever spawned it.
        var pickup = Object.Instantiate(GlobalSettings.Gameplay.CollectableItemPickupPrefab, Vector3.zero, Quaternion.identity);
        pickup.SetItem(DataManager.FishingKitItem);
        pickup.Collect();
        Assert.True(SaveManager.CurrentSlotData.HasFishingKit);
        Assert.True(SaveManager.CurrentSlotData.HasFishingSpotPins);
    }

    [Fact]
    public void FishingSpot_PromptOnlyWithKit_CatchAddsFishAndShowsPopup()
    {
        Game.NewSlot();
        // With the relic collected but no kit, standing at the spot must give no prompt.
        PlayerData.instance.Relics.GetData("Bone Record Greymoor_flooded_corridor").IsCollected = true;
        Game.Scene("Greymoor_flooded_corridor");
        Game.Goto(60f, 5f);
        Assert.False(Game.Hero.PromptedNpc);

        Game.WithKitInCrawRoom();
        Game.CatchOne();
        var caught = Assert.Single(SaveManager.CurrentSlotData.Inventory);
        Assert.Equal(1, SaveManager.CurrentSlotData.LogEntries[caught.Fish].NumCaught);
        // On the first catch the largest weight equals the one weight caught.
        Assert.Equal(caught.Weight, SaveManager.CurrentSlotData.LogEntries[caught.Fish].LargestCaught);
        Assert.Contains(Game.Log, l => l.StartsWith("Item message:") && l.Contains(caught.Fish.Name) && l.Contains(caught.Fish.GetWeightText(caught.Weight)));
        Assert.Contains(Game.Log, l => l == "Prompt shown: FISH (FishingSpot)");
    }

    [Fact]
    public void FishingLogPane_ShowsEntriesAndSlots_LocksAndSteps()
    {
        Game.NewSlot();
        Game.WithKitInCrawRoom();
        // Only fish with catches show in the log grid; two are marked caught here, and one
        // silverscale is held.
        SaveManager.CurrentSlotData.LogEntries[DataManager.Fishes["mossfin"]].NumCaught = 1;
        SaveManager.CurrentSlotData.LogEntries[DataManager.Fishes["silverscale"]].NumCaught = 2;
        SaveManager.CurrentSlotData.Inventory.Add(new FishingLogCollectable(DataManager.Fishes["silverscale"], 0.5f, false));
        var paneList = GameHost.Inventory.GetComponent<InventoryPaneList>();
        GameHost.Inventory.SetActive(true);
        // The inventory needs a frame while active before a pane can be shown.
        Game.Frames();
        paneList.Show("Fishing Log");
        var manager = paneList.Current.GetComponent<FishingLogItemManager>();
        manager.SetSelected(manager.logGrid.GetFirst());

        Assert.Equal(new[] { "Mossfin", "Silverscale" }, manager.logGrid.Items.Where(i => i.gameObject.activeSelf).Select(i => i.DisplayName));
        // The grid holds 42 slots even though only one fish is held, so the empty slots are built
        // too.
        Assert.Equal(42, manager.collectableGrid.Items.Count);
        Assert.Equal("Mossfin", manager.nameText.text);
        Assert.Equal("Caught: 1", manager.numCaughtText.text);

        // Submitting on the selected log entry steps to the next caught fish.
        manager.SubmitButtonSelected();
        Assert.Equal("Silverscale", manager.nameText.text);
        manager.MoveSelection(SelectionDirection.Right);
        // Moving right reaches the collectable grid, whose first slot holds the silverscale, so
        // Submit locks that fish.
        Game.Press(Platform.MenuActions.Submit);
        Assert.True(SaveManager.CurrentSlotData.Inventory[0].Locked);
        Assert.Equal("Unlock", manager.controlText.text);
        // Closing the inventory leaves later tests starting with it shut.
        GameHost.Inventory.SetActive(false);
    }

    [Fact]
    public void Map_PinsAndKeyShowOnlyWithPins()
    {
        Game.NewSlot();
        var paneList = GameHost.Inventory.GetComponent<InventoryPaneList>();
        GameHost.Inventory.SetActive(true);
        GameHost.Map.SetActive(true);
        paneList.Show("Map");
        Game.Frames();
        GameHost.Map.GetComponent<GameMap>().PrintPins();
        paneList.Current.GetComponent<InventoryMapManager>().PrintKeys();
        // One hidden pin is counted for each fishing spot. The log is not cleared between prints,
        // so the second count looks only for "shown".
        Assert.Equal(2, Game.Log.Count(l => l.StartsWith("Map pin: Fishing Spot Pin") && l.EndsWith("hidden")));
        Assert.Contains("Map key: Fishing Spot: hidden", Game.Log);

        SaveManager.CurrentSlotData.HasFishingSpotPins = true;
        GameHost.Map.GetComponent<GameMap>().PrintPins();
        paneList.Current.GetComponent<InventoryMapManager>().PrintKeys();
        Assert.Equal(2, Game.Log.Count(l => l.StartsWith("Map pin: Fishing Spot Pin") && l.EndsWith("shown")));
        Assert.Contains("Map key: Fishing Spot: shown", Game.Log);
        GameHost.Inventory.SetActive(false);
    }

    [Fact]
    public void Texts_ResolveInEnglish_WhenTheLanguageHasNoFile()
    {
        // German has no text file, so each lookup below has to fall back to English.
        Language.SwitchLanguage(LanguageCode.DE);
        try
        {
            Assert.Equal("Fishing Log", new LocalisedString("UI", "PANE_FISHING_LOG").ToString());
            Assert.Equal("Void Carp", DataManager.Fishes["voidcarp"].Name.ToString());
            Assert.DoesNotContain("!!", new LocalisedString("Hungry Craw", "HUNGRY_CRAW_TAKE_KIT").ToString());
        }
        finally
        {
            // The language is global, so it is set back even when an assertion fails.
            Language.SwitchLanguage(LanguageCode.EN);
        }
    }
}
