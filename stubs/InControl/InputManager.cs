// Stand-in for InControl's InputManager and InputDevice: no device is ever attached, the active device
// is a placeholder, and "any key" is any key held on the engine's keyboard.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    public class InputDevice
    {
        public string Name { get; }
        public InputDeviceClass DeviceClass { get; }
        internal InputDevice(string name, InputDeviceClass deviceClass) { Name = name; DeviceClass = deviceClass; }
    }

    public static class InputManager
    {
        static readonly KeyCode[] allKeys = (KeyCode[])Enum.GetValues(typeof(KeyCode));

        public static IReadOnlyList<InputDevice> Devices { get; } = Array.Empty<InputDevice>();
        public static InputDevice ActiveDevice { get; } = new InputDevice("None", InputDeviceClass.Unknown);

        public static bool AnyKeyIsPressed
        {
            get
            {
                foreach (var k in allKeys)
                    if (k != KeyCode.None && Input.GetKey(k)) return true;
                return false;
            }
        }
    }
}
