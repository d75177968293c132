using Jalbelio.Events;

namespace Jalbelio.Events
{
	/// <summary>
	/// Base of the Facebook events published on the event bus. Each nested class is one event type,
	/// and all of them share the same channelName.
	/// </summary>
	public class FacebookChannel : GameEvent
	{
		public string channelName = "FacebookChannel";

		/// <summary>
		/// The Facebook session is known at start: connected when a user is already signed in.
		/// </summary>
		public class SessionStart : FacebookChannel
		{
			public bool connected;

			public SessionStart(bool connected)
			{
				this.connected = connected;
			}
		}

		/// <summary>
		/// The user signed in with Facebook.
		/// </summary>
		public class Login : FacebookChannel
		{
			public FacebookUserData user;

			public Login(FacebookUserData user)
			{
				this.user = user;
			}
		}

		/// <summary>
		/// The data of the signed-in user arrived (name, avatar, token for business).
		/// </summary>
		public class LoginUserData : FacebookChannel
		{
			public FacebookUserData user;

			public LoginUserData(FacebookUserData user)
			{
				this.user = user;
			}
		}

		/// <summary>
		/// Sign-in did not succeed. This event carries no details.
		/// </summary>
		public class LoginFailed : FacebookChannel
		{
		}

		/// <summary>
		/// The user signed out. This event carries no data.
		/// </summary>
		public class Logout : FacebookChannel
		{
		}

		/// <summary>
		/// A Facebook button was pressed: the logout button (true) or the login button (false).
		/// </summary>
		public class FacebookButtonPressed : FacebookChannel
		{
			public bool isLogout;

			public FacebookButtonPressed(bool isLogout)
			{
				this.isLogout = isLogout;
			}
		}
	}
}
