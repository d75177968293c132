/*
 * Keeps tutorial progress as integer steps per progress key, read through a cache and written
 * through four overridable storage methods backed by MHPlayerPrefs under version-4 prefixed keys.
 * SetStepFor clamps a new step into the key's range, persists it, marks the main progress finished
 * on reaching its maximum and publishes FtueChannel events on the global bus. The StatsManager
 * arrives asynchronously through a provider event; once it is received, legacy step data is
 * migrated, and until then the game-count checks return false. The constructor reads the main step
 * and may reset progress and statistics.
 */
using UnityEngine;
using System.Collections.Generic;
using Jalbelio.Events;
using Jalbelio.Base;

namespace Jalbelio.Framework.FTUE
{
    public class FtueStorageDefaultMobile : MHObject, IFtueStorage
    {
        /// <summary>
        /// Steps for the main key run from FTUE_TUTORIAL (1) to FTUE_PRACTICE_GAME_PLAYED (2); the
        /// undo key also ends at 2.
        /// </summary>
        public const int FTUE_TUTORIAL = 1;
        public const int FTUE_PRACTICE_GAME_PLAYED = 2;
        public const int UNDO_TUTORIAL_DONE = 2;
        public const string MAIN_PROGRESS = "main";
        public const string UNDO_TUTORIAL = "undo";

        private int defaultStep;
        /// <summary>
        /// Upper bound per progress key for SetStepFor; a key missing here makes SetStepFor throw
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<string, int> maxSteps;

        protected string keyValue;
        protected string keyValueVersion;
        
        protected string keyFinished;
        protected string keyFinishedInVersion;

        /// <summary>
        /// Holds step values already read or written this run, so later reads skip storage and no
        /// longer see changes made directly in storage.
        /// </summary>
        protected Dictionary<string, int> cache = new Dictionary<string, int>(1);

        private StatsManager statsManager;


        public FtueStorageDefaultMobile()
        {
            this.defaultStep = FTUE_TUTORIAL;
            this.maxSteps = new Dictionary<string, int>()
            {
                {MAIN_PROGRESS, FTUE_PRACTICE_GAME_PLAYED},
                {UNDO_TUTORIAL, UNDO_TUTORIAL_DONE}                
            };

            // These keys must be set before the first GetStepFor below, since StorageLoad builds
            // its key from keyValue.
            this.keyValue = "ftue_4_val_";
            this.keyValueVersion = "ftue_4_ver_";
            this.keyFinished = "ftue_4_fin_";
            this.keyFinishedInVersion = "ftue_4_fin_ver_";
            
            // A missing key loads as the default step, so only a stored value below 1, such as 0,
            // triggers Reset here.
            if (GetStepFor(MAIN_PROGRESS) < GetDefaultStep())
            {
                //Either new user or upgraded
                Reset(MAIN_PROGRESS);
            }
            // Registers the StatsManager listener early; the legacy migration runs when it fires.
            GetStatsManager();

            if (Debug.isDebugBuild)
            {
                EventBus.Instance.Publish(new DebugChannel.FTUEStep() { value = GetStepFor() });
            }

            Logger.Info("FTUE step at start:" + GetStepFor(MAIN_PROGRESS) + ", completed = " + HasFinished(MAIN_PROGRESS));
        }

        public int GetStepFor(string progressKey = MAIN_PROGRESS)
        {
            // The first read per key loads from storage with the default step as fallback and
            // caches the result, so a key with no stored value gives 1.
            if (!cache.ContainsKey(progressKey))
            {
                cache[progressKey] = StorageLoad(keyValue + progressKey, GetDefaultStep());
            }
            return cache[progressKey];
        }

        public void SetStepFor(int newValue, string progressKey = MAIN_PROGRESS)
        {
            // Clamped to the key's default and maximum: SetStepFor(5) on main stores 2, and
            // SetStepFor(0) stores 1.
            newValue = Mathf.Clamp(newValue, GetDefaultStep(), GetMaxSteps()[progressKey]);

            int oldStep = GetStepFor(progressKey);
            // An unchanged step writes nothing and publishes no event.
            if (newValue == oldStep)
            {
                return;
            }
            StorageSave(keyValue + progressKey, newValue);
            StorageSave(keyValueVersion + progressKey, GetVersion());

            // Finishing is marked before the cache update below, so FtueFinished listeners that
            // call GetStepFor still see the old step.
            if(progressKey == MAIN_PROGRESS && newValue >= GetMaxSteps()[progressKey])
            {
                SetFinished(true, MAIN_PROGRESS);
            }
            cache[progressKey] = newValue;
            // Listener failures are logged, so the new step stays saved and cached.
            try
            {
                EventBus.Instance.Publish(new FtueChannel.FtueStepUpdated(progressKey, oldStep, newValue));
            }
            catch(System.Exception e)
            {
                Debug.LogException(e);
            }
            if (Debug.isDebugBuild)
            {
                Logger.Info("FTUE step new:" + newValue);
                EventBus.Instance.Publish(new DebugChannel.FTUEStep() {value = newValue});
                // Debug builds only: moving main below its maximum clears the finished flag, with
                // no event, since SetFinished publishes only on true.
                if (progressKey == MAIN_PROGRESS && newValue < GetMaxSteps()[progressKey])
                {
                    //Debug - just for log somewhere
                    SetFinished(false, MAIN_PROGRESS);
                }
            }
        }

        public byte GetVersion()
        {
            return 4;
        }

