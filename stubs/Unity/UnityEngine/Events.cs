// Stand-in for UnityEngine.Events: not Unity. Listeners added at run time are not serialized,
// so Instantiate gives a clone an event without them, as Unity does; calls wired in the editor
// (persistent calls) are serialized, and a clone's point at the clone's objects.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class UnityEvent
    {
        [Serializable]
        private sealed class PersistentCall
        {
            public Object target;
            public string methodName;
        }

        [NonSerialized] private List<UnityAction> listeners = new List<UnityAction>();
        [SerializeField] private List<PersistentCall> m_Calls = new List<PersistentCall>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        /// <summary>The host's part: a call wired in the editor, to a public method without parameters.</summary>
        public void AddPersistentListener(Object target, string methodName) =>
            m_Calls.Add(new PersistentCall { target = target, methodName = methodName });

        public void Invoke()
        {
            foreach (var call in m_Calls.ToArray())
                if (call.target != null) call.target.GetType().GetMethod(call.methodName, Type.EmptyTypes).Invoke(call.target, null);
            foreach (var call in listeners.ToArray()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized] private List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (var call in listeners.ToArray()) call(arg0);
        }
    }
}
