// Stand-in for TextMeshPro (TMPro): text, input field and dropdown components, written from the calls in src/.

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
    /// <summary>
    /// A text component. Only the string is modelled: it starts empty, and assigning null stores
    /// an empty string, so text is never null.
    /// </summary>
    public class TMP_Text : MonoBehaviour
    {
        [SerializeField] private string textValue = "";

        public string text
        {
            get { return textValue; }
            set { textValue = value ?? ""; }
        }
    }

    /// <summary>
    /// The text component used on UI canvases. It adds nothing to <see cref="TMP_Text"/>.
    /// </summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>
    /// A single-line text input. text starts empty and is never null. Select() and
    /// ActivateInputField() give the field focus, DeactivateInputField() takes it away; each
    /// field keeps its own focus flag, and focus is not copied with the component. caretPosition
    /// stays within [0, text.Length]; setting text moves it back when the new text is shorter.
    /// Nothing here types into the field: callers set text directly.
    /// </summary>
    public class TMP_InputField : MonoBehaviour
    {
        [SerializeField] private string textValue = "";

        private bool focused;
        private int caret;

        public string text
        {
            get { return textValue; }
            set
            {
                textValue = value ?? "";
                if (caret > textValue.Length)
                {
                    caret = textValue.Length;
                }
            }
        }

        public bool isFocused
        {
            get { return focused; }
        }

        public int caretPosition
        {
            get { return caret; }
            set { caret = Math.Max(0, Math.Min(value, textValue.Length)); }
        }

        public void Select()
        {
            focused = true;
        }

        public void ActivateInputField()
        {
            focused = true;
        }

        public void DeactivateInputField()
        {
            focused = false;
        }
    }

    /// <summary>
    /// A dropdown list of text options. value is the selected index: setting it clamps to
    /// [-1, options.Count - 1] (-1 means nothing is selected, as in a dropdown with a
    /// placeholder) and, when the clamped index differs from the stored one, stores it and then
    /// fires onValueChanged with it. value starts at 0. ClearOptions and AddOptions change only
    /// the list: they neither move value nor fire the event, so value can be left outside the
    /// list until it is set again.
    /// </summary>
    public class TMP_Dropdown : MonoBehaviour
    {
        /// <summary>
        /// One entry of the dropdown: its text only.
        /// </summary>
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string textValue;

            // For the engine's copy of serialized values, which creates the copy without arguments.
            private OptionData()
            {
            }

            public OptionData(string text)
            {
                textValue = text;
            }

            public string text
            {
                get { return textValue; }
                set { textValue = value; }
            }
        }

        [SerializeField] private List<OptionData> optionList = new List<OptionData>();
        [SerializeField] private int selectedIndex = 0;

        private UnityEvent<int> valueChangedEvent = new UnityEvent<int>();

        public UnityEvent<int> onValueChanged
        {
            get { return valueChangedEvent; }
            set { valueChangedEvent = value; }
        }

        /// <summary>
        /// The live list of options; assigning null stores an empty list.
        /// </summary>
        public List<OptionData> options
        {
            get { return optionList; }
            set { optionList = value ?? new List<OptionData>(); }
        }

        public int value
        {
            get { return selectedIndex; }
            set
            {
                int clamped = Math.Max(-1, Math.Min(value, optionList.Count - 1));
                if (clamped == selectedIndex)
                {
                    return;
                }
                selectedIndex = clamped;
                valueChangedEvent.Invoke(clamped);
            }
        }

        public void ClearOptions()
        {
            optionList.Clear();
        }

        /// <summary>
        /// Appends one option for each string, in order.
        /// </summary>
        public void AddOptions(List<string> options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }
            foreach (string option in options)
            {
                optionList.Add(new OptionData(option));
            }
        }

        /// <summary>
        /// Would redraw the caption from the selected option; there is no caption here, so it
        /// does nothing.
        /// </summary>
        public void RefreshShownValue()
        {
        }
    }
}
