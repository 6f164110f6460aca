/*
 * Holds one save slot's fishing state in memory: the caught-fish inventory, a log entry per fish,
 * kit and pin flags, and the bird's progress. Read-only structs mirror this state in a JSON form
 * keyed by fish ID. Inventory entries store a 0–1 weight fraction, which SellFish turns into money
 * for every unlocked entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PharloomFishing;

public enum CrawState
{
    NotMet,
    GaveFishingKit
}

public class SaveData
{
    public string Version;

    public List<FishingLogCollectable> Inventory = new();
    /// <summary>
    /// Keyed by the Fish object; the JSON form keys by fish ID instead. CatchFish and SellFish
    /// index it directly, so every fish needs an entry.
    /// </summary>
    public Dictionary<Fish, FishingLogEntry> LogEntries = new();
    public bool HasFishingKit;
    public bool HasSeenFishingKit;
    public bool HasFishingSpotPins;
    public CrawState CrawState;

    public int NumUnlockedFish()
    {
        // Locked entries stay in the inventory but are neither counted here nor sold.
        return Inventory.Count(fish => !fish.Locked);
    }

    public bool IsInventoryFull() => Inventory.Count >= DataManager.MaxInventory;

    /// <summary>
    /// Loops over a copy of the unlocked entries, because it removes them from Inventory as it
    /// goes. For example, a fish with a value range of 10–25 and weight 0.4 earns 10 + 15 × 0.4 =
    /// 16.
    /// </summary>
    public int SellFish()
    {
        var totalEarned = 0;

        foreach (var fish in Inventory.Where(fish => !fish.Locked).ToList())
        {
            var value = DataManager.Values[(int)fish.Fish.Rarity];
            var earned = Mathf.RoundToInt(Mathf.Lerp(value.Start, value.End, fish.Weight));

            // The fed count goes to the current slot's log, not necessarily this instance's.
            SaveManager.CurrentSlotData.LogEntries[fish.Fish].NumFed++;
            Inventory.Remove(fish);

            totalEarned += earned;
        }

        return totalEarned;
    }
}

public class FishingLogCollectable
{
    public readonly Fish Fish;
    public readonly float Weight;
    public bool Locked;

    public FishingLogCollectable(Fish fish, float weight, bool locked)
    {
        Fish = fish;
        Weight = weight;
        Locked = locked;
    }
}

public class FishingLogEntry
{
    public readonly Fish Fish;
    public int NumCaught;
    public int NumFed;
    /// <summary>
    /// Holds the largest 0–1 weight fraction caught, not a shown weight.
    /// </summary>
    public float LargestCaught;
    public bool HasSeenEntry;

    public FishingLogEntry(Fish fish, int numCaught, int numFed, float largestCaught, bool hasSeenEntry)
    {
        Fish = fish;
        NumCaught = numCaught;
        NumFed = numFed;
        LargestCaught = largestCaught;
        HasSeenEntry = hasSeenEntry;
    }

    public FishingLogEntry(Fish fish) : this(fish, 0, 0, 0f, false) { }
}

// ReSharper disable all InconsistentNaming
public struct SaveJson
{
    public readonly string Version;
    public readonly bool HasFishingKit;
    public readonly bool HasSeenFishingKit;
    public readonly bool HasFishingSpotPins;
    public readonly CrawState CrawState;
    public readonly FishingLogCollectableJson[] InventoryData;
    public readonly Dictionary<string, FishingLogEntryJson> LogData;

    public SaveJson(string version, bool hasFishingKit, bool hasSeenFishingKit, bool hasFishingSpotPins, CrawState crawState,
        FishingLogCollectableJson[] inventoryData, Dictionary<string, FishingLogEntryJson> logData)
    {
        Version = version;
        HasFishingKit = hasFishingKit;
        HasSeenFishingKit = hasSeenFishingKit;
        HasFishingSpotPins = hasFishingSpotPins;
        CrawState = crawState;
        InventoryData = inventoryData;
        LogData = logData;
    }
}

public struct FishingLogCollectableJson
{
    public readonly string ID;
    public readonly float Weight;
    public readonly bool Locked;

    public FishingLogCollectableJson(string id, float weight, bool locked)
    {
        ID = id;
        Weight = weight;
        Locked = locked;
    }
}

public struct FishingLogEntryJson
{
    public readonly int NumCaught;
    public readonly int NumFed;
    public readonly float LargestCaught;
    public readonly bool HasSeenEntry;

    public FishingLogEntryJson(int numCaught, int numFed, float largestCaught, bool hasSeenEntry)
    {
        NumCaught = numCaught;
        NumFed = numFed;
        LargestCaught = largestCaught;
        HasSeenEntry = hasSeenEntry;
    }
}
// ReSharper restore all InconsistentNaming
