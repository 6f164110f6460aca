using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PharloomFishing.Tests;

/// <summary>The stand-in game, booted once with the plug-in loaded as the example loads it.</summary>
public static class Game
{
    public static string SaveDir => Environment.GetEnvironmentVariable("GAME_SAVE_DIR");
    public static readonly List<string> Log = new();
    private static int _slot;

    static Game()
    {
        Application.logMessageReceived += (message, _, _) => Log.Add(message);
        GameHost.Boot();
        Chainloader.LoadPlugin(typeof(PharloomFishing).Assembly.Location);
        PlayerLoop.RunFrames(1);
    }

    public static HeroController Hero => HeroController.instance;
    public static string SlotFile(int slot) => Path.Combine(SaveDir, "Mods/bridetec.PharloomFishing", $"user{slot}.dat");

    /// <summary>Starts a new slot with fresh player data, and clears the log.</summary>
    public static int NewSlot()
    {
        PlayerData._instance = new PlayerData();
        GameManager.instance.LoadGame(++_slot);
        Log.Clear();
        return _slot;
    }

    public static void Frames(int n = 1) => PlayerLoop.RunFrames(n);

    public static void Scene(string name)
    {
        SceneManager.LoadScene(name);
        Frames();
    }

    public static void Goto(float x, float y)
    {
        Hero.transform.position = new Vector3(x, y, 0f);
        Frames();
    }

    public static void Interact()
    {
        Assert.True(Hero.PromptedNpc, "no interact prompt");
        Hero.PromptedNpc.StartDialogue();
        Frames();
    }

    public static void Press(Platform.MenuActions action) => GameManager.instance.inputHandler.Press(action);

    /// <summary>Runs frames until a log line holds the text (at most the given seconds).</summary>
    public static bool RunUntil(string text, float seconds = 20f)
    {
        int from = Log.Count;
        for (var t = 0f; t < seconds; t += PlayerLoop.FrameTime)
        {
            Frames();
            if (Log.Skip(from).Any(l => l.Contains(text))) return true;
        }
        return false;
    }

    /// <summary>Gives the slot the kit, as collecting it from the Craw does, and enters the Craw's room.</summary>
    public static void WithKitInCrawRoom()
    {
        DataManager.FishingKitItem.Get(false);
        PlayerData.instance.Relics.GetData("Bone Record Greymoor_flooded_corridor").IsCollected = true;
        Scene("Greymoor_flooded_corridor");
    }

    /// <summary>Casts at the Craw room's spot and catches at the next bite.</summary>
    public static void CatchOne()
    {
        Goto(60f, 5f);
        Interact();
        Press(Platform.MenuActions.Super);
        Assert.True(RunUntil("Control shown: [MENU_SUPER] Catch"));
        Assert.True(RunUntil("Water: small splash"));
        Press(Platform.MenuActions.Super);
        Assert.True(RunUntil("Item message: <color"));
        Assert.True(RunUntil("Control shown: [MENU_CANCEL] Leave"));
        Press(Platform.MenuActions.Cancel);
        Frames(2);
    }
}

internal static class SaveDirSetting
{
    /// <summary>Points the game's save folder at a folder of this run before anything reads it.</summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Set() =>
        Environment.SetEnvironmentVariable("GAME_SAVE_DIR", Path.Combine(Path.GetTempPath(), "pf-tests-" + Environment.ProcessId));
}
