/*
 * Stand-in for the game's old TextMesh Pro (TMProOld): a text component that keeps its text,
 * colour, size and style. Nothing is drawn.
 */
using UnityEngine;

namespace TMProOld
{
    public enum FontStyles { Normal = 0, Bold = 1 }

    public class TextMeshPro : MonoBehaviour
    {
        public string text = string.Empty;
        public Color color = Color.white;
        public float fontSize = 6f;
        public FontStyles fontStyle;
    }

    public class TextContainer : MonoBehaviour
    {
        public Vector2 pivot = new(0.5f, 0.5f);
    }
}