        public bool HasFinished(string progressKey = MAIN_PROGRESS)
        {
            // Only a stored 1 counts; a missing key reads as 0.
            return StorageLoad(keyFinished + progressKey, 0) == 1;
        }

        public int GetVersionInWhichFinished(string progressKey = MAIN_PROGRESS)
        {
            // Returns -1 when SetFinished was never called for the key.
            return StorageLoad(keyFinishedInVersion+ progressKey, -1);
        }
        public void SetFinished(bool newValue, string progressKey = MAIN_PROGRESS)
        {
            StorageSave(keyFinished + progressKey, (newValue == true) ? 1 : 0);
            // The version is written for false as well, so it records the last SetFinished call,
            // not only the finishing one.
            StorageSave(keyFinishedInVersion + progressKey, GetVersion());

            try
            {
                if(newValue)
                {
                    EventBus.Instance.Publish(new FtueChannel.FtueFinished(progressKey));
                }
            }
            catch(System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        protected void CheckLegacySteps1To3()
        {
            var sessionId = MHSessionID.Get();
            // The legacy step key is per session id; if it is absent, this returns without
            // changing anything.
            var keyName = sessionId + "_ftueStep";
            if (!StorageHas(keyName ))
            {
                return; //Elegant exit if already moved to new one
            }
            
            // Players who have played games but are not marked finished are only marked finished;
            // the legacy key stays, so a later run sees HasFinished true and goes on to the
            // migration below.
            if (GetStatsManager() != null && GetStatsManager().GetNumPlayedGames() > 0 && HasFinished() == false)
            {
                //No need for migration
                Logger.Warn("Found and fixed previous bugged version - played games but still in ftue ");
                SetFinished(true, MAIN_PROGRESS);
                return;
            }

            try
            {                
                int oldStep = StorageLoad(keyName, -1);
                // Legacy 10 maps to step 1, and 20 or 30 map to step 2 plus finished; anything
                // else, including a missing value read as -1, throws and is logged.
                switch (oldStep)
                {
                    case 10:
                        //Was on practice card game selection
                        Logger.Warn("Found Previous version ftue step 10 - upgrade to " + FTUE_TUTORIAL);
                        SetStepFor(FTUE_TUTORIAL);
                        break;
                    case 20://First normal tournament
                    case 30://Second normal tournament
                        Logger.Warn("Found Previous version ftue step 20/30 - upgrade to " + (FTUE_TUTORIAL + 1));
                        SetStepFor(FTUE_TUTORIAL + 1);
                        SetFinished(true);
                        break;
                    default:
                        throw new UnityException("Malformed ftue step found in previous 1-3 ftue versions");
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
            // Deleted even after a malformed value, so the migration is attempted only once per
            // stored key.
            StorageDelete(keyName);
        }

        public void Reset(string progressKey = MAIN_PROGRESS)
        {
            this.SetStepFor(this.GetDefaultStep(), progressKey);
            // Relies on GetStatsManager returning an instance; played games, tournaments and wins
            // are zeroed along with the step.
            GetStatsManager().SetNumPlayedGames(0, true);
            GetStatsManager().SetTournamentsPlayed(0, true);
            GetStatsManager().SetTournamentWins(0, true);
        }

        protected virtual int GetDefaultStep()
        {
            return defaultStep;
        }
        /// <summary>
        /// Subclasses can override this to change the per-key maximums.
        /// </summary>
        public virtual Dictionary<string, int> GetMaxSteps()
        {
            return maxSteps;
        }

        public override string ToString()
        {
            return string.Format("[FtueStorageDefaultMobile] MainStep:{0}", GetStepFor(MAIN_PROGRESS));
        }

        //The memory lane is separated so it can be easily overriden
        protected virtual void StorageSave(string key, int value)
        {
            // Values are stored as INT prefs; subclasses redirect all four storage methods
            // together.
            MHPlayerPrefs.SetPref(PrefType.INT, key, value);
        }
        
        protected virtual int StorageLoad(string key, int defaultValue)
        {
            return (int) MHPlayerPrefs.GetPref(PrefType.INT, key, defaultValue);
        }
        
        protected virtual bool StorageHas(string key)
        {
            return MHPlayerPrefs.HasKey(key);
        }
        
        protected virtual void StorageDelete(string key)
        {
            MHPlayerPrefs.DeletePref(key);
        }

        private StatsManager GetStatsManager()
        {
            // Each call made while the field is still null registers another listener for the
            // provider event, and each of those runs the migration when it fires.
            if (statsManager == null)
            {
                EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<StatsManager>>(this, (v) =>
                {
                    statsManager = v.instance;
                    CheckLegacySteps1To3();
                });
            }
            return statsManager;
        }

        public virtual bool IsFTUEGame()
        {
            // True up to and including 5 played games.
            return GetStatsManager() != null && GetStatsManager().GetNumPlayedGames() <= 5;
        }

        public virtual bool IsPracticeGame()
        {
            // True for exactly one played game.
            return (GetStatsManager() != null) && GetStatsManager().GetNumPlayedGames() == 1;
        }

        public bool ShouldLoadFTUE()
        {
            // Requires both that the tutorial is not finished and that at most 3 games have been
            // played.
            return HasFinished() == false && ShoudlShowFTUEButton();
        }
        
        public bool ShoudlShowFTUEButton()
        {
            return GetStatsManager() != null && GetStatsManager().GetNumPlayedGames() <= 3;
        }
    }
}
