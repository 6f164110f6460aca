/*
 * Creates the world and map pieces for fishing spots. MakeFishingSpot builds an interactable
 * trigger at the spot and probes downward for the water surface. The probe places a ripple sprite
 * and sets the hero's strike offset, then FishingSpotInteractable.Initialize is called.
 * MakeFishingSpotPin and MakeFishingSpotKey add a map pin and a cloned legend entry, each gated by
 * DeactivateIfModDataFalse on the save's pin flag.
 */
using System;
using TeamCherry.Localization;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PharloomFishing;

public static class FishingSpotHelper
{
    /// <summary>
    /// Shared by the pin and the legend entry. It reads the current save slot each time it is
    /// evaluated.
    /// </summary>
    private static readonly Func<bool> MapCondition = () => SaveManager.CurrentSlotData.HasFishingSpotPins;
    private static readonly Sprite MapIcon = ResourceUtil.LoadEmbeddedSprite("pin_fish", 64, ResourceUtil.AssetType.UI);

    public static void MakeFishingSpot(FishingSpot fishingSpot)
    {
        GameObject spotObject = new GameObject("FishingSpot")
        {
            transform =
            {
                position = fishingSpot.WorldPos
            }
        };
        // Z 0.006 matches the ripple's base depth set below.
        spotObject.transform.SetPositionZ(0.006f);
        // +1 for a right-facing spot and -1 for a left-facing one; used to mirror the offsets.
        int direction = fishingSpot.FacingRight ? 1 : -1;
        
        GameObject prompt = new GameObject("Prompt Marker");
        prompt.transform.SetParent(spotObject.transform);
        prompt.transform.localPosition = new Vector3(0, 4.2f, 0f);

        BoxCollider2D boxCollider2D = spotObject.AddComponent<BoxCollider2D>();
        boxCollider2D.isTrigger = true;
        boxCollider2D.size = new Vector2(3.5f, 0.7f);
        // The trigger sits behind the facing direction: for a right-facing spot it is centred 1.2
        // units to the left.
        boxCollider2D.offset = new Vector2(-1.2f * direction, 0f);

        FishingSpotInteractable interactable = spotObject.AddComponent<FishingSpotInteractable>();
        interactable.promptMarker = prompt.transform;
        interactable.talkPosition = fishingSpot.FacingRight ? NPCControlBase.TalkPositions.Right : NPCControlBase.TalkPositions.Left;
        interactable.targetDistance = 0f;
        interactable.heroAnimation = HeroTalkAnimation.AnimationTypes.Talk;
        interactable.outsideRangeBehaviour = NPCControlBase.OutsideRangeBehaviours.None;
        interactable.priority = InteractPriority.High;
        // Without the fishing kit, the spot is still built but deactivated.
        if (!SaveManager.CurrentSlotData.HasFishingKit) interactable.Deactivate();
        
        // Ripple setup
        spotObject.AddComponent<DebugDrawColliderRuntime>().type = DebugDrawColliderRuntime.ColorType.INTERACTION;

        // The probe starts 2.5 units ahead of the spot and casts 5 units down, on the Water
        // Surface layer only. The spot needs water within that range, because the hit supplies
        // both the ripple position and the SurfaceWaterRegion.
        Vector3 probeOrigin = spotObject.transform.position + new Vector3(2.5f * direction, 0f, 0f);
        RaycastHit2D hit = Physics2D.Raycast(
            probeOrigin,
            Vector2.down,
            5f,
            1 << LayerMask.NameToLayer("Water Surface"));
        
        GameObject rippleObject = new GameObject("Ripple");
        // The probe-to-water distance is mapped from 1.6–3 onto 0–0.35, clamped at both ends. For
        // example, 2.3 units gives 0.5 × 0.35 = 0.175, and anything under 1.6 gives 0.
        float animationOffset = Mathf.Lerp(0f, 0.35f, Mathf.InverseLerp(1.6f, 3f, Vector2.Distance(probeOrigin, hit.point)));
        // 0.006 puts it one step of water layering in front of the plane
        rippleObject.transform.SetParent(spotObject.transform);
        // X comes straight from the hit; RippleOffset adjusts only y and z.
        rippleObject.transform.position = new Vector3(
            hit.point.x,
            hit.point.y + fishingSpot.RippleOffset.y,
            0.006f + fishingSpot.RippleOffset.z);
        
        rippleObject.AddComponent<SpriteRenderer>();

        // Initialize runs here, before Unity calls the component's Start, which needs the ripple
        // transform.
        interactable.Initialize(fishingSpot, hit.collider.gameObject.GetComponentInParent<SurfaceWaterRegion>(), rippleObject.transform, animationOffset);
    }

    public static void MakeFishingSpotPin(GameMap gameMap, FishingSpot fishingSpot)
    {
        GameObject pinObject = new GameObject("Fishing Spot Pin", typeof(SpriteRenderer), typeof(MapPin), typeof(DeactivateIfModDataFalse));
        // Marked to survive scene loads while it is still a root object, then parented under the
        // room's GameMapScene.
        UnityEngine.Object.DontDestroyOnLoad(pinObject);
        pinObject.layer = LayerMask.NameToLayer("UI");
        pinObject.GetComponent<SpriteRenderer>().sprite = MapIcon;
        // MapRoom is a path that Transform.Find resolves under the map, and it must lead to an
        // object holding a GameMapScene.
        pinObject.GetComponent<MapPin>().parentScene = gameMap.transform.Find(fishingSpot.MapRoom).gameObject.GetComponent<GameMapScene>();
        
        pinObject.transform.SetParent(pinObject.GetComponent<MapPin>().parentScene.transform);
        pinObject.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
        pinObject.transform.localPosition = fishingSpot.MapPos;
        pinObject.transform.SetLocalPositionZ(-2.51f);
        
        pinObject.GetComponent<DeactivateIfModDataFalse>().SetCondition(MapCondition);
    }

    public static void MakeFishingSpotKey(InventoryMapManager mapManager)
    {
        // Clones an existing legend entry under the same parent, so the copy keeps its layout and
        // text components.
        GameObject sourceObj = mapManager.transform.Find("Map Key/Keys/Key Bell Beast").gameObject;
        GameObject keyEntry = UnityEngine.Object.Instantiate(sourceObj, sourceObj.transform.parent);
        keyEntry.name = "Fishing Spot Key Entry";

        SpriteRenderer spriteRenderer = keyEntry.GetComponentInChildren<SpriteRenderer>();
        spriteRenderer.sprite = MapIcon;

        // Removes the copied player-data gate so that only the mod condition below decides
        // visibility; Destroy takes effect at the end of the frame.
        UnityEngine.Object.Destroy(keyEntry.GetComponentInChildren<DeactivateIfPlayerdataFalse>());

        keyEntry.GetComponentInChildren<SetTextMeshProGameText>().Text = new LocalisedString("UI", "KEY_FISHING_SPOT");
        keyEntry.AddComponent<DeactivateIfModDataFalse>().SetCondition(MapCondition);
    }

    public static void AdjustMap(GameMap gameMap)
    {
        // Moves the area name label, if it is found, to local x 8.31.
        gameMap.transform.Find("Crawl/Area Name")?.SetLocalPositionX(8.31f);
    }
}
