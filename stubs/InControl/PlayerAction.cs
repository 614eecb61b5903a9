// Stand-in for InControl.PlayerAction / PlayerTwoAxisAction (InControl input plug-in): replacement.
// Bindings are real: default bindings, added and removed bindings, reset to defaults, and listening for
// a new binding (which, with no device attached, never hears one). A binding given to AddBinding is set
// as InControl sets one heard while listening, under the set's listen options: with
// UnsetDuplicateBindingsOnSet it is first taken off every action of the set, and with
// MaxAllowedBindingsPerType the action's oldest bindings of its type make room for it; defaults, reset and
// Load bind as they are. An action's value is read from its bindings, which all rest at 0 here: no action
// is ever pressed, so none is pressed or released in a frame.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
    public class PlayerAction
    {
        private readonly List<BindingSource> defaultBindings = new List<BindingSource>();
        private readonly List<BindingSource> bindings = new List<BindingSource>();
        private ReadOnlyCollection<BindingSource> bindingsView;

        public string Name { get; private set; }

        public PlayerActionSet Owner { get; private set; }

        public bool Enabled = true;

        public PlayerAction(string name, PlayerActionSet owner)
        {
            Name = name;
            Owner = owner;
            UpdateView();
            if (owner != null)
                owner.AddPlayerAction(this);
        }

        // A view of the bindings as they are now; changing the bindings later gives a new view, so a
        // loop over this one may add or remove bindings.
        public ReadOnlyCollection<BindingSource> Bindings
        {
            get { return bindingsView; }
        }

        private void UpdateView()
        {
            bindingsView = new ReadOnlyCollection<BindingSource>(new List<BindingSource>(bindings));
        }

        // ---- default bindings ----

        public void AddDefaultBinding(params Key[] keys)
        {
            AddDefaultBinding(new KeyBindingSource(keys));
        }

        public void AddDefaultBinding(KeyCombo keyCombo)
        {
            AddDefaultBinding(new KeyBindingSource(keyCombo));
        }

        public void AddDefaultBinding(Mouse control)
        {
            AddDefaultBinding(new MouseBindingSource(control));
        }

        public void AddDefaultBinding(InputControlType control)
        {
            AddDefaultBinding(new DeviceBindingSource(control));
        }

        // A default binding is also bound at once.
        public void AddDefaultBinding(BindingSource binding)
        {
            if (ReferenceEquals(binding, null))
                return;
            if (!defaultBindings.Contains(binding))
                defaultBindings.Add(binding);
            Bind(binding);
        }

        // ---- bindings ----

        public bool HasBinding(BindingSource binding)
        {
            return !ReferenceEquals(binding, null) && bindings.Contains(binding);
        }

        public bool AddBinding(BindingSource binding)
        {
            if (ReferenceEquals(binding, null) || HasBinding(binding))
                return false;
            BindingListenOptions options = Owner != null ? Owner.ListenOptions : null;
            if (options != null && options.UnsetDuplicateBindingsOnSet)
            {
                foreach (PlayerAction action in Owner.Actions)
                    action.RemoveBinding(binding);
            }
            if (options != null && options.MaxAllowedBindingsPerType > 0)
            {
                while (bindings.FindAll(b => b.BindingSourceType == binding.BindingSourceType).Count >= options.MaxAllowedBindingsPerType)
                    RemoveBinding(bindings.Find(b => b.BindingSourceType == binding.BindingSourceType));
            }
            return Bind(binding);
        }

        private bool Bind(BindingSource binding)
        {
            if (ReferenceEquals(binding, null) || HasBinding(binding))
                return false;
            binding.BoundTo = this;
            bindings.Add(binding);
            UpdateView();
            return true;
        }

        public bool RemoveBinding(BindingSource binding)
        {
            if (ReferenceEquals(binding, null))
                return false;
            int index = bindings.IndexOf(binding);
            if (index < 0)
                return false;
            if (ReferenceEquals(bindings[index].BoundTo, this))
                bindings[index].BoundTo = null;
            bindings.RemoveAt(index);
            UpdateView();
            return true;
        }

        public bool ReplaceBinding(BindingSource findBinding, BindingSource withBinding)
        {
            if (ReferenceEquals(withBinding, null))
                return false;
            int index = ReferenceEquals(findBinding, null) ? -1 : bindings.IndexOf(findBinding);
            if (index < 0)
                return false;
            if (HasBinding(withBinding) && bindings[index] != withBinding)
                return RemoveBinding(findBinding);
            bindings[index].BoundTo = null;
            withBinding.BoundTo = this;
            bindings[index] = withBinding;
            UpdateView();
            return true;
        }

        public void ClearBindings()
        {
            foreach (BindingSource binding in bindings)
                if (ReferenceEquals(binding.BoundTo, this))
                    binding.BoundTo = null;
            bindings.Clear();
            UpdateView();
        }

        // Back to the default bindings.
        public void ResetBindings()
        {
            ClearBindings();
            foreach (BindingSource binding in defaultBindings)
                Bind(binding);
        }

        // ---- listening for a new binding ----

        public void ListenForBinding()
        {
            if (Owner != null)
                Owner.ListeningAction = this;
            else
                listening = true;
        }

        public void StopListeningForBinding()
        {
            if (Owner != null)
            {
                if (Owner.ListeningAction == this)
                    Owner.ListeningAction = null;
            }
            else
                listening = false;
        }

        public bool IsListeningForBinding
        {
            get { return Owner != null ? Owner.ListeningAction == this : listening; }
        }

        private bool listening;

        // ---- state ----

        public float RawValue
        {
            get
            {
                if (!Enabled || Owner != null && !Owner.Enabled)
                    return 0f;
                InputDevice device = Owner != null && Owner.Device != null ? Owner.Device : InputManager.ActiveDevice;
                float value = 0f;
                foreach (BindingSource binding in bindings)
                {
                    float v = binding.GetValue(device);
                    if (Mathf.Abs(v) > Mathf.Abs(value))
                        value = v;
                }
                return value;
            }
        }

        public float Value
        {
            get { return RawValue; }
        }

        public bool IsPressed
        {
            get { return Value != 0f; }
        }

        public bool WasPressed
        {
            get { return false; }
        }

        public bool WasReleased
        {
            get { return false; }
        }

        internal void Load(List<BindingSource> loaded)
        {
            ClearBindings();
            foreach (BindingSource binding in loaded)
                Bind(binding);
        }
    }

    // Two axes made from four actions: X = right - left, Y = up - down.
    public class PlayerTwoAxisAction
    {
        private readonly PlayerAction negativeXAction;
        private readonly PlayerAction positiveXAction;
        private readonly PlayerAction negativeYAction;
        private readonly PlayerAction positiveYAction;

        public bool InvertXAxis;

        public bool InvertYAxis;

        internal PlayerTwoAxisAction(PlayerAction negativeXAction, PlayerAction positiveXAction, PlayerAction negativeYAction, PlayerAction positiveYAction)
        {
            this.negativeXAction = negativeXAction;
            this.positiveXAction = positiveXAction;
            this.negativeYAction = negativeYAction;
            this.positiveYAction = positiveYAction;
        }

        private static float Axis(PlayerAction negative, PlayerAction positive)
        {
            float value = (positive != null ? positive.Value : 0f) - (negative != null ? negative.Value : 0f);
            return Mathf.Clamp(value, -1f, 1f);
        }

        public float X
        {
            get
            {
                float x = Axis(negativeXAction, positiveXAction);
                return InvertXAxis ? -x : x;
            }
        }

        public float Y
        {
            get
            {
                float y = Axis(negativeYAction, positiveYAction);
                return InvertYAxis ? -y : y;
            }
        }

        public Vector2 Value
        {
            get { return new Vector2(X, Y); }
        }
    }
}
