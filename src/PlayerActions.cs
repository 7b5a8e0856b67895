/*
 * Defines the game's input actions over InControl. It binds keyboard, gamepad and mouse defaults
 * and exposes movement, GUI stepping, idle timing and device queries. The constructor resolves
 * button-prompt sprites from a TextMeshPro sprite asset and hands the GUI actions to the UI input
 * module. Horizontal movement and run also poll the Windows key state directly, as a fallback for
 * when Unity's Input reports the key as up. getInputName turns an action's first displayable
 * binding into a sprite tag or key name for on-screen prompts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using TMPro;
using InControl;
using UnityEngine;

public class PlayerActions : PlayerActionSet
{
    // actions
    public PlayerAction action;
    public PlayerAction run;
    public PlayerAction pause;
    public PlayerAction call;
    public PlayerAction tasks;
    public PlayerAction buttonA;
    public PlayerAction combatHints;
    public PlayerAction attackSmall;
    public PlayerAction attackLarge;
    public PlayerAction attackUltra;
    public PlayerAction parry;
    public PlayerAction comboUp;
    public PlayerAction comboDown;

    // gui
    public PlayerAction gui_up;
    public PlayerAction gui_left;
    public PlayerAction gui_right;
    public PlayerAction gui_down;
    public PlayerAction gui_ok;
    public PlayerAction gui_back;
    public PlayerAction gui_tap;
    /// <summary>
    /// Two-axis view of the four gui direction actions, given to the input module as its move
    /// action.
    /// </summary>
    private PlayerTwoAxisAction gui_move_axis;

    // move
    private PlayerOneAxisAction move_horizontal;
	private PlayerOneAxisAction move_vertical;

	// move gamepad
	private PlayerAction move_horizontal_gamepad;
	private PlayerAction move_vertical_gamepad;

	// debug
	public PlayerAction debug_ffwd;
    public PlayerAction challenge_mode;

    /// <summary>
    /// Unscaled seconds without input. It changes only when lastTimeSinceAnyInputUsed is read.
    /// </summary>
    private float m_TimeSinceLastInput;

    /// <summary>
    /// Windows virtual-key codes for GetAsyncKeyState, not Unity KeyCode values.
    /// </summary>
    public const int LEFT_ARROW_KEY = 37;
    public const int UP_ARROW_KEY = 38;
    public const int RIGHT_ARROW_KEY = 39;
    public const int DOWN_ARROW_KEY = 40;
    public const int LEFT_SHIFT_KEY = 160;

    /// <summary>
    /// Win32 call that reads a key's current physical state. It is only available on Windows.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "GetAsyncKeyState")]
    public static extern short GetAsyncKeyState(int vkey);

    public PlayerActions(TMP_SpriteAsset spriteAsset, InControlInputModule inputModule)
    {
        // Each symbol pairs one input with its PS4 and Xbox sprite names. The last two have no
        // gamepad sprites and cover the right mouse button and the space key. Sprite indices are
        // resolved once, right after the list is built.
        this.symbols = new List<InputSymbol>
        {
            new InputSymbol(spriteNamePS4: "PS4_Cross", spriteNameXbox:"360_A", input:InputControlType.Action1),
            new InputSymbol(spriteNamePS4: "PS4_Circle", spriteNameXbox:"360_B", input:InputControlType.Action2),
            new InputSymbol("PS4_Square", "360_X", input:InputControlType.Action3),
            new InputSymbol("PS4_Triangle", "360_Y", input:InputControlType.Action4),
            new InputSymbol("PS4_L1", "360_LB", input:InputControlType.LeftBumper),
            new InputSymbol("PS4_L2", "360_LT", input:InputControlType.LeftTrigger),
            new InputSymbol("PS4_L3", "360_Left_Stick", input:InputControlType.LeftStickButton),
            new InputSymbol("PS4_R1", "360_RB", input:InputControlType.RightBumper),
            new InputSymbol("PS4_R2", "360_RT", input:InputControlType.RightTrigger),
            new InputSymbol("PS4_R3", "360_Right_Stick", input:InputControlType.RightStickButton),
            new InputSymbol("PS4_Dpad_Up", "360_Dpad_Up", input:InputControlType.DPadUp),
            new InputSymbol("PS4_Dpad_Down", "360_Dpad_Down", input:InputControlType.DPadDown),
            new InputSymbol("PS4_Touch_Pad", "360_Back", input:InputControlType.TouchPadButton),
            new InputSymbol("PS4_Options", "360_Start", input:InputControlType.Start),
            new InputSymbol(string.Empty, string.Empty, mouseInput: Mouse.RightButton, spriteNameMouse: "Mouse_Button_Right" ),
            new InputSymbol(string.Empty, string.Empty, keyInput: Key.Space, spriteNameKey: "Keyboard_Space" ),

        };
        foreach (var symbol in this.symbols)
        {
            symbol.FetchIds(spriteAsset);
        }

        // Bindings overlap. A, S, D and the arrow keys drive both combat and gui actions, and
        // Action1 serves action, buttonA, attackSmall and gui_ok. Which one reacts depends on
        // which action the caller reads.
        action = CreateActionBinding("action", new[] { Key.Space, Key.Return }, new[] { InputControlType.Action1 });
        run = CreateActionBinding("run", new[] { Key.LeftShift }, new[] { InputControlType.RightTrigger });
        call = CreateActionBinding("call", new[] { Key.C }, new[] { InputControlType.Action3 });
        tasks = CreateActionBinding("tasks", new[] { Key.Tab }, new[] { InputControlType.Action4 });
        combatHints = CreateActionBinding("combatHints", new[] { Key.Y }, new[] { InputControlType.RightBumper });
        buttonA = CreateActionBinding("buttonA", new[] { Key.A }, new[] { InputControlType.Action1 });
        attackSmall = CreateActionBinding("attackSmall", new[] { Key.A }, new[] { InputControlType.Action1 });
        attackLarge = CreateActionBinding("attackLarge", new[] { Key.S }, new[] { InputControlType.Action2 });
        parry = CreateActionBinding("parry", new[] { Key.Q }, new[] { InputControlType.Action3 });
        attackUltra = CreateActionBinding("attackUltra", new[] { Key.D }, new[] { InputControlType.Action4 });
        comboUp = CreateActionBinding("comboUp", new[] { Key.UpArrow }, new[] { InputControlType.DPadUp, InputControlType.LeftStickUp });
        comboDown = CreateActionBinding("comboDown", new[] { Key.DownArrow }, new[] { InputControlType.DPadDown, InputControlType.LeftStickDown });
        pause = CreateActionBinding("pause", new[] { Key.Escape }, new[] { InputControlType.Start, InputControlType.Options });

        gui_up = CreateActionBinding("gui_up", new[] { Key.W, Key.UpArrow }, new[] { InputControlType.DPadUp, InputControlType.LeftStickUp});
        gui_left = CreateActionBinding("gui_left", new[] { Key.A, Key.LeftArrow }, new[] { InputControlType.DPadLeft, InputControlType.LeftStickLeft});
        gui_right = CreateActionBinding("gui_right", new[] { Key.D, Key.RightArrow }, new[] { InputControlType.DPadRight, InputControlType.LeftStickRight});
        gui_down = CreateActionBinding("gui_down", new[] { Key.S, Key.DownArrow }, new[] { InputControlType.DPadDown, InputControlType.LeftStickDown});
        gui_ok = CreateActionBinding("gui_ok", new[] { Key.Return, Key.Space }, new[] { InputControlType.Action1});
        gui_back = CreateActionBinding("gui_back", new[] { Key.Backspace, Key.Escape }, new[] { InputControlType.Action2});
        // gui_tap has only the left mouse button bound.
        gui_tap = CreateActionBinding("gui_tap", null, null, new[] { Mouse.LeftButton});
        gui_move_axis = CreateTwoAxisPlayerAction(gui_left, gui_right, gui_down, gui_up);

        // Keyboard movement uses two opposing arrow-key actions per axis. The gamepad stick and
        // D-pad axes are single actions with analog values.
        move_horizontal = CreateAxisBinding(CreateActionBinding("move_left", new[] { Key.LeftArrow }, null), CreateActionBinding("move_right", new[] { Key.RightArrow }, null));
        move_horizontal_gamepad = CreateActionBinding("move_h_gamepad", null, new[] { InputControlType.LeftStickX, InputControlType.DPadX});

        move_vertical = CreateAxisBinding(CreateActionBinding("move_down", new[] { Key.DownArrow }, null), CreateActionBinding("move_up", new[] { Key.UpArrow }, null));
        move_vertical_gamepad = CreateActionBinding("move_v_gamepad", null, new[] { InputControlType.LeftStickY, InputControlType.DPadY});
        CreateTwoAxisPlayerAction(gui_left, gui_right, gui_down, gui_up);

        debug_ffwd = CreateActionBinding("debug_ffwd", new[] { Key.LeftControl }, new[] { InputControlType.LeftTrigger});
        challenge_mode = CreateActionBinding("challenge_mode", new[] { Key.F1 }, null);

        // With no module, the actions still exist but UI navigation is not routed through them.
        if(inputModule != null)
        {
            inputModule.SubmitAction = gui_ok;
            inputModule.CancelAction = gui_back;
            inputModule.MoveAction = gui_move_axis;
        }
    }
    /// <summary>
    /// The high bit 0x8000 of the returned short is set while the key is down. The short widens to
    /// int with sign extension, so a held key gives 32768 after masking, and the method returns
    /// true.
    /// </summary>
    public static bool isKeyPressed(int keycode)
    {
        return (PlayerActions.GetAsyncKeyState(keycode) & 0x8000) > 0;
    }
    /// <summary>
    /// Starts from the keyboard axis. If Unity reports an arrow as up while the OS reports it down,
    /// the value is forced to ±1, and left wins when both are down. The gamepad value is then added
    /// and clamped, so keyboard 1 plus stick 0.6 gives 1.
    /// </summary>
    public float moveHorizontal
    {
        get
        {
            float horizontal = move_horizontal.Value;
            if (!Input.GetKey(KeyCode.RightArrow) && isKeyPressed(RIGHT_ARROW_KEY)) horizontal = 1;
            if (!Input.GetKey(KeyCode.LeftArrow) && isKeyPressed(LEFT_ARROW_KEY)) horizontal = -1;
            return Mathf.Clamp(horizontal + move_horizontal_gamepad.Value, -1, 1);
        }
    }
    /// <summary>
    /// Uses the same OS fallback as moveHorizontal, for left shift.
    /// </summary>
    public bool isRunPressed()
    {
        bool pressed = run.IsPressed;
        if (!Input.GetKey(KeyCode.LeftShift) && isKeyPressed(LEFT_SHIFT_KEY)) pressed = true;
        return pressed;
    }
    /// <summary>
    /// Has no OS key fallback. The keyboard and gamepad values are summed and clamped to -1..1.
    /// </summary>
    public float moveVertical
    {
        get
        {
            return Mathf.Clamp(move_vertical.Value + move_vertical_gamepad.Value, -1, 1);
        }
    }
    /// <summary>
    /// Clamped to length 1 so diagonals are not faster. For example, (1,1) becomes about
    /// (0.707,0.707).
    /// </summary>
    public Vector2 move
    {
        get
        {
            return Vector2.ClampMagnitude(new Vector2(moveHorizontal, moveVertical), 1);
        }
    }
    /// <summary>
    /// Gives a discrete step for this frame: -1, 0 or 1. It counts first presses and auto-repeats,
    /// which start after 0.3 s and then come every 0.16 s. Left and right together cancel to 0.
    /// </summary>
    public int gui_move_x
    {
        get
        {
            return (gui_left.WasPressed || gui_left.WasRepeated ? -1 : 0) +
                (gui_right.WasPressed || gui_right.WasRepeated ? 1 : 0);
        }
    }
    /// <summary>
    /// Same rule as gui_move_x, with down negative and up positive.
    /// </summary>
    public int gui_move_y
    {
        get
        {
            return (gui_down.WasPressed || gui_down.WasRepeated ? -1 : 0) +
                (gui_up.WasPressed || gui_up.WasRepeated ? 1 : 0);
        }
    }
	/// <summary>
	/// Each read adds the frame's unscaled delta, or resets to 0 on input. Read it exactly once per
	/// frame, because extra reads in a frame count that time twice.
	/// </summary>
	public float lastTimeSinceAnyInputUsed {
		get {
			if (anyGamepadInputPressed() || anyKeyPressed()) {
				m_TimeSinceLastInput = 0;
			} else {
				m_TimeSinceLastInput += Time.unscaledDeltaTime;
			}
			return m_TimeSinceLastInput;
		}
	}
	/// <summary>
	/// True if any connected device is a controller, even if the keyboard was used last.
	/// </summary>
	public bool isGamepadAvailable()
    {
        for(int i=0, n=InputManager.Devices.Count;i<n;i++)
        {
            if (InputManager.Devices[i].DeviceClass == InputDeviceClass.Controller)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Reflects the device class that last drove this action set, and decides between gamepad and
    /// keyboard prompts.
    /// </summary>
    public bool isGamepad
    {
        get
        {
            return LastDeviceClass == InputDeviceClass.Controller;
        }
    }
    /// <summary>
    /// Looks for "playstation" in the active device name, ignoring case. Any other controller gets
    /// Xbox prompts.
    /// </summary>
    public bool isPs4Gamepad
    {
        get
        {
            return InputManager.ActiveDevice.Name.ToLower().Contains("playstation");
        }
    }

    /// <summary>
    /// Each key becomes its own binding, so any one listed key triggers the action rather than a
    /// key combination. Every action gets the same repeat timing, which the gui step properties
    /// rely on.
    /// </summary>
    private PlayerAction CreateActionBinding(string name, Key[] keys = null, InputControlType[] inputs = null, Mouse[] mouse = null)
    {
        var action = CreatePlayerAction(name);
        if (keys != null)
        {
            for (var i = 0; i < keys.Length; i++)
            {
                action.AddDefaultBinding(new Key[] { keys[i] });
            }
        }
        if (inputs != null)
        {
            for (var i = 0; i < inputs.Length; i++)
            {
                action.AddDefaultBinding(inputs[i]);
            }
        }
        if (mouse != null)
        {
            for (var i = 0; i < mouse.Length; i++)
            {
                action.AddDefaultBinding(mouse[i]);
            }
        }
        action.FirstRepeatDelay = 0.3f;
        action.RepeatDelay = 0.16f;
        return action;
    }
    private PlayerOneAxisAction CreateAxisBinding(PlayerAction negative, PlayerAction positive)
    {
        return this.CreateOneAxisPlayerAction(negative, positive);
    }

    /// <summary>
    /// Links one input to its prompt sprites. An id of -1 means no sprite, and ids stay -1 until
    /// FetchIds finds them.
    /// </summary>
    class InputSymbol
    {
        public int spriteIdXbox = -1;
        public int spriteIdPS4 = -1;
        public int spriteIdMouse = -1;
        public int spriteIdKey = -1;
        public InputControlType input;
        public Mouse mouseInput;
        public Key keyInput;
        public string spriteNameXbox;
        public string spriteNamePS4;
        public string spriteNameMouse;
        public string spriteNameKey;

        public InputSymbol(
            string spriteNamePS4, 
            string spriteNameXbox, 
            InputControlType input = InputControlType.None, 
            Mouse mouseInput = Mouse.None,
            string spriteNameMouse = null, 
            Key keyInput = Key.None, 
            string spriteNameKey = null)
        {
            this.spriteNamePS4 = spriteNamePS4;
            this.spriteNameXbox = spriteNameXbox;
            this.spriteNameMouse = spriteNameMouse;
            this.spriteNameKey = spriteNameKey;
            this.input = input;
            this.mouseInput = mouseInput;
            this.keyInput = keyInput;
        }
        /// <summary>
        /// Looks up each named sprite in the asset. Empty names leave the id at -1.
        /// </summary>
        public void FetchIds(TMP_SpriteAsset spriteAsset)
        {
            if (!string.IsNullOrEmpty(this.spriteNameXbox)) spriteIdXbox = spriteAsset.GetSpriteIndexFromName(this.spriteNameXbox);
            if (!string.IsNullOrEmpty(this.spriteNamePS4)) spriteIdPS4 = spriteAsset.GetSpriteIndexFromName(this.spriteNamePS4);
            if (!string.IsNullOrEmpty(this.spriteNameMouse)) spriteIdMouse = spriteAsset.GetSpriteIndexFromName(this.spriteNameMouse);
            if (!string.IsNullOrEmpty(this.spriteNameKey)) spriteIdKey = spriteAsset.GetSpriteIndexFromName(this.spriteNameKey);
        }
    }
    
    /// <summary>
    /// Filled by the constructor. getBindingDisplayText searches it, and the first match wins.
    /// </summary>
    private List<InputSymbol> symbols;

    /// <summary>
    /// Walks the action's bindings in order and uses the first one with display text. Keyboard and
    /// mouse text gets a cyan color tag unless skipColor is set, while gamepad text stays plain. An
    /// unknown action, or one with no displayable binding, gives an empty string.
    /// </summary>
    public string getInputName(string actionName, bool skipColor = false, bool forceGamepad = false)
    {
        string s = string.Empty;
        var action = GetPlayerActionByName(actionName);
        if (action != null)
        {
            for (int i = 0; i < action.UnfilteredBindings.Count; i++)
            {
                s = getBindingDisplayText(action.UnfilteredBindings[i], forceGamepad);
                if (!string.IsNullOrEmpty(s))
                {
                    break;
                }
            }
        }
        if (!string.IsNullOrEmpty(s))
        {
            if (isGamepad || skipColor || forceGamepad) return s;
            return "<color=#00ffffff>" + s + "</color>";
        }
        return s;
    }

    /// <summary>
    /// For a gamepad, whether current or forced, only device bindings match symbols; otherwise only
    /// mouse and key bindings do. A symbol with a sprite id becomes a sprite tag. A key without a
    /// sprite falls back to its uppercase name, so run's LeftShift shows "LEFT SHIFT". Anything
    /// else gives empty, and getInputName then tries the next binding.
    /// </summary>
    private string getBindingDisplayText(BindingSource binding, bool forceGamepad = false)
    {
        InputSymbol symbol = null;
        if (isGamepad || forceGamepad)
        {
            if (binding is DeviceBindingSource)
            {
                var sourceKey = ((DeviceBindingSource)binding).Control;
                symbol = symbols.Find(x => x.input == sourceKey);
            }
        }
        if (!isGamepad && !forceGamepad && binding is MouseBindingSource)
        {
            var sourceKey = ((MouseBindingSource)binding).Control;
            symbol = symbols.Find(x => x.mouseInput == sourceKey);
        }
        if (!isGamepad && !forceGamepad && binding is KeyBindingSource)
        {
            // Only the first key of a key binding is considered.
            var sourceKey = ((KeyBindingSource)binding).Control.GetInclude(0);
            symbol = symbols.Find(x => x.keyInput == sourceKey);
        }
        if (symbol != null)
        {
            var spriteId = -1;
            if (isGamepad || forceGamepad)
            {
                spriteId = isPs4Gamepad ? symbol.spriteIdPS4 : symbol.spriteIdXbox;
            }
            else
            {
                // A mouse sprite wins over a key sprite.
                if (symbol.spriteIdMouse >= 0) spriteId = symbol.spriteIdMouse;
                else spriteId = symbol.spriteIdKey;
            }

            if (spriteId >= 0) return "<sprite=" + spriteId + ">";
        }
        if (!isGamepad && !forceGamepad && binding is KeyBindingSource)
        {
            var key = ((KeyBindingSource)binding).Control.GetInclude(0);

            string s = key.ToString().ToUpper();
            if (s == "LEFTSHIFT")
                s = "LEFT SHIFT";
            if (s == "LEFTCONTROL")
                s = "LEFT CONTROL";
            return s;
        }
        return string.Empty;
    }

    /// <summary>
    /// Static, so it can be called without an action set. It reads InControl's global any-key flag.
    /// </summary>
    public static bool anyGamepadButtonDown()
    {
        return InputManager.AnyKeyIsPressed;
    }
    /// <summary>
    /// Counts any InControl key press plus a left mouse click this frame.
    /// </summary>
    public bool anyKeyPressed()
    {
        return InputManager.AnyKeyIsPressed || gui_tap.WasPressed;
    }
    /// <summary>
    /// Counts only while the last device was a gamepad. It then needs a stick past half deflection,
    /// a gui step, or a fresh action or pause press.
    /// </summary>
    public bool anyGamepadInputPressed()
    {
        return isGamepad && (move.magnitude > 0.5f || gui_move_x != 0 || gui_move_y != 0 || action.WasPressed || pause.WasPressed);
    }
}
