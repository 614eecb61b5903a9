// Stand-in for InControl's binding sources (InControl input plug-in): replacement. A binding names a
// key combination, a mouse control or a gamepad control, compares by what it names, has a display name,
// and reads 0 because no device is attached here. Each also writes itself to, and reads itself from, a
// short token used by PlayerActionSet.Save/Load.
using System;
using System.Collections.Generic;
using System.Text;

namespace InControl
{
    public abstract class BindingSource : IEquatable<BindingSource>
    {
        public abstract string Name { get; }

        public abstract string DeviceName { get; }

        public abstract InputDeviceClass DeviceClass { get; }

        public abstract InputDeviceStyle DeviceStyle { get; }

        public abstract BindingSourceType BindingSourceType { get; }

        // The action this binding belongs to, if any.
        public PlayerAction BoundTo { get; internal set; }

        // No keyboard, mouse or gamepad reaches the game here, so every control rests at 0.
        public virtual float GetValue(InputDevice inputDevice)
        {
            return 0f;
        }

        public abstract bool Equals(BindingSource other);

        internal abstract string SaveToken();

        public override bool Equals(object other)
        {
            return Equals(other as BindingSource);
        }

        public override int GetHashCode()
        {
            return SaveToken().GetHashCode();
        }

        public static bool operator ==(BindingSource a, BindingSource b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return false;
            return a.Equals(b);
        }

        public static bool operator !=(BindingSource a, BindingSource b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return DeviceName + ": " + Name;
        }

        // "LeftStickUp" -> "Left Stick Up", "Action1" -> "Action 1", "Key1" -> "1", "F1" -> "F1".
        internal static string Words(string identifier)
        {
            if (identifier.StartsWith("Key", StringComparison.Ordinal) && identifier.Length == 4 && char.IsDigit(identifier[3]))
                return identifier.Substring(3);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < identifier.Length; i++)
            {
                char c = identifier[i];
                bool boundary = i > 0 && (char.IsUpper(c) && !char.IsUpper(identifier[i - 1])
                                          || char.IsDigit(c) && char.IsLower(identifier[i - 1]));
                if (boundary)
                    sb.Append(' ');
                sb.Append(c);
            }
            return sb.ToString();
        }

