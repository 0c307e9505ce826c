// Stand-in for Unity's Input System (UnityEngine.InputSystem): a keyboard and a mouse whose state
// the start sets with Press, Release and Scroll; "this frame" flags last one frame. Not Unity.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public class ButtonControl
    {
        public bool isPressed { get; internal set; }
        public bool wasPressedThisFrame { get; internal set; }
        public bool wasReleasedThisFrame { get; internal set; }
    }

    public class KeyControl : ButtonControl { }

    public class Keyboard
    {
        public static Keyboard current { get; internal set; } = new Keyboard();
        readonly Dictionary<string, KeyControl> keys = new Dictionary<string, KeyControl>();

        // Keys by their Input System names: "d", "space", "enter", "backquote" …
        public KeyControl this[string key] => keys.TryGetValue(key, out KeyControl k) ? k : keys[key] = new KeyControl();
        public ButtonControl anyKey { get; } = new ButtonControl();
        public KeyControl dKey => this["d"];
        public KeyControl fKey => this["f"];
        public KeyControl gKey => this["g"];
        public KeyControl jKey => this["j"];
        public KeyControl kKey => this["k"];
        public KeyControl rKey => this["r"];
        public KeyControl spaceKey => this["space"];
        public KeyControl enterKey => this["enter"];
        public KeyControl escapeKey => this["escape"];
        public KeyControl backquoteKey => this["backquote"];

        public void Press(string key) => Set(this[key], true);
        public void Release(string key) => Set(this[key], false);

        void Set(KeyControl k, bool down)
        {
            if (k.isPressed == down) return;
            k.isPressed = down;
            if (down) k.wasPressedThisFrame = anyKey.wasPressedThisFrame = true;
            else k.wasReleasedThisFrame = true;
            anyKey.isPressed = keys.Values.Any(c => c.isPressed);
        }

        internal void EndFrame()
        {
            foreach (ButtonControl k in keys.Values.Append(anyKey)) k.wasPressedThisFrame = k.wasReleasedThisFrame = false;
        }
    }

    public class Vector2Control
    {
        internal Vector2 value;
        public Vector2 ReadValue() => value;
    }

    public class Mouse
    {
        public static Mouse current { get; internal set; } = new Mouse();
        public Vector2Control scroll { get; } = new Vector2Control();

        // The wheel moves this far in the coming frame.
        public void Scroll(float y) => scroll.value = new Vector2(0, y);
    }
}
