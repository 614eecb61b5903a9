// Stand-in for the state base of Photon Bolt (networking plug-in): plain replacement. The game's state
// classes (src/BoltAssets) derive from it: it keeps the property callbacks and raises them when a
// property really changes (on the owner, at once: this process is the only peer), and keeps the
// transform and animator a state is bound to.
using System;
using System.Collections.Generic;
using Bolt;
using UnityEngine;

namespace BoltInternal
{
    public abstract class NetworkState : IState
    {
        readonly Dictionary<string, List<Delegate>> _callbacks = new Dictionary<string, List<Delegate>>();

        /// <summary>The animator given to SetAnimator.</summary>
        public Animator Animator { get; private set; }

        public void AddCallback(string path, PropertyCallback callback)
        {
            AddCallbackDelegate(path, callback);
        }

        public void AddCallback(string path, PropertyCallbackSimple callback)
        {
            AddCallbackDelegate(path, callback);
        }

        void AddCallbackDelegate(string path, Delegate callback)
        {
            if (callback == null)
                return;
            List<Delegate> list;
            if (!_callbacks.TryGetValue(path, out list))
                _callbacks[path] = list = new List<Delegate>();
            list.Add(callback);
        }

        public void SetTransforms(NetworkTransform transform, Transform simulate)
        {
            transform.ChangeTransforms(simulate);
        }

        public void SetTransforms(NetworkTransform transform, Transform simulate, Transform render)
        {
            transform.ChangeTransforms(simulate, render);
        }

        public void SetTeleport(NetworkTransform transform)
        {
            transform.Teleported = true;
        }

        public void SetAnimator(Animator animator)
        {
            Animator = animator;
        }

        /// <summary>Stores the value; when it differs from the old one, raises the callbacks of path.</summary>
        protected internal bool Set<T>(ref T field, T value, string path)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            RaisePropertyChanged(path, null);
            return true;
        }

        /// <summary>Raises a trigger's handler (the state's On… event).</summary>
        protected internal void Trigger(Action handler)
        {
            if (handler == null)
                return;
            foreach (Action single in handler.GetInvocationList())
            {
                try
                {
                    single();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        protected internal void RaisePropertyChanged(string path, ArrayIndices indices)
        {
            List<Delegate> list;
            if (!_callbacks.TryGetValue(path, out list))
                return;
            foreach (Delegate callback in list.ToArray())
            {
                try
                {
                    var full = callback as PropertyCallback;
                    if (full != null)
                        full(this, path, indices);
                    else
                        ((PropertyCallbackSimple)callback)();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
