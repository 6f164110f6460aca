/*
 * Drives one slot of the catch grid, showing either a caught fish with its weight and lock marker
 * or an empty icon. SetupCollectable binds the slot to a FishingLogCollectable and applies its
 * lock state at once. ToggleLock flips the lock on both the slot and that collectable, then
 * animates the marker's fade and scale. Locking also sets a jitter flag that Update reads each
 * frame to shake the icon and the marker. StopJitter then clears the flag and puts both back at
 * the positions cached in Awake.
 */
using System.Collections;
using TeamCherry.Localization;
using TeamCherry.NestedFadeGroup;
using TMProOld;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace PharloomFishing;

public class FishingLogCollectableItem : FishingLogItemBase
{
    public float weight;
    public TextMeshPro weightText;

    public bool locked;
    public GameObject lockIndicator;

    private FishingLogCollectable _collectable;

    private readonly LocalisedString _weightFormat = new("UI", "FISH_WEIGHT");
    
    private NestedFadeGroupSpriteRenderer _fadeGroup;
    
    private readonly Vector2 _fadeOutScale = new(0.2f, 0.2f);
    private readonly Vector2 _fadeInScale = new(0.58f, 0.58f);
    private readonly Vector2 _fullScale = new(0.65f, 0.65f);

    private Vector2 _fishIconInitialPosition;
    private Vector2 _lockIndicatorInitialPosition;
    
    private bool _doJitter;

    private const float JitterStrength = 0.05f;
    private const float JitterDuration = 0.075f;
    private const float LockFadeTime = 0.02f;
    private const float UnlockFadeTime = 0.1f;
    
    public override string DisplayName => fish?.Name ?? string.Empty;

    public override string Description
    {
        get
        {
            if (fish == null)
                return string.Empty;

            // Weights of 1 or more use the UI's max-items colour, the same tint SetupCollectable
            // gives the grid label.
            var color = weight >= 1 ? ColorUtility.ToHtmlStringRGB(GlobalSettings.UI.MaxItemsTextColor) : ColorUtility.ToHtmlStringRGB(Color.white);
            return fish.Description + string.Format(_weightFormat, fish.GetWeightText(weight), color, "110%");
        }
    }

    /// <summary>
    /// Always reports as seen and ignores writes, so catch slots never count as new.
    /// </summary>
    public override bool IsSeen { get => true; set { } }

    public override bool ShouldDisplayFish()
    {
        return fish != null;
    }

    public override void Awake()
    {
        _fadeGroup = lockIndicator.GetComponent<NestedFadeGroupSpriteRenderer>();
        // These are cached before any jitter runs, so StopJitter can return both objects to their
        // exact rest positions.
        _fishIconInitialPosition = fishIcon.transform.localPosition;
        _lockIndicatorInitialPosition = lockIndicator.transform.localPosition;
        base.Awake();
    }
    
    public void SetupCollectable(FishingLogCollectable collectable)
    {
        emptyIcon.SetActive(collectable == null);
        fishIcon.gameObject.SetActive(collectable != null);

        _collectable = collectable;

        // An empty slot clears the fish and the lock state, so ToggleLock and ShouldDisplayFish
        // treat it as holding nothing.
        if (collectable == null)
        {
            fish = null;
            weightText.text = string.Empty;
            
            locked = false;
            lockIndicator.SetActive(false);
            
            base.UpdateDisplay();
            return;
        }

        fish = collectable.Fish;
        weight = collectable.Weight;
        weightText.text = fish.GetWeightText(weight);
        weightText.color = weight >= 1 ? GlobalSettings.UI.MaxItemsTextColor : Color.white;
        
        locked = collectable.Locked;
        lockIndicator.SetActive(true);
        // A zero duration applies the stored lock state instantly instead of animating it each
        // time the grid is rebuilt.
        _fadeGroup.FadeTo(locked ? 1 : 0, 0f, null, true);
        lockIndicator.transform.ScaleTo(this, locked ? _fullScale : _fadeOutScale, 0f);
        
        fishIcon.sprite = fish?.FishSprite;
        base.UpdateDisplay();
    }

    public bool ToggleLock()
    {
        if (fish == null)
            return false;

        locked = !locked;
        // Writing through to the collectable is what carries the lock into the Inventory that
        // WriteSaveSlotData saves.
        if (_collectable != null) _collectable.Locked = locked;

        var fade = locked ? LockFadeTime : UnlockFadeTime;
        
        if (locked)
        {
            // Locking snaps the marker to 0.58 and grows it to 0.65 over 0.02 s. Unlocking fades
            // it and shrinks it to 0.2 over 0.1 s.
            lockIndicator.transform.localScale = _fadeInScale;
            _doJitter = true;
            StartCoroutine(StopJitter());
        }
        
        _fadeGroup.FadeTo(locked ? 1 : 0, fade, null, true);
        lockIndicator.transform.ScaleTo(this, locked ? _fullScale : _fadeOutScale, fade);
        return true;
    }

    private void Update()
    {
        if (!_doJitter)
            return;

        // Icon offsets fall within 0.05 units of rest and marker offsets within 0.025, with new
        // ones drawn every frame.
        var pos = Random.insideUnitCircle * JitterStrength;
        var posLock = Random.insideUnitCircle * JitterStrength / 2;
        fishIcon.transform.localPosition = _fishIconInitialPosition + new Vector2(pos.x, pos.y);
        lockIndicator.transform.localPosition = _lockIndicatorInitialPosition + new Vector2(posLock.x, posLock.y);
    }

    private IEnumerator StopJitter()
    {
        // The wait uses real time, so the 0.075 s shake still ends when Time.timeScale is zero.
        yield return new WaitForSecondsRealtime(JitterDuration);
        _doJitter = false;
        fishIcon.transform.localPosition = _fishIconInitialPosition;
        lockIndicator.transform.localPosition = _lockIndicatorInitialPosition;
    }
}
