// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI): plain replacement. Keeps the selected
// object (sending OnDeselect/OnSelect to the handlers on the old and the new one), `current` is the last
// enabled event system, and each frame the input modules on its object are ticked and the active one
// processes. There is no pointer, so IsPointerOverGameObject is false.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        [SerializeField]
        private GameObject m_FirstSelected;

        [SerializeField]
        private bool m_sendNavigationEvents = true;

        private GameObject m_CurrentSelected;
        private BaseInputModule m_CurrentInputModule;
        private bool m_SelectionGuard;
        private BaseEventData m_DummyData;

        public static EventSystem current
        {
            // The last enabled system is current here; Unity keeps the first enabled one, so
            // enabling a second one does not switch to it.
            get { return s_Systems.Count > 0 ? s_Systems[s_Systems.Count - 1] : null; }
            set
            {
                int index = s_Systems.IndexOf(value);
                if (index >= 0)
                {
                    s_Systems.RemoveAt(index);
                    s_Systems.Add(value);
                }
            }
        }

        public bool sendNavigationEvents
        {
            get { return m_sendNavigationEvents; }
            set { m_sendNavigationEvents = value; }
        }

        public BaseInputModule currentInputModule
        {
            get { return m_CurrentInputModule; }
        }

        public GameObject firstSelectedGameObject
        {
            get { return m_FirstSelected; }
            set { m_FirstSelected = value; }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        public bool alreadySelecting
        {
            get { return m_SelectionGuard; }
        }

        private BaseEventData baseEventDataCache
        {
            get
            {
                if (m_DummyData == null)
                {
                    m_DummyData = new BaseEventData(this);
                }
                return m_DummyData;
            }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, baseEventDataCache);
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }

            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected)
                {
                    return;
                }

                GameObject previous = m_CurrentSelected;
                foreach (IDeselectHandler handler in HandlersOn<IDeselectHandler>(previous))
                {
                    handler.OnDeselect(pointer);
                }
                m_CurrentSelected = selected;
                foreach (ISelectHandler handler in HandlersOn<ISelectHandler>(selected))
                {
                    handler.OnSelect(pointer);
                }
            }
            finally
            {
                m_SelectionGuard = false;
            }
        }

        public bool IsPointerOverGameObject()
        {
            return false;
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            return false;
        }

        // The enabled handlers of type T on a game object (none for null or a destroyed object).
        internal static List<T> HandlersOn<T>(GameObject go) where T : class, IEventSystemHandler
        {
            List<T> result = new List<T>();
            if (go == null || !go.activeInHierarchy)
            {
                return result;
            }
            foreach (Component component in go.GetComponents<Component>())
            {
                T handler = component as T;
                if (handler == null)
                {
                    continue;
                }
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null && !behaviour.isActiveAndEnabled)
                {
                    continue;
                }
                result.Add(handler);
            }
            return result;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Systems.Remove(this);
            s_Systems.Add(this);
        }

        protected override void Start()
        {
            base.Start();
            if (m_CurrentSelected == null && m_FirstSelected != null)
            {
                SetSelectedGameObject(m_FirstSelected);
            }
        }

        protected override void OnDisable()
        {
            if (m_CurrentInputModule != null)
            {
                m_CurrentInputModule.DeactivateModule();
                m_CurrentInputModule = null;
            }
            s_Systems.Remove(this);
            base.OnDisable();
        }

        protected virtual void Update()
        {
            if (current != this)
            {
                return;
            }

            BaseInputModule[] modules = GetComponents<BaseInputModule>();
            BaseInputModule chosen = null;
            foreach (BaseInputModule module in modules)
            {
                if (module == null || !module.isActiveAndEnabled)
                {
                    continue;
                }
                module.UpdateModule();
                if (chosen == null && module.IsModuleSupported() && module.ShouldActivateModule())
                {
                    chosen = module;
                }
            }

            // With no module asking to activate and none current, none is picked; Unity then takes
            // the first supported one.
            if (chosen == null && m_CurrentInputModule != null && m_CurrentInputModule.isActiveAndEnabled
                && m_CurrentInputModule.IsModuleSupported())
            {
                chosen = m_CurrentInputModule;
            }

            if (chosen != m_CurrentInputModule)
            {
                if (m_CurrentInputModule != null)
                {
                    m_CurrentInputModule.DeactivateModule();
                }
                m_CurrentInputModule = chosen;
                if (chosen != null)
                {
                    chosen.ActivateModule();
                }
            }

            // The new module is processed on the frame it becomes current; Unity skips Process on
            // that frame.
            if (m_CurrentInputModule != null)
            {
                m_CurrentInputModule.Process();
            }
        }

        public override string ToString()
        {
            return "Selected: " + m_CurrentSelected;
        }
    }
}
