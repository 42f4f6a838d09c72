// Stand-in for Unity's UI, events, event system and TextMesh Pro: the members the scripts call.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => calls.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (var call in calls.ToArray()) call(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    public class Slider : MonoBehaviour
    {
        public float value;
    }

    public class Dropdown : MonoBehaviour
    {
        int _value;
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();

        /// <summary>
        /// Raises onValueChanged only when the value changes.
        /// </summary>
        public int value
        {
            get => _value;
            set
            {
                if (_value == value) return;
                _value = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class RawImage : MonoBehaviour
    {
        public Texture texture;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour { }

    /// <summary>
    /// The input module that passes mouse and keyboard input to an EventSystem's UI.
    /// </summary>
    public class StandaloneInputModule : MonoBehaviour { }
}

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
    }
}
