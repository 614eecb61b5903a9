// Stand-in for InControl.InputDevice / InputManager / BindingListenOptions (InControl input plug-in):
// replacement with no devices: the active device is the null device named "None", the device list is
// empty. The listen options keep what the game sets on them; PlayerAction.AddBinding applies
// UnsetDuplicateBindingsOnSet and MaxAllowedBindingsPerType.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace InControl
{
    public class InputDevice
    {
        public static readonly InputDevice Null = new InputDevice("None");

        public string Name { get; protected set; }

        public InputDeviceClass DeviceClass { get; protected set; }

        public InputDeviceStyle DeviceStyle { get; protected set; }

        public InputDevice(string name)
        {
            Name = name;
            DeviceClass = InputDeviceClass.Unknown;
            DeviceStyle = InputDeviceStyle.Unknown;
        }
    }

    public static class InputManager
    {
        private static readonly ReadOnlyCollection<InputDevice> devices =
            new ReadOnlyCollection<InputDevice>(new List<InputDevice>());

        public static InputDevice ActiveDevice
        {
            get { return InputDevice.Null; }
        }

        public static ReadOnlyCollection<InputDevice> Devices
        {
            get { return devices; }
        }
    }

    public class BindingListenOptions
    {
        public bool IncludeUnknownControllers;

        public bool IncludeMouseButtons;

        public bool IncludeMouseScrollWheel;

        public bool IncludeModifiersAsFirstClassKeys;

        // 0: no limit.
        public uint MaxAllowedBindingsPerType;

        public bool UnsetDuplicateBindingsOnSet;

        // Asked about a binding heard while listening; false throws it away.
        public Func<PlayerAction, BindingSource, bool> OnBindingFound;

        public Action<PlayerAction, BindingSource> OnBindingAdded;

        public Action<PlayerAction, BindingSource, BindingSourceRejectionType> OnBindingRejected;
    }
}
