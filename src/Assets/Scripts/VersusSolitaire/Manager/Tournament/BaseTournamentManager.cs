/*
 * Keeps the tournament cooldown start time in player prefs and gives subclasses a common base for
 * tournament state. Each construction first looks for a legacy binary save file. If the prefs
 * value is still unset, the stored integer is moved into prefs and the file is deleted. Subclasses
 * override the cooldown, result, start and end methods, and set the protected model and started
 * flag that the public getters return.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using DRADAFEN;
using UnityEngine;
using Jalbelio;
using Jalbelio.Events;
using Jalbelio.Analytics;

namespace AlraVex {
    public class BaseTournamentManager : Jalbelio.Base.MHObject {

        protected ITournament tournamentModel;

        protected bool tournamentStarted;

        /// <summary>
        /// Player prefs key shared by the migration, the setter and the getter; the migration
        /// treats a stored -1 as absent.
        /// </summary>
        private string cooldownTimeStartedKey = "ppKeyTournamentCooldownTimeStarted";

        public BaseTournamentManager() {
            CheckIfOldSaveFileExists();
        }

        protected virtual int GetCooldown() {
            return 0;
        }

        public virtual IEndGameResult GetGameResult() {
            throw new UnityException("Not implemented, each tournament must implements its won game result");
        }

        public virtual void StartNewTournament() {
            throw new UnityException("Not implemented");
        }

        public virtual void EndTournament(bool userWon) {
            throw new UnityException("Not implemented");
        }

        /// <summary>
        /// Reads a single int from the legacy file through a binder that accepts only int. If prefs
        /// still return the -1 default, the int is copied there and the file removed. If a value
        /// already exists, the file is left in place and prefs are not overwritten. Any
        /// deserialization or binding failure is logged, not rethrown.
        /// </summary>
        protected void CheckIfOldSaveFileExists() {

            string tournamentPath = "/tournamentHelper";

            if (File.Exists(StoragePath.persistentDataPath + tournamentPath)) {

                BinaryFormatter bf = new BinaryFormatter();
                bf.Binder = new OldTournamentHelperBinder();
                FileStream oldTournamentHelper = File.Open(StoragePath.persistentDataPath + tournamentPath, FileMode.Open);

                try {

                    int time = (int)bf.Deserialize(oldTournamentHelper);
                    if ((int)MHPlayerPrefs.GetPref(PrefType.INT, cooldownTimeStartedKey, -1) == -1) {
                        MHPlayerPrefs.SetPref(PrefType.INT, cooldownTimeStartedKey, time);
                        if (enabledLogging) {
                            Logger.Warn("TournamentManager : Found old tournament save file, moved to player prefs!");
                        }

                        oldTournamentHelper.Close();
                        File.Delete(StoragePath.persistentDataPath + tournamentPath);
                    } else {
                        Logger.Warn("TournamentManager : Found old tournament save file, tried to save to playerprefs but cooldown value already present!");
                    }

                
                } catch (Exception e) {
                    Logger.Exception(e);
                }

                oldTournamentHelper.Close();
            }
        }

        /// <summary>
        /// Limits what the legacy file may deserialize to System.Int32; any other type name raises
        /// SerializationException, which the migration's catch logs.
        /// </summary>
        private sealed class OldTournamentHelperBinder : SerializationBinder {
            public override Type BindToType(string assemblyName, string typeName) {
                if (typeName == typeof(int).FullName) {
                    return typeof(int);
                }
                throw new SerializationException("Unexpected type in old tournament save file: " + typeName);
            }
        }

        public void SetCooldownTimeStarted(int time) {
            MHPlayerPrefs.SetPref(PrefType.INT, cooldownTimeStartedKey, time);
        }

        /// <summary>
        /// Returns 0 when the key was never set, unlike the -1 default the migration checks for.
        /// </summary>
        public int GetTimeCooldownStarted() {
            return (int) MHPlayerPrefs.GetPref(PrefType.INT, cooldownTimeStartedKey, 0);
        }

        public ITournament GetCurrentTournamentModel() {
            return tournamentModel;
        }

        public bool IsTournamentStarted() {
            return tournamentStarted;
        }


    }
}
