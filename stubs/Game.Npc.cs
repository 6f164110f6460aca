/*
 * Stand-in for the game's NPC and dialogue parts: the interactable NPC base, the dialogue box,
 * the yes/no box, control reminders, the hero's talk animation and NPC speaking audio. What they
 * would show on screen is written to the log; the host answers the boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeamCherry.Localization;
using UnityEngine;

namespace GlobalEnums
{
    public enum HeroActionButton { JUMP, ATTACK, DASH, MENU_SUBMIT, MENU_CANCEL, MENU_SUPER }
}

public enum InteractPriority { Low, Normal, High }

public class NPCControlBase : MonoBehaviour
{
    public enum TalkPositions { Any, Left, Right }
    public enum OutsideRangeBehaviours { None, FaceDirection }

    public static readonly List<NPCControlBase> All = new();

    public Transform promptMarker;
    public TalkPositions talkPosition;
    public float targetDistance;
    public HeroTalkAnimation.AnimationTypes heroAnimation;
    public OutsideRangeBehaviours outsideRangeBehaviour;
    public InteractPriority priority = InteractPriority.Normal;

    private bool _interactionDisabled, _deactivated;
    public bool InDialogue { get; private set; }

    public virtual bool AutoEnd => true;
    public virtual bool AutoCallEndAction => true;
    public virtual bool AllowMovePlayer => false;
    public virtual string InteractLabelDisplay => "SPEAK";

    /// <summary>The prompt shows while the hero stands in the trigger and the NPC can be talked to.</summary>
    public bool CanInteract => !_deactivated && !_interactionDisabled && !InDialogue && isActiveAndEnabled
                               && GetComponent<BoxCollider2D>() is { enabled: true };

    public virtual void Start() => All.Add(this);
    private void OnDestroy() => All.Remove(this);
    public virtual void OnStartDialogue() { }
    public virtual void OnEndDialogue() { }

    public void DisableInteraction() => _interactionDisabled = true;
    public void EnableInteraction() => _interactionDisabled = false;
    public void Deactivate() => _deactivated = true;

    /// <summary>Called when the hero presses interact in the trigger.</summary>
    public void StartDialogue()
    {
        InDialogue = true;
        HeroController.instance.RelinquishControl();
        HeroTalkAnimation.PlayLookAnimation(heroAnimation);
        OnStartDialogue();
        if (AutoEnd) EndDialogue();
    }

    public void EndDialogue()
    {
        OnEndDialogue();
        if (AutoCallEndAction) CallEndAction();
        InDialogue = false;
    }

    /// <summary>Ends the talk: the hero moves again and the NPC can be talked to.</summary>
    public void CallEndAction()
    {
        InDialogue = false;
        HeroController.instance.RegainControl();
    }
}

public static class HeroTalkAnimation
{
    public enum AnimationTypes { Talk, Down, Angry }
    public static void PlayLookAnimation(AnimationTypes type) => HeroController.instance.animCtrl.Play("Look " + type);
}

public class NPCSpeakingAudio : MonoBehaviour
{
    public RandomAudioClipTable Table;
    public NPCControlBase npc;
}

public class DebugDrawColliderRuntime : MonoBehaviour
{
    public enum ColorType { INTERACTION, TERRAIN }
    public ColorType type;
}

public class DialogueBox : MonoBehaviour
{
    public enum DisplayOptions { Default }
    public static DialogueBox _instance;
    public PlayMakerFSM hudFSM;

    /// <summary>The pages of the open conversation and what runs when the last one is passed.</summary>
    private static Queue<string> _pages;
    private static Action _endAction;
    public static bool IsOpen => _pages != null;

    public static void StartConversation(LocalisedString text, NPCControlBase npc, bool overrideContinue, DisplayOptions options, Action endAction)
    {
        _pages = new Queue<string>(((string)text).Split("<page>"));
        _endAction = endAction;
        Debug.Log($"Dialogue ({npc.name}): {_pages.Dequeue()}");
    }

    /// <summary>The player advances the dialogue: the next page, or the end action after the last.</summary>
    public static void Next()
    {
        if (_pages == null) return;
        if (_pages.Count > 0)
        {
            Debug.Log($"Dialogue: {_pages.Dequeue()}");
            return;
        }
        var end = _endAction;
        _pages = null;
        _endAction = null;
        end?.Invoke();
    }

    public static void EndConversation(bool returnHud)
    {
        _pages = null;
        _endAction = null;
        Debug.Log("Dialogue closed");
    }
}

public static class DialogueYesNoBox
{
    private static Action _yes, _no;
    public static bool IsOpen => _yes != null;

    public static void Open(Action yes, Action no, bool returnHud, string text)
    {
        (_yes, _no) = (yes, no);
        Debug.Log($"Yes/No: {text}");
    }

    /// <summary>The player answers the open box.</summary>
    public static void Answer(bool yes)
    {
        var action = yes ? _yes : _no;
        _yes = _no = null;
        Debug.Log("Answered " + (yes ? "yes" : "no"));
        action?.Invoke();
    }
}

public class ControlReminder : MonoBehaviour
{
    public class SingleConfig
    {
        public string DisappearEvent, PlayerDataBool;
        public float FadeInDelay, FadeInTime, FadeOutTime;
        public LocalisedString Text, Prompt;
        public GlobalEnums.HeroActionButton Button;
        public bool DisappearOnButtonPress;
    }

    public static ControlReminder _instance;
    private static readonly List<SingleConfig> Pushed = new();
    public static readonly List<SingleConfig> Shown = new();

    public static void PushSingle(SingleConfig config) => Pushed.Add(config);

    public static void ShowPushed()
    {
        foreach (var config in Pushed) Debug.Log($"Control shown: [{config.Button}] {config.Text}");
        Shown.AddRange(Pushed);
        Pushed.Clear();
    }

    public void HideAll(bool instant = false)
    {
        foreach (var config in Shown) Debug.Log($"Control hidden: [{config.Button}] {config.Text}");
        Shown.Clear();
    }
}
