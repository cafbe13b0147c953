// Stand-in for Unity: UnityEngine.UI interactive components. Plain state; a value set in code raises
// onValueChanged as Unity's UI does. A click is whoever calls onClick.Invoke().
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public virtual void Select() { if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject); }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        float m_MaxValue = 1f, m_Value;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
        public virtual float value { get { return m_Value; } set { Set(value); } }

        void Set(float input)
        {
            // The lower bound is always 0 in this stub, while Unity's Slider clamps to its
            // minValue.
            float v = Mathf.Clamp(input, 0f, m_MaxValue);
            if (v == m_Value) return;
            m_Value = v;
            onValueChanged.Invoke(v);
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text { get; set; }
            public Sprite image { get; set; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        List<OptionData> m_Options = new List<OptionData>();
        int m_Value;

        public Text captionText { get; set; }
        public Image captionImage { get; set; }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public List<OptionData> options { get { return m_Options; } set { m_Options = value; RefreshShownValue(); } }

        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || m_Options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(m_Value);
            }
        }

        public void RefreshShownValue()
        {
            OptionData data = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)] : null;
            if (captionText != null) captionText.text = data != null && data.text != null ? data.text : "";
            if (captionImage != null)
            {
                captionImage.sprite = data != null ? data.image : null;
                captionImage.enabled = captionImage.sprite != null;
            }
        }
    }

    public class InputField : Selectable
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        string m_Text = string.Empty;
        int m_Anchor, m_Focus;

        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public string text
        {
            get { return m_Text; }
            set
            {
                // This stub only strips null characters, while Unity also applies characterLimit
                // and validation and strips newlines and tabs from single-line fields.
                value = (value ?? "").Replace("\0", string.Empty);
                if (m_Text == value) return;
                m_Text = value;
                m_Anchor = Math.Min(m_Anchor, m_Text.Length);
                m_Focus = Math.Min(m_Focus, m_Text.Length);
                if (textComponent != null) textComponent.text = m_Text;
                if (placeholder != null) placeholder.enabled = m_Text.Length == 0;
                onValueChanged.Invoke(m_Text);
            }
        }

        public int caretPosition { get { return m_Focus; } set { selectionAnchorPosition = value; m_Focus = m_Anchor; } }
        public int selectionAnchorPosition { get { return m_Anchor; } set { m_Anchor = Mathf.Clamp(value, 0, m_Text.Length); } }

        // There is no keyboard: typing is the host's or a test's setting of text and its call of onEndEdit.
        public void ActivateInputField() { }
    }

    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        Vector2 m_PointerStart, m_ContentStart;
        bool m_Dragging;

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        RectTransform viewRect => viewport != null ? viewport : (RectTransform)transform;

        // Where the view stands over the content, 0 to 1 per axis, from their world corners.
        public Vector2 normalizedPosition
        {
            get
            {
                Vector3[] v = new Vector3[4], c = new Vector3[4];
                viewRect.GetWorldCorners(v);
                content.GetWorldCorners(c);
                return new Vector2(Normalized(v[0].x, v[2].x, c[0].x, c[2].x), Normalized(v[0].y, v[2].y, c[0].y, c[2].y));
            }
        }

        static float Normalized(float viewMin, float viewMax, float contentMin, float contentMax)
        {
            float free = (contentMax - contentMin) - (viewMax - viewMin);
            if (free <= 0) return viewMin > contentMin ? 1 : 0;
            return (viewMin - contentMin) / free;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (content == null) return;
            m_PointerStart = eventData.position;
            m_ContentStart = content.anchoredPosition;
            m_Dragging = true;
        }

        // The content follows the pointer (no elasticity or inertia), in the view's local units.
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || content == null) return;
            Vector3 s = viewRect.lossyScale;
            Vector2 p = content.anchoredPosition;
            if (horizontal) p.x = m_ContentStart.x + (eventData.position.x - m_PointerStart.x) / s.x;
            if (vertical) p.y = m_ContentStart.y + (eventData.position.y - m_PointerStart.y) / s.y;
            if (p == content.anchoredPosition) return;
            content.anchoredPosition = p;
            onValueChanged.Invoke(normalizedPosition);
        }

        public virtual void OnEndDrag(PointerEventData eventData) { m_Dragging = false; }
    }

    public class ToggleGroup : UIBehaviour { }
}
