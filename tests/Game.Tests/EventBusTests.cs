/*
 * Pins down how the event bus behaves: delivery by exact event type, replay of only the last
 * sticky provider to a listener added later, removal of listeners by sender, and buses from
 * BusFactory that are kept apart from the main one.
 */
using System.Collections.Generic;
using Jalbelio.Events;
using Xunit;

namespace Game.Tests
{
	public class EventBusTests : World
	{
		class Provided { public int id; }

		[Fact]
		public void PublishReachesListenersOfTheExactTypeOnly()
		{
			var got = new List<string>();
			var bus = EventBus.Instance;
			bus.AddListener<ApplicationChannel.ApplicationResumed>(this, e => got.Add("resumed " + e.secondsPaused));
			// A listener on the base channel type receives nothing: dispatch goes by the exact
			// event type.
			bus.AddListener<ApplicationChannel>(this, e => got.Add("base"));

			// The return value counts the listeners reached, which is 1 here.
			int listeners = bus.PublishWithFeedback(new ApplicationChannel.ApplicationResumed(5));

			Assert.Equal(new[] { "resumed 5" }, got);
			Assert.Equal(1, listeners);
		}

		[Fact]
		public void ProviderIsReplayedToALateListenerAndOnlyTheLastOne()
		{
			var bus = EventBus.Instance;
			bus.Publish(new StickyChannel.ProviderRequestAsync<Provided>(new Provided { id = 1 }));
			bus.Publish(new StickyChannel.ProviderRequestAsync<Provided>(new Provided { id = 2 }));

			var got = new List<int>();
			// Adding the listener replays the stored provider at once, and only the last published
			// one (id 2).
			bus.AddListener<StickyChannel.ProviderRequestAsync<Provided>>(this, e => got.Add(e.instance.id));

			Assert.Equal(new[] { 2 }, got);
		}

		[Fact]
		public void RemoveAllListenersOfASenderLeavesTheOthers()
		{
			var bus = EventBus.Instance;
			var other = new object();
			int mine = 0, theirs = 0;
			bus.AddListener<ApplicationChannel.ApplicationPaused>(this, e => mine++);
			bus.AddListener<ApplicationChannel.ApplicationResumed>(this, e => mine++);
			bus.AddListener<ApplicationChannel.ApplicationPaused>(other, e => theirs++);

			// Only the listeners registered with this as sender go; the other object's listener
			// still counts 1.
			bus.RemoveAllListeners(this);
			bus.Publish(new ApplicationChannel.ApplicationPaused());
			bus.Publish(new ApplicationChannel.ApplicationResumed(0));

			Assert.Equal(0, mine);
			Assert.Equal(1, theirs);
		}

		[Fact]
		public void ABoardBusIsSeparateFromTheMainBus()
		{
			// A bus from BusFactory does not pass its events to the main bus's listeners.
			var board = EventBus.BusFactory();
			int main = 0;
			EventBus.Instance.AddListener<ApplicationChannel.ApplicationPaused>(this, e => main++);

			board.Publish(new ApplicationChannel.ApplicationPaused());

			Assert.Equal(0, main);
			Assert.NotSame(EventBus.Instance, board);
		}
	}
}
