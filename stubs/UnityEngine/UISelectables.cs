// Stand-in for UnityEngine.UI (Unity): the selectable controls. Button, InputField and Toggle do their
// jobs for real (click events, text with its limit and label, on/off state); ScrollRect moves its content
// by the drag. No drawing, no colour transitions, no keyboard. Not Unity's code; written for this
// project's callers.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
                    pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
                    fadeDuration = 0.1f,
                };
            }
        }
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint }

        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Transition transition { get; set; } = Transition.ColorTint;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        public enum ContentType { Password = 7 }

        public class OnChangeEvent : UnityEvent<string> { }

        string current = "";
        ContentType kind;
        Text label;
        Graphic hint;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public int characterLimit { get; set; }

        public string text
        {
            get { return current; }
            set
            {
                string v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                if (v == current) return;
                current = v;
                UpdateLabel();
                onValueChanged.Invoke(v);
            }
        }

        public ContentType contentType { get { return kind; } set { kind = value; UpdateLabel(); } }
        public Text textComponent { get { return label; } set { label = value; UpdateLabel(); } }
        public Graphic placeholder { get { return hint; } set { hint = value; UpdateLabel(); } }

        void OnEnable() { UpdateLabel(); }

        // The label shows the text (masked for passwords); the placeholder only while the field is empty.
        void UpdateLabel()
        {
            if (label != null) label.text = kind == ContentType.Password ? new string('*', current.Length) : current;
            if (hint != null) hint.enabled = current.Length == 0;
        }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        bool on;
        Graphic check;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public Graphic graphic { get { return check; } set { check = value; Show(); } }

        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                Show();
                onValueChanged.Invoke(on);
            }
        }

        // Without drawing, "shown" is the graphic being enabled.
        void Show()
        {
            if (check != null) check.enabled = on;
        }
    }

    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType { Elastic = 1, Clamped }

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float scrollSensitivity { get; set; } = 1f;

        public virtual void OnBeginDrag(PointerEventData eventData) { }

        // There is no layout pass, so the content's extent is unknown: the drag moves it along the
        // enabled axes without clamping.
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsActive() || content == null) return;
            Vector2 d = eventData.delta;
            if (!horizontal) d.x = 0f;
            if (!vertical) d.y = 0f;
            content.anchoredPosition += d;
        }

        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}
