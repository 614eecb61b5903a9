// Stand-in for Steamworks.NET Callback<T> / CallResult<T> (Steamworks plug-in): replacement with real
// work. Results are queued by the stand-in and handed out only by SteamAPI.RunCallbacks(). Like the
// plug-in, a registration lives as long as the game keeps its Callback object (it is held weakly here),
// or until Unregister/Dispose or SteamAPI.Shutdown.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public sealed class Callback<T> : IDisposable, ISteamCallbackReceiver
    {
        public delegate void DispatchDelegate(T param);

        private DispatchDelegate m_Func;
        private bool m_Registered;

        public Callback(DispatchDelegate func)
        {
            Register(func);
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            return new Callback<T>(func);
        }

        public void Register(DispatchDelegate func)
        {
            m_Func = func;
            if (!m_Registered && func != null)
            {
                m_Registered = true;
                SteamCallbackQueue.Register(this);
            }
        }

        public void Unregister()
        {
            m_Registered = false;
            SteamCallbackQueue.Unregister(this);
        }

        public void Dispose()
        {
            Unregister();
        }

        void ISteamCallbackReceiver.Receive(object payload, SteamAPICall_t call)
        {
            if (m_Registered && m_Func != null && payload is T)
                m_Func((T)payload);
        }
    }

    public sealed class CallResult<T> : IDisposable, ISteamCallbackReceiver
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private APIDispatchDelegate m_Func;
        private SteamAPICall_t m_hAPICall = SteamAPICall_t.Invalid;

        public CallResult(APIDispatchDelegate func = null)
        {
            m_Func = func;
        }

        public static CallResult<T> Create(APIDispatchDelegate func = null)
        {
            return new CallResult<T>(func);
        }

        // Waits for the result of one call; a later Set replaces the earlier one.
        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null)
                m_Func = func;
            Cancel();
            m_hAPICall = hAPICall;
            if (hAPICall != SteamAPICall_t.Invalid)
                SteamCallbackQueue.Register(this);
        }

        public bool IsActive()
        {
            return m_hAPICall != SteamAPICall_t.Invalid;
        }

        public void Cancel()
        {
            if (m_hAPICall != SteamAPICall_t.Invalid)
                SteamCallbackQueue.Unregister(this);
            m_hAPICall = SteamAPICall_t.Invalid;
        }

        public void Dispose()
        {
            Cancel();
        }

        void ISteamCallbackReceiver.Receive(object payload, SteamAPICall_t call)
        {
            if (m_hAPICall == SteamAPICall_t.Invalid || call != m_hAPICall || !(payload is T))
                return;
            m_hAPICall = SteamAPICall_t.Invalid;
            SteamCallbackQueue.Unregister(this);
            if (m_Func != null)
                m_Func((T)payload, false);
        }
    }

    internal interface ISteamCallbackReceiver
    {
        void Receive(object payload, SteamAPICall_t call);
    }

    // The queue of pending results and the registered receivers.
    internal static class SteamCallbackQueue
    {
        private sealed class Pending
        {
            public object Payload;
            public SteamAPICall_t Call;
            public Action BeforeDelivery;
        }

        private static readonly List<Pending> s_Queue = new List<Pending>();
        private static readonly List<WeakReference> s_Receivers = new List<WeakReference>();
        private static ulong s_NextCall = 1;

        public static int PendingCount
        {
            get { return s_Queue.Count; }
        }

        public static SteamAPICall_t NewCall()
        {
            return new SteamAPICall_t(s_NextCall++);
        }

        // Queues a callback, optionally as the result of the call 'call'. 'beforeDelivery' runs when
        // RunCallbacks reaches it, just before the receivers see it.
        public static void Post(object payload, SteamAPICall_t call, Action beforeDelivery = null)
        {
            s_Queue.Add(new Pending { Payload = payload, Call = call, BeforeDelivery = beforeDelivery });
        }

        public static void Post(object payload)
        {
            Post(payload, SteamAPICall_t.Invalid, null);
        }

        public static void Register(object receiver)
        {
            Unregister(receiver);
            s_Receivers.Add(new WeakReference(receiver));
        }

        public static void Unregister(object receiver)
        {
            s_Receivers.RemoveAll(w => !w.IsAlive || ReferenceEquals(w.Target, receiver));
        }

        // Delivers what was queued before this call; results queued by the handlers wait for the next run.
        public static void RunCallbacks()
        {
            if (s_Queue.Count == 0)
                return;
            List<Pending> batch = new List<Pending>(s_Queue);
            s_Queue.Clear();
            foreach (Pending p in batch)
            {
                if (p.BeforeDelivery != null)
                    p.BeforeDelivery();
                List<ISteamCallbackReceiver> receivers = new List<ISteamCallbackReceiver>();
                foreach (WeakReference w in s_Receivers)
                {
                    ISteamCallbackReceiver target = w.Target as ISteamCallbackReceiver;
                    if (target != null)
                        receivers.Add(target);
                }
                foreach (ISteamCallbackReceiver r in receivers)
                {
                    try
                    {
                        r.Receive(p.Payload, p.Call);
                    }
                    catch (Exception e)
                    {
                        // A handler's exception is reported, and does not stop the other deliveries.
                        UnityEngine.Debug.LogException(e);
                    }
                }
            }
            s_Receivers.RemoveAll(w => !w.IsAlive);
        }

        public static void Clear()
        {
            s_Queue.Clear();
            s_Receivers.Clear();
        }
    }
}
