// Stand-in for Unity's UI, event and canvas types: keeps state plainly so the game's scripts can run.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Runtime listeners only; they are not serialized, so copies start without them.</summary>
    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] private List<UnityAction> listeners = new List<UnityAction>();

        private List<UnityAction> Listeners => listeners ??= new List<UnityAction>();
        public void AddListener(UnityAction call) { if (call != null) Listeners.Add(call); }
        // Delegates compare equal when target and method match, so a method group removes its earlier add.
        public void RemoveListener(UnityAction call) => Listeners.Remove(call);
        public void Invoke() { foreach (UnityAction call in Listeners.ToArray()) call(); }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized] private List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        private List<UnityAction<T0>> Listeners => listeners ??= new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { if (call != null) Listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) => Listeners.Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in Listeners.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Image : MonoBehaviour
    {
        private float fill = 1f;

        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class Slider : MonoBehaviour
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        private float min;
        private float max = 1f;
        private float current;

        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue { get => min; set { min = value; Set(current, true); } }
        public float maxValue { get => max; set { max = value; Set(current, true); } }
        public float value { get => current; set => Set(value, true); }
        public void SetValueWithoutNotify(float input) => Set(input, false);

        /// <summary>
        /// Unity's Slider also rounds to whole numbers when wholeNumbers is on; this stub has no
        /// such option.
        /// </summary>
        private void Set(float input, bool notify)
        {
            float clamped = Mathf.Clamp(input, min, max);
            if (clamped == current) return;
            current = clamped;
            if (notify) onValueChanged.Invoke(current);
        }
    }

    /// <summary>
    /// Nothing here raises onClick or reads interactable; in Unity a click on an interactable
    /// Button invokes onClick, while here only code that calls Invoke does.
    /// </summary>
    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
        public bool interactable { get; set; } = true;
    }
}

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;

        /// <summary>True when no transform above this one carries a Canvas.</summary>
        public bool isRootCanvas
        {
            get
            {
                for (Transform t = transform.parent; t != null; t = t.parent)
                    if (t.GetComponent<Canvas>() != null) return false;
                return true;
            }
        }
    }

    public class CanvasRenderer : Component { }
}

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Empty here, whereas Unity's EventSystem routes input to UI handlers.
    /// </summary>
    public class EventSystem : MonoBehaviour { }
}
