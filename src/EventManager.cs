using System;
using System.Collections.Generic;

// Game events by name, e.g. "EventManager.ItemCountChanged.2" after the coins change.
public static class EventManager
{
	static readonly Dictionary<string, List<Action>> listeners = new Dictionary<string, List<Action>>();

	public static void StartListening(string eventName, Action listener)
	{
		List<Action> eventListeners;
		if (!listeners.TryGetValue(eventName, out eventListeners))
			listeners[eventName] = eventListeners = new List<Action>();
		eventListeners.Add(listener);
	}

	// Listeners of components destroyed since, e.g. by a scene reload, are dropped instead of called.
	public static void TriggerEvent(string eventName)
	{
		List<Action> eventListeners;
		if (!listeners.TryGetValue(eventName, out eventListeners))
			return;
		eventListeners.RemoveAll(listener => listener.Target is UnityEngine.Object && (UnityEngine.Object)listener.Target == null);
		foreach (var listener in eventListeners.ToArray())
			listener();
	}
}
