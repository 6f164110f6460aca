/*
 * Runs the fishing minigame at one spot. Interacting hides the HUD and shows ready and leave
 * prompts, and Update polls the menu buttons while _waitingForInput is set. A ready press starts
 * MinigameRoutine, which plays a casting animation, shows the catch prompt and waits for a second
 * press. RippleSplashRoutine runs from Start onward and splashes every 5 to 7 seconds; only while
 * _fishing is set does it open a short reaction window, and the second press is judged against
 * that window. A catch is picked by FishingSpot.CatchFish, then the sounds, the strike animation
 * and CatchFishPopup follow.
 */
using System.Collections;
using System.Collections.Generic;
using GlobalEnums;
using TeamCherry.Localization;
using TeamCherry.SharedUtils;
using UnityEngine;

namespace PharloomFishing;

public class FishingSpotInteractable : NPCControlBase
{
    /// <summary>
    /// Cached in Start; Update reads its inputActions every frame while a prompt is up.
    /// </summary>
    private InputHandler _inputHandler;
    private HeroController _hc;
    private CameraController _cc;
    
    private AudioClip _readyVoiceClip;
    private AudioClip _catchVoiceClip;
    private readonly AudioEvent _fishAudioEvent = AudioEvent.Default;
    private readonly AudioClip[] _catchImpactClips =
    {
        ResourceUtil.LoadEmbeddedAudioClip("catch_impact_1", ResourceUtil.AssetType.Default),
        ResourceUtil.LoadEmbeddedAudioClip("catch_impact_2", ResourceUtil.AssetType.Default)
    };
    private readonly AudioClip _quickCatchClip = ResourceUtil.LoadEmbeddedAudioClip("quick_catch", ResourceUtil.AssetType.Default);
    private readonly AudioClip _defaultFishCatchClip = ResourceUtil.LoadEmbeddedAudioClip("default", ResourceUtil.AssetType.Fishes);

    private FishingSpot _fishingSpot;
    /// <summary>
    /// Holds the spot's fish whose Condition is null, plus those whose player data bool was true
    /// when Initialize ran. The list is filtered only once, so later changes to those bools do not
    /// affect this instance.
    /// </summary>
    private readonly List<Fish> _availableFishes = new List<Fish>();
    
    private SurfaceWaterRegion _waterRegion;
    private Transform _rippleTransform;
    /// <summary>
    /// Six frames cycled by PlayRippleAnimation at 0.1 s each, so the ripple loop repeats every 0.6
    /// s.
    /// </summary>
    private readonly Sprite[] _rippleAnimation = ResourceUtil.LoadEmbeddedAnimation("Ripple", 6, 64f, ResourceUtil.AssetType.Default);
    /// <summary>
    /// A fraction from 0 to 0.35 that CatchFishAnimation uses to pull the hero toward the ripple;
    /// FishingSpotHelper derives it from the distance down to the water.
    /// </summary>
    private float _animationOffset;

    /// <summary>
    /// Set whenever a prompt is shown and cleared by PromptSelected or OnEndDialogue; Update
    /// ignores all input while it is false.
    /// </summary>
    private bool _waitingForInput;
    /// <summary>
    /// True from the catch prompt until the next ready press. It gates both the reaction window in
    /// RippleSplashRoutine and the Cancel button.
    /// </summary>
    private bool _fishing;
    /// <summary>
    /// Open for the quick window plus 0.38 s after a splash; MinigameRoutine reads it once the
    /// catch press has arrived.
    /// </summary>
    private bool _reactionWindowOpen;
    private bool _isQuickCatch;
    /// <summary>
    /// Grows by 0.0075 s after each reaction window and resets only on a quick catch, so the quick
    /// window widens toward its 0.55 s cap.
    /// </summary>
    private float _quickCatchLeeway;
    private Coroutine _minigameRoutine;

