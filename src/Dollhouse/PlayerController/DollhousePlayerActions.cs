/*
 * Declares the game's input actions on InControl's PlayerActionSet and builds a set with default
 * bindings. The constructor creates every named action and combines groups of four into two-axis
 * actions, so movement, rotation, the right stick and UI navigation can each be read as one
 * vector. CreateWithDefaultBindings adds keyboard, mouse and gamepad defaults and sets how
 * rebinding by listening behaves: Escape aborts a capture, and a new keyboard or mouse binding
 * replaces the action's other keyboard and mouse bindings. Changes of the last used input type and
 * each added binding are reported to the DollhouseAPI singleton and its options menu.
 */
using InControl;

namespace Dollhouse.PlayerController
{
    using Key = InControl.Key;
    /// <summary>
    /// Every public field is assigned in the constructor, so a set made with new has all actions
    /// but no bindings.
    /// </summary>
    public class DollhousePlayerActions : PlayerActionSet
    {
        public PlayerAction Interact;
        public PlayerAction DoAction;
        public PlayerAction Sprint;
        public PlayerAction Crouch;
        public PlayerAction ToggleLight;
        public PlayerAction MoveLeft;
        public PlayerAction MoveRight;
        public PlayerAction MoveForward;
        public PlayerAction MoveBackward;
        /// <summary>
        /// These composites read their values from the single actions created in the constructor,
        /// and those single actions stay readable on their own.
        /// </summary>
        public PlayerTwoAxisAction Move;
        /// <summary>
        /// Variants that take only one axis of the movement actions.
        /// </summary>
        public PlayerTwoAxisAction VerticleMoveOnly;
        public PlayerTwoAxisAction HorizontalMoveOnly;

        public PlayerAction RotateUp;
        public PlayerAction RotateDown;
        public PlayerAction RotateLeft;
        public PlayerAction RotateRight;
        /// <summary>
        /// Rotate starts as the same object as RotateDefault; assigning another axis to Rotate
        /// changes what readers of Rotate get, while RotateDefault keeps the mouse and right-stick
        /// axis.
        /// </summary>
        public PlayerTwoAxisAction RotateDefault;
        public PlayerTwoAxisAction Rotate;

        public PlayerAction LookBackLeft;
        public PlayerAction LookBackRight;

        public PlayerAction ItemIncrement;
        public PlayerAction ItemDecrement;

        public PlayerAction Pause;
        public PlayerAction Submit;
        public PlayerAction Cancel;

        public PlayerAction SightSwap;
        public PlayerAction Scoreboard;

        public PlayerAction UseChalk;
        public PlayerAction PlayMemory;
        public PlayerAction UseFlash;
        public PlayerAction Nightvision;

        /// <summary>
        /// Fills the unused directions of the one-axis movement composites; it gets no default
        /// binding and is not public.
        /// </summary>
        private PlayerAction NullInput;

        public PlayerAction RStickUp;
        public PlayerAction RStickDown;
        public PlayerAction RStickLeft;
        public PlayerAction RStickRight;
        public PlayerTwoAxisAction RStickAxis;

        public PlayerAction DPadUp;
        public PlayerAction DPadDown;
        public PlayerAction DPadLeft;
        public PlayerAction DPadRight;

        public PlayerAction UIUp;
        public PlayerAction UIDown;
        public PlayerAction UILeft;
        public PlayerAction UIRight;
        public PlayerTwoAxisAction UIAxis;

        public PlayerAction MouseWheelUp;
        public PlayerAction MouseWheelDown;

        public PlayerAction UIAction3;
        public PlayerAction UIAction4;

        public PlayerAction UIL1;
        public PlayerAction UIL2;
        public PlayerAction UIL3;

        public PlayerAction UIR1;
        public PlayerAction UIR2;
        public PlayerAction UIR3;

        public PlayerAction UIIncrement;
        public PlayerAction UIDecrement;

        public PlayerAction TextboxEscape;
        public PlayerAction PressToContinue;

