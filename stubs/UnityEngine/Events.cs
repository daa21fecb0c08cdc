// Stands in for UnityEngine.Events: UnityEvent with runtime listeners (AddListener) and persistent calls,
// the calls a scene file wires (target, method, at most one argument; set by Host.Wire), and
// UnityEngine.EventSystems, of which the scripts only name the namespace.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    internal class PersistentCall
    {
        internal Object target;
        internal string methodName;
        internal object argument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<PersistentCall> persistentCalls = new List<PersistentCall>();

        protected void InvokePersistent()
        {
            foreach (PersistentCall call in persistentCalls.ToList())
            {
                if (call.target == null)
                {
                    continue;
                }
                MethodInfo method = call.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .First(m => m.Name == call.methodName && m.GetParameters().Length == (call.argument == null ? 0 : 1));
                method.Invoke(call.target, call.argument == null ? null : new[] { call.argument });
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveListener(UnityAction call) { listeners.Remove(call); }

        public void Invoke()
        {
            InvokePersistent();
            foreach (UnityAction listener in listeners.ToList())
            {
                listener();
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    internal static class Placeholder { }
}
