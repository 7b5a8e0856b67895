// Stand-in for InControl's binding sources (BindingSource, KeyBindingSource with KeyCombo,
// DeviceBindingSource, MouseBindingSource). Only keys can be held: no gamepad or mouse is connected.
using System;
using UnityEngine;

namespace InControl
{
    public abstract class BindingSource
    {
        internal abstract bool IsHeld();
        internal virtual bool WentDown() => false;
    }

    // Keys that must all be held together.
    public struct KeyCombo
    {
        readonly Key[] keys;
        readonly KeyCode[] codes;
        internal KeyCombo(Key[] keys)
        {
            this.keys = (Key[])keys.Clone();
            codes = Array.ConvertAll(keys, k => (KeyCode)Enum.Parse(typeof(KeyCode), k.ToString()));
        }
        public Key GetInclude(int index) => keys[index];
        internal bool IsHeld() => codes.Length > 0 && Array.TrueForAll(codes, Input.GetKey);
        // Just down: all held, and at least one went down this frame.
        internal bool WentDown() => IsHeld() && Array.Exists(codes, Input.GetKeyDown);
    }

    public class KeyBindingSource : BindingSource
    {
        public KeyCombo Control { get; }
        internal KeyBindingSource(Key[] keys) { Control = new KeyCombo(keys); }
        internal override bool IsHeld() => Control.IsHeld();
        internal override bool WentDown() => Control.WentDown();
    }

    public class DeviceBindingSource : BindingSource
    {
        public InputControlType Control { get; }
        internal DeviceBindingSource(InputControlType control) { Control = control; }
        internal override bool IsHeld() => false;
    }

    public class MouseBindingSource : BindingSource
    {
        public Mouse Control { get; }
        internal MouseBindingSource(Mouse control) { Control = control; }
        internal override bool IsHeld() => false;
    }
}
