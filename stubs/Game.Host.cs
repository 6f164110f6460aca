/*
 * Stand-in for the game's own content that the mod reads: the hero, the game manager with its
 * cameras, the HUD parts (dialogue box, area title, control reminders), the item pickup prefab,
 * the inventory with its Journal, Map, Inv and Tools panes, the game map with its rooms and
 * legend, and the rooms that the mod's spots and the Craw name (water below each spot). Only the
 * objects and names that the mod looks up are built; nothing is drawn.
 */
using System;
using System.Linq;
using TeamCherry.Localization;
using TeamCherry.NestedFadeGroup;
using TMProOld;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class GameHost
{
    public static GameObject Inventory, Map;

    /// <summary>Makes the object at the slash-separated path under the parent, with the components.</summary>
    public static GameObject Make(Transform parent, string path, params Type[] components)
    {
        Transform current = parent;
        GameObject made = null;
        foreach (var step in path.Split('/'))
        {
            made = current?.Find(step)?.gameObject;
            if (made == null)
            {
                made = new GameObject(step);
                if (current != null) made.transform.SetParent(current, false);
            }
            current = made.transform;
        }
        foreach (var type in components) made.AddComponent(type);
        return made;
    }

    private static T Add<T>(Transform parent, string path) where T : Component => Make(parent, path, typeof(T)).GetComponent<T>();

    private static PlayMakerFSM Fsm(GameObject go, string fsmName)
    {
        var fsm = go.AddComponent<PlayMakerFSM>();
        fsm.FsmName = fsmName;
        return fsm;
    }

    private static AudioClip Clip(string clipName) => AudioClip.Create(clipName, 1, 1, 44100, false);

    /// <summary>Builds the objects that live across rooms, as the game does at its start.</summary>
    public static void Boot()
    {
        Language.Sheets["MainMenu"] = new() { ["INV_PANE_INVENTORY"] = "Inventory", ["INV_PANE_TOOLS"] = "Tools", ["INV_PANE_JOURNAL"] = "Journal", ["INV_PANE_MAP"] = "Map" };
        Language.Sheets["Map"] = new() { ["KEY_BELL_BEAST"] = "Bell Beast" };
        var gm = Add<GameManager>(null, "_GameManager");
        GameManager.instance = gm;
        gm.gameCams = Make(null, "_GameCameras");
        Fsm(Make(gm.gameCams.transform, "Roar Wave Emitter"), "emitter");
        gm.cameraCtrl = Add<CameraController>(gm.gameCams.transform, "CameraParent");
        gm.inputHandler = Add<InputHandler>(gm.transform, "InputHandler");

        var hero = Make(null, "Hero", typeof(tk2dSpriteAnimator), typeof(HeroAnimationController), typeof(AudioSource), typeof(HeroController));
        var hc = hero.GetComponent<HeroController>();
        HeroController.instance = hc;
        hc.animCtrl = hero.GetComponent<HeroAnimationController>();
        hc.audioSource = hero.GetComponent<AudioSource>();
        hc.configs = Enumerable.Range(0, 5).Select(i => new HeroController.HeroConfig
        {
            NormalSlash = Add<AudioSource>(hero.transform, $"Attacks {i}/NormalSlash").gameObject,
            DownSlash = Add<AudioSource>(hero.transform, $"Attacks {i}/DownSlash").gameObject,
        }).ToArray();
        foreach (var config in hc.configs)
        {
            config.NormalSlash.GetComponent<AudioSource>().clip = Clip("hero_voice_slash");
            config.DownSlash.GetComponent<AudioSource>().clip = Clip("hero_voice_downslash");
        }
        hc.gruntAudioTable = Table("hero_grunt");
        hc.attackAudioTable = Table("hero_attack");
        Fsm(hero, "Roar and Wound States");

        var hud = Make(null, "HUD");
        DialogueBox._instance = Add<DialogueBox>(hud.transform, "DialogueBox");
        DialogueBox._instance.hudFSM = Fsm(hud, "Hud Canvas");
        ControlReminder._instance = Add<ControlReminder>(hud.transform, "Control Reminder");
        Fsm(Add<AreaTitle>(hud.transform, "Area Title").gameObject, "Area Title Control");
        GlobalSettings.Audio.DefaultUIAudioSourcePrefab = Add<AudioSource>(hud.transform, "UI Audio");

        var pickupPrefab = new GameObject("Collectable Item Pickup", false);
        GlobalSettings.Gameplay.CollectableItemPickupPrefab = pickupPrefab.AddComponent<CollectableItemPickup>();

        foreach (var go in new[] { gm.gameObject, gm.gameCams, hero, hud }) UnityEngine.Object.DontDestroyOnLoad(go);
        BuildInventory();
        BuildRooms();
    }

    private static RandomAudioClipTable Table(string clipName)
    {
        var table = ScriptableObject.CreateInstance<RandomAudioClipTable>();
        table.clips = new[] { new RandomAudioClipTable.ProbabilityAudioClip { Clip = Clip(clipName), Probability = 1f } };
        return table;
    }

    private static TextMeshPro Text(Transform parent, string path, string text = "")
    {
        var tmp = Add<TextMeshPro>(parent, path);
        tmp.text = text;
        return tmp;
    }

    private static void Make(Transform parent, params string[] paths)
    {
        foreach (var path in paths) Make(parent, path);
    }

    /// <summary>The inventory (closed) with its panes, and the game map (hidden).</summary>
    private static void BuildInventory()
    {
        Inventory = Make(null, "Inventory", typeof(InventoryPaneList));
        var paneList = Inventory.GetComponent<InventoryPaneList>();
        var root = Inventory.transform;

        var journal = Make(root, "Journal", typeof(InventoryPane), typeof(JournalItemManager));
        journal.GetComponent<InventoryPane>().displayName = new LocalisedString("MainMenu", "INV_PANE_JOURNAL");
        var journalManager = journal.GetComponent<JournalItemManager>();
        var j = journal.transform;
        Text(j, "Next Action/Text");
        Text(j, "Text Completion");
        Text(j, "Text Completion/Text Encountered");
        Make(j, "Text Completion/Amount", "Text Completion/Total", "Text Completion/Text Encountered/Amount", "Text Completion/Text Encountered/Total",
            "Text Desc", "Text Name", "Enemy Sprite", "Notes Desc", "divider", "divider (1)", "Arrow Up", "Arrow Down", "Gradient Top", "Gradient Bottom");
        Add<NestedFadeGroupSpriteRenderer>(j, "Light");
        journalManager.itemList = Make(j, "Enemy List Parent/Enemy List", typeof(InventoryItemGrid), typeof(ScrollView)).GetComponent<InventoryItemGrid>();
        var entry = journalManager.templateItem = Add<JournalEntryItem>(journalManager.itemList.transform, "Journal Entry Template");
        entry.iconSprite = Add<SpriteRenderer>(entry.transform, "Icon");
        entry.emptyIcon = Make(entry.transform, "Empty Icon");
        entry.standardFrame = Make(entry.transform, "Frame", typeof(SpriteRenderer));
        entry.completeFrame = Make(entry.transform, "Complete Frame");
        entry.newDot = Make(entry.transform, "New Dot");
        Make(entry.transform, "Mask");
        entry.gameObject.SetActive(false);
        journalManager.nameText = Text(j, "Text Name");

        var map = Make(root, "Map", typeof(InventoryPane), typeof(InventoryMapManager));
        map.GetComponent<InventoryPane>().displayName = new LocalisedString("MainMenu", "INV_PANE_MAP");
        var markers = Add<MapMarkerMenu>(map.transform, "Map Marker Menu");
        markers.placeClip = Clip("map_marker_place");
        markers.removeClip = Clip("map_marker_remove");
        var key = Make(map.transform, "Map Key/Keys/Key Bell Beast", typeof(DeactivateIfPlayerdataFalse));
        key.GetComponent<DeactivateIfPlayerdataFalse>().boolName = "hasBellBeastPins";
        Add<SpriteRenderer>(key.transform, "Icon");
        Make(key.transform, "Text", typeof(TextMeshPro), typeof(SetTextMeshProGameText)).GetComponent<SetTextMeshProGameText>().Text = new LocalisedString("Map", "KEY_BELL_BEAST");

        var inv = Make(root, "Inv", typeof(InventoryPane));
        inv.GetComponent<InventoryPane>().displayName = new LocalisedString("MainMenu", "INV_PANE_INVENTORY");
        var equipment = Make(inv.transform, "Equipment", typeof(InventoryItemGrid), typeof(ScrollView));
        Make(equipment.transform, "Consumables Divider", "Relics Divider");
        var collectable = Make(equipment.transform, "Template Collectable Item", typeof(InventoryItemCollectable), typeof(BoxCollider2D)).GetComponent<InventoryItemCollectable>();
        collectable.newDot = Make(collectable.transform, "New Dot", typeof(SpriteRenderer), typeof(NestedFadeGroupSpriteRenderer));
        collectable.spriteRenderer = Add<SpriteRenderer>(collectable.transform, "Icon");
        collectable.amountText = Text(collectable.transform, "Amount");
        collectable.gameObject.SetActive(false);

        var tools = Make(root, "Tools", typeof(InventoryPane));
        tools.GetComponent<InventoryPane>().displayName = new LocalisedString("MainMenu", "INV_PANE_TOOLS");
        var panel = Make(tools.transform, "Tool Group/Tool Description Panel").transform;
        Make(panel, "Layout Stack", typeof(RectTransform), typeof(VerticalLayoutGroup));
        Text(panel, "Layout Stack/Text Name");
        Text(panel, "Layout Stack/Text Desc");
        Make(panel, "Layout Stack/Icon Spacer/Text Amount", typeof(TextMeshPro), typeof(TextContainer));
        Add<SpriteRenderer>(panel, "Layout Stack/Icon Spacer/Tool Icon");
        Make(panel, "Divider", "Button Prompt", "Button Prompts", "Currency Counters", "Socket Unlock Desc Extra", "Unlocker Item Break Flash");
        Text(panel, "Text Completion");

        paneList.panes = new[] { inv, tools, journal, map }.Select(p => p.GetComponent<InventoryPane>()).ToArray();
        foreach (var pane in paneList.panes) pane.gameObject.SetActive(false);
        Inventory.SetActive(false);

        Map = Make(null, "Game_Map", typeof(GameMap));
        Make(Map.transform, "Greymoor/Greymoor_flooded_corridor", typeof(GameMapScene));
        Make(Map.transform, "Shellwood/Shellwood_pond", typeof(GameMapScene));
        Make(Map.transform, "Crawl/Area Name");
        Map.SetActive(false);
        foreach (var go in new[] { Inventory, Map }) UnityEngine.Object.DontDestroyOnLoad(go);
    }

    /// <summary>A still water surface whose top lies at the given height, on the Water Surface layer.</summary>
    private static void Water(float left, float right, float top)
    {
        var water = Make(null, "Water", typeof(SurfaceWaterRegion));
        var surface = Make(water.transform, "Surface", typeof(BoxCollider2D));
        surface.layer = LayerMask.NameToLayer("Water Surface");
        surface.transform.position = new Vector3((left + right) / 2f, top - 0.5f, 0f);
        var box = surface.GetComponent<BoxCollider2D>();
        box.size = new Vector2(right - left, 1f);
        box.isTrigger = true;
    }

    /// <summary>The rooms that can be entered: the Craw's flooded corridor and a pond.</summary>
    private static void BuildRooms()
    {
        SceneManager.scenes["Greymoor_flooded_corridor"] = () =>
        {
            var wall = Make(null, "gre_mid_wall_bound (9)");
            Make(wall.transform, "_0016_grey_", "_0017_grey_");
            Make(null, "_0039_grey_lumpy (57)", "_0039_grey_lumpy (58)", "greymoor_break_rags/long");
            Water(55f, 75f, 3f);
            Make(null, "thread_memory").transform.position = new Vector3(68f, 6f, 0f);
            Make(null, "corpses_pilgrim_spinner_0009_1").transform.position = new Vector3(69f, 6f, 0f);
            var relic = ScriptableObject.CreateInstance<RelicItem>();
            relic.name = "Bone Record Greymoor_flooded_corridor";
            if (PlayerData.instance.Relics.GetData(relic.name).IsCollected) return;
            var pickup = Add<CollectableItemPickup>(null, "Collectable Item Pickup");
            pickup.transform.position = new Vector3(70f, 6f, 0f);
            pickup.item = relic;
        };
        SceneManager.scenes["Shellwood_pond"] = () => Water(10f, 25f, 3f);
    }
}

/// <summary>A relic (here the bone record in the Craw's room): collecting it marks it collected.</summary>
public class RelicItem : SavedItem
{
    public override void Get(bool showPopup = true)
    {
        PlayerData.instance.Relics.GetData(name).IsCollected = true;
        Debug.Log($"Relic collected: {name}");
    }
}
