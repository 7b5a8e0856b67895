// Stand-in for InControl's actions: OneAxisInputControl, PlayerAction, PlayerOneAxisAction,
// PlayerTwoAxisAction and PlayerActionSet. A set refreshes all its actions the first time any of them is
// read in a new engine frame, so no per-frame registration is needed.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
    public abstract class OneAxisInputControl
    {
        public float FirstRepeatDelay = 0.8f;
        public float RepeatDelay = 0.1f;

        internal PlayerActionSet owner;
        float value, nextRepeat;
        bool pressed, wasPressed, repeated, cleared;
        int downFrame;

        // The control's raw value this frame: 1/0 for keys, pos - neg for an axis.
        internal abstract float RawValue();
        // Whether a binding went down this frame (from the keyboard's GetKeyDown), for a set that skipped frames.
        internal abstract bool WentDown();

        public float Value { get { owner.Refresh(); return value; } }
        public bool IsPressed { get { owner.Refresh(); return pressed; } }
        public bool WasPressed { get { owner.Refresh(); return wasPressed; } }
        public bool WasRepeated { get { owner.Refresh(); return repeated; } }
        public static implicit operator bool(OneAxisInputControl c) => c.IsPressed;

        // Called by the set on the first read of a frame; skipped: the set was not read last frame, so
        // the state it has is older. Repeats are timed in unscaled time from the frame it went down.
        internal void Update(int frame, bool skipped)
        {
            float raw = RawValue();
            bool wentDown = skipped && WentDown();
            if (raw == 0 || wentDown) cleared = false;
            if (cleared) raw = 0;
            bool down = raw != 0;
            wasPressed = down && (skipped ? wentDown : !pressed);
            repeated = wasPressed;
            if (wasPressed || down && !pressed)
            {
                downFrame = frame;
                nextRepeat = FirstRepeatDelay;
            }
            else if (down && (frame - downFrame) * Time.unscaledDeltaTime >= nextRepeat - 0.0001f)
            {
                repeated = true;
                nextRepeat += RepeatDelay;
            }
            pressed = down;
            value = raw;
        }

        // The current press stops counting until the control is released.
        public void ClearInputState()
        {
            owner.Refresh();
            cleared = pressed || value != 0;
            value = 0;
            pressed = wasPressed = repeated = false;
        }
    }

    public class PlayerAction : OneAxisInputControl
    {
        readonly List<BindingSource> bindings = new List<BindingSource>();
        internal string Name { get; }
        public ReadOnlyCollection<BindingSource> UnfilteredBindings { get; }

        internal PlayerAction(string name)
        {
            Name = name;
            UnfilteredBindings = bindings.AsReadOnly();
        }

        public void AddDefaultBinding(params Key[] keys) => bindings.Add(new KeyBindingSource(keys));
        public void AddDefaultBinding(InputControlType control) => bindings.Add(new DeviceBindingSource(control));
        public void AddDefaultBinding(Mouse control) => bindings.Add(new MouseBindingSource(control));

        internal override float RawValue() => bindings.Exists(b => b.IsHeld()) ? 1 : 0;
        internal override bool WentDown() => bindings.Exists(b => b.WentDown());
    }

    public class PlayerOneAxisAction : OneAxisInputControl
    {
        readonly PlayerAction negative, positive;
        internal PlayerOneAxisAction(PlayerAction negative, PlayerAction positive) { this.negative = negative; this.positive = positive; }
        internal override float RawValue() => positive.Value - negative.Value;
        internal override bool WentDown() => positive.WasPressed || negative.WasPressed;
    }

    // Four actions as one stick; the input module reads its parts.
    public class PlayerTwoAxisAction
    {
        internal readonly PlayerAction left, right, down, up;
        internal PlayerTwoAxisAction(PlayerAction left, PlayerAction right, PlayerAction down, PlayerAction up)
        {
            this.left = left; this.right = right; this.down = down; this.up = up;
        }
    }

    public abstract class PlayerActionSet
    {
        readonly List<OneAxisInputControl> controls = new List<OneAxisInputControl>();
        readonly List<PlayerAction> actions = new List<PlayerAction>();
        int frame = int.MinValue;

        protected PlayerActionSet() { }

        // Only the keyboard is ever connected.
        public InputDeviceClass LastDeviceClass => InputDeviceClass.Keyboard;

        // Brings every control up to the current engine frame, in creation order (an axis after its parts).
        internal void Refresh()
        {
            if (frame == Engine.Frame) return;
            bool skipped = frame != Engine.Frame - 1;
            frame = Engine.Frame;
            foreach (var c in controls) c.Update(frame, skipped);
        }

        T Add<T>(T control) where T : OneAxisInputControl
        {
            control.owner = this;
            controls.Add(control);
            return control;
        }

        protected PlayerAction CreatePlayerAction(string name)
        {
            var a = Add(new PlayerAction(name));
            actions.Add(a);
            return a;
        }

        protected PlayerOneAxisAction CreateOneAxisPlayerAction(PlayerAction negative, PlayerAction positive) =>
            Add(new PlayerOneAxisAction(negative, positive));

        protected PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction left, PlayerAction right, PlayerAction down, PlayerAction up) =>
            new PlayerTwoAxisAction(left, right, down, up);

        public PlayerAction GetPlayerActionByName(string name) => actions.Find(a => a.Name == name);

        public void ClearInputState()
        {
            foreach (var c in controls) c.ClearInputState();
        }
    }
}
