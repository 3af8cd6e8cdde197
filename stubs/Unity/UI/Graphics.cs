// Stand-in for the Unity engine: UI graphics (Graphic, Text, Image, RawImage) holding their values; they draw nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;

        public bool raycastTarget { get; set; } = true;

        public Material material { get; set; }
    }

    public class Text : Graphic
    {
        private string _text = string.Empty;

        public string text
        {
            get { return _text; }
            set { _text = value ?? string.Empty; }
        }

        public int fontSize { get; set; }
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Filled }

        private float _fillAmount = 1;

        public Sprite sprite { get; set; }

        public Type type { get; set; }

        // How much of the image shows, from 0 to 1.
        public float fillAmount
        {
            get { return _fillAmount; }
            set { _fillAmount = Mathf.Clamp01(value); }
        }
    }

    public class RawImage : Graphic
    {
    }
}
