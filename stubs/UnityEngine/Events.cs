// Stand-in for UnityEngine.Events (UnityEvent, UnityAction), written from the mod's calls.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    // [Serializable] so Instantiate gives each copy its own event; run-time listeners stay with this instance.
    [Serializable]
    public class UnityEvent
    {
        static readonly ConditionalWeakTable<UnityEvent, List<UnityAction>> Runtime = new ConditionalWeakTable<UnityEvent, List<UnityAction>>();

        List<UnityAction> Calls => Runtime.GetValue(this, _ => new List<UnityAction>());

        public UnityEvent() { }

        public void AddListener(UnityAction call) => Calls.Add(call);

        // A throwing listener is logged and the rest still run, as in Unity.
        public void Invoke()
        {
            foreach (var call in Calls.ToArray())
            {
                try { call?.Invoke(); }
                catch (Exception e) { Console.Error.WriteLine("[Unity] " + e); }
            }
        }
    }
}