    private CatchFishPopup _catchFishPopup;
    /// <summary>
    /// Random gap between splashes, from 5 to 7 seconds.
    /// </summary>
    private readonly MinMaxFloat _rippleWindow = new MinMaxFloat(5f, 7f);
    private readonly ControlReminder.SingleConfig _readyPrompt = new ControlReminder.SingleConfig
    {
        DisappearEvent = "",
        PlayerDataBool = "",
        FadeInDelay = 0f,
        FadeInTime = 1f,
        FadeOutTime = 0.5f,
        Text = new LocalisedString("UI", "CTRL_READY"),
        Prompt = new LocalisedString("", ""),
        Button = HeroActionButton.MENU_SUPER,
        DisappearOnButtonPress = false
    };
    private readonly ControlReminder.SingleConfig _leavePrompt = new ControlReminder.SingleConfig
    {
        DisappearEvent = "",
        PlayerDataBool = "",
        FadeInDelay = 0f,
        FadeInTime = 1f,
        FadeOutTime = 0.5f,
        Text = new LocalisedString("UI", "CTRL_LEAVE"),
        Prompt = new LocalisedString("", ""),
        Button = HeroActionButton.MENU_CANCEL,
        DisappearOnButtonPress = false
    };
    private readonly ControlReminder.SingleConfig _catchPrompt = new ControlReminder.SingleConfig
    {
        DisappearEvent = "",
        PlayerDataBool = "",
        FadeInDelay = 0f,
        FadeInTime = 1f,
        FadeOutTime = 0.5f,
        Text = new LocalisedString("UI", "CTRL_CATCH"),
        Prompt = new LocalisedString("", ""),
        Button = HeroActionButton.MENU_SUPER,
        DisappearOnButtonPress = false
    };

    /// <summary>
    /// Dialogue here is ended explicitly, by CancelSelected or OnTakenDamage, through EndDialogue.
    /// </summary>
    public override bool AutoEnd => false;
    public override bool AutoCallEndAction => false;
    public override bool AllowMovePlayer => true;

    public override string InteractLabelDisplay => "FISH";

    // Called from FishingSpotHelper
    public void Initialize(FishingSpot fishingSpot, SurfaceWaterRegion waterRegion, Transform rippleTransform, float animationOffset)
    {
        _fishingSpot = fishingSpot;
        _waterRegion = waterRegion;
        _rippleTransform = rippleTransform;
        _animationOffset = animationOffset;
        
        foreach (Fish fish in fishingSpot.Fishes)
        {
            if (fish.Condition == null)
            {
                _availableFishes.Add(fish);
                continue;
            }

            if (PlayerData._instance.GetBool(fish.Condition)) _availableFishes.Add(fish);
        }
    }

    public override void Start()
    {
        base.Start();
        _catchFishPopup = DataManager.CatchFishPopup;
        _hc = HeroController.instance;
        _cc = GameManager.instance.cameraCtrl;
        
        // Getting the voice clip for the "skillReady" and "downSpikeReady" hero gruntAudioTable
        _readyVoiceClip = _hc.configs[4].NormalSlash.GetComponent<AudioSource>().clip;
        _catchVoiceClip = _hc.configs[4].DownSlash.GetComponent<AudioSource>().clip;

        _inputHandler = GameManager.instance.inputHandler;
        
        // Both loops run for the component's whole life, whether or not anyone is fishing.
        StartCoroutine(PlayRippleAnimation(_rippleTransform.GetComponent<SpriteRenderer>()));
        StartCoroutine(RippleSplashRoutine());
        // Removed again in OnDestroy, so a destroyed spot is not called back.
        _hc.OnTakenDamage += OnTakenDamage;
    }
    
    public void OnDestroy()
    {
        _hc.OnTakenDamage -= OnTakenDamage;
    }

    public override void OnStartDialogue()
    {
        // Interaction stays off until OnEndDialogue re-enables it.
        DisableInteraction();
        DialogueBox._instance.hudFSM.SendEventSafe("OUT");
        ShowInitialPrompts();
    }

