/*
 * Stand-in for the game's TeamCherry.* helper libraries (SharedUtils, Localization,
 * NestedFadeGroup): ranges, transform helpers, localised strings and sprite fading, with only the
 * members that the mod calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TeamCherry.SharedUtils
{
    [Serializable]
    public struct MinMaxInt
    {
        public int Start, End;
        public MinMaxInt(int start, int end) { Start = start; End = end; }
        public int GetRandomValue() => UnityEngine.Random.Range(Start, End + 1);
    }

    [Serializable]
    public struct MinMaxFloat
    {
        public float Start, End;
        public MinMaxFloat(float start, float end) { Start = start; End = end; }
        public float GetRandomValue() => UnityEngine.Random.Range(Start, End);
    }
}

/// <summary>The game's transform helpers (global namespace).</summary>
public static class TransformExtensions
{
    public static void SetLocalPositionX(this Transform t, float x) => t.localPosition = new Vector3(x, t.localPosition.y, t.localPosition.z);
    public static void SetLocalPositionZ(this Transform t, float z) => t.localPosition = new Vector3(t.localPosition.x, t.localPosition.y, z);
    public static void SetLocalPosition2D(this Transform t, float x, float y) => t.localPosition = new Vector3(x, y, t.localPosition.z);
    public static void SetPosition2D(this Transform t, float x, float y) => t.position = new Vector3(x, y, t.position.z);
    public static void SetPositionZ(this Transform t, float z) => t.position = new Vector3(t.position.x, t.position.y, z);
    public static void SetScaleX(this Transform t, float x) => t.localScale = new Vector3(x, t.localScale.y, t.localScale.z);
    public static void SetScale2D(this Transform t, Vector2 s) => t.localScale = new Vector3(s.x, s.y, t.localScale.z);

    /// <summary>Scales the transform to the given size over the given seconds, run by the owner.</summary>
    public static Coroutine ScaleTo(this Transform t, MonoBehaviour owner, Vector2 scale, float duration)
    {
        if (duration <= 0f || !owner.isActiveAndEnabled)
        {
            t.SetScale2D(scale);
            return null;
        }
        return owner.StartCoroutine(Scale(t, t.localScale, scale, duration));
    }

    private static IEnumerator Scale(Transform t, Vector3 from, Vector2 to, float duration)
    {
        for (float elapsed = 0f; elapsed < duration; elapsed += Time.deltaTime)
        {
            float k = elapsed / duration;
            t.SetScale2D(new Vector2(from.x + (to.x - from.x) * k, from.y + (to.y - from.y) * k));
            yield return null;
        }
        t.SetScale2D(to);
    }
}

namespace TeamCherry.Localization
{
    public enum LanguageCode { EN, DE, ES, FR, IT, JA, KO, PT, RU, ZH }

    [Serializable]
    public struct LocalisedString
    {
        public string Sheet, Key;
        public LocalisedString(string sheet, string key) { Sheet = sheet; Key = key; }
        public override string ToString() => string.IsNullOrEmpty(Key) ? string.Empty : Language.Get(Key, Sheet);
        public static implicit operator string(LocalisedString s) => s.ToString();
    }

    /// <summary>The game's texts: sheet → key → text in the language in use.</summary>
    public static class Language
    {
        private static LanguageCode _current = LanguageCode.EN;
        public static readonly Dictionary<string, Dictionary<string, string>> Sheets = new();

        public static LanguageCode CurrentLanguage() => _current;
        public static void SwitchLanguage(LanguageCode code) => _current = code;

        public static string Get(string key, string sheet) =>
            Sheets.TryGetValue(sheet, out var texts) && texts.TryGetValue(key, out var text) ? text : $"!!{sheet}/{key}!!";
    }
}

namespace TeamCherry.NestedFadeGroup
{
    public class NestedFadeGroupSpriteRenderer : MonoBehaviour
    {
        public float AlphaSelf { get; set; } = 1f;

        /// <summary>Fades the alpha to the target over the given seconds, then calls back.</summary>
        public void FadeTo(float alpha, float duration, Action callback = null, bool isRealtime = false)
        {
            if (duration <= 0f || !isActiveAndEnabled)
            {
                AlphaSelf = alpha;
                callback?.Invoke();
                return;
            }
            StartCoroutine(Fade(alpha, duration, callback));
        }

        private IEnumerator Fade(float alpha, float duration, Action callback)
        {
            float from = AlphaSelf;
            for (float elapsed = 0f; elapsed < duration; elapsed += Time.deltaTime)
            {
                AlphaSelf = from + (alpha - from) * elapsed / duration;
                yield return null;
            }
            AlphaSelf = alpha;
            callback?.Invoke();
        }
    }
}
