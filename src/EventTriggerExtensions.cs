using System;

using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// <br><b> Individual Task: </b> Needed for some ui functionality </br>
/// </summary>
public static class EventTriggerExtensions
{
	/// <summary>
	/// Each call appends a new entry, so repeated calls stack handlers; the event data is
	/// discarded.
	/// </summary>
	public static void AddPointerEventTrigger(this EventTrigger eventTrigger, EventTriggerType eventType, Action eventToCall)
	{
		EventTrigger.Entry entry = new EventTrigger.Entry();
		EventTrigger.TriggerEvent callback = new EventTrigger.TriggerEvent();

		entry.eventID = eventType;
		callback.AddListener((eventData) => { eventToCall(); });
		entry.callback = callback;
		eventTrigger.triggers.Add(entry);
	}
}
