public class VolumeEventChannel : Jalbelio.Events.GameEvent {
	public string channelName = "VolumeEventChannel";

	public class SoundButtonOpened : VolumeEventChannel
	{
	}

	public class SoundButtonPressed : VolumeEventChannel
	{
		public SoundButtonPressed(SoundButtonAction actionType)
		{
			soundActionType = actionType;
		}

		/// <summary>
		/// Set only through the constructor, so every published press carries the action it was
		/// created with.
		/// </summary>
		public SoundButtonAction soundActionType { get; private set; }
	}
	
	public enum SoundButtonAction
	{
		soundOn,//the sound was turned on
		soundOff,//the sound was turned off
	}
}
