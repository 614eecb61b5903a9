// Stand-in for InControl.PlayerActionSet (InControl input plug-in): replacement. Holds the actions
// made with CreatePlayerAction / CreateTwoAxisPlayerAction, the options for listening for new bindings,
// and writes every action's bindings to a string (Save) that Load reads back, replacing the bindings of
// the actions it names. A string that is not one Save wrote leaves the bindings as they are.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace InControl
{
    public abstract class PlayerActionSet
    {
        private const string SaveHeader = "InControlBindings 1";

        private readonly List<PlayerAction> actions = new List<PlayerAction>();

        public BindingListenOptions ListenOptions = new BindingListenOptions();

        public bool Enabled = true;

        // The device that drives this set; null means whichever device is active.
        public InputDevice Device;

        public ReadOnlyCollection<PlayerAction> Actions { get; private set; }

        // The kind of control last used on this set (keyboard, mouse or gamepad). Nothing is ever used
        // here, so it stays None and the event is never raised.
        public BindingSourceType LastInputType { get; private set; }

        public event Action<BindingSourceType> OnLastInputTypeChanged;

        internal PlayerAction ListeningAction;

        protected PlayerActionSet()
        {
            Actions = new ReadOnlyCollection<PlayerAction>(actions);
        }

        public PlayerAction CreatePlayerAction(string name)
        {
            return new PlayerAction(name, this);
        }

        internal void AddPlayerAction(PlayerAction action)
        {
            if (!actions.Contains(action))
                actions.Add(action);
        }

        public PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeXAction, PlayerAction positiveXAction, PlayerAction negativeYAction, PlayerAction positiveYAction)
        {
            return new PlayerTwoAxisAction(negativeXAction, positiveXAction, negativeYAction, positiveYAction);
        }

        // Every action back to its default bindings.
        public void Reset()
        {
            ListeningAction = null;
            foreach (PlayerAction action in actions)
                action.ResetBindings();
        }

        // One line per action: its name, then a token per binding, separated by tabs (names escaped).
        public string Save()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(SaveHeader);
            foreach (PlayerAction action in actions)
            {
                sb.Append('\n');
                sb.Append(Uri.EscapeDataString(action.Name ?? string.Empty));
                foreach (BindingSource binding in action.Bindings)
                {
                    sb.Append('\t');
                    sb.Append(binding.SaveToken());
                }
            }
            return sb.ToString();
        }

        public void Load(string data)
        {
            if (string.IsNullOrEmpty(data))
                return;
            string[] lines = data.Replace("\r", string.Empty).Split('\n');
            if (lines.Length == 0 || lines[0] != SaveHeader)
                return;
            for (int i = 1; i < lines.Length; i++)
            {
                string[] fields = lines[i].Split('\t');
                string name;
                try
                {
                    name = Uri.UnescapeDataString(fields[0]);
                }
                catch (Exception)
                {
                    continue;
                }
                PlayerAction action = null;
                foreach (PlayerAction a in actions)
                {
                    if (a.Name == name)
                    {
                        action = a;
                        break;
                    }
                }
                if (action == null)
                    continue;
                List<BindingSource> loaded = new List<BindingSource>();
                for (int f = 1; f < fields.Length; f++)
                {
                    BindingSource binding = BindingSource.Parse(fields[f]);
                    if (!ReferenceEquals(binding, null))
                        loaded.Add(binding);
                }
                action.Load(loaded);
            }
        }
    }
}
