/*
 * Loads fish and fishing-spot definitions from embedded JSON once and turns them into shared Fish
 * and FishingSpot objects. It also holds the value and catch-weight tables they use.
 * FishingSpot.CatchFish rolls a weighted fish from the candidates it is given and records the
 * result in the current save slot. Initialize has to run before any spot is used, and fish are
 * built before spots because spots look their fish up by ID.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TeamCherry.Localization;
using TeamCherry.SharedUtils;
using UnityEngine;
using Random = UnityEngine.Random;

namespace PharloomFishing;

public static class DataManager
{
    /// <summary>
    /// Currency range per rarity, indexed by the rarity's integer value. SellFish interpolates
    /// within this range by a fish's weight fraction.
    /// </summary>
    public static readonly MinMaxInt[] Values =
    {
        new MinMaxInt(5, 15),
        new MinMaxInt(10, 25),
        new MinMaxInt(20, 40),
        new MinMaxInt(40, 100)
    };

    /// <summary>
    /// Relative catch weights per rarity, indexed the same way. LastCommonProbabilities raises the
    /// first slot from 14 to 19 for a retry after a Common. QuickProbabilities sets the first slot
    /// to 0.
    /// </summary>
    public static readonly int[] Probabilities = { 14, 9, 3, 1 };
    public static readonly int[] LastCommonProbabilities = { 19, 9, 3, 1 };
    public static readonly int[] QuickProbabilities = { 0, 4, 4, 2 };
    public static readonly Dictionary<string, Fish> Fishes = new();
    public static readonly List<FishingSpot> FishingSpots = new();
    public static readonly CatchFishPopup CatchFishPopup = ScriptableObject.CreateInstance<CatchFishPopup>();
    public static readonly FishingKitCollectableItem FishingKitItem = ScriptableObject.CreateInstance<FishingKitCollectableItem>();
    public const int MaxInventory = 42;
    public const float BaseQuickCatchWindow = 0.17f;
    public const float CatchWindow = 0.55f;
    /// <summary>
    /// Starts true and is cleared only when the embedded JSON cannot be read or parsed.
    /// </summary>
    public static bool Initialized = true;

    // Created from JSON
    private static Dictionary<string, FishJson> _fishJson;
    private static FishingSpotJson[] _fishingSpotJson;
    /// <summary>
    /// Maps each fish ID to the position where it first appears in the spot file. For example,
    /// spots listing [a,b] and [b,c] give a→0, b→1, c→2.
    /// </summary>
    private static Dictionary<string, int> _fishOrder;

    public static void Initialize()
    {
        try
        {
            var fishJsonText = ResourceUtil.LoadEmbeddedText("PharloomFishing.Data.fishes.json");
            // A null result is turned into an exception, so it takes the same log-and-disable path
            // as a parse error, and nothing further is built.
            _fishJson = JsonConvert.DeserializeObject<Dictionary<string, FishJson>>(fishJsonText) ?? throw new InvalidOperationException();

            var fishingSpotJsonText = ResourceUtil.LoadEmbeddedText("PharloomFishing.Data.fishingSpots.json");
            _fishingSpotJson = JsonConvert.DeserializeObject<FishingSpotJson[]>(fishingSpotJsonText) ?? throw new InvalidOperationException();
        }
        catch (Exception e)
        {
            PharloomFishing.LogError(e.Message);
            Initialized = false;
            return;
        }

        _fishOrder = _fishingSpotJson
            .SelectMany(fishingSpot => fishingSpot.FishIds)
            .Distinct()
            .Select((fishId, index) => (fishId, index))
            .ToDictionary(x => x.fishId, x => x.index);

        ReadFishData();
        ReadFishingSpotData();

        FishingKitItem.icon = ResourceUtil.LoadEmbeddedSprite("fishing_kit", 100, ResourceUtil.AssetType.UI);
        FishingKitItem.displayName = new LocalisedString("UI", "INV_NAME_FISHING_KIT");
        FishingKitItem.description = new LocalisedString("UI", "INV_DESC_FISHING_KIT");
        FishingKitItem.useResponses = Array.Empty<CollectableItem.UseResponse>();
    }

    private static void ReadFishData()
    {
        // Fish are built in rarity order and then by first appearance in the spot file, and added
        // to Fishes in that order. Every ID in fishes.json must occur in some spot, because ThenBy
        // indexes _fishOrder directly.
        foreach (var (id, fishJson) in _fishJson
                     .OrderBy(kvp => kvp.Value.Rarity)
                     .ThenBy(kvp => _fishOrder[kvp.Key]))
        {
            var fish = new Fish(id,
                new LocalisedString("Fishes", "NAME_" + id.ToUpper()),
                new LocalisedString("Fishes", "DESC_" + id.ToUpper()),
                fishJson.Rarity,
                new MinMaxFloat(fishJson.Weight[0], fishJson.Weight[1]),
                ResourceUtil.LoadEmbeddedSprite(id, 100, ResourceUtil.AssetType.Fishes),
                ResourceUtil.LoadEmbeddedSprite(id + "_icon", 100, ResourceUtil.AssetType.Fishes),
                ResourceUtil.LoadEmbeddedAudioClipOrNull(id, ResourceUtil.AssetType.Fishes),
                fishJson.Condition
            );

            Fishes.Add(id, fish);
        }
    }

    private static void ReadFishingSpotData()
    {
        foreach (var json in _fishingSpotJson)
        {
            var fishingSpot = new FishingSpot(
                json.WorldRoom,
                json.MapRoom,
                new Vector2(json.WorldPos[0], json.WorldPos[1]),
                new Vector2(json.MapPos[0], json.MapPos[1]),
                json.FacingRight,
                json.RippleOffsetY,
                json.RippleOffsetZ,
                json.FishIds.Select(id => Fishes[id]).ToArray()
            );

            FishingSpots.Add(fishingSpot);
        }
    }
}

public enum FishRarity
{
    Common,
    Rare,
    Legendary,
    Mythical
}

public class Fish
{
    public readonly string ID;
    public readonly LocalisedString Name;
    public readonly LocalisedString Description;
    public readonly FishRarity Rarity;
    public readonly MinMaxFloat Weight;
    public readonly Sprite FishSprite;
    public readonly Sprite LogSprite;
    public readonly AudioClip CatchClip;
    public readonly string Condition;

    public Fish(string id, LocalisedString name, LocalisedString description, FishRarity rarity, MinMaxFloat weight, Sprite fishSprite, Sprite logSprite, AudioClip catchClip, string condition)
    {
        ID = id;
        Name = name;
        Description = description;
        Rarity = rarity;
        Weight = weight;
        FishSprite = fishSprite;
        LogSprite = logSprite;
        CatchClip = catchClip;
        Condition = condition;
    }

    public Color GetRarityColor()
    {
        return Rarity switch
        {
            FishRarity.Common => GlobalSettings.UI.GetToolTypeColor(ToolItemType.Skill),
            FishRarity.Rare => GlobalSettings.UI.GetToolTypeColor(ToolItemType.Blue),
            FishRarity.Legendary => GlobalSettings.UI.GetToolTypeColor(ToolItemType.Yellow),
            FishRarity.Mythical => GlobalSettings.UI.GetToolTypeColor(ToolItemType.Red),
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    /// <summary>
    /// t is a 0–1 fraction of the weight range. For example, a range of 2–6 with t 0.25 gives 3,
    /// printed as "3.0" because the format keeps one decimal and at most two.
    /// </summary>
    public string GetWeightText(float t)
    {
        return Mathf.Lerp(Weight.Start, Weight.End, t).ToString("0.0#", CultureInfo.InvariantCulture);
    }
}

public class FishingSpot
{
    public readonly string WorldRoom;
    public readonly string MapRoom;
    public readonly Vector2 WorldPos;
    public readonly Vector2 MapPos;
    public readonly bool FacingRight;
    public readonly Vector3 RippleOffset;
    public readonly Fish[] Fishes;

    private Fish _lastFishCaught;

    public FishingSpot(string worldRoom, string mapRoom, Vector2 worldPos, Vector2 mapPos, bool facingRight, float rippleOffsetY, float rippleOffsetZ, Fish[] fishes)
    {
        WorldRoom = worldRoom;
        MapRoom = mapRoom;
        WorldPos = worldPos;
        MapPos = mapPos;
        FacingRight = facingRight;
        RippleOffset = new Vector3(0, rippleOffsetY, rippleOffsetZ);
        Fishes = fishes;
    }

    public (Fish, float, bool) CatchFish(List<Fish> availableFishes, bool isQuickCatch)
    {
        Fish fishCaught = null;

        // The last fish is forgotten once it is no longer among the candidates.
        if (_lastFishCaught != null && !availableFishes.Contains(_lastFishCaught))
            _lastFishCaught = null;

        // After a previous catch, half the time that fish is left out of this roll while another
        // fish is available. If it was Common, the LastCommon weights are used.
        var tryAgain = _lastFishCaught != null && Random.value > 0.5f && availableFishes.Any(fish => fish != _lastFishCaught);
        var fishes = tryAgain && _lastFishCaught != null
            ? availableFishes.Where(fish => fish != _lastFishCaught).ToList()
            : availableFishes;

        var probabilities = isQuickCatch
            ? DataManager.QuickProbabilities
            : tryAgain && _lastFishCaught?.Rarity == FishRarity.Common
                ? DataManager.LastCommonProbabilities
                : DataManager.Probabilities;

        // Weighted pick: for candidates weighted 14, 9 and 3, the sum is 26 and the roll is 0–25.
        // A fish is taken when the roll falls below the running total, so 0–13 picks the first,
        // 14–22 the second and 23–25 the third.
        var probSum = fishes.Sum(fish => probabilities[(int)fish.Rarity]);
        var probabilityWeight = Random.Range(0, probSum);
        var currentProb = 0;

        foreach (var fish in fishes)
        {
            currentProb += probabilities[(int)fish.Rarity];

            if (probabilityWeight >= currentProb) continue;

            fishCaught = fish;
            break;
        }

        // If every weight is 0, probSum is 0 and Random.Range(0, 0) gives 0. No fish passes the
        // check, so the first candidate is taken.
        if (fishCaught == null) fishCaught = fishes[0];

        _lastFishCaught = fishCaught;
        // The weight is a 0–1 fraction. GetWeightText turns it into a shown weight, and SellFish
        // turns it into money.
        var fishWeight = Random.value;

        // A full inventory still logs the catch; only the inventory copy is dropped.
        if (!SaveManager.CurrentSlotData.IsInventoryFull())
            SaveManager.CurrentSlotData.Inventory.Add(new FishingLogCollectable(fishCaught, fishWeight, false));

        SaveManager.CurrentSlotData.LogEntries[fishCaught].NumCaught++;

        var logEntry = SaveManager.CurrentSlotData.LogEntries[fishCaught];
        // This is compared before LargestCaught is raised, and an equal weight is not a record.
        var newWeightRecord = fishWeight > logEntry.LargestCaught;

        logEntry.LargestCaught = Mathf.Max(logEntry.LargestCaught, fishWeight);

        return (fishCaught, fishWeight, newWeightRecord);
    }
}

// ReSharper disable all InconsistentNaming
public struct FishJson
{
    public readonly FishRarity Rarity;
    public readonly float[] Weight;
    public readonly string Condition;

    public FishJson(FishRarity rarity, float[] weight, string condition)
    {
        Rarity = rarity;
        Weight = weight;
        Condition = condition;
    }
}

public struct FishingSpotJson
{
    public readonly string WorldRoom;
    public readonly string MapRoom;
    public readonly float[] WorldPos;
    public readonly float[] MapPos;
    public readonly bool FacingRight;
    public readonly float RippleOffsetY;
    public readonly float RippleOffsetZ;
    public readonly string[] FishIds;

    public FishingSpotJson(string worldRoom, string mapRoom, float[] worldPos, float[] mapPos, bool facingRight, float rippleOffsetY, float rippleOffsetZ, string[] fishIds)
    {
        WorldRoom = worldRoom;
        MapRoom = mapRoom;
        WorldPos = worldPos;
        MapPos = mapPos;
        FacingRight = facingRight;
        RippleOffsetY = rippleOffsetY;
        RippleOffsetZ = rippleOffsetZ;
        FishIds = fishIds;
    }
}
// ReSharper restore all InconsistentNaming
