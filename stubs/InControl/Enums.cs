// Stand-in for the InControl enums (InControl input plug-in): plain replacement with the keys, mouse
// controls, gamepad controls and device kinds the game binds and shows.
namespace InControl
{
    public enum Key
    {
        None,
        Shift,
        Alt,
        Command,
        Control,
        LeftShift,
        LeftAlt,
        LeftCommand,
        LeftControl,
        RightShift,
        RightAlt,
        RightCommand,
        RightControl,
        Escape,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Key0, Key1, Key2, Key3, Key4, Key5, Key6, Key7, Key8, Key9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Backquote,
        Minus,
        Equal,
        Backspace,
        Tab,
        LeftBracket,
        RightBracket,
        Backslash,
        Semicolon,
        Quote,
        Return,
        Comma,
        Period,
        Slash,
        Space,
        Insert,
        Delete,
        Home,
        End,
        PageUp,
        PageDown,
        LeftArrow,
        RightArrow,
        UpArrow,
        DownArrow,
        Pad0, Pad1, Pad2, Pad3, Pad4, Pad5, Pad6, Pad7, Pad8, Pad9,
        Numlock,
        PadDivide,
        PadMultiply,
        PadMinus,
        PadPlus,
        PadEnter,
        PadPeriod,
        CapsLock,
        ScrollLock,
        Pause,
        PrintScreen,
    }

    public enum Mouse
    {
        None,
        LeftButton,
        RightButton,
        MiddleButton,
        NegativeX,
        PositiveX,
        NegativeY,
        PositiveY,
        PositiveScrollWheel,
        NegativeScrollWheel,
    }

    /// <summary>
    /// Far shorter than InControl's InputControlType, which also has Start, Back, Select and more.
    /// Only the names here parse from a saved token.
    /// </summary>
    public enum InputControlType
    {
        None,
        LeftStickUp,
        LeftStickDown,
        LeftStickLeft,
        LeftStickRight,
        LeftStickButton,
        RightStickUp,
        RightStickDown,
        RightStickLeft,
        RightStickRight,
        RightStickButton,
        DPadUp,
        DPadDown,
        DPadLeft,
        DPadRight,
        LeftTrigger,
        RightTrigger,
        LeftBumper,
        RightBumper,
        Action1,
        Action2,
        Action3,
        Action4,
        Command,
        TouchPadButton,
    }

    public enum InputDeviceClass
    {
        Unknown,
        Controller,
        Keyboard,
        Mouse,
    }

    public enum InputDeviceStyle
    {
        Unknown,
        Xbox360,
        XboxOne,
        PlayStation4,
        Steam,
    }

    public enum BindingSourceType
    {
        None,
        DeviceBindingSource,
        KeyBindingSource,
        MouseBindingSource,
    }

    public enum BindingSourceRejectionType
    {
        None,
        DuplicateBindingOnAction,
        DuplicateBindingOnActionSet,
    }
}