    public override void OnEndDialogue()
    {
        // Clearing both flags makes Update ignore input and stops RippleSplashRoutine from opening
        // new windows.
        _waitingForInput = false;
        _fishing = false;
        DialogueBox._instance.hudFSM.SendEventSafe("IN");
        
        // A strike interrupted here would leave the camera frozen by CatchFishAnimation, so
        // StopFreeze and the return to idle follow.
        if (_minigameRoutine != null)
        {
            StopCoroutine(_minigameRoutine);
            _minigameRoutine = null;
        }

        _cc.StopFreeze();
        EnableInteraction();
        _hc.StartAnimationControlToIdle();
    }
    
    private void ShowInitialPrompts()
    {
        ControlReminder.PushSingle(_readyPrompt);
        ControlReminder.PushSingle(_leavePrompt);
        ControlReminder.ShowPushed();
        _waitingForInput = true;
    }

    private void ShowReelPrompt()
    {
        ControlReminder.PushSingle(_catchPrompt);
        ControlReminder.ShowPushed();
        _waitingForInput = true;
        _fishing = true;
    }

    private void Update()
    {
        if (!_waitingForInput) return;
        
        HeroActions actions = _inputHandler.inputActions;
        // Any menu action other than Super or Cancel is ignored.
        switch (Platform.Current.GetMenuAction(actions, true, false))
        {
            case Platform.MenuActions.Super:
                SuperSelected();
                break;
            case Platform.MenuActions.Cancel:
                CancelSelected();
                break;
        }
    }

    private void SuperSelected()
    {
        PromptSelected();
        
        // The first press starts a cast. A press while _fishing is set ends the wait in
        // MinigameRoutine, which then reads the window flags.
        if (!_fishing)
        {
            _minigameRoutine = StartCoroutine(MinigameRoutine());
            return;
        }
        
        _fishing = false;
    }

    private void CancelSelected()
    {
        // Leaving is blocked while a cast waits for the catch press, and the prompts stay up.
        if (_fishing) return;
        
        PromptSelected();
        // Invoke with zero delay runs EndDialogue on a later frame instead of inside this Update
        // call.
        Invoke(nameof(EndDialogue), 0f);
    }

    /**
     * Controls whether a reaction window is open at the moment.
     * Starts after a random window of time to ensure randomness.
     * Quick catch window and secondary window to prevent hacking.<br/>
     * Quick catch window is extended via leeway after each window until a quick catch, but never surpasses 0.55s<br/>
     * After the quick catch window is up, the player has another 0.38s to react.
     */
    private IEnumerator RippleSplashRoutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(_rippleWindow.GetRandomValue());
            _waterRegion.DoSplashInSmall(_rippleTransform, new Vector3(0f, 0.3f, 0f));
            // Splashes still happen when nobody is fishing, but no reaction window opens.
            if (!_fishing) continue;
        
            _reactionWindowOpen = true;
            _isQuickCatch = true;

            // After 10 windows without a quick catch the leeway is 0.075, so this window lasts
            // 0.245 s. The 0.55 s cap is reached after 51 windows, since 0.17 + 51 × 0.0075 =
            // 0.5525.
            float quickCatchWindow = Mathf.Min(DataManager.BaseQuickCatchWindow + _quickCatchLeeway, DataManager.CatchWindow);
            yield return new WaitForSeconds(quickCatchWindow);
            
