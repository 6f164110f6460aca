/*
 * The plug-in that the mod loader starts. It prepares the save folder, the fish and spot data and
 * the texts, then joins the mod to the game: Harmony patches on the game's save, map, inventory,
 * item and language methods, and the scene-loaded event for the fishing spots and the Craw.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using HarmonyLib;
using Newtonsoft.Json;
using TeamCherry.Localization;
using UnityEngine.SceneManagement;

namespace PharloomFishing;

[BepInPlugin("bridetec.PharloomFishing", "PharloomFishing", Version)]
public class PharloomFishing : BaseUnityPlugin
{
    public const string Version = "1.0.0";
    private const string CrawRoom = "Greymoor_flooded_corridor";

    /// <summary>
    /// This is set in Awake; until then LogInfo and LogError drop their messages.
    /// </summary>
    private static PharloomFishing _instance;

    /// <summary>The mod's texts in the language in use: sheet → key → text.</summary>
    private static Dictionary<string, Dictionary<string, string>> _texts = new();
    /// <summary>
    /// This is the language the texts were read for; the Language.Get prefix compares it on every
    /// call and rereads the texts after a switch.
    /// </summary>
    private static LanguageCode _textsLanguage;

    public static void LogInfo(string message) => _instance?.Logger.LogInfo(message);
    public static void LogError(string message) => _instance?.Logger.LogError(message);

    private void Awake()
    {
        // The order matters: the instance comes first so that setup can log, and the save, data
        // and texts are ready before PatchAll lets game calls reach the patches.
        _instance = this;
        SaveManager.Initialize();
        DataManager.Initialize();
        LoadTexts();
        // PatchAll applies every [HarmonyPatch] class in the assembly, including the nested ones
        // below.
        new Harmony("bridetec.PharloomFishing").PatchAll(typeof(PharloomFishing).Assembly);
        SceneManager.sceneLoaded += (scene, _) => OnSceneLoaded(scene.name);
        LogInfo($"PharloomFishing {Version} loaded: {DataManager.Fishes.Count} fish, {DataManager.FishingSpots.Count} spots");
    }

    /// <summary>Reads the texts of the game's language, or the English ones when it has none.</summary>
    private static void LoadTexts()
    {
        _textsLanguage = Language.CurrentLanguage();
        // The enum name picks the file, so EN gives EN.json. A language with no file falls back to
        // English, and with neither file the table is empty and every lookup goes on to the game.
        string json = ResourceUtil.LoadEmbeddedTextOrNull(ResourceUtil.LanguagesPath + _textsLanguage + ".json")
                      ?? ResourceUtil.LoadEmbeddedTextOrNull(ResourceUtil.LanguagesPath + "EN.json");
        _texts = json == null ? new() : JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(json);
    }

    private static void OnSceneLoaded(string sceneName)
    {
        // Spots and the Craw are added only while DataManager reports itself initialized.
        if (!DataManager.Initialized) return;
        // Every spot whose WorldRoom equals the scene name is built, so one room can hold several
        // spots.
        foreach (var spot in DataManager.FishingSpots.Where(spot => spot.WorldRoom == sceneName))
            FishingSpotHelper.MakeFishingSpot(spot);
        if (sceneName == CrawRoom) CrawNPCHelper.MakeCrawNpc();
    }

    [HarmonyPatch(typeof(GameManager), nameof(GameManager.LoadGame))]
    private static class LoadGamePatch
    {
        /// <summary>
        /// Harmony fills saveSlot and __instance by parameter name, so the mod's slot data follows
        /// the game's load, save and clear of the same slot.
        /// </summary>
        private static void Postfix(int saveSlot) => SaveManager.LoadSaveSlotData(saveSlot);
    }

    [HarmonyPatch(typeof(GameManager), nameof(GameManager.SaveGame))]
    private static class SaveGamePatch
    {
        /// <summary>
        /// profileID holds the slot the game last loaded.
        /// </summary>
        private static void Postfix(GameManager __instance) => SaveManager.WriteSaveSlotData(__instance.profileID);
    }

    [HarmonyPatch(typeof(GameManager), nameof(GameManager.ClearSaveFile))]
    private static class ClearSaveFilePatch
    {
        private static void Postfix(int saveSlot) => SaveManager.DeleteSaveSlotData(saveSlot);
    }

    [HarmonyPatch(typeof(GameMap), nameof(GameMap.Start))]
    private static class GameMapPatch
    {
        private static void Postfix(GameMap __instance)
        {
            if (!DataManager.Initialized) return;
            // Pins are made for all spots, not only those of the current room, every time a map
            // starts.
            foreach (var spot in DataManager.FishingSpots) FishingSpotHelper.MakeFishingSpotPin(__instance, spot);
            FishingSpotHelper.AdjustMap(__instance);
        }
    }

    [HarmonyPatch(typeof(InventoryMapManager), nameof(InventoryMapManager.Start))]
    private static class InventoryMapPatch
    {
        private static void Postfix(InventoryMapManager __instance)
        {
            if (DataManager.Initialized) FishingSpotHelper.MakeFishingSpotKey(__instance);
        }
    }

    [HarmonyPatch(typeof(InventoryPaneList), nameof(InventoryPaneList.Start))]
    private static class PaneListPatch
    {
        /// <summary>
        /// This is a prefix, so the fishing log pane is added before InventoryPaneList.Start itself
        /// runs.
        /// </summary>
        private static void Prefix(InventoryPaneList __instance)
        {
            if (DataManager.Initialized) InventoryHelper.MakeFishingLogPane(__instance);
        }
    }

    [HarmonyPatch(typeof(CollectableItem), nameof(CollectableItem.Get))]
    private static class KitPatch
    {
        private static void Postfix(CollectableItem __instance)
        {
            // Only the fishing kit sets the flags, and picking it up grants the kit and the spot
            // pins together.
            if (__instance is not FishingKitCollectableItem) return;
            SaveManager.CurrentSlotData.HasFishingKit = true;
            SaveManager.CurrentSlotData.HasFishingSpotPins = true;
        }
    }

    /// <summary>
    /// The type list selects the Get overload that takes a key and a sheet.
    /// </summary>
    [HarmonyPatch(typeof(Language), nameof(Language.Get), typeof(string), typeof(string))]
    private static class LanguagePatch
    {
        /// <summary>
        /// Returning false skips the game's Get and keeps __result, while returning true lets the
        /// game look the key up, so only keys held in the mod's texts are replaced.
        /// </summary>
        private static bool Prefix(string key, string sheet, ref string __result)
        {
            if (Language.CurrentLanguage() != _textsLanguage) LoadTexts();
            // A null sheet is looked up as the sheet with an empty name.
            if (!_texts.TryGetValue(sheet ?? "", out var sheetTexts) || !sheetTexts.TryGetValue(key, out var text)) return true;
            __result = text;
            return false;
        }
    }
}
