/*
 * Stand-in for the game's items, item pickups, item messages, global settings and audio events:
 * the members that the mod calls. Sounds played and messages shown are written to the log.
 */
using System;
using TeamCherry.Localization;
using TMProOld;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public abstract class SavedItem : ScriptableObject
{
    public virtual void Get(bool showPopup = true) { }
    public virtual bool CanGetMore() => true;
}

public interface ICollectableUIMsgItem
{
    float GetUIMsgIconScale();
}

public interface IUIMsgPopupItem
{
    Sprite GetUIMsgSprite();
    string GetUIMsgName();
    UnityEngine.Object GetRepresentingObject();
}

public class CollectableItem : SavedItem
{
    public class UseResponse { }

    public Sprite icon;
    public LocalisedString displayName, description;
    public UseResponse[] useResponses;
    public int Count { get; private set; }

    public override void Get(bool showPopup = true)
    {
        Count++;
        if (showPopup) CollectableUIMsg.Spawn(this).nameText.text = displayName;
    }
}

public class CollectableItemBasic : CollectableItem { }

/// <summary>The message at the screen's side for an item: its name text under a text container.</summary>
public class CollectableUIMsg : MonoBehaviour
{
    public TextMeshPro nameText;

    public static CollectableUIMsg Spawn(SavedItem item)
    {
        var msg = new GameObject("Collectable UI Msg").AddComponent<CollectableUIMsg>();
        var container = new GameObject("Text Container");
        container.transform.SetParent(msg.transform);
        container.AddComponent<LayoutElement>();
        msg.nameText = container.AddComponent<TextMeshPro>();
        return msg;
    }

    /// <summary>Shows the message once its text is set.</summary>
    private void Start() => Debug.Log($"Item message: {nameText.text}");
}

public class CollectableItemPickup : MonoBehaviour
{
    public enum FlingDirection { Any, Forwards, Backwards }

    public SavedItem item;
    public FlingDirection flingDirection;
    public bool fling;
    public UnityEvent OnPickupEnd = new();

    public void SetItem(SavedItem newItem) => item = newItem;

    private void Start() => Debug.Log($"Pickup spawned: {(item as CollectableItem)?.displayName.ToString() ?? item?.name}");

    /// <summary>The hero collects the pickup: the item is got and the pickup goes.</summary>
    public void Collect()
    {
        Debug.Log($"Pickup collected: {(item as CollectableItem)?.displayName.ToString() ?? item?.name}");
        item?.Get();
        OnPickupEnd.Invoke();
        Destroy(gameObject);
    }
}

public enum ToolItemType { Red, Blue, Yellow, Skill }

public static class GlobalSettings
{
    public static class Gameplay
    {
        public static CollectableItemPickup CollectableItemPickupPrefab;
    }

    public static class UI
    {
        public static Color MaxItemsTextColor = new(1f, 0.8f, 0.3f, 1f);

        public static Color GetToolTypeColor(ToolItemType type) => type switch
        {
            ToolItemType.Red => new Color(0.9f, 0.3f, 0.3f, 1f),
            ToolItemType.Blue => new Color(0.4f, 0.6f, 1f, 1f),
            ToolItemType.Yellow => new Color(1f, 0.85f, 0.3f, 1f),
            _ => new Color(0.8f, 0.8f, 0.8f, 1f),
        };
    }

    public static class Audio
    {
        public static AudioSource DefaultUIAudioSourcePrefab;
    }
}

[Serializable]
public struct AudioEvent
{
    public AudioClip Clip;
    public float PitchMin, PitchMax, Volume;

    public static AudioEvent Default => new() { PitchMin = 1f, PitchMax = 1f, Volume = 1f };

    /// <summary>
    /// No sound is played here: the position and onRecycle, and the prefab in the overload below,
    /// are ignored. Only the clip name, pitch range and volume are logged, whereas the game's event
    /// spawns a source and plays the clip.
    /// </summary>
    public void SpawnAndPlayOneShot(Vector3 position, Action onRecycle = null) =>
        Debug.Log($"Sound: {Clip?.name} (pitch {PitchMin:0.##}-{PitchMax:0.##}, volume {Volume:0.##})");

    public void SpawnAndPlayOneShot(AudioSource prefab, Vector3 position) => SpawnAndPlayOneShot(position);
}

public static class AudioClipExtensions
{
    public static void PlayOnSource(this AudioClip clip, AudioSource source) => source.PlayOneShot(clip);
}

public class RandomAudioClipTable : ScriptableObject
{
    public class ProbabilityAudioClip
    {
        public AudioClip Clip;
        public float Probability;
    }

    public ProbabilityAudioClip[] clips = Array.Empty<ProbabilityAudioClip>();

    /// <summary>Plays one clip, picked by the clips' probabilities.</summary>
    public void PlayOneShot(AudioSource source)
    {
        float total = 0f;
        foreach (var c in clips) total += c.Probability;
        float roll = UnityEngine.Random.Range(0f, total);
        foreach (var c in clips)
        {
            if ((roll -= c.Probability) > 0f) continue;
            source.PlayOneShot(c.Clip);
            return;
        }
    }
}
