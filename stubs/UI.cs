// Stand-in for the Unity engine's UI, TextMeshPro, rendering and particle components: they hold
// the state the scripts set and read, and draw nothing. Not Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal List<Delegate> calls = new List<Delegate>();

        internal UnityEventBase Copy(Func<Delegate, Delegate> map)
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy.calls = calls.Select(map).ToList();
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() { foreach (UnityAction call in calls.ToList()) call(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in calls.ToList()) call(arg0); }
    }
}

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main => Object.FindObjectsByType<Camera>(FindObjectsSortMode.None).FirstOrDefault(c => c.gameObject.activeInHierarchy);
        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
    }

    public class SpriteRenderer : Component
    {
        public Color color = Color.white;
        public Vector2 size = new Vector2(1, 1);
    }

    public class ParticleSystem : Component
    {
        public float simulationSpeed = 1f; // what main.simulationSpeed reads and writes
        public bool isPlaying { get; private set; }
        public MainModule main => new MainModule(this);
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public float simulationSpeed { get => system.simulationSpeed; set => system.simulationSpeed = value; }
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour { public Sprite sprite; }
    public class CanvasGroup : Behaviour { public float alpha = 1f; }
    public class VerticalLayoutGroup : Behaviour { public float spacing; }

    public class Button : Behaviour
    {
        public UnityEvent onClick = new UnityEvent();
        public bool interactable = true;
    }

    public class Slider : Behaviour
    {
        public float minValue = 0f, maxValue = 1f;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        float current;

        // Clamped to the range; a change calls the listeners.
        public float value
        {
            get => current;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    // A MonoBehaviour, as in Unity. The start's TitleScene makes it after the scroller, so its Update
    // runs after the scroller's, as Unity's LateUpdate does.
    public class ScrollRect : MonoBehaviour
    {
        public Vector2 velocity;
        public float verticalNormalizedPosition = 1f;

        // A drag to a normalized position: like Unity's, it leaves the content moving at the
        // drag's speed, in the view's units per second.
        public void Drag(float position)
        {
            float height = ((RectTransform)transform).rect.height;
            velocity = new Vector2(0, (verticalNormalizedPosition - position) * height / Time.deltaTime);
            verticalNormalizedPosition = position;
        }

        // Inertia as Unity's: let go, the content goes on at that speed, slowed by the default
        // deceleration rate (0.135 a second), and stops under 1 unit a second or at an end.
        void Update()
        {
            if (velocity.y == 0) return;
            verticalNormalizedPosition = Mathf.Clamp01(verticalNormalizedPosition - velocity.y * Time.deltaTime / ((RectTransform)transform).rect.height);
            velocity *= Mathf.Pow(0.135f, Time.deltaTime);
            if (Mathf.Abs(velocity.y) < 1 || verticalNormalizedPosition == 0 || verticalNormalizedPosition == 1) velocity = Vector2.zero;
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour { public string text = ""; }
    public class TMP_Dropdown : UnityEngine.Behaviour { public int value; }
}

namespace UnityEngine.Rendering
{
    public class VolumeComponent : ScriptableObject { }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public T Add<T>() where T : VolumeComponent, new()
        {
            var c = CreateInstance<T>();
            components.Add(c);
            return c;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent => (component = components.OfType<T>().FirstOrDefault()) != null;
    }

    public class Volume : Behaviour { public VolumeProfile profile; }
    public class MinFloatParameter { public float value; }
}

namespace UnityEngine.Rendering.Universal
{
    public class Bloom : VolumeComponent { public MinFloatParameter intensity = new MinFloatParameter(); }
}
