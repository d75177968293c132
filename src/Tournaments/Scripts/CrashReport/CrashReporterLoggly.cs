/*
 * Posts error reports as JSON to Loggly with device, user, build and game context. Start
 * subscribes to ProviderRequestAsync events to capture the stats, FTUE, modal and user managers
 * when they are provided; until then their fields are left out. Report builds the payload in
 * separate try blocks, so one failing section does not drop the rest. It then sends the payload
 * without waiting to the configured URL, with token and tags filled in.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Framework.FTUE;
using static Jalbelio.Events.StickyChannel;
using AlraVex;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using System;

namespace Jalbelio.Crash {
	/// <summary>
	/// CrashReporter class for sending the error message to Loggly
	/// </summary>
	[DisallowMultipleComponent]
	public class CrashReporterLoggly : MHMonoBehaviour, ICrashReporter
	{
        private StatsManager statsManager;
        private IFtueStorage ftueManager;
        private NodeTransitionsViewModel modalManager;
        private UserManager userManager;

        Dictionary<string, string> device;
		Dictionary<string, string> build;
		Dictionary<string, string> user;

		/// <summary>
		/// Chance in percent of a test error and exception at Start; 0 turns it off.
		/// Random.Range(0, 100) returns 0 to 99, so a value of 10 fires on 11 of the 100 outcomes
		/// and 100 always fires.
		/// </summary>
		[Range(0,100)] 
		public sbyte generateTestExceptionAtStart = 0;

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		private void Start()
		{
			base.Start ();

            EventBus.Instance.AddListener<ProviderRequestAsync<StatsManager>>(this,
                (ProviderRequestAsync<StatsManager> ev) => { statsManager = ev.instance; });
            EventBus.Instance.AddListener<ProviderRequestAsync<NodeTransitionsViewModel>>(this,
				 (ProviderRequestAsync<NodeTransitionsViewModel> ev) => { modalManager = ev.instance; });
            EventBus.Instance.AddListener<ProviderRequestAsync<UserManager>>(this,
                (ProviderRequestAsync<UserManager> ev) => { userManager= ev.instance; });
            EventBus.Instance.AddListener<ProviderRequestAsync<IFtueStorage>>(this,
                (ProviderRequestAsync<IFtueStorage> ev) => { ftueManager = ev.instance; });

			// The listeners are added before this check, so throwing here does not keep the
			// managers from being captured.
			if (generateTestExceptionAtStart > 0 && UnityEngine.Random.Range(0, 100) <= generateTestExceptionAtStart)
			{
				Debug.LogError("Test Custom Error for loggly");
				throw new UnityException("Test Custom Exception for loggly");
			}
		}

		public void Report (string errorClass, string message, string severity, string stackTrace)
		{
            // The this == null check uses Unity's equality overload and catches a destroyed
            // component.
            if (this == null || !enabled) return;

			string token = ConfigManager.ConfigApiKeys.Loggly;
			// With no API key the component disables itself, so every later Report returns at the
			// enabled check.
			if (token == null || token.Length == 0)
			{
				Debug.Log("CrashReporterLoggly shutting down, no token found.");
				enabled = false;
				return;
			}
			
			Log ("CrashReporterLoggly","Crash - Report");

			JSONObject o=new JSONObject();
			try
			{
				o.AddField("LEVEL",severity);
				o.AddField("Message",message);
				o.AddField("Stack_Trace",stackTrace);
				o.AddField("errorClass",errorClass);
			}
			catch(Exception e)
			{
				Debug.Log("Exception in CrashReporterLoggly (1)" + e.ToString());
			}
			try
			{
				o["Device"] = new JSONObject(GetDeviceDictionary());
			}
			catch(Exception e)
			{
				Debug.Log("Exception in CrashReporterLoggly (2)" + e.ToString());
			}
			try
			{
				o["User"] = new JSONObject(GetUserDictionary());
			}
			catch(Exception e)
			{
				Debug.Log("Exception in CrashReporterLoggly (3)" + e.ToString());
			}
			try
			{
				o["Build"] = new JSONObject(GetBuildDictionary());
			}
			catch(Exception e)
			{
				Debug.Log("Exception in CrashReporterLoggly (4)" + e.ToString());
			}
			try
			{
                // Solitaire and Game share one try, so an exception while building the first also
                // leaves out the second.
                o["Solitaire"] = new JSONObject(GetSolitaireDictionary());
				o["Game"] = new JSONObject(GetGameDictionary());
			}
			catch(Exception e)
			{
				Debug.Log("Exception in CrashReporterLoggly (5)" + e.ToString());
			}
			try
			{
				List<string> tags = new List<string>(3);
				tags.Add("unity_error");
				// The tags end up as "unity_error,project_" plus the bundle name in the {TAG}
				// placeholder.
				tags.Add("project_" + ConfigManager.ConfigMain.configBundle.ToString());
				
				string url = ConfigManager.ConfigUrls.Loggly_errors;
				url = url.Replace("{TOKEN}", token);
				url = url.Replace("{TAG}",string.Join(",",tags.ToArray()));

				// The request is started with the UTF-8 JSON as its POST body and is not awaited;
				// its result is never checked.
				new WWW(url, Encoding.UTF8.GetBytes(o.ToString()));
			}
			catch(Exception e)
			{
				Debug.Log("Exception in CrashReporterLoggly (6)" + e.ToString());
			}
		}
		
		public string GetName()
		{
			return "Loggly";
		}

        protected Dictionary<string, string> GetSolitaireDictionary()
        {
            Dictionary<string, string> solitaire = new Dictionary<string, string>(6);
            // MagicAmount is included only if a listener runs the callback before this method
            // returns. A second call of the callback throws on the duplicate key, and Report
            // catches that.
            EventBus.Instance.Publish(new Jalbelio.Currencies.CurrenciesChannel.GetAvailableCurrency<Jalbelio.Currencies.Currency.Magic>(
                 delegate(int currentMagic)
                 {
                     solitaire.Add("MagicAmount", currentMagic.ToString());
                 }
                 ));
			
            if (ftueManager != null)
            {
                solitaire.Add("FTUEStep", ftueManager.GetStepFor("main").ToString());
            }
            
            if (statsManager != null)
            {
                solitaire.Add("PlayedGames", statsManager.GetNumPlayedGames().ToString());
                solitaire.Add("TournPlayed", statsManager.GetTournamentsPlayed().ToString());
				solitaire.Add("TourWins", statsManager.GetTournamentWins().ToString());
            }
            
            if (userManager != null)
            {
                solitaire.Add("PayingStatus", userManager.UserPayingStatus.ToString());
            }
            
            return solitaire;
        }

        protected Dictionary<string, string> GetGameDictionary()
        {
            Dictionary<string, string> game = new Dictionary<string, string>(6);

            if (modalManager != null)
            {
                // If GetTopNode returns null this throws, and Report's catch then drops both
                // Solitaire and Game.
                game.Add("CurrentModal", modalManager.GetTopNode().GetType().Name);
            }

            return game;
        }

        protected Dictionary<string, string> GetDeviceDictionary ()
		{
			// Device, build and user values are cached on first use, so later changes such as
			// screen size or language do not show in later reports.
			if(device == null)
			{			
				device = new Dictionary<string, string>(7);
				device.Add("ID",MHDeviceID.deviceUniqueIdentifier);
				device.Add("Model",SystemInfo.deviceModel);
				device.Add("Screen",Screen.width + "x" + Screen.height);
				device.Add("OS",SystemInfo.operatingSystem.ToString());
				device.Add("Editor",Application.isEditor?"1":"0");
				device.Add("Platform",Application.platform.ToString());
			}
			
			return device;
		}
		
		protected Dictionary<string, string> GetBuildDictionary()
		{
			if(build == null)
			{
				build = new Dictionary<string, string>(3);
				build.Add("Type",Debug.isDebugBuild?"Debug":"Release");

				build.Add("Version",ConfigManager.ConfigVersion.GetFullVersion());
				build.Add("BaseUrls",ConfigManager.ConfigUrls.configBaseUrls.configType.ToString());
				build.Add("ConfigBundle",ConfigManager.ConfigMain.configBundle.ToString());
			}
			
			return build;
		}
		
		protected Dictionary<string, string> GetUserDictionary()
		{
			if(user == null)
			{
				user = new Dictionary<string, string>(3);
				user.Add("SessionID",MHSessionID.Get());
				user.Add("Lifetime",MHSessionID.GetUserLifetime().ToString());
				user.Add("Language",Language.CurrentLanguage().ToString());
			}
			
			return user;
		}
	}
}
