/*
 * Tutorial event types nested under one FtueChannel base. FtueStepUpdated carries the progress key
 * with the old and new step, and FtueFinished carries the finished key. FtueV2Step carries a game
 * number, an event type and an event number defaulting to 0, and AfterPracticeClosed carries no
 * data.
 */
using UnityEngine;
using Jalbelio.Events;

namespace Jalbelio.Framework.FTUE
{
	public class FtueChannel : GameEvent
	{
		public string channelName = "FtueChannel";
		
		public class FtueStepUpdated : FtueChannel
		{
			public FtueStepUpdated( string progressKey,int oldValue, int newValue) : base()
			{
				this.progressKey = progressKey;
				this.oldValue = oldValue;
				this.newValue = newValue;
			}

			/// <summary>
			/// Setters are protected, so only the constructor or subclasses change these values.
			/// </summary>
			public string progressKey {get;protected set;}
			public int oldValue {get;protected set;}
			public int newValue {get;protected set;}
		}

		public class FtueFinished : FtueChannel
		{
			public FtueFinished( string progressKey)
			{
				this.progressKey = progressKey;
			}
			public string progressKey { get; protected set; }
		}
		
		public class FtueV2Step : FtueChannel
		{
			public int gameNumber { get; private set; }
			public FtueV2EventType eventType { get; private set; }
			public int eventNumber { get; private set; }
			
			public FtueV2Step(int gameNumber, FtueV2EventType eventType, int eventNumber = 0)
			{
				this.gameNumber = gameNumber;
				this.eventType = eventType;
				this.eventNumber = eventNumber;
			}
		}
		public class AfterPracticeClosed : FtueChannel
		{
		}
	}
}
