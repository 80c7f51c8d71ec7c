using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Clunky
{
	/// <summary>
	/// A named event that trigger regions can fire.
	/// </summary>
	public class TriggerEvent
	{
		public delegate void FireDelegate(TriggerRegion region, object triggerer);

		/// <summary>
		/// The id refers to a method the programmer can call via script. The method in turn fires an event.
		/// </summary>
		public string eventId;
		public FireDelegate fireDelegate;
		public bool isEnabled = true;
		public bool isEnabledOnStart = true;

		public TriggerEvent(string id, FireDelegate handler)
		{
			eventId = id;
			fireDelegate = handler;
		}
	}
	
	public class TriggerEventDictionary
	{
		public Dictionary<string, TriggerEvent> dictionary = new Dictionary<string, TriggerEvent>();
		
		#region Constructor and associated functions
		
		public TriggerEventDictionary()
		{
			// Create the default events:
			// Nothing
			AddEvent(new TriggerEvent("undefined", null));
		}
		
		public void AddEvent(TriggerEvent triggerEvent)
		{
			// An event with a duplicate id replaces the earlier one.
			dictionary[triggerEvent.eventId] = triggerEvent;
		}
		
		public TriggerEvent GetEvent(string id)
		{
			TriggerEvent triggerEvent;
			if (dictionary.TryGetValue(id, out triggerEvent)) return triggerEvent;
			return null;
		}
		#endregion
	}
}
