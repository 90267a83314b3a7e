// Stand-in for Unity's UnityEngine.Events: runtime listeners, and the persistent ones that the host declares for the scene (Instantiate copies those); an exception in a listener is logged and the others still run.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public abstract class UnityEventBase
	{
		internal readonly List<Delegate> listeners = new List<Delegate>();
		// Not in Unity's API: the listeners set in the inspector, declared by the host; RemoveAllListeners leaves them.
		internal readonly List<Delegate> persistent = new List<Delegate>();
		public void RemoveAllListeners() { listeners.Clear(); }
		protected void Raise(params object[] args)
		{
			foreach (var l in persistent.Concat(listeners).ToArray())
			{
				try { l.DynamicInvoke(args); }
				catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException); }
			}
		}
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void StandInPersistent(UnityAction call) { persistent.Add(call); }
		public void Invoke() { Raise(); }
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
		public void Invoke(T0 arg0) { Raise(arg0); }
	}
}
