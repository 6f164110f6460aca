/*
 * Shows one fish log entry. Once the fish has been caught, it shows the log sprite in a frame
 * coloured by rarity. Until then it shows an empty icon with a blank name and description. The
 * seen flag reads from and writes to the shared FishingLogEntry.
 */
using TeamCherry.Localization;
using UnityEngine;

namespace PharloomFishing;

public class FishingLogEntryItem : FishingLogItemBase
{
    public SpriteRenderer frame;
    public GameObject mask;
    
    private FishingLogEntry _entry;
    
    public override string DisplayName => _entry.NumCaught != 0 ? fish?.Name ?? string.Empty : string.Empty;

    public override string Description => _entry.NumCaught != 0 ? fish?.Description ?? string.Empty : string.Empty;

    /// <summary>
    /// Uncaught entries report as seen, so they never get the new mark. Setting the flag writes it
    /// into the entry that gets saved.
    /// </summary>
    public override bool IsSeen { get => _entry.NumCaught == 0 || _entry.HasSeenEntry; set => _entry.HasSeenEntry = value; }

    public override bool ShouldDisplayFish()
    {
        return fish != null && _entry.NumCaught > 0;
    }
    
    public void SetupEntry(FishingLogEntry entry)
    {
        _entry = entry;

        fish = entry.Fish;
        name = $"Log Entry ({fish.Name})";
        
        isNew = _entry.NumCaught > 0 && !_entry.HasSeenEntry;

        emptyIcon.SetActive(_entry.NumCaught == 0);
        fishIcon.gameObject.SetActive(_entry.NumCaught > 0);
        frame.gameObject.SetActive(_entry.NumCaught > 0);
        mask.SetActive(_entry.NumCaught > 0);
        fishIcon.sprite = fish.LogSprite;
        frame.color = fish.GetRarityColor();
        base.UpdateDisplay();
    }
}
