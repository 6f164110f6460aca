/*
 * Stand-in for the game's hero, game manager, input, platform (save folder) and player data: the
 * members that the mod reads, holding their values, with the hero's visible acts written to the
 * log. Not the game: no movement, combat or rendering.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace InControl
{
    public class PlayerAction
    {
        /// <summary>
        /// InControl's WasPressed is read-only and is worked out from the control's state in this
        /// frame and the last one; here it is a plain property that InputHandler.Press sets and
        /// clears.
        /// </summary>
        public bool WasPressed { get; set; }
    }

    /// <summary>
    /// This is empty here, whereas InControl's PlayerActionSet holds its actions and updates them
    /// every frame.
    /// </summary>
    public class PlayerActionSet { }
}

public class HeroActions : InControl.PlayerActionSet
{
    public readonly InControl.PlayerAction MenuSubmit = new(), MenuCancel = new(), MenuSuper = new();
}

public class InputHandler : MonoBehaviour
{
    public HeroActions inputActions = new();

    /// <summary>The host presses a menu action: it reads as pressed for one frame.</summary>
    public void Press(Platform.MenuActions action)
    {
        inputActions.MenuSubmit.WasPressed = action == Platform.MenuActions.Submit;
        inputActions.MenuCancel.WasPressed = action == Platform.MenuActions.Cancel;
        inputActions.MenuSuper.WasPressed = action == Platform.MenuActions.Super;
        PlayerLoop.RunFrames(1);
        inputActions.MenuSubmit.WasPressed = inputActions.MenuCancel.WasPressed = inputActions.MenuSuper.WasPressed = false;
    }
}

public class AreaTitle : MonoBehaviour { }

public static class ManagerSingleton<T> where T : Component
{
    private static T _instance;
    public static T Instance => _instance ? _instance : _instance = HostObjects.FindAny<T>();
}

public abstract class Platform
{
    public enum MenuActions { None, Submit, Cancel, Extra, Super }

    public static Platform Current { get; set; } = new DesktopPlatform();

    /// <summary>The menu action pressed in this frame.</summary>
    public MenuActions GetMenuAction(HeroActions actions, bool ignoreAttack = false, bool isContinuous = false) =>
        actions.MenuSubmit.WasPressed ? MenuActions.Submit
        : actions.MenuCancel.WasPressed ? MenuActions.Cancel
        : actions.MenuSuper.WasPressed ? MenuActions.Super
        : MenuActions.None;
}

public class DesktopPlatform : Platform
{
    /// <summary>The game's save folder; the GAME_SAVE_DIR setting points it at a folder of this machine.</summary>
    public readonly string saveDirPath = Environment.GetEnvironmentVariable("GAME_SAVE_DIR") is { Length: > 0 } dir
        ? dir : Path.Combine(Path.GetTempPath(), "GameSaves");
}

public class CameraController : MonoBehaviour
{
    public bool Frozen { get; private set; }
    public void FreezeInPlace(bool freezeTarget = false) => Frozen = true;
    public void StopFreeze() => Frozen = false;
}

public class GameManager : MonoBehaviour
{
    public static GameManager instance;
    public GameObject gameCams;
    public CameraController cameraCtrl;
    public InputHandler inputHandler;
    public int profileID;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadGame(int saveSlot)
    {
        profileID = saveSlot;
        Debug.Log($"Game loaded: slot {saveSlot}");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveGame() => Debug.Log($"Game saved: slot {profileID}");

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ClearSaveFile(int saveSlot) => Debug.Log($"Save slot {saveSlot} cleared");
}

public class PlayerData
{
    public class RelicData { public bool IsCollected; }

    public class RelicsData
    {
        private readonly Dictionary<string, RelicData> _relics = new();
        public RelicData GetData(string relicName) => _relics.TryGetValue(relicName, out var r) ? r : _relics[relicName] = new RelicData();
    }

    public static PlayerData _instance = new();
    public static PlayerData instance => _instance;

    public bool ConstructedFarsight;
    public readonly RelicsData Relics = new();
    public readonly HashSet<string> Bools = new();

    public bool GetBool(string boolName) => boolName == nameof(ConstructedFarsight) ? ConstructedFarsight : Bools.Contains(boolName);
}

public class tk2dSpriteAnimationClip
{
    public string name;
    public float duration = 0.5f;
}

public class tk2dSpriteAnimator : MonoBehaviour
{
    public tk2dSpriteAnimationClip CurrentClip { get; private set; }

    public void Play(tk2dSpriteAnimationClip clip)
    {
        CurrentClip = clip;
        Debug.Log($"Hero animation: {clip.name}");
    }

    public IEnumerator PlayAnimWait(tk2dSpriteAnimationClip clip)
    {
        Play(clip);
        yield return new WaitForSeconds(clip.duration);
    }
}

public class HeroAnimationController : MonoBehaviour
{
    private readonly Dictionary<string, tk2dSpriteAnimationClip> _clips = new();
    public tk2dSpriteAnimationClip GetClip(string clipName) => _clips.TryGetValue(clipName, out var c) ? c : _clips[clipName] = new tk2dSpriteAnimationClip { name = clipName };
    public void Play(string clipName) => GetComponent<tk2dSpriteAnimator>().Play(GetClip(clipName));
    public float GetCurrentClipDuration() => GetComponent<tk2dSpriteAnimator>().CurrentClip?.duration ?? 0f;
}

public class HeroController : MonoBehaviour
{
    public class HeroConfig
    {
        public GameObject NormalSlash, DownSlash;
    }

    public static HeroController instance;
    public HeroConfig[] configs = Array.Empty<HeroConfig>();
    public RandomAudioClipTable gruntAudioTable, attackAudioTable;
    public AudioSource audioSource;
    public HeroAnimationController animCtrl;
    public int geo;
    public bool acceptingInput = true;
    public event Action OnTakenDamage;

    public void AddGeo(int amount)
    {
        geo += amount;
        Debug.Log($"Geo +{amount} (total {geo})");
    }

    public void TakeDamage()
    {
        Debug.Log("Hero takes damage");
        OnTakenDamage?.Invoke();
    }

    /// <summary>The NPC or spot whose interact prompt shows: the hero stands in its trigger.</summary>
    public NPCControlBase PromptedNpc { get; private set; }

    private void Update()
    {
        var npc = NPCControlBase.All.FirstOrDefault(n => n && n.CanInteract && n.GetComponent<BoxCollider2D>().OverlapPoint(transform.position));
        if (npc == PromptedNpc) return;
        if (PromptedNpc) Debug.Log($"Prompt hidden: {PromptedNpc.InteractLabelDisplay}");
        PromptedNpc = npc;
        if (npc) Debug.Log($"Prompt shown: {npc.InteractLabelDisplay} ({npc.name})");
    }

    public void RelinquishControl() => acceptingInput = false;
    public void RegainControl() => acceptingInput = true;
    public void StartAnimationControlToIdle() => animCtrl.Play("Idle");
}

public class SurfaceWaterRegion : MonoBehaviour
{
    public void DoSplashInSmall(Transform target, Vector3 offset) => Debug.Log("Water: small splash");
    public void DoSplashIn(Transform target, Vector3 offset, bool isBig) => Debug.Log("Water: splash");
}

public static class HostObjects
{
    public static T FindAny<T>() => UnityEngine.SceneManagement.SceneManager.AllObjects().SelectMany(go => go.GetComponentsInChildren<T>(true)).FirstOrDefault();
}
