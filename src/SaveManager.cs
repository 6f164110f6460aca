/*
 * Keeps one save slot's fishing data in memory and moves it to and from an indented JSON file per
 * slot inside the game's save directory. LoadSaveSlotData first writes a default file if none
 * exists, then reads it into CurrentSlotData, turning saved fish IDs into the objects held in
 * DataManager.Fishes. WriteSaveSlotData does the reverse, going from objects back to IDs.
 * FailedToLoad links the two: a failed read leaves empty data and blocks writing, so the
 * unreadable file is not overwritten. Initialize creates the folder and must run before any slot
 * file is written.
 */
using GlobalEnums;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;

namespace PharloomFishing;

public static class SaveManager
{
    /// <summary>
    /// Each load replaces this whole object, so a reference taken earlier keeps pointing at the
    /// previous slot's data.
    /// </summary>
    public static SaveData CurrentSlotData = new();

    public static bool FailedToLoad = false;

    private static readonly string ModSavePath = Path.Combine(((DesktopPlatform)Platform.Current).saveDirPath, "Mods/bridetec.PharloomFishing");

    public static void Initialize()
    {
        if (!Directory.Exists(ModSavePath))
            Directory.CreateDirectory(ModSavePath);
    }

    /// <summary>
    /// Slot 2, for example, maps to user2.dat inside the add-on's folder.
    /// </summary>
    private static string GetSaveSlotPath(int saveSlot) => Path.Combine(ModSavePath, $"user{saveSlot}.dat");

    private static void CreateSaveSlotData(int saveSlot)
    {
        if (File.Exists(GetSaveSlotPath(saveSlot)))
            return;
        
        // A fresh file starts with no kit, no caught fish and an empty log entry for every known
        // fish ID.
        SaveJson defaultSave = new(
            PharloomFishing.Version,
            false,
            false,
            false,
            CrawState.NotMet,
            [],
            DataManager.Fishes.ToDictionary(kvp => kvp.Key, _ => new FishingLogEntryJson())
        );
        
        string serialized = JsonConvert.SerializeObject(defaultSave, Formatting.Indented);
        File.WriteAllText(GetSaveSlotPath(saveSlot), serialized);
    }

    public static void LoadSaveSlotData(int saveSlot)
    {
        if (!File.Exists(GetSaveSlotPath(saveSlot)))
        {
            PharloomFishing.LogInfo($"Save slot {saveSlot} data not found, making new one");
            CreateSaveSlotData(saveSlot);
        }

        SaveJson data;
        try
        {
            string serialized = File.ReadAllText(GetSaveSlotPath(saveSlot));
            data = JsonConvert.DeserializeObject<SaveJson>(serialized)!;
        }
        catch (Exception e)
        {
            // A read or parse error ends up here, leaving the slot with fresh empty data for this
            // session.
            PharloomFishing.LogError(e.Message);
            CurrentSlotData = new SaveData();
            FailedToLoad = true;
            return;
        }
        
        CurrentSlotData = new SaveData
        {
            Version = data.Version,
            HasFishingKit = data.HasFishingKit,
            HasSeenFishingKit = data.HasSeenFishingKit,
            HasFishingSpotPins = data.HasFishingSpotPins,
            CrawState = data.CrawState,
            Inventory = data.InventoryData.Where(fishItem => DataManager.Fishes.ContainsKey(fishItem.ID))
                .Select(fishItem => new FishingLogCollectable(DataManager.Fishes[fishItem.ID], fishItem.Weight, fishItem.Locked)).ToList(),
            LogEntries = DataManager.Fishes.ToDictionary(kvp => kvp.Value, kvp => data.LogData.TryGetValue(kvp.Key, out var value) 
                ? new FishingLogEntry(kvp.Value, value.NumCaught, value.NumFed, value.LargestCaught, value.HasSeenEntry)
                : new FishingLogEntry(kvp.Value)
            )
        };

        FailedToLoad = false;

        PharloomFishing.LogInfo($"Loaded save slot {saveSlot} data");
    }

    public static void WriteSaveSlotData(int saveSlot)
    {
        // Skips writing after a failed load, so the existing file stays as it was.
        if (FailedToLoad)
            return;
        
        SaveJson data = new(
            PharloomFishing.Version,
            CurrentSlotData.HasFishingKit,
            CurrentSlotData.HasSeenFishingKit,
            CurrentSlotData.HasFishingSpotPins,
            CurrentSlotData.CrawState,
            CurrentSlotData.Inventory.Select(fishItem =>
                new FishingLogCollectableJson(fishItem.Fish.ID, fishItem.Weight, fishItem.Locked)).ToArray(),
            CurrentSlotData.LogEntries.ToDictionary(kvp => kvp.Key.ID, kvp => new FishingLogEntryJson(kvp.Value.NumCaught, kvp.Value.NumFed, kvp.Value.LargestCaught, kvp.Value.HasSeenEntry))
        );
        
        string serialized = JsonConvert.SerializeObject(data, Formatting.Indented);
        File.WriteAllText(GetSaveSlotPath(saveSlot), serialized);
        PharloomFishing.LogInfo($"Saved save slot {saveSlot} data");
    }
    
    public static void DeleteSaveSlotData(int saveSlot)
    {
        // File.Delete does not throw when the file is absent, so only the log line depends on this
        // check.
        if (File.Exists(GetSaveSlotPath(saveSlot)))
            PharloomFishing.LogInfo($"Deleted save slot {saveSlot} data");
        File.Delete(GetSaveSlotPath(saveSlot));
    }
}
