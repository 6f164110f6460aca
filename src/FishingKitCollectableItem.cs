/*
 * Adds no behaviour of its own to CollectableItemBasic and only gives it a distinct type.
 */
using TeamCherry.Localization;
using UnityEngine;

namespace PharloomFishing;

public class FishingKitCollectableItem : CollectableItemBasic
{
    
}
