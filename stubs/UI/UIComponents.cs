// Stand-in for Unity UI (package com.unity.ugui, namespace UnityEngine.UI): Graphic, Image, Text, Button, Slider. No drawing.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>Base of the drawn UI components: only the tint colour.</summary>
    public class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }

        /// <summary>Nothing is drawn here, so the size is left as it is.</summary>
        public void SetNativeSize()
        {
        }
    }

    public class Text : Graphic
    {
        private string m_Text = string.Empty;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        /// <summary>A copy made by Object.Instantiate gets a new empty event (runtime listeners are not copied, as in Unity).</summary>
        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }
    }

    /// <summary>Value kept within [0, maxValue] (0..1 by default), as in Unity.</summary>
    public class Slider : MonoBehaviour
    {
        private float m_MaxValue = 1f;
        private float m_Value;

        public float maxValue
        {
            get { return m_MaxValue; }
            set { m_MaxValue = value; this.value = m_Value; }
        }

        public virtual float value
        {
            get { return m_Value; }
            set { m_Value = Math.Clamp(value, Math.Min(0f, m_MaxValue), Math.Max(0f, m_MaxValue)); }
        }
    }
}
