/*
 * Rearranges the current scene and builds a talking NPC. It hides and moves scenery objects found
 * by name, then creates an object holding a trigger collider, a prompt marker, two sprite
 * renderers, a roar point and a speaking audio table of six clips. These are passed to
 * CrawNPC.Initialize. Whether a relic is already collected decides the layout. If it is, the
 * record and corpses are hidden. If not, they and the pickup shift left, the NPC's trigger starts
 * disabled and finishing the pickup calls DoRoar.
 */
using TeamCherry.Localization;
using TeamCherry.SharedUtils;
using UnityEngine;

namespace PharloomFishing;

public static class CrawNPCHelper
{
    public static void MakeCrawNpc()
    {
        // Stinkfish already killed
        GameObject wallBound = GameObject.Find("gre_mid_wall_bound (9)");
        wallBound?.transform.Find("_0016_grey_").gameObject.SetActive(false);
        wallBound?.transform.Find("_0017_grey_").gameObject.SetActive(false);
            
        // Moving lumps behind to clear up position of craw
        GameObject lumpy57 = GameObject.Find("_0039_grey_lumpy (57)");
        GameObject lumpy58 = GameObject.Find("_0039_grey_lumpy (58)");
        // The local x positions are set to fixed values rather than shifted, so repeated calls
        // leave them in place.
        if (lumpy57 != null) lumpy57.transform.SetLocalPositionX(74f);
        if (lumpy58 != null) lumpy58.transform.SetLocalPositionX(77.2f);

        
        // Corpses and pickup
        GameObject record = GameObject.Find("thread_memory");
        GameObject corpses = GameObject.Find("corpses_pilgrim_spinner_0009_1");
        GameObject pickup = GameObject.Find("Collectable Item Pickup");
        // Stays true only when the relic is already collected; it is passed to Initialize and
        // decides whether the trigger starts disabled.
        bool isRelicCollected = true;
        
        // Record available before scene transition
        if (PlayerData.instance.Relics.GetData("Bone Record Greymoor_flooded_corridor").IsCollected)
        {
            record?.SetActive(false);
            corpses?.SetActive(false);
        }
        // Bone record not available before scene, so we translate them to the right
        else
        {
            // Translate is relative, so each call moves these objects another 1.5 units left.
            record?.transform.Translate(-1.5f, 0, 0);
            corpses?.transform.Translate(-1.5f, -0.1f, 0);
            pickup?.transform.Translate(-1.5f, 0, 0);
            isRelicCollected = false;
        }
        
        // Remove venting
        GameObject venting = GameObject.Find("greymoor_break_rags");
        venting?.transform.Find("long")?.gameObject.SetActive(false);
        
        // Game object
        GameObject crawObject = new GameObject("Hungry Craw NPC");
        // Placed at world position 71, 8; the children below use local offsets from it.
        crawObject.transform.SetPosition2D(71f, 8f);
            
        // Prompt initialization
        GameObject prompt = new GameObject("Prompt Marker");
        prompt.transform.SetParent(crawObject.transform);
        prompt.transform.localPosition = new Vector3(0.3f, 4.65f, 0f);

        // Interactable
        BoxCollider2D boxCollider2D = crawObject.AddComponent<BoxCollider2D>();
        boxCollider2D.isTrigger = true;
        // A wide, thin trigger, 6 units across and 0.5 tall, centred on the NPC object.
        boxCollider2D.size = new Vector2(6f, 0.5f);

        CrawNPC npc = crawObject.AddComponent<CrawNPC>();
        npc.promptMarker = prompt.transform;
        npc.talkPosition = NPCControlBase.TalkPositions.Right;
        npc.targetDistance = 2.3f;
        npc.heroAnimation = HeroTalkAnimation.AnimationTypes.Angry;
        npc.outsideRangeBehaviour = NPCControlBase.OutsideRangeBehaviours.None;

        // Initializing renderers
        GameObject craw = new GameObject("Craw Renderer");
        craw.transform.SetParent(crawObject.transform);
        // Only the body renderer sits at local z 1; the prompt, roar and peck children stay at z
        // 0.
        craw.transform.localPosition = new Vector3(1.8f, 1.65f, 1f);
        SpriteRenderer crawRenderer = craw.AddComponent<SpriteRenderer>();
        crawRenderer.flipX = true;

        // Roar gets no renderer; only its transform is handed to Initialize.
        GameObject roar = new GameObject("Roar");
        roar.transform.SetParent(crawObject.transform);
        roar.transform.localPosition = new Vector3(1.5f, 2.5f, 0f);
        
        GameObject peck = new GameObject("Peck");
        peck.transform.SetParent(crawObject.transform);
        peck.transform.localPosition = new Vector3(-1f, 2.1f, 0f);
        SpriteRenderer peckRenderer = peck.AddComponent<SpriteRenderer>();
        peckRenderer.flipX = true;

        // Initializing audio
        NPCSpeakingAudio audio = crawObject.AddComponent<NPCSpeakingAudio>();
        audio.Table = ScriptableObject.CreateInstance<RandomAudioClipTable>();
        RandomAudioClipTable table = audio.Table;
        // All six clips share probability 1, so each one is equally likely.
        table.clips = new RandomAudioClipTable.ProbabilityAudioClip[6]
        {
            new() { Clip = ResourceUtil.LoadEmbeddedAudioClip("hungry_craw_talk_1", ResourceUtil.AssetType.Craw), Probability = 1f},
            new() { Clip = ResourceUtil.LoadEmbeddedAudioClip("hungry_craw_talk_2", ResourceUtil.AssetType.Craw), Probability = 1f},
            new() { Clip = ResourceUtil.LoadEmbeddedAudioClip("hungry_craw_talk_3", ResourceUtil.AssetType.Craw), Probability = 1f},
            new() { Clip = ResourceUtil.LoadEmbeddedAudioClip("hungry_craw_talk_4", ResourceUtil.AssetType.Craw), Probability = 1f},
            new() { Clip = ResourceUtil.LoadEmbeddedAudioClip("hungry_craw_talk_5", ResourceUtil.AssetType.Craw), Probability = 1f},
            new() { Clip = ResourceUtil.LoadEmbeddedAudioClip("hungry_craw_talk_6", ResourceUtil.AssetType.Craw), Probability = 1f},
        };
        audio.npc = npc;
        
        crawObject.AddComponent<DebugDrawColliderRuntime>().type = DebugDrawColliderRuntime.ColorType.INTERACTION;
        
        // When the relic was not yet collected, the trigger starts disabled and the pickup's end
        // event is hooked to DoRoar.
        if (!isRelicCollected)
        {
            boxCollider2D.enabled = false;
            CollectableItemPickup collectableItemPickup = pickup?.GetComponent<CollectableItemPickup>();
            // If there is no pickup, or it lacks the component, no listener is added.
            if (collectableItemPickup != null) collectableItemPickup.OnPickupEnd.AddListener(npc.DoRoar);
        }

        npc.Initialize(isRelicCollected, boxCollider2D, crawRenderer, peckRenderer, roar.transform);
    }
}
