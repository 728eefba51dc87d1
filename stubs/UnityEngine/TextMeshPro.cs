// Stand-in for TextMeshPro (TMPro): text, input field and dropdown components, written from the calls
// in src/.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
    /// <summary>
    /// A text component; only its string is kept.
    /// </summary>
    public class TMP_Text : MonoBehaviour
    {
        [SerializeField] private string m_Text = "";

        public string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }
    }

    /// <summary>
    /// The text component of UI canvases.
    /// </summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>
    /// A single-line text input. Select and ActivateInputField give it focus.
    /// </summary>
    public class TMP_InputField : MonoBehaviour
    {
        [SerializeField] private string m_Text = "";

        public string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }

        public bool isFocused { get; private set; }

        public int caretPosition { get; set; }

        public void Select()
        {
            isFocused = true;
        }

        public void ActivateInputField()
        {
            isFocused = true;
        }
    }

    /// <summary>
    /// A dropdown of text options. value is the selected index, kept within -1 (nothing selected,
    /// as in a dropdown with a placeholder) and the last option; a change fires onValueChanged.
    /// </summary>
    public class TMP_Dropdown : MonoBehaviour
    {
        /// <summary>
        /// One option's text.
        /// </summary>
        [System.Serializable]
        public class OptionData
        {
            public string text;
        }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;

        public UnityEvent<int> onValueChanged { get; } = new UnityEvent<int>();

        public List<OptionData> options => m_Options;

        public int value
        {
            get => m_Value;
            set
            {
                int clamped = Mathf.Clamp(value, -1, m_Options.Count - 1);
                if (m_Value != clamped)
                {
                    m_Value = clamped;
                    onValueChanged.Invoke(clamped);
                }
            }
        }

        public void ClearOptions()
        {
            m_Options.Clear();
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
            {
                m_Options.Add(new OptionData { text = option });
            }
        }

        /// <summary>
        /// Would redraw the caption; nothing is drawn.
        /// </summary>
        public void RefreshShownValue()
        {
        }
    }
}
