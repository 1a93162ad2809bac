// Stand-in for part of the Unity engine: RectTransform, the UI controls, UnityEvent and the pointer handlers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        [SerializeField] private Vector2 m_AnchoredPosition;
        [SerializeField] private Vector2 m_SizeDelta;
        [SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }

        /// <summary>The lower left corner relative to the anchors; the pivot is at the centre.</summary>
        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - m_SizeDelta * 0.5f;
            set
            {
                Vector2 change = value - offsetMin;
                m_SizeDelta = m_SizeDelta - change;
                m_AnchoredPosition = m_AnchoredPosition + change * 0.5f;
            }
        }

        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + m_SizeDelta * 0.5f;
            set
            {
                Vector2 change = value - offsetMax;
                m_SizeDelta = m_SizeDelta + change;
                m_AnchoredPosition = m_AnchoredPosition + change * 0.5f;
            }
        }

        public Rect rect
        {
            get
            {
                Rect outer = parent is RectTransform p ? p.rect : new Rect(0, 0);
                return new Rect(outer.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x,
                    outer.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y);
            }
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);

        public void Invoke()
        {
            foreach (UnityAction call in calls.ToList()) call();
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => calls.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in calls.ToList()) call(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Empty here, unlike Unity's PointerEventData, which carries the pointer's position, button
    /// and the objects under it.
    /// </summary>
    public class PointerEventData { }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        [SerializeField] private string m_Text = "";

        public string text { get => m_Text; set => m_Text = value; }
    }

    public class InputField : Behaviour
    {
        [SerializeField] private string m_Text = "";

        /// <summary>
        /// Setting text here raises no event, unlike Unity's InputField, whose text setter raises
        /// onValueChanged.
        /// </summary>
        public string text { get => m_Text; set => m_Text = value; }
    }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class Dropdown : Behaviour
    {
        [Serializable]
        public class OptionData
        {
            public string text;
        }

        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private Text m_CaptionText;

        public DropdownEvent onValueChanged { get; } = new DropdownEvent();

        public List<OptionData> options => m_Options;

        public Text captionText { get => m_CaptionText; set => m_CaptionText = value; }

        /// <summary>Clamped to the options; a change raises onValueChanged.</summary>
        public int value
        {
            get => m_Value;
            set
            {
                int clamped = Math.Max(0, Math.Min(value, m_Options.Count - 1));
                if (clamped == m_Value) return;
                m_Value = clamped;
                RefreshShownValue();
                onValueChanged.Invoke(clamped);
            }
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public void AddOptions(List<string> labels)
        {
            m_Options.AddRange(labels.Select(label => new OptionData { text = label }));
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            // Unity clamps the index into the options and writes an empty caption for null option
            // text. This stub indexes m_Value directly, so a value left past the end after options
            // shrink throws, and a null option text is copied as null.
            if (m_CaptionText != null) m_CaptionText.text = m_Options.Count > 0 ? m_Options[m_Value].text : "";
        }
    }
}
