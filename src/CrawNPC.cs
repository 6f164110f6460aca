/*
 * Runs the bird NPC. It picks a dialogue line from the saved bird state, hands over the fishing
 * kit once, and later eats the player's unlocked fish for money. A talk starts in OnStartDialogue
 * and DoConversation, and ends through GiveFishingKit, through ShowYesNoBox and
 * YesSelectedRoutine, or straight through EndInteraction. Coroutines swap sprite frames on two
 * renderers. The looping idle animation is stopped and restarted around each other bird animation.
 * Initialize has to run before Start, because Start reads what it stores.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using TeamCherry.Localization;
using UnityEngine;

namespace PharloomFishing;

public class CrawNPC : NPCControlBase
{
    /// <summary>
    /// The base class neither ends the talk nor calls the end action by itself. EndInteraction does
    /// both, so every dialogue path has to reach it.
    /// </summary>
    public override bool AutoEnd => false;
    public override bool AutoCallEndAction => false;
    public override bool AllowMovePlayer => true;

    private readonly Sprite[] _idleAnimation = ResourceUtil.LoadEmbeddedAnimation("Idle", 5, 64f, ResourceUtil.AssetType.Craw);
    private readonly Sprite[] _eatAnimation = ResourceUtil.LoadEmbeddedAnimation("Eat", 6, 64f, ResourceUtil.AssetType.Craw);
    private readonly Sprite[] _enterAnimation = ResourceUtil.LoadEmbeddedAnimation("Enter", 2, 64f, ResourceUtil.AssetType.Craw);
    private readonly Sprite[] _giveKitAnimation = ResourceUtil.LoadEmbeddedAnimation("GiveKit", 3, 64f, ResourceUtil.AssetType.Craw);
    private readonly Sprite[] _peckAnimation = ResourceUtil.LoadEmbeddedAnimation("Peck", 4, 110f, ResourceUtil.AssetType.Craw);

    private readonly AudioEvent _crawAudioEvent = new AudioEvent { Volume = 1.5f };
    private readonly AudioClip _roarClip = ResourceUtil.LoadEmbeddedAudioClip("hungry_craw_roar", ResourceUtil.AssetType.Craw);
    private readonly AudioClip _giveKitClip = ResourceUtil.LoadEmbeddedAudioClip("hungry_craw_give_kit", ResourceUtil.AssetType.Craw);
    private readonly AudioClip _eatSmallClip = ResourceUtil.LoadEmbeddedAudioClip("hungry_craw_eat_small", ResourceUtil.AssetType.Craw);
    private readonly AudioClip _eatBigClip = ResourceUtil.LoadEmbeddedAudioClip("hungry_craw_eat_big", ResourceUtil.AssetType.Craw);
    private readonly AudioClip _placeFishClip = ResourceUtil.LoadEmbeddedAudioClip("place_fish", ResourceUtil.AssetType.Default);

    private readonly LocalisedString _feedPrompt = new("Hungry Craw", "HUNGRY_CRAW_FEED");

    /// <summary>
    /// When this is false, the bird starts hidden and the meeting uses its corpse dialogue line.
    /// </summary>
    private bool _isRelicCollected;
    /// <summary>
    /// This flag is kept only on this component and not in SaveData. It only decides which line the
    /// bird says next.
    /// </summary>
    private bool _wasFedThisVisit;

    private BoxCollider2D _collider;
    private SpriteRenderer _crawRenderer;
    private SpriteRenderer _peckRenderer;
    /// <summary>
    /// Handle to the idle loop. Each other bird animation stops it before setting sprites and
    /// starts a new one afterwards, so only one coroutine drives the bird renderer at a time.
    /// </summary>
    private Coroutine _idleCoroutine;
    private Transform _roarTransform;
    private HeroController _hc;

    public void Initialize(bool isRelicCollected, BoxCollider2D collider, SpriteRenderer crawRenderer, SpriteRenderer peckRenderer, Transform roarTransform)
    {
        _isRelicCollected = isRelicCollected;
        _collider = collider;
        _crawRenderer = crawRenderer;
        _peckRenderer = peckRenderer;
        _roarTransform = roarTransform;
    }

    public override void Start()
    {
        base.Start();
        _hc = HeroController.instance;
        _crawRenderer.enabled = _isRelicCollected;
        _peckRenderer.enabled = false;

        if (_isRelicCollected)
            _idleCoroutine = StartCoroutine(PlayIdleAnimation());

        // A kit pickup is flung out again only when the kit was given but never collected. In
        // every other case Start stops here.
        if (SaveManager.CurrentSlotData.CrawState != CrawState.GaveFishingKit || SaveManager.CurrentSlotData.HasFishingKit)
            return;

        var itemPickup = Instantiate(GlobalSettings.Gameplay.CollectableItemPickupPrefab, _roarTransform.position, Quaternion.identity);
        itemPickup.SetItem(DataManager.FishingKitItem);
        itemPickup.flingDirection = CollectableItemPickup.FlingDirection.Backwards;
        itemPickup.fling = true;
    }

    public override void OnStartDialogue()
    {
        // Interaction stays off until EndInteraction turns it back on.
        DisableInteraction();

        DialogueBox._instance.hudFSM.SendEventSafe("OUT");
        ShowTitle();
        DoConversation();
    }

    private void EndInteraction()
    {
        DialogueBox.EndConversation(true);
        HideTitle();
        CallEndAction();
        EnableInteraction();
    }

    private void DoConversation()
    {
        Action endAction = EndInteraction;
        string convKey;

        // The guarded GaveFishingKit case has to stay above the unguarded one, because switch arms
        // are tested in order and the take-kit line would otherwise never be reached. Any other
        // state throws.
        switch (SaveManager.CurrentSlotData.CrawState)
        {
            case CrawState.NotMet:
                convKey = _isRelicCollected ? "HUNGRY_CRAW_MEET" : "HUNGRY_CRAW_MEET_CORPSE";
                endAction = GiveFishingKit;
                break;
            case CrawState.GaveFishingKit when !SaveManager.CurrentSlotData.HasFishingKit:
                convKey = "HUNGRY_CRAW_TAKE_KIT";
                break;
            case CrawState.GaveFishingKit:

                if (SaveManager.CurrentSlotData.NumUnlockedFish() > 0)
                {
                    convKey = _wasFedThisVisit ? "HUNGRY_CRAW_WAS_FED_HAS_MORE" : "HUNGRY_CRAW_ASK_FEED";
                    endAction = ShowYesNoBox;
                }
                else
                {
                    convKey = _wasFedThisVisit ? "HUNGRY_CRAW_WAS_FED" : "HUNGRY_CRAW_REPEAT";
                }

                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        DialogueBox.StartConversation(
            new LocalisedString("Hungry Craw", convKey),
            this,
            false,
            DialogueBox.DisplayOptions.Default,
            endAction
        );
    }

    private void ShowYesNoBox()
    {
        Action yesAction = () => StartCoroutine(YesSelectedRoutine());
        Action noAction = EndInteraction;

        // Yes starts the feeding sequence and No ends the interaction. The prompt is filled with
        // the unlocked-fish count: for example, 3 unlocked fish puts 3 into the localised feed
        // text.
        DialogueYesNoBox.Open(
            yesAction,
            noAction,
            false,
            string.Format(_feedPrompt, SaveManager.CurrentSlotData.NumUnlockedFish())
        );
    }

    private IEnumerator YesSelectedRoutine()
    {
        yield return new WaitForSeconds(0.25f);
        yield return FeedRoutine();
        yield return new WaitForSeconds(1f);

        // SellFish runs only after the feeding animation, so PlayEatAnimation still sees the full
        // unlocked count when it chooses between the big and small eat. SellFish then removes
        // those fish, and their total value is passed to AddGeo.
        int value = SaveManager.CurrentSlotData.SellFish();

        _hc.AddGeo(value);
        _wasFedThisVisit = true;
        EndInteraction();
    }

    private void ShowTitle()
    {
        var parent = ManagerSingleton<AreaTitle>.Instance.gameObject;
        var fsm = ActionHelpers.GetGameObjectFsm(parent, "Area Title Control");

        // The title object is switched off while its FSM variables are changed and switched on
        // again afterwards, so its control FSM runs again with the NPC-title settings.
        parent.SetActive(false);

        fsm.FsmVariables.FindFsmBool("Visited").Value = true;
        fsm.FsmVariables.FindFsmBool("NPC Title").Value = true;
        fsm.FsmVariables.FindFsmBool("Display Right").Value = true;
        fsm.FsmVariables.FindFsmString("Area Event").Value = "HUNGRY_CRAW";

        parent.SetActive(true);
    }

    private void HideTitle()
    {
        var parent = ManagerSingleton<AreaTitle>.Instance.gameObject;
        var fsm = ActionHelpers.GetGameObjectFsm(parent, "Area Title Control");
        fsm.SendEventSafe("NPC TITLE DOWN");
    }

    private IEnumerator FeedRoutine()
    {
        // The steps run one after another: the hero's collect animation, the fish-place sound, the
        // rest of the collect animation, a downward look, then the bird's eat sequence.
        var animator = _hc.GetComponent<tk2dSpriteAnimator>();
        var heroAnim = _hc.GetComponent<HeroAnimationController>();

        animator.Play(heroAnim.GetClip("Collect Normal 1"));
        yield return new WaitForSeconds(0.25f);

        ResourceUtil.SetAndSpawnOneShot(_crawAudioEvent, _placeFishClip, transform.position, pitchMin: 1f, pitchMax: 1f);
        yield return new WaitForSeconds(0.75f);
        yield return StartCoroutine(animator.PlayAnimWait(heroAnim.GetClip("Collect Normal 3")));
        HeroTalkAnimation.PlayLookAnimation(HeroTalkAnimation.AnimationTypes.Down);
        yield return PlayEatAnimation();
    }

    public void DoRoar() => StartCoroutine(RoarRoutine());

    private IEnumerator RoarRoutine()
    {
        // The roar wave emitter is a child of the game cameras. It is moved to the roar point
        // before it is started.
        var roarEmitter = GameManager.instance.gameCams.transform.Find("Roar Wave Emitter").gameObject;

        roarEmitter.transform.position = _roarTransform.position;
        var pushStrength = PlayMakerFSM.FindFsmOnGameObject(_hc.gameObject, "Roar and Wound States").FsmVariables.FindFsmFloat("Push Strength");
        pushStrength.Value = 0;

        FSMUtility.SendEventToGameObject(roarEmitter, "START");
        FSMUtility.SendEventToGameObject(_hc.gameObject, "ROAR ENTER FORCED");
        ResourceUtil.SetAndSpawnOneShot(_crawAudioEvent, _roarClip, transform.position, pitchMin: 1f, pitchMax: 1f);
        yield return new WaitForSeconds(2f);

        FSMUtility.SendEventToGameObject(roarEmitter, "END");
        yield return new WaitForSeconds(1f);
        yield return PlayEnterAnimation();
        yield return new WaitForSeconds(0.35f);

        FSMUtility.SendEventToGameObject(_hc.gameObject, "ROAR EXIT");
        // The bird's collider comes back on only after the roar, the entrance animation and the
        // hero's roar exit.
        _collider.enabled = true;
    }

    public void GiveFishingKit() => StartCoroutine(GiveFishingKitRoutine());

    private IEnumerator GiveFishingKitRoutine()
    {
        // This closes the meeting box only. The full EndInteraction runs after the give-kit
        // animation.
        DialogueBox.EndConversation(false);

        ResourceUtil.SetAndSpawnOneShot(_crawAudioEvent, _giveKitClip, transform.position, pitchMin: 1f, pitchMax: 1f);
        yield return PlayGiveKitAnimation();

        // The collider stays off for the two seconds the kit pickup is flinging out.
        _collider.enabled = false;
        EndInteraction();
        var itemPickup = Instantiate(GlobalSettings.Gameplay.CollectableItemPickupPrefab, _roarTransform.position, Quaternion.identity);

        itemPickup.SetItem(DataManager.FishingKitItem);
        itemPickup.flingDirection = CollectableItemPickup.FlingDirection.Backwards;
        itemPickup.fling = true;

        // The state is saved here, but HasFishingKit stays false until the pickup is collected. If
        // it never is, Start spawns the pickup again.
        SaveManager.CurrentSlotData.CrawState = CrawState.GaveFishingKit;

        yield return new WaitForSeconds(2f);
        _collider.enabled = true;
    }

    private IEnumerator PlayIdleAnimation()
    {
        var index = 0;

        while (true)
        {
            _crawRenderer.sprite = _idleAnimation[index];
            // The index wraps around: with 5 idle frames it runs 0,1,2,3,4,0… at 0.1 s each, until
            // StopCoroutine ends the loop.
            index = (index + 1) % _idleAnimation.Length;
            yield return new WaitForSeconds(0.1f);
        }

        // ReSharper disable once IteratorNeverReturns
    }

    private IEnumerator PlayEatAnimation()
    {
        // This is counted before SellFish runs, so 15 or more unlocked fish choose the big eat.
        // The big eat has its own sound, a 0.90 s pause instead of 0.73 s, and the full enter
        // animation rather than one without its first frame.
        var bigEat = SaveManager.CurrentSlotData.NumUnlockedFish() >= 15;
        if (_idleCoroutine != null) StopCoroutine(_idleCoroutine);

        for (var i = 0; i < _eatAnimation.Length; i++)
        {
            _crawRenderer.sprite = _eatAnimation[i];
            if (i < 4) yield return new WaitForSeconds(0.05f);
            else yield return new WaitForSeconds(0.085f);

            // Sync peck and eat animations
            if (i != 0) continue;

            // This runs once, right after frame 0's wait. The sound and the peck overlay start
            // together while the loop goes on; the peck coroutine is not awaited.
            ResourceUtil.SetAndSpawnOneShot(_crawAudioEvent, bigEat ? _eatBigClip : _eatSmallClip, transform.position, pitchMin: 1f, pitchMax: 1f);
            StartCoroutine(PlayPeckAnimation());
        }

        _idleCoroutine = StartCoroutine(PlayIdleAnimation());
        yield return new WaitForSeconds(bigEat ? 0.90f : 0.73f);
        yield return PlayEnterAnimation(skipFirstFrame: !bigEat);
    }

    private IEnumerator PlayEnterAnimation(bool skipFirstFrame = false)
    {
        if (_idleCoroutine != null) StopCoroutine(_idleCoroutine);

        // This shows the renderer, which Start hides when the relic was not collected.
        _crawRenderer.enabled = true;

        foreach (var frame in _enterAnimation)
        {
            // Only the first frame is dropped: with 2 enter frames and skipFirstFrame true, only
            // the second frame shows, for 0.1 s.
            if (skipFirstFrame)
            {
                skipFirstFrame = false;
                continue;
            }

            _crawRenderer.sprite = frame;
            yield return new WaitForSeconds(0.1f);
        }

        _idleCoroutine = StartCoroutine(PlayIdleAnimation());
    }

    private IEnumerator PlayGiveKitAnimation()
    {
        if (_idleCoroutine != null) StopCoroutine(_idleCoroutine);

        _crawRenderer.enabled = true;

        foreach (var frame in _giveKitAnimation)
        {
            _crawRenderer.sprite = frame;
            yield return new WaitForSeconds(0.1f);
        }

        _idleCoroutine = StartCoroutine(PlayIdleAnimation());
    }

    private IEnumerator PlayPeckAnimation()
    {
        // The peck overlay has its own renderer, visible only while its 4 frames play at 0.04 s
        // each.
        _peckRenderer.enabled = true;

        foreach (var frame in _peckAnimation)
        {
            _peckRenderer.sprite = frame;
            yield return new WaitForSeconds(0.04f);
        }

        _peckRenderer.enabled = false;
    }
}
