using System.Collections.Generic;
using PharloomFishing;
using TeamCherry.Localization;
using TeamCherry.SharedUtils;
using Xunit;

namespace PharloomFishing.Tests;

public class RuleTests
{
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
        SaveManager.CurrentSlotData = slot;

        Assert.Equal(16, slot.SellFish());
        Assert.Single(slot.Inventory);
        Assert.True(slot.Inventory[0].Locked);
        Assert.Equal(1, slot.LogEntries[rare].NumFed);
        Assert.Equal(0, slot.LogEntries[common].NumFed);
    }
}
