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

        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private Material m_Material;

        public Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public Material material
        {
            get => m_Material ?? (defaultGraphicMaterial ??= new Material());
            set => m_Material = value;
        }
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        // The shown share of the image, kept within 0..1.
        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Math.Clamp(value, 0f, 1f);
        }

        // Sizes the RectTransform to the sprite's size in pixels.
        public void SetNativeSize()
        {
            if (m_Sprite == null) return;
            ((RectTransform)transform).sizeDelta = new Vector2(m_Sprite.rect.width, m_Sprite.rect.height);
        }
    }

    public enum VerticalWrapMode
    {
        Truncate,
        Overflow
    }

    public class Text : Graphic
    {
        [SerializeField] private string m_Text = "";
        [SerializeField] private Font m_Font;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;

        // Never null: null is stored as "", as in Unity.
        public string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }

        public Font font
        {
            get => m_Font;
            set => m_Font = value;
        }

        public int fontSize
        {
            get => m_FontSize;
            set => m_FontSize = value;
        }

        public VerticalWrapMode verticalOverflow
        {
            get => m_VerticalOverflow;
            set => m_VerticalOverflow = value;
        }
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        // The host clicks a button with onClick.Invoke().
        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick => m_OnClick;
    }

    public class Slider : MonoBehaviour
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged => m_OnValueChanged;

        // Setting a different value tells the listeners, as in Unity.
        public float value
        {
            get => m_Value;
            set
            {
                if (m_Value == value) return;
                m_Value = value;
                m_OnValueChanged.Invoke(value);
            }
        }
    }

    public class InputField : MonoBehaviour
    {
        [SerializeField] private string m_Text = "";

        public string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }

        // Gives the field the keyboard on a phone; the host's "type" command writes the text.
        public void ActivateInputField() { }
    }

    public class GridLayoutGroup : MonoBehaviour
    {
        [SerializeField] private Vector2 m_CellSize = new Vector2(100f, 100f);

        public Vector2 cellSize
        {
            get => m_CellSize;
            set => m_CellSize = value;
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
