// Stand-in for Unity's uGUI components (UnityEngine.UI; engine not available here): state only, nothing is drawn or laid out.
// State sits in serialized fields so that Instantiate carries a prefab's sprite, text and colour over to the copy.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        // Without a material of its own a graphic uses the default one, which all graphics share (as in Unity).
        private static Material defaultGraphicMaterial;

        [SerializeField] private Color tint = Color.white;
        [SerializeField] private Material ownMaterial;

        public Color color
        {
            get => tint;
            set => tint = value;
        }

        public Material material
        {
            get => ownMaterial ?? (defaultGraphicMaterial ??= new Material());
            set => ownMaterial = value;
        }
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite picture;
        [SerializeField] private float fill = 1f;

        public Sprite sprite
        {
            get => picture;
            set => picture = value;
        }

        // The shown share of the image, kept within 0..1.
        public float fillAmount
        {
            get => fill;
            set => fill = Math.Clamp(value, 0f, 1f);
        }

        // Sizes the RectTransform to the sprite's size in pixels.
        public void SetNativeSize()
        {
            if (picture == null) return;
            ((RectTransform)transform).sizeDelta = new Vector2(picture.rect.width, picture.rect.height);
        }
    }

    public enum VerticalWrapMode
    {
        Truncate,
        Overflow
    }

    public class Text : Graphic
    {
        [SerializeField] private string content = "";
        [SerializeField] private Font typeface;
        [SerializeField] private int size = 14;
        [SerializeField] private VerticalWrapMode overflow = VerticalWrapMode.Truncate;

        // Never null: null is stored as "", as in Unity.
        public string text
        {
            get => content;
            set => content = value ?? "";
        }

        public Font font
        {
            get => typeface;
            set => typeface = value;
        }

        public int fontSize
        {
            get => size;
            set => size = value;
        }

        public VerticalWrapMode verticalOverflow
        {
            get => overflow;
            set => overflow = value;
        }
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        // The host clicks a button with onClick.Invoke().
        [SerializeField] private ButtonClickedEvent clicked = new ButtonClickedEvent();

        public ButtonClickedEvent onClick => clicked;
    }

    public class Slider : MonoBehaviour
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float current;
        [SerializeField] private SliderEvent changed = new SliderEvent();

        public SliderEvent onValueChanged => changed;

        // Setting a different value tells the listeners, as in Unity.
        public float value
        {
            get => current;
            set
            {
                if (current == value) return;
                current = value;
                changed.Invoke(value);
            }
        }
    }

    public class InputField : MonoBehaviour
    {
        [SerializeField] private string content = "";

        public string text
        {
            get => content;
            set => content = value ?? "";
        }

        // Gives the field the keyboard on a phone; the host's "type" command writes the text.
        public void ActivateInputField() { }
    }

    public class GridLayoutGroup : MonoBehaviour
    {
        [SerializeField] private Vector2 cell = new Vector2(100f, 100f);

        public Vector2 cellSize
        {
            get => cell;
            set => cell = value;
        }
    }

    public class VerticalLayoutGroup : MonoBehaviour
    {
    }

    public static class LayoutRebuilder
    {
        // No layout engine exists here: positions are what the scripts and the host set, so there is nothing to rebuild.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
