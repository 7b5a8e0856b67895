// Stand-in for InControl's enums (Key, Mouse, InputControlType, InputDeviceClass): the members the game names.
namespace InControl
{
    // Key names match UnityEngine.KeyCode names; KeyBindingSource maps them by name.
    public enum Key
    {
        None, Space, Return, Escape, Backspace, Tab, LeftShift, LeftControl,
        UpArrow, DownArrow, LeftArrow, RightArrow, A, C, D, Q, S, W, Y, F1
    }

    public enum Mouse { None, LeftButton, RightButton }

    public enum InputControlType
    {
        None, Action1, Action2, Action3, Action4, LeftBumper, RightBumper, LeftTrigger, RightTrigger,
        LeftStickButton, RightStickButton, LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight,
        LeftStickX, LeftStickY, DPadUp, DPadDown, DPadLeft, DPadRight, DPadX, DPadY,
        TouchPadButton, Start, Options
    }

    public enum InputDeviceClass { Unknown, Keyboard, Controller }
}
