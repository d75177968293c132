/*
 * Stores the user's auto-win preference in MHPlayerPrefs, defaulting to true when the key is
 * absent, and defines an AutoWin event type that carries a bool.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;

namespace AlraVex
{
	public static class UserProfileSettings
	{
        static string autoWinSettingPPKey = "user_auto_win_setting";
        public static bool AutoWinSetting
        {
            get { return (bool)MHPlayerPrefs.GetPref(PrefType.BOOL, autoWinSettingPPKey, true); }
            set 
            {
                MHPlayerPrefs.SetPref(PrefType.BOOL, autoWinSettingPPKey, value);
            }

        }
	}

	public class UserProfileSettingsChannel : GameEvent
	{
        public class AutoWin : UserProfileSettingsChannel
        {
            /// <summary>
            /// value has a protected setter, so outside code sees it fixed at construction.
            /// </summary>
            public AutoWin(bool value)
            {
                this.value = value;
            }

            public bool value { get; protected set; }
        }
	}
}
