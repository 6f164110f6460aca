/*
 * Shared base for log and catch slots that holds the fish and its icons and colours the cursor by
 * rarity.
 */
using UnityEngine;

namespace PharloomFishing;

public abstract class FishingLogItemBase : InventoryItemUpdateable
{
    public Fish fish;

    public GameObject emptyIcon;
    public SpriteRenderer fishIcon;
    
    /// <summary>
    /// Empty slots fall back to the skill tool colour.
    /// </summary>
    public override Color? CursorColor => fish?.GetRarityColor() ?? new Color?(GlobalSettings.UI.GetToolTypeColor(ToolItemType.Skill));

    public abstract bool ShouldDisplayFish();
}