            _isQuickCatch = false;
            // Added after every window, whether or not anything was caught; only a quick catch in
            // MinigameRoutine resets it.
            _quickCatchLeeway += 0.0075f;
            // A press during these 0.38 s still catches a fish, but not as a quick catch.
            yield return new WaitForSeconds(0.38f);
            _reactionWindowOpen = false;
        }
    }

    private IEnumerator MinigameRoutine()
    {
        // Preparation/Charging loop
        _hc.gruntAudioTable.PlayOneShot(_hc.audioSource);
        _readyVoiceClip.PlayOnSource(_hc.audioSource);
        _hc.animCtrl.Play("Taunt Collapse1");
        // Switches to the idle pose 0.4 s before the collapse clip would end.
        yield return new WaitForSeconds(_hc.animCtrl.GetCurrentClipDuration() - 0.4f);
        
        // Reaction window
        _hc.animCtrl.Play("Taunt Idle");
        ShowReelPrompt();
        _waitingForInput = true;
        _fishing = true;
        
        // Resumes only after SuperSelected clears _fishing. Cancel is ignored meanwhile, and
        // OnEndDialogue may stop this routine instead.
        yield return new WaitUntil(() => !_fishing);

        // A press outside the window still plays the strike, but it catches nothing and shows no
        // popup.
        if (_reactionWindowOpen)
        {
            (Fish fishCaught, float weight, bool newHeaviest) = _fishingSpot.CatchFish(_availableFishes, _isQuickCatch);
            
            // Sound effects
            if (_isQuickCatch)
            {
                ResourceUtil.SetAndSpawnOneShot(_fishAudioEvent, _quickCatchClip, _rippleTransform.position);
                // Resetting shrinks the next quick window back to 0.17 s.
                _quickCatchLeeway = 0f;
            }

            // Random.Range with int bounds excludes the upper bound, so index 0 or 1 is picked.
            ResourceUtil.SetAndSpawnOneShot(_fishAudioEvent, _catchImpactClips[Random.Range(0, _catchImpactClips.Length)], _rippleTransform.position, 0.85f, 1.15f);
            // Falls back to the default clip when the fish has no CatchClip.
            ResourceUtil.SetAndSpawnOneShot(_fishAudioEvent, fishCaught.CatchClip ?? _defaultFishCatchClip, _rippleTransform.position);
            yield return CatchFishAnimation();

            _catchFishPopup.ShowPopup(fishCaught, weight, newHeaviest);
        }
        else yield return CatchFishAnimation();
        // After a short pause the ready and leave prompts return, so another cast can start.
        yield return new WaitForSeconds(0.5f);
        ShowInitialPrompts();
    }
    
    private IEnumerator CatchFishAnimation()
    {
        _hc.attackAudioTable.PlayOneShot(_hc.audioSource);
        _catchVoiceClip.PlayOnSource(_hc.audioSource);
        
        _hc.animCtrl.Play("DownSpike Burst");
        // Saved so the hero is put back at the same spot after the strike.
        Vector3 cachedPosition = _hc.transform.position;
        _cc.FreezeInPlace();
        // With _animationOffset at 0.35 the hero is drawn 35% of the way toward the ripple; at 0
        // the hero stays put.
        _hc.transform.position = Vector3.Lerp(_hc.transform.position, _rippleTransform.position, _animationOffset);
        _waterRegion.DoSplashIn(_rippleTransform, new Vector3(0f, 1f, 0f), true);
        
        // Each wait trims 0.1 s from the current clip, so the next clip starts just before this
        // one ends.
        yield return new WaitForSeconds(_hc.animCtrl.GetCurrentClipDuration() - 0.1f);
        _hc.transform.position = cachedPosition;
        _cc.StopFreeze();

        _hc.animCtrl.Play("Downspike Recovery");
        yield return new WaitForSeconds(_hc.animCtrl.GetCurrentClipDuration() - 0.1f);
        _hc.animCtrl.Play("ChallengeStrongToIdle");
        yield return new WaitForSeconds(_hc.animCtrl.GetCurrentClipDuration() - 0.1f);
        
        HeroTalkAnimation.PlayLookAnimation(HeroTalkAnimation.AnimationTypes.Talk);
    }

    private void PromptSelected()
    {
        // Clearing the flag means one press is handled only once until the next prompt appears.
        ControlReminder._instance.HideAll();
        _waitingForInput = false;
    }
    
    private void OnTakenDamage()
    {
        // Taking damage ends the session at any stage, even in the middle of a cast.
        ControlReminder._instance.HideAll(true);
        EndDialogue();
    }

    private IEnumerator PlayRippleAnimation(SpriteRenderer renderer)
    {
        int i = 0;
        
        while (true)
        {
            renderer.sprite = _rippleAnimation[i];
            // Wraps the index so the frames loop from 0 to 5.
            i = (i + 1) % _rippleAnimation.Length;
            yield return new WaitForSeconds(0.1f);
        }
    }
}
