/*
 * Holds the local player and the user's paying status. The constructor first moves a paying status
 * from an older binary save file into player prefs. It then loads the status from prefs, announces
 * itself on the event bus as the UserManager provider and listens for a CILManager. Reading
 * UserPayingStatus combines the stored value with the one the CILManager reports, and writing it
 * persists to prefs and publishes a change event.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.CIL;

namespace AlraVex
{
	public class UserManager : MHObject
	{
        const string userPayingStatusKey = "ppKeyUserPayingStatus";

		private Player _userPlayer;
		/// <summary>
		/// Created on first access with a default name and marked as the local player; a Facebook
		/// logout resets the name.
		/// </summary>
		public Player userPlayer
		{
			get
			{
				if (_userPlayer == null)
				{
					_userPlayer = new Player ();
					_userPlayer.SetDefaultName();
					_userPlayer.isLocalPlayer = true;
				}

				return _userPlayer;
			}
		}

		/// <summary>
		/// Assigned by the event listener in the constructor; while it is null, UserPayingStatus
		/// returns only the local value.
		/// </summary>
		private CILManager cilManager;
        
        private DRADAFEN.PayingStatus payingStatus = DRADAFEN.PayingStatus.nonPayer;

		public DRADAFEN.PayingStatus UserPayingStatus
		{
			get
			{
                DRADAFEN.PayingStatus onlinePlayingStatus = DRADAFEN.PayingStatus.nonPayer;
				// The comparison below uses the enum's underlying integer order, so whichever
				// status sorts higher wins, and an online nonPayer never overrides the local
				// value.
				if (cilManager != null 
				    && cilManager.GetPayingStatus (onlyLocal: false) != DRADAFEN.PayingStatus.nonPayer)
				{
					onlinePlayingStatus = cilManager.GetPayingStatus (onlyLocal: false);
				}

				//return the highest paying status per now
				if (onlinePlayingStatus > payingStatus)
				{
					return onlinePlayingStatus;
				}
				return payingStatus;
			}

			set
			{
                // The value is persisted even when unchanged, but the update event is published
                // only on a real change; an exception thrown while publishing is logged and does
                // not undo the stored value.
                DRADAFEN.PayingStatus prevPayingStatus = payingStatus;
                payingStatus = value;

                MHPlayerPrefs.SetPref(PrefType.INT, userPayingStatusKey, (int)payingStatus);

				try
				{
                    if (prevPayingStatus != payingStatus)
                    {
					    EventBus.Instance.Publish (new PlayerPropertiesChannel.PayingStatusPropertyUpdate (prevPayingStatus, payingStatus));
                    }
				}
				catch(Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

        /// <summary>
        /// Returns only the locally stored status and ignores any value the CILManager reports.
        /// </summary>
        public DRADAFEN.PayingStatus GetLocalDataPayingStatus()
        {
            return payingStatus;
        }


		public UserManager ()
		{
            // Runs first so that a migrated value is already in prefs when it is read just below.
            CheckOldUserFile();

			// -1 marks a missing key. In that case the setter stores nonPayer, and because the
			// field already defaults to nonPayer, the previous and new values match and no update
			// event is published.
			int payingIntValue = (int)MHPlayerPrefs.GetPref(PrefType.INT, userPayingStatusKey, -1);
            if (payingIntValue != -1)
            {
                payingStatus = (DRADAFEN.PayingStatus)payingIntValue;
            }
            else
            {
                UserPayingStatus = DRADAFEN.PayingStatus.nonPayer;
            }

            EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<UserManager>(this));

            EventBus.Instance.AddListener<FacebookChannel.Logout>(this, e => { userPlayer.SetDefaultName(); });

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<CILManager>>(this, ev => cilManager = ev.instance);
        }

        protected void CheckOldUserFile()
        {
            // If persistentDataPath + "/userHelper" exists, its serialized int is read as a
            // PayingStatus. The value is copied to prefs and the file deleted only when no pref
            // value exists yet; otherwise the file stays in place, and a deserialization failure
            // is logged and also leaves it.
            string filePath = "/userHelper";
            if (File.Exists (StoragePath.persistentDataPath + filePath))
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                binaryFormatter.Binder = new OldUserFileBinder();
				FileStream file = File.Open (StoragePath.persistentDataPath + filePath, FileMode.Open);

                try
                {
                    DRADAFEN.PayingStatus oldPayingStatus = (DRADAFEN.PayingStatus)(int)binaryFormatter.Deserialize(file);

                    if ((int)MHPlayerPrefs.GetPref(PrefType.INT, userPayingStatusKey, -1) == -1)
                    {
                        MHPlayerPrefs.SetPref(PrefType.INT, userPayingStatusKey, (int)oldPayingStatus);
                        if (enabledLogging)
                        {
                            Logger.Warn("UserModel : Found old userHelper save file, moved to player prefs!");
                        }
                        file.Close();
                        File.Delete(StoragePath.persistentDataPath + filePath);
                    }
                    else
                    {
                        Logger.Warn("UserModel : Found old payingstatus save file, tried to save to playerprefs but value already present!");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex);
                }
				file.Close ();
			}
        }

        // Only the paying status value may be read back from the old save file
        sealed class OldUserFileBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(int).FullName)
                    return typeof(int);
                if (typeName == typeof(DRADAFEN.PayingStatus).FullName)
                    return typeof(DRADAFEN.PayingStatus);
                // Any other type name aborts Deserialize with this exception, which
                // CheckOldUserFile catches and logs.
                throw new SerializationException("Unexpected type in old user file: " + typeName);
            }
        }
    }
}
