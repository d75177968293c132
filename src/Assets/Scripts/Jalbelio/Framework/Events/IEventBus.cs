/*
 * Listeners are added and removed per sender and event type, events are published,
 * PublishWithFeedback returns an int, and sticky events are cleared by type.
 */
using System;

namespace Jalbelio.Events
{
	public interface IEventBus
	{
		void AddListener<T>(object sender, EventBus.EventDelegate<T> listener) where T : GameEvent;
		void RemoveListener<T>(object sender, EventBus.EventDelegate<T> listener) where T : GameEvent;
		void RemoveAllListeners(object sender);
		void RemoveAllListeners<T>(object sender) where T : GameEvent;
		void RemoveStickyEvents(Type type);
		void ClearAllEventListeners();
		void Publish<T>(T e) where T : GameEvent;
		int PublishWithFeedback<T>(T e) where T : GameEvent;
		void SetNameForDebug(string newName);
		string GetNameForDebug();
	}
}
