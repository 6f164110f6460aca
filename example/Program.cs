// Plays the host's part: it boots the stand-in game, has the stand-in BepInEx loader
// load the plug-in from the built mod assembly, then turns each line of standard input into a
// player action and runs the game's frames. Settings: GAME_SAVE_DIR (save folder) and
// UNITY_RANDOM_SEED (Random seed), or the command-line options --save-dir and --seed.
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using TeamCherry.Localization;
using UnityEngine;
using UnityEngine.SceneManagement;

// Options are read in pairs, so a last option without a value is ignored. The host objects are
// then booted and the plug-in loaded before the hero, input handler and pane list are fetched
// once; all three persist across scenes. Each non-blank line is echoed, sent by its first word to
// one game or host call, and followed by one frame so that its effects settle before the next line
// is read.
for (var i = 0; i + 1 < args.Length; i += 2)
{
    // The variable has to be set before anything first reads Platform.Current, because
    // DesktopPlatform reads the save folder only once, when it is built.
    if (args[i] == "--save-dir") Environment.SetEnvironmentVariable("GAME_SAVE_DIR", args[i + 1]);
    // Seeding before Boot makes every later Random draw, in the host and the plug-in alike, repeat
    // for the same seed.
    if (args[i] == "--seed") UnityEngine.Random.InitState(int.Parse(args[i + 1]));
}

GameHost.Boot();
Chainloader.LoadPlugin(Path.Combine(AppContext.BaseDirectory, "PharloomFishing.dll"));
PlayerLoop.RunFrames(1);

var hero = HeroController.instance;
var input = GameManager.instance.inputHandler;
var paneList = GameHost.Inventory.GetComponent<InventoryPaneList>();

string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0 || words[0].StartsWith('#')) continue;
    // The remaining words are joined by single spaces, so "pane  Fishing   Log" gives "Fishing
    // Log"; a lone word gives an empty argument.
    string arg = words.Length > 1 ? string.Join(' ', words.Skip(1)) : "";
    Console.WriteLine($"> {line.Trim()}");
    switch (words[0])
    {
        case "slot": GameManager.instance.LoadGame(int.Parse(arg)); break;
        case "save": GameManager.instance.SaveGame(); break;
        case "clear": GameManager.instance.ClearSaveFile(int.Parse(arg)); break;
        case "scene": SceneManager.LoadScene(arg); break;
        // This takes two numbers, x then y, and z stays 0.
        case "goto": hero.transform.position = new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0f); break;
        case "interact":
            // PromptedNpc is refreshed in HeroController.Update, so after goto it changes only
            // once the frame at the end of the loop has run.
            if (hero.PromptedNpc) hero.PromptedNpc.StartDialogue();
            else Debug.Log("Nothing to interact with here");
            break;
        case "press": Press(arg); break;
        case "next": DialogueBox.Next(); break;
        case "yes" or "no": DialogueYesNoBox.Answer(words[0] == "yes"); break;
        case "pickup":
            var pickup = HostObjects.FindAny<CollectableItemPickup>();
            if (pickup) pickup.Collect();
            else Debug.Log("No pickup here");
            break;
        case "hurt": hero.TakeDamage(); break;
        case "flag":
            // ConstructedFarsight is a field that GetBool reads directly, so it cannot be set
            // through Bools.
            if (arg == nameof(PlayerData.ConstructedFarsight)) PlayerData.instance.ConstructedFarsight = true;
            else PlayerData.instance.Bools.Add(arg);
            break;
        case "lang": Language.SwitchLanguage(Enum.Parse<LanguageCode>(arg, true)); break;
        case "inventory": GameHost.Inventory.SetActive(!GameHost.Inventory.activeSelf); break;
        case "pane":
            GameHost.Inventory.SetActive(true);
            // Unity runs Start on the first frame an object is active, so this frame lets the pane
            // list start, with the plug-in's prefix, before Show looks up the panes.
            PlayerLoop.RunFrames(1);
            paneList.Show(arg);
            break;
        case "map":
            GameHost.Inventory.SetActive(true);
            GameHost.Map.SetActive(true);
            paneList.Show("Map");
            PlayerLoop.RunFrames(1);
            GameHost.Map.GetComponent<GameMap>().PrintPins();
            paneList.Current?.GetComponent<InventoryMapManager>()?.PrintKeys();
            break;
        case "wait": PlayerLoop.RunSeconds(float.Parse(arg)); break;
        default: Debug.Log($"Unknown action: {words[0]}"); break;
    }
    PlayerLoop.RunFrames(1);
}

void Press(string action)
{
    // The manager is null unless the inventory is open with a current pane, and then direction
    // keys only print the pane list.
    var manager = GameHost.Inventory.activeSelf && paneList.Current ? paneList.Current.GetComponent<InventoryItemManager>() : null;
    switch (action)
    {
        case "up" or "down" or "left" or "right":
            manager?.MoveSelection(Enum.Parse<SelectionDirection>(action, true));
            paneList.Print();
            // The return keeps the closing print from running a second time.
            return;
        case "submit":
            // Submit reaches both the manager and the input handler, which holds it pressed for
            // one frame.
            manager?.SubmitButtonSelected();
            input.Press(Platform.MenuActions.Submit);
            break;
        case "cancel": input.Press(Platform.MenuActions.Cancel); break;
        case "super": input.Press(Platform.MenuActions.Super); break;
    }
    if (manager) paneList.Print();
}
