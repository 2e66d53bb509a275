// Plain stand-in for UnityEngine.Events: persistent (target, method) calls that Instantiate remaps, plus runtime listeners.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        public List<PersistentCall> persistentCalls = new List<PersistentCall>();

        /// What a scene builder wires in place of Unity's serialized calls: target.methodName() or
        /// target.methodName(arg), found by name at Invoke.
        public void AddPersistentListener(Object target, string methodName)
        {
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
        }

        protected void InvokePersistent(Type argType, object arg)
        {
            foreach (PersistentCall call in persistentCalls.ToArray())
            {
                if (call.target == null) continue;
                MethodInfo noArg = null, withArg = null;
                // Unity picks a persistent call's method from its stored argument mode; here any
                // matching one-argument method wins over a no-argument one, looked up by name at
                // each Invoke.
                for (Type t = call.target.GetType(); t != null && withArg == null; t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name != call.methodName) continue;
                        ParameterInfo[] ps = m.GetParameters();
                        if (ps.Length == 0 && noArg == null) noArg = m;
                        else if (argType != null && ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(argType)) withArg = m;
                    }
                }
                if (withArg != null) withArg.Invoke(call.target, BindingFlags.DoNotWrapExceptions, null, new object[] { arg }, null);
                else if (noArg != null) noArg.Invoke(call.target, BindingFlags.DoNotWrapExceptions, null, null, null);
                else Debug.LogError("UnityEvent: no method " + call.methodName + " on " + call.target.name);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] List<UnityAction> calls;

        public void AddListener(UnityAction call) { (calls ?? (calls = new List<UnityAction>())).Add(call); }
        /// <summary>
        /// Unity's events also have RemoveListener for single listeners; this stub has none.
        /// </summary>
        public void RemoveAllListeners() { calls = null; }

        public void Invoke()
        {
            InvokePersistent(null, null);
            if (calls == null) return;
            foreach (UnityAction call in calls.ToArray()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] List<UnityAction<T0>> calls;

        /// <summary>
        /// Unlike Unity, this generic event has no RemoveListener or RemoveAllListeners.
        /// </summary>
        public void AddListener(UnityAction<T0> call) { (calls ?? (calls = new List<UnityAction<T0>>())).Add(call); }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(typeof(T0), arg0);
            if (calls == null) return;
            foreach (UnityAction<T0> call in calls.ToArray()) call(arg0);
        }
    }
}
