// Stand-in for Unity UI (UnityEngine.UI) and UnityEngine.Events, written from the calls in src/.

using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// A callback with no arguments, as added to a <see cref="UnityEvent"/>.
    /// </summary>
    public delegate void UnityAction();

    /// <summary>
    /// A callback with one argument, as added to a <see cref="UnityEvent{T0}"/>.
    /// </summary>
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// A list of argument-less listeners. Invoke calls them in the order they were added. A
    /// listener added or removed while Invoke runs takes effect from the next Invoke. An
    /// exception thrown by a listener stops the call and reaches the caller of Invoke.
    /// </summary>
    [Serializable]
    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        /// <summary>
        /// Adds a listener. The same listener may be added more than once and then runs once for
        /// each time it was added.
        /// </summary>
        public void AddListener(UnityAction call)
        {
            if (call == null)
            {
                throw new ArgumentNullException(nameof(call));
            }
            listeners.Add(call);
        }

        /// <summary>
        /// Removes every registration of the listener (delegates compare equal when they have the
        /// same method and target). Removing a listener that was never added does nothing.
        /// </summary>
        public void RemoveListener(UnityAction call)
        {
            listeners.RemoveAll(listener => listener.Equals(call));
        }

        public void Invoke()
        {
            UnityAction[] snapshot = listeners.ToArray();
            foreach (UnityAction listener in snapshot)
            {
                listener();
            }
        }
    }

    /// <summary>
    /// A list of listeners that take one argument. Same rules as <see cref="UnityEvent"/>.
    /// </summary>
    [Serializable]
    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        /// <summary>
        /// Adds a listener. The same listener may be added more than once and then runs once for
        /// each time it was added.
        /// </summary>
        public void AddListener(UnityAction<T0> call)
        {
            if (call == null)
            {
                throw new ArgumentNullException(nameof(call));
            }
            listeners.Add(call);
        }

        /// <summary>
        /// Removes every registration of the listener. Removing a listener that was never added
        /// does nothing.
        /// </summary>
        public void RemoveListener(UnityAction<T0> call)
        {
            listeners.RemoveAll(listener => listener.Equals(call));
        }

        public void Invoke(T0 arg0)
        {
            UnityAction<T0>[] snapshot = listeners.ToArray();
            foreach (UnityAction<T0> listener in snapshot)
            {
                listener(arg0);
            }
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    /// <summary>
    /// A clickable button. Nothing here clicks it; a test presses it with onClick.Invoke().
    /// The event is not a serialized field, so a copied button starts with no listeners.
    /// </summary>
    public class Button : MonoBehaviour
    {
        private UnityEvent clickEvent = new UnityEvent();

        public UnityEvent onClick
        {
            get { return clickEvent; }
            set { clickEvent = value; }
        }
    }

    /// <summary>
    /// An on/off switch. Setting isOn to a different value fires onValueChanged with the new
    /// value, after the value is stored; setting the same value fires nothing.
    /// </summary>
    public class Toggle : MonoBehaviour
    {
        [SerializeField] private bool isOnValue;

        private UnityEvent<bool> valueChangedEvent = new UnityEvent<bool>();

        public UnityEvent<bool> onValueChanged
        {
            get { return valueChangedEvent; }
            set { valueChangedEvent = value; }
        }

        public bool isOn
        {
            get { return isOnValue; }
            set
            {
                if (isOnValue == value)
                {
                    return;
                }
                isOnValue = value;
                valueChangedEvent.Invoke(value);
            }
        }
    }

    /// <summary>
    /// A slider whose value is kept inside [minValue, maxValue], 0 to 1 unless changed. Setting a
    /// value is clamped first; when the clamped value differs from the stored one it is stored and
    /// onValueChanged fires with it. Changing minValue or maxValue clamps the stored value again
    /// by the same rule.
    /// </summary>
    public class Slider : MonoBehaviour
    {
        [SerializeField] private float minimum = 0f;
        [SerializeField] private float maximum = 1f;
        [SerializeField] private float sliderValue = 0f;

        private UnityEvent<float> valueChangedEvent = new UnityEvent<float>();

        public UnityEvent<float> onValueChanged
        {
            get { return valueChangedEvent; }
            set { valueChangedEvent = value; }
        }

        public float minValue
        {
            get { return minimum; }
            set
            {
                minimum = value;
                this.value = sliderValue;
            }
        }

        public float maxValue
        {
            get { return maximum; }
            set
            {
                maximum = value;
                this.value = sliderValue;
            }
        }

        public float value
        {
            get { return sliderValue; }
            set
            {
                float clamped = value;
                if (clamped < minimum)
                {
                    clamped = minimum;
                }
                if (clamped > maximum)
                {
                    clamped = maximum;
                }
                if (clamped == sliderValue)
                {
                    return;
                }
                sliderValue = clamped;
                valueChangedEvent.Invoke(clamped);
            }
        }
    }

    /// <summary>
    /// A flat-coloured UI image. Only its colour is modelled; it starts white.
    /// </summary>
    public class Image : MonoBehaviour
    {
        [SerializeField] private Color colorValue = Color.white;

        public Color color
        {
            get { return colorValue; }
            set { colorValue = value; }
        }
    }
}
