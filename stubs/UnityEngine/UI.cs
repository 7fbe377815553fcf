// Stands in for Unity's UI: UnityEvent/UnityAction (UnityEngine.Events), the pointer and drag
// handler interfaces with PointerEventData (UnityEngine.EventSystems), and the UI components
// (UnityEngine.UI): Graphic, Text, Image, RawImage, Selectable, Button, InputField, Dropdown,
// ScrollRect, GridLayoutGroup, plus CanvasGroup and RectOffset. Nothing is drawn: the console's
// `screen` lists what they show and `tap`/`type`/`choose` act on them.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> m_calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { m_calls.Add(call); }
        public void Invoke() { foreach (UnityAction a in m_calls.ToArray()) { a(); } }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> m_calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { m_calls.Add(call); }
        public void Invoke(T0 arg) { foreach (UnityAction<T0> a in m_calls.ToArray()) { a(arg); } }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }
    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
    }
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void Start() { }
    }
}

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    [Serializable]
    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        internal Texture m_texture;
        public virtual Color color { get; set; } = Color.white;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        private string m_text = "";
        public virtual string text { get { return m_text; } set { Engine.MainThreadOnly("Text.text"); m_text = value ?? ""; } }
        public int fontSize { get; set; } = 14;
    }

    public class Image : MaskableGraphic { }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get { return m_texture; } set { m_texture = value; } }
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f),
                    selectedColor = new Color(0.96f, 0.96f, 0.96f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1, fadeDuration = 0.1f
                };
            }
        }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public bool IsInteractable()
        {
            if (!interactable) { return false; }
            // Every CanvasGroup on this object and on all its parents is checked. Unity stops the
            // walk at a group with ignoreParentGroups set, a property this stub's CanvasGroup
            // lacks.
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.gameObject.m_components.Find(c => c is CanvasGroup && !c.m_destroyed) as CanvasGroup;
                if (g != null && !g.interactable) { return false; }
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable()) { onClick.Invoke(); }
        }
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }
        private string m_text = "";
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public Graphic placeholder { get; set; }
        public int characterLimit { get; set; }
        public bool readOnly { get; set; }
        public string text
        {
            get { return m_text; }
            set
            {
                string v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit) { v = v.Substring(0, characterLimit); }
                if (v == m_text) { return; }
                m_text = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text { get; set; }
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }
        public class DropdownEvent : UnityEvent<int> { }
        private int m_value;
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public Text captionText { get; set; }
        public int value
        {
            get { return m_value; }
            set
            {
                // The new value is stored and reported unclamped in this stub, while Unity first
                // clamps it to the option range. Setting 5 with three options gives 2 in Unity but
                // stays 5 here, and the caption is left unchanged.
                if (value == m_value) { return; }
                m_value = value;
                if (captionText != null && value >= 0 && value < options.Count) { captionText.text = options[value].text; }
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        public Vector2 normalizedPosition { get; set; } = new Vector2(0, 1);

        // Made when added, so a page's Awake already finds them (a prefab holds them).
        internal override void OnAdded()
        {
            if (viewport == null) { viewport = Filler.NewObject("viewport", gameObject.transform).transform as RectTransform; }
            if (content == null) { content = Filler.NewObject("content", viewport).transform as RectTransform; }
        }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData)
        {
            // Dragging only shifts content vertically by the pointer delta, with no bounds,
            // inertia or elastic pull. normalizedPosition does not follow the move, so
            // onValueChanged keeps sending its last set value, (0, 1) by default; Unity recomputes
            // that value from the content's position.
            if (content != null) { content.anchoredPosition += new Vector2(0, eventData.delta.y); onValueChanged.Invoke(normalizedPosition); }
        }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        public void StopMovement() { }
    }

    public class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }
        /// <summary>
        /// This defaults to 3 in this stub, while Unity's GridLayoutGroup defaults to 2.
        /// </summary>
        public int constraintCount { get; set; } = 3;
    }
}