        public DollhousePlayerActions()
        {
            // Each string becomes the action's Name, which the binding log further down prints.
            Submit = CreatePlayerAction("Submit");
            Cancel = CreatePlayerAction("Cancel");
            Interact = CreatePlayerAction("Interact");
            DoAction = CreatePlayerAction("Do Action");
            Sprint = CreatePlayerAction("Sprint");
            Crouch = CreatePlayerAction("Crouch");
            ToggleLight = CreatePlayerAction("Toggle Light");
            MoveLeft = CreatePlayerAction("Move Left");
            MoveRight = CreatePlayerAction("Move Right");
            MoveForward = CreatePlayerAction("Move Foward");
            MoveBackward = CreatePlayerAction("Move Backward");
            // Arguments run negative X, positive X, negative Y, positive Y, so holding W reads (0,
            // 1) and holding A reads (-1, 0).
            Move = CreateTwoAxisPlayerAction(MoveLeft, MoveRight, MoveBackward, MoveForward);

            NullInput = CreatePlayerAction("Null Input");
            // With NullInput on both Y ends, HorizontalMoveOnly reads X from MoveLeft and
            // MoveRight while Y stays at 0 as long as NullInput is unbound; VerticleMoveOnly does
            // the same for Y. These share their actions with Move, so rebinding MoveLeft changes
            // every composite built on it.
            HorizontalMoveOnly = CreateTwoAxisPlayerAction(MoveLeft, MoveRight, NullInput, NullInput);
            VerticleMoveOnly = CreateTwoAxisPlayerAction(NullInput, NullInput, MoveBackward, MoveForward);

            RotateLeft = CreatePlayerAction("Rotate Left");
            RotateRight = CreatePlayerAction("Rotate Right");
            RotateUp = CreatePlayerAction("Rotate Up");
            RotateDown = CreatePlayerAction("Rotate Down");
            RotateDefault = CreateTwoAxisPlayerAction(RotateLeft, RotateRight, RotateDown, RotateUp);
            // Both fields now hold one object.
            Rotate = RotateDefault;

            LookBackLeft = CreatePlayerAction("Look Left");
            LookBackRight = CreatePlayerAction("Look Right");

            ItemIncrement = CreatePlayerAction("Increment Current Item Focus");
            ItemDecrement = CreatePlayerAction("Decrement Current Item Focus");

            Pause = CreatePlayerAction("Pause");
            SightSwap = CreatePlayerAction("Sight Swap");
            Scoreboard = CreatePlayerAction("Scoreboard");

            UseChalk = CreatePlayerAction("Doodle");
            PlayMemory = CreatePlayerAction("Play Memory");
            UseFlash = CreatePlayerAction("Flash");
            Nightvision = CreatePlayerAction("Nightvision");

            RStickUp = CreatePlayerAction("RStick Up");
            RStickDown = CreatePlayerAction("RStick Down");
            RStickLeft = CreatePlayerAction("RStick Left");
            RStickRight = CreatePlayerAction("RStick Right");
            RStickAxis = CreateTwoAxisPlayerAction(RStickLeft, RStickRight, RStickDown, RStickUp);

            DPadUp = CreatePlayerAction("DPad Up");
            DPadDown = CreatePlayerAction("DPad Down");
            DPadLeft = CreatePlayerAction("DPad Left");
            DPadRight = CreatePlayerAction("DPad Right");

            UIUp = CreatePlayerAction("UI Up");
            UIDown = CreatePlayerAction("UI Down");
            UILeft = CreatePlayerAction("UI Left");
            UIRight = CreatePlayerAction("UI Right");

            UIAxis = CreateTwoAxisPlayerAction(UILeft, UIRight, UIDown, UIUp);

            MouseWheelUp = CreatePlayerAction("Mouse Wheel Up");
            MouseWheelDown = CreatePlayerAction("Mouse Wheel Down");

            UIAction3 = CreatePlayerAction("UI Action 3");
            UIAction4 = CreatePlayerAction("UI Action 4");

            UIL1 = CreatePlayerAction("UI L1");
            UIL2 = CreatePlayerAction("UI L2");
            UIL3 = CreatePlayerAction("UI L3");


            UIR1 = CreatePlayerAction("UI R1");
            UIR2 = CreatePlayerAction("UI R2");
            UIR3 = CreatePlayerAction("UI R3");

            UIIncrement = CreatePlayerAction("UI Increment");
            UIDecrement = CreatePlayerAction("UI Decrement");

            TextboxEscape = CreatePlayerAction("Textbox Escape");
            PressToContinue = CreatePlayerAction("Press to Continue");

            // Runs on every change of the last input type, for example from keyboard to gamepad,
            // and needs DollhouseAPI's instance to exist then; the argument is ignored.
            OnLastInputTypeChanged += (x) => Singleton<DollhouseAPI>.Instance.ControlsUpdate();
        }