        // Reads a token written by SaveToken; null when it is not one.
        internal static BindingSource Parse(string token)
        {
            if (token == null || token.Length < 3 || token[1] != ':')
                return null;
            string body = token.Substring(2);
            switch (token[0])
            {
                case 'K':
                    {
                        List<Key> keys = new List<Key>();
                        foreach (string part in body.Split('+'))
                        {
                            Key key;
                            if (!Enum.TryParse(part, false, out key) || !Enum.IsDefined(typeof(Key), key) || key == Key.None)
                                return null;
                            keys.Add(key);
                        }
                        return new KeyBindingSource(keys.ToArray());
                    }
                case 'M':
                    {
                        Mouse mouse;
                        if (!Enum.TryParse(body, false, out mouse) || !Enum.IsDefined(typeof(Mouse), mouse) || mouse == Mouse.None)
                            return null;
                        return new MouseBindingSource(mouse);
                    }
                case 'D':
                    {
                        InputControlType control;
                        if (!Enum.TryParse(body, false, out control) || !Enum.IsDefined(typeof(InputControlType), control) || control == InputControlType.None)
                            return null;
                        return new DeviceBindingSource(control);
                    }
                default:
                    return null;
            }
        }
    }

    // One or more keys pressed together (modifiers first).
    public struct KeyCombo : IEquatable<KeyCombo>
    {
        private Key[] includes;

        public KeyCombo(params Key[] keys)
        {
            includes = new Key[0];
            if (keys != null)
                foreach (Key key in keys)
                    AddInclude(key);
        }

        public int IncludeCount
        {
            get { return includes == null ? 0 : includes.Length; }
        }

        public void AddInclude(Key key)
        {
            if (key == Key.None)
                return;
            Key[] old = includes ?? new Key[0];
            if (Array.IndexOf(old, key) >= 0)
                return;
            Key[] grown = new Key[old.Length + 1];
            Array.Copy(old, grown, old.Length);
            grown[old.Length] = key;
            includes = grown;
        }

        public Key GetInclude(int index)
        {
            if (includes == null || index < 0 || index >= includes.Length)
                return Key.None;
            return includes[index];
        }

        public string Name
        {
            get
            {
                if (IncludeCount == 0)
                    return string.Empty;
                string[] names = new string[includes.Length];
                for (int i = 0; i < includes.Length; i++)
                    names[i] = BindingSource.Words(includes[i].ToString());
                return string.Join(" + ", names);
            }
        }

        internal string Token
        {
            get
            {
                if (IncludeCount == 0)
                    return string.Empty;
                string[] names = new string[includes.Length];
                for (int i = 0; i < includes.Length; i++)
                    names[i] = includes[i].ToString();
                return string.Join("+", names);
            }
        }

        public bool Equals(KeyCombo other)
        {
            if (IncludeCount != other.IncludeCount)
                return false;
            for (int i = 0; i < IncludeCount; i++)
                if (Array.IndexOf(other.includes, includes[i]) < 0)
                    return false;
            return true;
        }

        public override bool Equals(object other)
        {
            return other is KeyCombo && Equals((KeyCombo)other);
        }

        public override int GetHashCode()
        {
            int hash = 0;
            for (int i = 0; i < IncludeCount; i++)
                hash ^= includes[i].GetHashCode();
            return hash;
        }

        public static bool operator ==(KeyCombo a, KeyCombo b) { return a.Equals(b); }
        public static bool operator !=(KeyCombo a, KeyCombo b) { return !a.Equals(b); }

        public override string ToString()
        {
            return Name;
        }
    }

    public class KeyBindingSource : BindingSource
    {
        public KeyCombo Control { get; protected set; }

        public KeyBindingSource(KeyCombo keyCombo)
        {
            Control = keyCombo;
        }

        public KeyBindingSource(params Key[] keys)
        {
            Control = new KeyCombo(keys);
        }

        public override string Name { get { return Control.Name; } }
        public override string DeviceName { get { return "Keyboard"; } }
        public override InputDeviceClass DeviceClass { get { return InputDeviceClass.Keyboard; } }
        public override InputDeviceStyle DeviceStyle { get { return InputDeviceStyle.Unknown; } }
        public override BindingSourceType BindingSourceType { get { return BindingSourceType.KeyBindingSource; } }

        public override bool Equals(BindingSource other)
        {
            KeyBindingSource key = other as KeyBindingSource;
            return !ReferenceEquals(key, null) && key.Control == Control;
        }

        internal override string SaveToken()
        {
            return "K:" + Control.Token;
        }
    }

    public class MouseBindingSource : BindingSource
    {
        public Mouse Control { get; protected set; }

        public MouseBindingSource(Mouse mouseControl)
        {
            Control = mouseControl;
        }

        public override string Name { get { return Words(Control.ToString()); } }
        public override string DeviceName { get { return "Mouse"; } }
        public override InputDeviceClass DeviceClass { get { return InputDeviceClass.Mouse; } }
        public override InputDeviceStyle DeviceStyle { get { return InputDeviceStyle.Unknown; } }
        public override BindingSourceType BindingSourceType { get { return BindingSourceType.MouseBindingSource; } }

        public override bool Equals(BindingSource other)
        {
            MouseBindingSource mouse = other as MouseBindingSource;
            return !ReferenceEquals(mouse, null) && mouse.Control == Control;
        }

        internal override string SaveToken()
        {
            return "M:" + Control;
        }
    }

    // A control of whichever gamepad drives the action set; none is attached here.
    public class DeviceBindingSource : BindingSource
    {
        public InputControlType Control { get; protected set; }

        public DeviceBindingSource(InputControlType control)
        {
            Control = control;
        }

        public override string Name { get { return Words(Control.ToString()); } }
        public override string DeviceName { get { return Device.Name; } }
        public override InputDeviceClass DeviceClass { get { return InputDeviceClass.Controller; } }
        public override InputDeviceStyle DeviceStyle { get { return Device.DeviceStyle; } }
        public override BindingSourceType BindingSourceType { get { return BindingSourceType.DeviceBindingSource; } }

        private InputDevice Device
        {
            get
            {
                InputDevice device = BoundTo != null && BoundTo.Owner != null ? BoundTo.Owner.Device : null;
                return device ?? InputManager.ActiveDevice;
            }
        }

        public override bool Equals(BindingSource other)
        {
            DeviceBindingSource device = other as DeviceBindingSource;
            return !ReferenceEquals(device, null) && device.Control == Control;
        }

        internal override string SaveToken()
        {
            return "D:" + Control;
        }
    }
}
