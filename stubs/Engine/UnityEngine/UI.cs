// Stand-in for Unity's UI (UnityEngine.UI) and its event system (UnityEngine.EventSystems): no drawing.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public class BaseEventData { public GameObject selectedObject; }
    public class PointerEventData : BaseEventData
    {
        public GameObject pointerPress;
        public Vector2 position;
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler,
        IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerClick(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    /// <summary>A touch on a UI object, as the host gives it: press, release, click, with selection.</summary>
    public static class PointerInput
    {
        static GameObject selected, pressed;

        static GameObject Handler<T>(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
                foreach (Component c in t.gameObject.GetComponents<Component>())
                    if (c is T && (!(c is Behaviour) || ((Behaviour)c).isActiveAndEnabled)) return t.gameObject;
            return null;
        }
        static void Execute<T>(GameObject go, Action<T> call)
        {
            if (go == null) return;
            foreach (Component c in go.GetComponents<Component>())
                if (c is T && (!(c is Behaviour) || ((Behaviour)c).isActiveAndEnabled)) call((T)(object)c);
        }

        public static void Press(GameObject go)
        {
            var data = new PointerEventData { position = Input.mousePosition };
            GameObject sel = Handler<ISelectHandler>(go);
            if (sel != selected)
            {
                Execute<IDeselectHandler>(selected, h => h.OnDeselect(data));
                selected = sel;
                Execute<ISelectHandler>(selected, h => h.OnSelect(data));
            }
            pressed = Handler<IPointerDownHandler>(go) ?? Handler<IPointerClickHandler>(go);
            Execute<IPointerDownHandler>(pressed, h => h.OnPointerDown(data));
        }

        public static void Release(GameObject go)
        {
            var data = new PointerEventData { position = Input.mousePosition, pointerPress = pressed };
            GameObject wasPressed = pressed;
            pressed = null;
            Execute<IPointerUpHandler>(wasPressed, h => h.OnPointerUp(data));
            GameObject click = Handler<IPointerClickHandler>(go);
            if (click != null && (click == wasPressed || Handler<IPointerClickHandler>(wasPressed) == click))
                Execute<IPointerClickHandler>(click, h => h.OnPointerClick(data));
            Execute<IPointerExitHandler>(wasPressed, h => h.OnPointerExit(data));
        }

        public static void Click(GameObject go) { Press(go); Release(go); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public Material material;
        public bool raycastTarget = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        /// <summary>
        /// Does nothing here; Unity marks the graphic's layout, vertices and material for
        /// rebuilding.
        /// </summary>
        public void SetAllDirty() { }
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite;
        public Type type;
        public float fillAmount = 1f;
    }

    public class RawImage : Graphic { public Texture texture; }

    public struct UICharInfo { public Vector2 cursorPos; public float charWidth; }

    /// <summary>Lays text out with a plain metric: half the font size a Latin glyph, the full size otherwise.</summary>
    public class TextGenerator
    {
        public int lineCount { get; private set; }
        public IList<UICharInfo> characters { get; private set; }

        internal TextGenerator(string text, int fontSize, float width)
        {
            var chars = new List<UICharInfo>();
            float x = 0;
            int line = 0;
            foreach (char ch in text ?? "")
            {
                float w = Text.GlyphWidth(ch, fontSize);
                if (ch == '\n' || (width > 0 && x + w > width && x > 0)) { line++; x = 0; }
                chars.Add(new UICharInfo { cursorPos = new Vector2(x, -line * fontSize * 1.2f), charWidth = w });
                if (ch != '\n') x += w;
            }
            characters = chars;
            lineCount = line + 1;
        }
    }

    public class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;

        internal static float GlyphWidth(char ch, int fontSize) { return ch < 0x2E80 ? fontSize * 0.5f : fontSize; }
        public float preferredWidth
        {
            get { float w = 0; foreach (char ch in text ?? "") w += GlyphWidth(ch, fontSize); return w; }
        }
        public float preferredHeight { get { return cachedTextGenerator.lineCount * fontSize * 1.2f; } }
        public TextGenerator cachedTextGenerator
        {
            // Builds a new generator on each read here, laying the text out again; Unity's keeps
            // one cached generator.
            get { return new TextGenerator(text, fontSize, rectTransform == null ? 0 : rectTransform.rect.width); }
        }
    }

    public struct SpriteState
    {
        public Sprite highlightedSprite, pressedSprite, disabledSprite;
    }

    /// <summary>As Unity's, it takes the press, so a button inside another pressable object gets its own click.</summary>
    public class Selectable : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerDownHandler, IPointerUpHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        public bool interactable = true;
        public Transition transition = Transition.ColorTint;
        public SpriteState spriteState;
        public Graphic targetGraphic;
        public Image image { get { return targetGraphic as Image ?? GetComponent<Image>(); } set { targetGraphic = value; } }
        /// <summary>
        /// Ignores CanvasGroup settings here; Unity's also turns interaction off when an enclosing
        /// CanvasGroup disallows it.
        /// </summary>
        protected bool IsInteractable() { return interactable && isActiveAndEnabled; }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
        /// <summary>
        /// Empty here, so a press changes no color tint or sprite; Unity's also selects the object
        /// and updates its transition state.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public void OnPointerClick(PointerEventData eventData)
        {
            if (IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;
        public bool isOn
        {
            get { return m_IsOn; }
            set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
        }
        public void OnPointerClick(PointerEventData eventData)
        {
            if (IsInteractable()) isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public RectTransform fillRect;
        public float minValue = 0f, maxValue = 1f;
        [SerializeField] float m_Value;
        public float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == m_Value) return;
                m_Value = v;
                // Setting the value here leaves fillRect untouched; Unity's Slider moves its fill
                // to match.
                onValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }
        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public ContentType contentType;
        public int characterLimit;
        public Graphic placeholder;
        public Text textComponent;
        [SerializeField] string m_Text = "";
        public bool isFocused { get; private set; }
        public string text
        {
            get { return m_Text; }
            set
            {
                string v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                // Only IntegerNumber is validated here; Unity also filters the other content types
                // such as DecimalNumber, Alphanumeric, Name, EmailAddress and Pin.
                if (contentType == ContentType.IntegerNumber)
                {
                    // As Unity's integer validation: the digits, and a minus only as the first character.
                    string digits = "";
                    foreach (char c in v)
                        if (char.IsAsciiDigit(c) || (c == '-' && digits.Length == 0)) digits += c;
                    v = digits;
                }
                if (v == m_Text) return;
                m_Text = v;
                if (textComponent != null) textComponent.text = contentType == ContentType.Password ? new string('*', v.Length) : v;
                onValueChanged.Invoke(v);
            }
        }
        public void ActivateInputField() { isFocused = true; }
        public void DeactivateInputField() { isFocused = false; }
        /// <summary>The host types into the field: the text is set and editing ends.</summary>
        public void Type(string value)
        {
            isFocused = true;
            text = value;
            isFocused = false;
            onEndEdit.Invoke(text);
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        public RectTransform content;
        public bool horizontal = true, vertical = true;
        [SerializeField] Vector2 m_Normalized = new Vector2(0, 1);
        public float verticalNormalizedPosition
        {
            get { return m_Normalized.y; }
            // These setters only store the value and invoke onValueChanged, even when it is
            // unchanged, and never move content, unlike Unity's, which scroll the content to the
            // new position.
            set { m_Normalized.y = value; onValueChanged.Invoke(m_Normalized); }
        }
        public float horizontalNormalizedPosition
        {
            get { return m_Normalized.x; }
            set { m_Normalized.x = value; onValueChanged.Invoke(m_Normalized); }
        }
    }

    public class LayoutElement : MonoBehaviour
    {
        public float preferredWidth = -1, preferredHeight = -1;
    }

    public class CanvasScaler : MonoBehaviour
    {
        public Vector2 referenceResolution = new Vector2(800, 600);
    }

    /// <summary>
    /// Empty here and nothing raycasts; PointerInput is told the object directly, where Unity's
    /// raycaster finds the UI graphics under the pointer.
    /// </summary>
    public class GraphicRaycaster : MonoBehaviour { }
}