        /// <summary>
        /// InControl also restores default bindings when bindings are reset, so the calls below set
        /// both the starting layout and the reset layout.
        /// </summary>
        public static DollhousePlayerActions CreateWithDefaultBindings()
        {
            DollhousePlayerActions actions = new DollhousePlayerActions(); // Calls the constructor above.

            // Return is shared by Submit and TextboxEscape, and Escape by Cancel, PressToContinue
            // and Pause; one press fires every action holding the key, and the reading code
            // decides which one responds.
            actions.Submit.AddDefaultBinding(Key.Return);
            actions.Submit.AddDefaultBinding(Key.Space);
            actions.Cancel.AddDefaultBinding(Key.Escape);
            actions.TextboxEscape.AddDefaultBinding(Key.Return);
            actions.PressToContinue.AddDefaultBinding(Key.Escape);

            // Gamepad Action1 likewise drives Submit, TextboxEscape, PressToContinue and Interact.
            actions.Submit.AddDefaultBinding(InputControlType.Action1);
            actions.Cancel.AddDefaultBinding(InputControlType.Action2);
            actions.TextboxEscape.AddDefaultBinding(InputControlType.Action1);
            actions.PressToContinue.AddDefaultBinding(InputControlType.Action1);

            actions.Interact.AddDefaultBinding(Key.E);
            actions.Interact.AddDefaultBinding(InputControlType.Action1); // Xbox A
            actions.DoAction.AddDefaultBinding(Key.Space);
            actions.DoAction.AddDefaultBinding(InputControlType.LeftTrigger);
            actions.Sprint.AddDefaultBinding(Key.LeftShift);
            actions.Sprint.AddDefaultBinding(InputControlType.LeftStickButton);
            actions.Crouch.AddDefaultBinding(Key.LeftControl);
            // Action2 drives Cancel, Crouch and ToggleLight, so one gamepad press reports all
            // three.
            actions.Crouch.AddDefaultBinding(InputControlType.Action2); // Xbox B
            actions.ToggleLight.AddDefaultBinding(Key.F);
            actions.ToggleLight.AddDefaultBinding(InputControlType.Action2); // Xbox B

            // Each direction gets WASD, an arrow key and a left-stick direction, all feeding Move
            // and the one-axis composites.
            actions.MoveLeft.AddDefaultBinding(Key.A);
            actions.MoveRight.AddDefaultBinding(Key.D);
            actions.MoveForward.AddDefaultBinding(Key.W);
            actions.MoveBackward.AddDefaultBinding(Key.S);
            actions.MoveLeft.AddDefaultBinding(Key.LeftArrow);
            actions.MoveRight.AddDefaultBinding(Key.RightArrow);
            actions.MoveForward.AddDefaultBinding(Key.UpArrow);
            actions.MoveBackward.AddDefaultBinding(Key.DownArrow);

            actions.MoveLeft.AddDefaultBinding(InputControlType.LeftStickLeft);
            actions.MoveRight.AddDefaultBinding(InputControlType.LeftStickRight);
            actions.MoveForward.AddDefaultBinding(InputControlType.LeftStickUp);
            actions.MoveBackward.AddDefaultBinding(InputControlType.LeftStickDown);

            // Mouse movement and the right stick both feed RotateDefault; the right-stick
            // directions are also bound to the RStick actions, so the stick reports through both
            // composites.
            actions.RotateUp.AddDefaultBinding(Mouse.PositiveY);
            actions.RotateDown.AddDefaultBinding(Mouse.NegativeY);
            actions.RotateLeft.AddDefaultBinding(Mouse.NegativeX);
            actions.RotateRight.AddDefaultBinding(Mouse.PositiveX);
            actions.RotateUp.AddDefaultBinding(InputControlType.RightStickUp);
            actions.RotateDown.AddDefaultBinding(InputControlType.RightStickDown);
            actions.RotateLeft.AddDefaultBinding(InputControlType.RightStickLeft);
            actions.RotateRight.AddDefaultBinding(InputControlType.RightStickRight);

            actions.LookBackLeft.AddDefaultBinding(Key.Q);
            actions.LookBackLeft.AddDefaultBinding(InputControlType.LeftBumper);
            actions.LookBackRight.AddDefaultBinding(Key.R);
            actions.LookBackRight.AddDefaultBinding(InputControlType.RightBumper);

            // Scroll wheel and D-pad up and down are bound here and again to UIIncrement,
            // UIDecrement, MouseWheelUp, MouseWheelDown, DPadUp and DPadDown, so one notch or
            // press reports on several actions.
            actions.ItemIncrement.AddDefaultBinding(Mouse.PositiveScrollWheel);
            actions.ItemIncrement.AddDefaultBinding(InputControlType.DPadUp);
            actions.ItemDecrement.AddDefaultBinding(Mouse.NegativeScrollWheel);
            actions.ItemDecrement.AddDefaultBinding(InputControlType.DPadDown);

            actions.Pause.AddDefaultBinding(Key.Escape);
            actions.Pause.AddDefaultBinding(InputControlType.Command);
            // Gamepad Action4 swaps sight and also drives UIAction4.
            actions.SightSwap.AddDefaultBinding(Mouse.RightButton);
            actions.SightSwap.AddDefaultBinding(InputControlType.Action4);
            actions.Scoreboard.AddDefaultBinding(Key.Tab);
            actions.Scoreboard.AddDefaultBinding(InputControlType.TouchPadButton);

            actions.UseFlash.AddDefaultBinding(Mouse.LeftButton);
            actions.UseFlash.AddDefaultBinding(InputControlType.RightTrigger);

            actions.UseChalk.AddDefaultBinding(Key.T);
            actions.UseChalk.AddDefaultBinding(InputControlType.RightStickButton);

            actions.RStickUp.AddDefaultBinding(InputControlType.RightStickUp);
            actions.RStickDown.AddDefaultBinding(InputControlType.RightStickDown);
            actions.RStickLeft.AddDefaultBinding(InputControlType.RightStickLeft);
            actions.RStickRight.AddDefaultBinding(InputControlType.RightStickRight);

            actions.DPadUp.AddDefaultBinding(InputControlType.DPadUp);
            actions.DPadDown.AddDefaultBinding(InputControlType.DPadDown);
            actions.DPadLeft.AddDefaultBinding(InputControlType.DPadLeft);
            actions.DPadRight.AddDefaultBinding(InputControlType.DPadRight);

            // UI navigation takes the same D-pad, left-stick, WASD and arrow inputs as movement.
            actions.UIUp.AddDefaultBinding(InputControlType.DPadUp);
            actions.UIUp.AddDefaultBinding(InputControlType.LeftStickUp);
            actions.UIUp.AddDefaultBinding(Key.W);
            actions.UIUp.AddDefaultBinding(Key.UpArrow);

            actions.UIDown.AddDefaultBinding(InputControlType.DPadDown);
            actions.UIDown.AddDefaultBinding(InputControlType.LeftStickDown);
            actions.UIDown.AddDefaultBinding(Key.S);
            actions.UIDown.AddDefaultBinding(Key.DownArrow);

            actions.UILeft.AddDefaultBinding(InputControlType.DPadLeft);
            actions.UILeft.AddDefaultBinding(InputControlType.LeftStickLeft);
            actions.UILeft.AddDefaultBinding(Key.A);
            actions.UILeft.AddDefaultBinding(Key.LeftArrow);

            actions.UIRight.AddDefaultBinding(InputControlType.DPadRight);
            actions.UIRight.AddDefaultBinding(InputControlType.LeftStickRight);
            actions.UIRight.AddDefaultBinding(Key.D);
            actions.UIRight.AddDefaultBinding(Key.RightArrow);

            actions.MouseWheelUp.AddDefaultBinding(Mouse.PositiveScrollWheel);
            actions.MouseWheelDown.AddDefaultBinding(Mouse.NegativeScrollWheel);

            actions.UIAction3.AddDefaultBinding(InputControlType.Action3); // Xbox X
            actions.UIAction3.AddDefaultBinding(Key.E);
            actions.UIAction4.AddDefaultBinding(InputControlType.Action4); // Xbox Y
            actions.UIAction4.AddDefaultBinding(Key.F);

            actions.UIL1.AddDefaultBinding(InputControlType.LeftBumper); // Xbox LB
            actions.UIL1.AddDefaultBinding(Key.Q);
            actions.UIL2.AddDefaultBinding(InputControlType.LeftTrigger);
            // Key1 and Key2 are the digit keys on the top row.
            actions.UIL2.AddDefaultBinding(Key.Key1);
            actions.UIL3.AddDefaultBinding(InputControlType.LeftStickButton);
            actions.UIL3.AddDefaultBinding(Key.Z);

            actions.UIR1.AddDefaultBinding(InputControlType.RightBumper); // Xbox RB
            actions.UIR1.AddDefaultBinding(Key.R);
            actions.UIR2.AddDefaultBinding(InputControlType.RightTrigger);
            actions.UIR2.AddDefaultBinding(Key.Key2);
            actions.UIR3.AddDefaultBinding(InputControlType.RightStickButton);
            actions.UIR3.AddDefaultBinding(Key.X);

            actions.UIIncrement.AddDefaultBinding(InputControlType.DPadUp);
            actions.UIIncrement.AddDefaultBinding(Mouse.PositiveScrollWheel);
            actions.UIDecrement.AddDefaultBinding(InputControlType.DPadDown);
            actions.UIDecrement.AddDefaultBinding(Mouse.NegativeScrollWheel);

            // These options apply only to bindings captured from player input, not to the defaults
            // above. UnsetDuplicateBindingsOnSet removes a newly captured binding from any other
            // action in the set, so rebinding cannot put one input on two actions even though the
            // defaults share keys.
            actions.ListenOptions.UnsetDuplicateBindingsOnSet = true;
            actions.ListenOptions.IncludeUnknownControllers = true;
            // Keys and mouse inputs are different binding source types, so this cap of one per
            // type would still let an action keep one key and one mouse input; the OnBindingAdded
            // handler removes that pair.
            actions.ListenOptions.MaxAllowedBindingsPerType = 1;
            actions.ListenOptions.IncludeMouseButtons = true;
            // Lets keys such as Shift and Control be captured on their own, as the LeftShift and
            // LeftControl defaults use them.
            actions.ListenOptions.IncludeModifiersAsFirstClassKeys = true;
            actions.ListenOptions.IncludeMouseScrollWheel = true;
            // Returning false drops the captured binding, and true lets InControl go on to add it.
            // Escape is never accepted: pressing it during a capture stops listening and asks the
            // options menu to cancel the rebinding.
            actions.ListenOptions.OnBindingFound = (action, binding) =>
            {
                if (binding == new KeyBindingSource(Key.Escape))
                {
                    action.StopListeningForBinding();
                    var api = Singleton<DollhouseAPI>.Instance;
                    // If any link from the API to the options menu is missing, only the cancel
                    // call is skipped; listening has already stopped.
                    if (api != null && api.UI != null && api.UI.options != null)
                        api.UI.options.CancelRebinding();
                    return false;
                }
                return true;
            };

            // For a keyboard or mouse binding, every other keyboard or mouse binding with a
            // different Name is removed, so one of them remains. If Interact holds E and the
            // player binds the left mouse button, E goes and the mouse button plus gamepad Action1
            // remain. A gamepad binding leaves the action's other bindings alone.
            actions.ListenOptions.OnBindingAdded += (action, binding) =>
            {
                UnityEngine.Debug.Log("Binding updated for " + action.Name + "... " + binding.DeviceName + ": " + binding.Name);

                if (binding.DeviceClass == InputDeviceClass.Keyboard || binding.DeviceClass == InputDeviceClass.Mouse)
                {
                    foreach (var existingBinding in action.Bindings)
                    {
                        if (existingBinding.DeviceClass == InputDeviceClass.Keyboard || existingBinding.DeviceClass == InputDeviceClass.Mouse)
                        {
                            if (binding.Name != existingBinding.Name)
                            {
                                action.RemoveBinding(existingBinding);
                            }
                        }
                    }
                }

                // The options menu is refreshed after every added binding, from any device, when
                // the API chain exists.
                var newAPI = Singleton<DollhouseAPI>.Instance;
                if (newAPI != null && newAPI.UI != null && newAPI.UI.options != null)
                    newAPI.UI.options.RebindOptionsUpdate();
            };
            // A rejected binding only produces a log line with InControl's reason.
            actions.ListenOptions.OnBindingRejected += (action, binding, reason) =>
                UnityEngine.Debug.Log("Binding rejected... " + reason);
                

            // The returned set holds the default bindings and listen options, and bindings the
            // player changes are stored on this instance.
            return actions;
        }
    }
}
