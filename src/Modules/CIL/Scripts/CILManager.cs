/*
 * Keeps a per-user server document in step with the game. Game events and logins queue changed
 * fields as a JSON delta, and a debounced callback sends that delta with the device and Facebook
 * identity parameters. The reply becomes the current document, which is checked and then saved on
 * the device as a backup. Identity changes are tracked through the previous document and identity.
 * Server values are written back into local level, paying status, currencies, tutorial progress
 * and stats. Start-up waits for the user and Facebook managers, and failed sends put their fields
 * back in the queue.
 */
using UnityEngine;
using System.Threading;

using SimpleJSON;

using MHAIP = DRADAFEN;
using PayingStatus = DRADAFEN.PayingStatus;
using MHAnalyticsTracker = Jalbelio.Analytics.MHAnalyticsTracker;

using IFtueStorage = Jalbelio.Framework.FTUE.IFtueStorage;

using System.Collections.Generic;
using Jalbelio.Events;
using Jalbelio.Timers;

using Jalbelio.Base;

using Jalbelio.Currencies;

namespace Jalbelio.CIL {
  /// <summary>
  /// Starts inactive and becomes active only after AddListeners runs. Every sync goes through
  /// sendUpdateThrottled into UpdateDocumentToServer, and at most one request is in flight, guarded
  /// by syncInProgress.
  /// </summary>
  public class CILManager : MHObject {
    protected string sdk_client_ver = "1.0";

    /// <summary>
    /// Parameters sent with every request: device_id and skd_client, set in the constructor, plus
    /// btoken while a Facebook login is known. The btoken entry is removed on logout or failed
    /// login.
    /// </summary>
    protected Dictionary<string, string> queryParams = new Dictionary<string, string>(2);
    /// <summary>
    /// Pending delta of project fields not yet sent. UpdateDocumentToServer swaps it for an empty
    /// object before sending, so fields queued during a request wait for the next one.
    /// </summary>
    protected JSONNode updateProjectParams = JSON.Parse("{}");

    /// <summary>
    /// Debounced sender built in the constructor. It stays null when the module is disabled, and in
    /// that case none of the listeners that use it are ever added.
    /// </summary>
    protected DebounceCallback sendUpdateThrottled;

    /// <summary>
    /// Tokens queued as field values. UpdateGameField replaces them with the server time in the
    /// local copy only.
    /// </summary>
    protected string dateAndTimePlaceholder = "##datetime##";
    protected string dateRoundedPlaceholder = "##date##";

    public bool useThreads = false;

    protected AlraVex.UserManager userManager;
    protected FacebookManager fbManager;
    protected Thread dataThread;
    protected SmarterTimer idleSyncCountdown;

    protected CILMHModule module;

    /// <summary>
    /// Set when a sync is triggered before any document exists. OverrideDeviceFlags then pulls
    /// currencies, tutorial progress and stats from the server, and the flag is cleared after each
    /// response.
    /// </summary>
    protected bool isFreshInstallThisSession = false;

    public CILDocument currentDocument { get; private set; }
    public CILDocument previousDocument { get; private set; }
    /// <summary>
    /// Document that was current before the last change of cilID. UpdateAllKnownParams reads it to
    /// carry payer and dolphin flags over to a newly created user.
    /// </summary>
    public CILDocument previousIdentity { get; private set; }

    public bool syncInProgress { get; private set; }

    public bool isActive { get; private set; }

    /// <summary>
    /// Leaves the manager inert if the module config is missing or disabled. Otherwise it builds
    /// the debounced sender, seeds the query parameters and waits for the two manager providers.
    /// Either provider may arrive first, so each handler retries StartCilIfCan.
    /// </summary>
    public CILManager () {
      isActive = false;
      module = GetMHModule<CILMHModule>();
      if (module == null || !module.enabled.AsBool) {
        return;
      }

      // With no document yet, only the pending delta is sent and the session is marked as a fresh
      // install. The snapshots of references, currencies, tutorial progress and games played are
      // skipped in that case. The send runs even if a snapshot step throws.
      sendUpdateThrottled = new DebounceCallback(() => {
        try {
          if (currentDocument != null) {
            UpdateReferencesToServer();
            UpdateAllCurrenciesToServer();
            UpdateFtueDataToServer();
            UpdateGamesPlayed();
          } else {
            isFreshInstallThisSession = true;
          }
        } catch(System.Exception e) {
          Debug.LogException(e);
        }
        UpdateDocumentToServer();
      }, "MHAnalyticsTrackerQueue");
      // The debounce delay comes from config in seconds, so separate field updates inside that
      // window are merged into one request.
      sendUpdateThrottled.throttleTime = module.wait_after_update_sec.AsFloat;

      // update first time the current singleton queryParams
      queryParams["device_id"] = GetDeviceID();
      queryParams["skd_client"] = sdk_client_ver;

      EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<AlraVex.UserManager>>(this, (ev) => {
        userManager = ev.instance;
        StartCilIfCan();
      });

      EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<FacebookManager>>(this, (ev) => {
        fbManager = ev.instance;
        StartCilIfCan();
      });
    }

    /// <summary>
    /// True when Facebook is not required by config, or when the Facebook manager has been
    /// provided.
    /// </summary>
    protected bool HasFacebookAndEnabled() { 
      return (module.facebook_connection.AsBool == false || fbManager != null);
    }

    /// <summary>
    /// Runs only once the user manager is set and Facebook is either available or not required. A
    /// saved backup is restored before listeners are added, so early field updates land on the
    /// restored document. Publishing this manager afterwards lets other systems know it is ready.
    /// </summary>
    protected void StartCilIfCan() {    
      if (!HasFacebookAndEnabled() || userManager == null) {
        return;
      }
      if (MHPlayerPrefs.HasKey("cil_backup")) {
        RestoreDocumentFromBackup();
      }
      AddListeners();
      EventBus.Instance.Publish<Jalbelio.Events.StickyChannel.ProviderRequestAsync<CILManager>>(new Jalbelio.Events.StickyChannel.ProviderRequestAsync<CILManager>(this));
      this.Log("is live and kicking!!");
    }

    /// <summary>
    /// When no Facebook session is connected, the guest identity is requested at once. When one is
    /// connected, AtLoginUserData does this after adding the business token.
    /// </summary>
    protected void AtSessionStart(FacebookChannel.SessionStart ev) {
      if (!ev.connected) {
        this.Log("Start Session with DEVICE ID - not logged to FB");
        UpdateLocalData();
      } else {
        this.Log("Start Session - wait for LoginUserData - login FB");
      }
    }

    /// <summary>
    /// Requires an active manager and a document that parsed successfully. A restored backup also
    /// counts.
    /// </summary>
    public bool HasData() {
      return isActive && currentDocument != null && currentDocument.success;
    }

    /// <summary>
    /// Replaces any running timer. The end value is minutes times 60, so a setting of 5 gives 300
    /// seconds. When it finishes, an empty sync is sent only if nothing is running or queued.
    /// </summary>
    protected void StartIdleTimer() { 
      StopIdleTimer();
      this.Log("Start Idle Timer - wait for " + module.idle_minutes_auto_sync.AsString + " minutes");
      idleSyncCountdown = new SmarterTimer("CILManager", 60);
      idleSyncCountdown.startValueSeconds = 0;
      idleSyncCountdown.endValueSeconds = module.idle_minutes_auto_sync.AsInt * 60;
      idleSyncCountdown.StatusChanged.AddListener((status) => { 
        try {
          if (idleSyncCountdown.CurrentStatus == SmarterCountdown.Status.Finished) { 
            // finally can push an empty push
            if (isActive && !syncInProgress && !HasSyncInWaitingQueue()) {  
              this.Log("IDLE timer finished - trigger an empty sync");
              sendUpdateThrottled.Trigger();
            } else {
              this.Log("IDLE timer finished - but didn't do anything (cil busy)");
            }
          }
        } catch (System.Exception e) {
          Debug.LogException(e);
        }
      });
      idleSyncCountdown.StartCount();
    }
    /// <summary>
    /// Removes the listeners before stopping, so a discarded timer cannot fire the sync callback
    /// later.
    /// </summary>
    protected void StopIdleTimer() { 
      if (idleSyncCountdown != null) {
        idleSyncCountdown.StatusChanged.RemoveAllListeners();
        idleSyncCountdown.StepChanged.RemoveAllListeners();
        idleSyncCountdown.StopCount();
        idleSyncCountdown = null;
      }
      this.Log("Stop Idle Timer");
    }

    /// <summary>
    /// Checks run in order dolphin, payer, non-payer, so a document with both flags reports
    /// dolphin. With onlyLocal true, OverrideDeviceFlags uses the local flags of the document. With
    /// no usable data the result is any.
    /// </summary>
    public PayingStatus GetPayingStatus(bool onlyLocal=false) {
      if (!HasData())
        return PayingStatus.any;

      if (currentDocument.IsDolphin(onlyLocal))
        return PayingStatus.dolphin;

      if (currentDocument.IsPayer(onlyLocal))
        return PayingStatus.regular;

      return PayingStatus.nonPayer;
    }

    /// <summary>
    /// The queued delta keeps the raw value, placeholders included. The local document gets the
    /// resolved value and is saved as a backup. Both placeholders resolve to the same
    /// GetUnixTimestamp value of the document's server time. Without a document, only the delta is
    /// queued.
    /// </summary>
    protected void UpdateGameField(string key, string value, bool triggerSendUpdate=true) {      
      updateProjectParams[key] = value;
      if (currentDocument != null) {
        value = value.Replace(dateAndTimePlaceholder, DateTimeUtil.GetUnixTimestamp(currentDocument.currentServerUnixTime).ToString());
        value = value.Replace(dateRoundedPlaceholder, DateTimeUtil.GetUnixTimestamp(currentDocument.currentServerUnixTime).ToString());
        currentDocument.UpdateLocalField(key, value);
        SaveCurrentDocumentAsBackup();
      }
      if (triggerSendUpdate) {
        sendUpdateThrottled.Trigger();
      }
    }

    /// <summary>
    /// Starts from the document's custom_data object, or an empty one, adds the key and then queues
    /// the whole object under custom_data. The server therefore receives every key already in the
    /// document plus the new one.
    /// </summary>
    protected void UpdateCustomDataGameField(string key, string value, bool triggerSendUpdate=true) {
      string field = "custom_data";

      JSONNode customData = (currentDocument == null || currentDocument.projectFields[field] == null) ? JSON.Parse("{}") : currentDocument.projectFields[field];
      customData.Add(key, new JSONData(value));

      UpdateGameArray(field, customData, triggerSendUpdate);
    }

    /// <summary>
    /// Queues a JSON value such as an array or object. The value is also written into the local
    /// document and the backup is saved. Any exception is only logged, so callers continue.
    /// </summary>
    protected void UpdateGameArray(string key, JSONNode value, bool triggerSendUpdate=true) {
      try {
        updateProjectParams.AsObject.Add(key, value);
        if (currentDocument != null) {
          currentDocument.UpdateLocalField(key, value);
          SaveCurrentDocumentAsBackup();
        }
        if (triggerSendUpdate) {
          sendUpdateThrottled.Trigger();
        }
      } catch(System.Exception e) {
        Debug.LogException(e);
      }
    }


    /// <summary>
    /// With Facebook required, login fields are queued by the login and session handlers. Without
    /// it, they are queued at once, because no login event will come. The event handlers are
    /// registered before isActive becomes true.
    /// </summary>
    private void AddListeners() {
      if (module.facebook_connection.AsBool) {
        EventBus.Instance.AddListener<FacebookChannel.LoginUserData>(this, AtLoginUserData);
        EventBus.Instance.AddListener<FacebookChannel.Logout>(this, AtFacebookLogout);
        EventBus.Instance.AddListener<FacebookChannel.LoginFailed>(this, AtLoginFailed);
        EventBus.Instance.AddListener<FacebookChannel.SessionStart>(this, AtSessionStart);
      } else {
        UpdateGameField("last_login", dateRoundedPlaceholder);
        UpdateGameField("last_login_time", dateAndTimePlaceholder);
      }

      EventBus.Instance.AddListener<MHAIP.IAPChannel.PurchaseEnd>(this, AtPurchaseEnd);
      EventBus.Instance.AddListener<PlayerPropertiesChannel.PayingStatusPropertyUpdate>(this, AtPayingStatusUpdate);
      EventBus.Instance.AddListener<PlayerPropertiesChannel.AiLevelPropertyUpdate>(this, AtAiLevelUpdate);
      EventBus.Instance.AddListener<PlayerPropertiesChannel.TowerServerDataUpdated>(this, AtTowerDataUpdated);
      EventBus.Instance.AddListener<PlayerPropertiesChannel.PiggyBankServerDataUpdated>(this, AtPiggyBankDataUpdated);
      EventBus.Instance.AddListener<CilEventChannel.CustomDataUpdated>(this, AtCustomDataUpdated);

      isActive = true;
    }

    /// <summary>
    /// Removes every event listener registered under this manager and stops the idle timer. After
    /// this, HasData is false and GetPayingStatus returns any.
    /// </summary>
    public void StopAndDisable() {
      this.Log("SHUT DOWN!");
      EventBus.Instance.RemoveAllListeners(this);
      if (idleSyncCountdown != null) {
        idleSyncCountdown.StopCount();
      }
      isActive = false;
    }

    // methods that event dispatchers use ---------------------------------------------
    public void ForceSync() {
      sendUpdateThrottled.Trigger();
    }
      

    /// <summary>
    /// Stores the business token before UpdateLocalData, so the login request carries the Facebook
    /// identity.
    /// </summary>
    private void AtLoginUserData(FacebookChannel.LoginUserData e) {
      try {
        queryParams["btoken"] = e.user.TokenForBusiness;
        this.Log("Logged with FB, change Identity");
        UpdateLocalData();
      }catch(System.Exception ex) {
        Debug.LogException(ex);
      }
    }

    /// <summary>
    /// Acts only when there is no document or the document is not a guest one. An existing guest
    /// document already matches the no-token identity.
    /// </summary>
    private void AtLoginFailed(FacebookChannel.LoginFailed e) {
      try {
        this.Log("Logged failed FB, change Identity");
        if (currentDocument == null || !currentDocument.IsGuest()) {
          queryParams.Remove("btoken");
          UpdateLocalData();
        }
      } catch(System.Exception ex) {
        Debug.LogException(ex);
      }
    }

    private void AtFacebookLogout(FacebookChannel.Logout e) {
      try {
        queryParams.Remove("btoken");
        this.Log("Logout FB, change Identity");
        UpdateLocalData();
      } catch(System.Exception ex) {
        Debug.LogException(ex);
      }
    }

    private void AtCustomDataUpdated(CilEventChannel.CustomDataUpdated e) {
      UpdateCustomDataGameField(e.key, e.value, e.triggerSendUpdate);
    }

    /// <summary>
    /// Records only store packages whose result is success or notValid. Other results and non-store
    /// packages change nothing.
    /// </summary>
    private void AtPurchaseEnd(MHAIP.IAPChannel.PurchaseEnd e) {
      try {
        if (e.package.IsStorePackage()) {
          if(e.result == MHAIP.PurchaseResult.success || e.result == MHAIP.PurchaseResult.notValid) {
            UpdateGameField ("last_purchase", dateAndTimePlaceholder);
          }
        }
      } catch(System.Exception ex) {
        Debug.LogException(ex);
      }
    }

    /// <summary>
    /// Relies on PayingStatus ordering, so dolphin also counts as at least regular and sets
    /// is_payer to 1. With a document, a field is queued only when the document's local flag
    /// differs. This avoids extra syncs.
    /// </summary>
    private void AtPayingStatusUpdate(PlayerPropertiesChannel.PayingStatusPropertyUpdate ev) {
      try {
        if (currentDocument == null) {
          if (ev.newValue == PayingStatus.dolphin)
            UpdateGameField ("is_dolphin", "1");
          else
            UpdateGameField ("is_dolphin", "0");

          if (ev.newValue >= PayingStatus.regular)
            UpdateGameField ("is_payer", "1");
          else
            UpdateGameField ("is_payer", "0");
        } else {
          // as user already has a document, upgrade his state only if really necessary
          if (ev.newValue == PayingStatus.dolphin) {
            if (!currentDocument.IsDolphin (true))
              UpdateGameField ("is_dolphin", "1");
          } else {
            if (currentDocument.IsDolphin (true))
              UpdateGameField ("is_dolphin", "0");
          }

          if (ev.newValue >= PayingStatus.regular) {
            if (!currentDocument.IsPayer (true))
              UpdateGameField ("is_payer", "1");
          } else {
            if (currentDocument.IsPayer (true))
              UpdateGameField ("is_payer", "0");
          }
        }

      } catch(System.Exception ex) {
        Debug.LogException(ex);
      }
    }

    private void AtAiLevelUpdate(PlayerPropertiesChannel.AiLevelPropertyUpdate ev) {
      this.Log("new ai_level, trigger an update");
      UpdateGameField("ai_level", ev.aiLevel.ToString());
    }

    /// <summary>
    /// Tower and piggy-bank data are stored under the key carried by the event. Null data is
    /// ignored.
    /// </summary>
    private void AtTowerDataUpdated(PlayerPropertiesChannel.TowerServerDataUpdated ev) { 
      if (ev.data == null)
        return;
      this.Log("update and sync tower data");
      UpdateGameArray(ev.documentKey, ev.data);
    }

    private void AtPiggyBankDataUpdated(PlayerPropertiesChannel.PiggyBankServerDataUpdated ev) { 
      if (ev.data == null)
        return;
      this.Log("update and sync tower data");
      UpdateGameArray(ev.documentKey, ev.data);
    }

    ////

    protected void UpdateAllKnownParams() {
      try {
        if (userManager.GetLocalDataPayingStatus() == PayingStatus.dolphin) {
          this.Log( "overwrite server data (local cil) with local device (is_dolphin true)");
          UpdateGameField("is_dolphin", "1");
        } else if (previousIdentity != null && previousIdentity.IsDolphin(false)) {
          this.Log( "overwrite server data (local cil) with previous identity (is_dolphin true)");
          UpdateGameField("is_dolphin", "1");        
        }
      } catch(System.Exception e) {
        Debug.LogException(e);
      }
      try {
        if (userManager.GetLocalDataPayingStatus() == PayingStatus.regular || userManager.GetLocalDataPayingStatus() == PayingStatus.dolphin) {
          this.Log( "overwrite server data (local cil) with local device (is_payer true)");
          UpdateGameField("is_payer", "1");
        } else if (previousIdentity != null) {
          if (previousIdentity.IsPayer(false) || previousIdentity.IsDolphin(false)) {
            this.Log( "overwrite server data (local cil) with previous identity (is_payer true)");
            UpdateGameField("is_payer", "1");        
          } else {
            // keep as payer = false
          }
        }
      } catch(System.Exception e) {
        Debug.LogException(e);
      }

      try {
        UpdateGameField("ai_level", userManager.userPlayer.GetLevel(false).ToString());
      } catch(System.Exception e) {
        Debug.LogException(e);
      }
    }

    /// <summary>
    /// Joins the document's references and the device references without repeats, keeping
    /// first-seen order. For example, document [a, a, b] and device [b, c] give [a, b, c]. The list
    /// is queued without triggering another send, because this runs inside the send callback.
    /// </summary>
    private void UpdateReferencesToServer() {
      try {

        List<string> itemsInCil = new List<string>(); 
        JSONArray newReferencesSet = new JSONArray();
        if (currentDocument != null && currentDocument.projectFields["references"] != null && currentDocument.projectFields["references"].Count > 0) {
          foreach (JSONNode r in currentDocument.projectFields["references"].Childs) {
            if (!itemsInCil.Contains(r.Value)) {
              // In SimpleJSON, index -1 appends to the array.
              newReferencesSet[-1] = r.Value;
              itemsInCil.Add(r.Value);
            }
          }
        }
        string[] probableNewItems = Jalbelio.Analytics.MHAnalyticsTracker.GetDeviceUserReferences();
        for(int i=0;i<probableNewItems.Length;i++) {
          string s = probableNewItems[i];
          if (itemsInCil.Contains(s))
            continue;
          newReferencesSet[-1] = s;
          itemsInCil.Add(s);
        }

        UpdateGameArray("references", newReferencesSet, false);
      }catch(System.Exception ex) {
        Debug.LogException(ex);
      }
    }

    /// <summary>
    /// Asks the currency system for each enum value through a callback. Each callback adds one
    /// entry with a lowercased name n and a quantity q to the shared array, then queues the whole
    /// array again. The queued currency field holds every currency reported up to that point.
    /// </summary>
    private void UpdateAllCurrenciesToServer() {
      JSONArray currencies = new JSONArray();
      foreach (CurrencyName cn in System.Enum.GetValues(typeof(CurrencyName))) {
        CurrencyName name = cn;
        EventBus.Instance.Publish(
          new CurrenciesChannel.GetAvailableCurrencyByName(name, delegate(int quantity) {          
            
            this.Log("client has " + quantity.ToString() + " " + name.ToString());
            
            JSONClass currency = new JSONClass();
            currency.Add("n", new JSONData(name.ToString().ToLower()));
            currency.Add("q", new JSONData(quantity));
            currencies[-1] = currency;

            UpdateGameArray("currency", currencies, false);

          })
        );
      }
    }

    /// <summary>
    /// The store is set only if the provider listener runs before the null check. Otherwise nothing
    /// is queued. Each progress key gives one entry with its current step and finished flag.
    /// </summary>
    private void UpdateFtueDataToServer() {
      IFtueStorage store = null;
      EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<IFtueStorage>>(this, delegate(Jalbelio.Events.StickyChannel.ProviderRequestAsync<IFtueStorage> e) {
        store = e.instance;
      });
      if(store == null) {
        return;
      }


      string field = "ftue";

      JSONArray ftueArray = new JSONArray();
      Dictionary<string,int> progressKeys = store.GetMaxSteps();

      foreach(string key in progressKeys.Keys) {
        JSONClass ftueValue = new JSONClass();
        ftueValue.Add ("ftue_progress_key", new JSONData(key));
        ftueValue.Add ("current_ftue_step", new JSONData(store.GetStepFor(key)));
        ftueValue.Add ("ftue_completed", new JSONData(store.HasFinished(key)));

        ftueArray.Add(ftueValue);
      }

      this.Log ("CIL : saving ftue data : " + ftueArray.ToString ());

      UpdateGameArray(field, ftueArray, false);
    }

    /// <summary>
    /// Writes the three counters into custom_data when the stats provider delivers its instance.
    /// Each write queues the whole custom_data object without triggering a send.
    /// </summary>
    private void UpdateGamesPlayed() {
      EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<StatsManager>>(this, delegate(Jalbelio.Events.StickyChannel.ProviderRequestAsync<StatsManager> e) {
        StatsManager mgr = e.instance;

        int games_played = mgr.GetNumPlayedGames();
        int tournaments_played = mgr.GetTournamentsPlayed();
        int tournaments_won = mgr.GetTournamentWins();

        UpdateCustomDataGameField("num_played_games", new JSONData(games_played).Value, false);
        UpdateCustomDataGameField("num_played_tournaments", new JSONData(tournaments_played).Value, false);
        UpdateCustomDataGameField("num_won_tournaments", new JSONData(tournaments_won).Value, false);
      });
    }

    ////

    protected void UpdateLocalData() {
      if (updateProjectParams.Count != 0) {
        sendUpdateThrottled.ForceFinish();
        updateProjectParams = JSON.Parse("{}");
      }

      DeleteBackupDocument();

      UpdateGameField("last_login", dateRoundedPlaceholder);
      UpdateGameField("last_login_time", dateAndTimePlaceholder);
    }





    private static string GetGameID() {
      return ConfigManager.ConfigMain.configBundle.ToString();
    }

    /// <summary>
    /// Debug builds put the device name in front of the identifier, or the model when the name
    /// contains unknown. The same device therefore sends different IDs in debug and release builds.
    /// CheckResponseSanity compares guest documents against this value.
    /// </summary>
    protected static string GetDeviceID() {
      if (Debug.isDebugBuild) {
        if (SystemInfo.deviceName.Contains("unknown")) {
          // on pc, in editor, we may test ios or android so we change the naming
          return SystemInfo.deviceModel + "|" + MHDeviceID.deviceUniqueIdentifier;
        } else {
          return SystemInfo.deviceName + "|" + MHDeviceID.deviceUniqueIdentifier;
        }
      }
      return MHDeviceID.deviceUniqueIdentifier;
    }
     
    /// <summary>
    /// True when fields are queued but not yet sent.
    /// </summary>
    protected bool HasSyncInWaitingQueue() { 
      return (updateProjectParams != null && updateProjectParams.Count > 0);
    }

    /// <summary>
    /// Takes the current delta, sends it, and resets the queue right away, so later updates collect
    /// separately. projectParamsCopy is an independent copy made by reparsing. OnFail uses it to
    /// queue the sent fields again. A request whose delta holds last_login is flagged as expecting
    /// a new identity.
    /// </summary>
    protected void UpdateDocumentToServer() {
      if (module == null || !module.enabled.AsBool) {
        StopAndDisable();
        return;
      }

      // Requests are never run in parallel. A trigger during a request is dropped here, but its
      // fields stay queued and the success or fail handler sends them.
      if (syncInProgress) { 
        this.Log("Ignored UpdateDocument because one is already in progress.");
        return;
      }
      syncInProgress = true;

      StopIdleTimer();

      // params - generic mandatory
      Dictionary<string, string> urlParams = new Dictionary<string, string>(5);
      JSONNode requestUpdateProjectParams = updateProjectParams;
      JSONNode projectParamsCopy = JSON.Parse(requestUpdateProjectParams.ToString()); // make a strict copy - there is only one updateProjectParams , and we have to maintain it unchanged

      bool expectingNewIdentity = false;
      try {
        expectingNewIdentity = (updateProjectParams["last_login"] != null);
        updateProjectParams = JSON.Parse("{}");
        // The game ID is the string form of the config bundle.
        urlParams.Add("game", GetGameID());


        string logPostFields = "";

        // add the global pose params that never change
        foreach (string k in queryParams.Keys) {
          logPostFields += k + "=" + queryParams[k] + ";";
          urlParams[k] = queryParams[k];
        }

        this.Log("Send new params - " + logPostFields + " FIELDS : " + requestUpdateProjectParams.ToString());
      } catch(System.Exception e) {
        Debug.LogException(e);
        syncInProgress = false;
        return;
      }

      try {
        WebRequest req = new WebRequest();

        EventBus.Instance.Publish<CilEventChannel.SyncStarted>(new CilEventChannel.SyncStarted(expectingNewIdentity));

        // The request carries only the delta. The server replies with the whole document.
        urlParams["json"] = requestUpdateProjectParams.ToString();
        this.Log("JSON = " + urlParams["json"]);
        
        // If more fields were queued during the request, a new send is triggered and ForceFinish
        // skips the debounce. Otherwise the idle timer restarts. isFreshInstallThisSession is
        // cleared even when handling throws.
        WebRequest.WebRequestCallback.OnSuccess OnSuccess = delegate(WebRequest.Result result) {
          try {
            SyncResultSuccess(result, expectingNewIdentity);
            if (HasSyncInWaitingQueue()) {
              sendUpdateThrottled.Trigger();
              sendUpdateThrottled.ForceFinish();
            } else {
              StartIdleTimer();
            }
          }catch(System.Exception e) {
            Debug.LogException(e);
          }
          isFreshInstallThisSession = false;
        };
        WebRequest.WebRequestCallback.OnFail OnFail = delegate(WebRequest.Result result) {
          try {
            SyncResultFailed(result, expectingNewIdentity);
            if (HasSyncInWaitingQueue()) {
              sendUpdateThrottled.Trigger();
              sendUpdateThrottled.ForceFinish();
            } else {
              StartIdleTimer();
            }
            // Runs after the retry check, so fields put back here are not sent until a later
            // trigger. Two possible triggers are the idle timer, which only syncs when the queue
            // is empty, and the next field update.
            ReAddFailedParameters(projectParamsCopy);
          }catch(System.Exception e) {
            Debug.LogException(e);
          }
          isFreshInstallThisSession = false;
        };

        // The last argument is the inverse of useThreads.
        req.Execute(GetApiUrl(), urlParams, new WebRequest.WebRequestCallback(OnSuccess, OnFail), !useThreads);
      } catch(System.Exception e) {
        Debug.LogException(e);
        syncInProgress = false;
      }

    }

    /// <summary>
    /// If new fields were queued meanwhile, this reply is dropped and SyncFinished(false) is
    /// published, because the pending send will bring a newer document. A new document that fails
    /// the sanity check is replaced by the previous one. A missing previous document, or a
    /// different cilID, counts as a new identity.
    /// </summary>
    protected void SyncResultSuccess(WebRequest.Result result, bool expectingNewIdentity = false) {
      syncInProgress = false;
      this.Log("RESPONSE OK " + result.GetResponseAsJsonObject().ToString());

      if (HasSyncInWaitingQueue()) {
        this.Log( "Ignoring response document - because another sync is in queue - will be made soon");
        EventBus.Instance.Publish<CilEventChannel.SyncFinished>(new CilEventChannel.SyncFinished(false, this));
        return;
      }


      if(currentDocument != null) {
        previousDocument = currentDocument;
      } 

      currentDocument = new CILDocument(result.GetResponseAsJSON(), GetGameID());
      if (!CheckResponseSanity(true, true)) {
        this.Log( "Fallback to previous document.");
        currentDocument = previousDocument;
        EventBus.Instance.Publish<CilEventChannel.SyncFinished>(new CilEventChannel.SyncFinished(false, this));
        EventBus.Instance.Publish<CilEventChannel.DocumentUpdate>(new CilEventChannel.DocumentUpdate(this, currentDocument, false));
        return;
      }

      bool hasNewIdentity = (previousDocument == null || 
          (previousDocument != null && currentDocument.cilID != previousDocument.cilID));

      if (hasNewIdentity) {
        // On a change of identity, the old document moves to previousIdentity and previousDocument
        // is cleared. UpdateAllKnownParams reads previousIdentity when the new user is created.
        previousIdentity = previousDocument;
        previousDocument = null;

        Debug.LogWarning("TODO change CIL ID everywhere - new guy in town - alert all systems");
        EventBus.Instance.Publish<CilEventChannel.NewIdentity>(new CilEventChannel.NewIdentity(this, currentDocument));
      }
        

      // A new server user gets the local values pushed up. An existing user gets the server values
      // pulled down into the device.
      if (currentDocument.isNewUser) {
        this.Log( "This document is new - first time in CIL");
        UpdateAllKnownParams();
        // The flag passed is true only when projectCount equals 1.
        EventBus.Instance.Publish<CilEventChannel.Register>(new CilEventChannel.Register(currentDocument.projectCount == 1));
      } else {
        OverrideDeviceFlags();
      }

      try {
        Debug.LogFormat(
          "CIL new document: \n CilID {0} \n local/global Payer {1}/{2} \n local/global Dolphin {3}/{4}\n ai level {5} ", 
          currentDocument.cilID+(currentDocument.IsGuest() ? " (guest)" : " (FB)"), 
          currentDocument.IsPayer(true).ToString(), 
          currentDocument.IsPayer(false).ToString(), 
          currentDocument.IsDolphin(true).ToString(), 
          currentDocument.IsDolphin(false).ToString(), 
          currentDocument.projectFields["ai_level"].Value);
      } catch (System.Exception e) {
        Debug.LogException(e);
      }

      SaveCurrentDocumentAsBackup();

      EventBus.Instance.Publish<CilEventChannel.SyncFinished>(new CilEventChannel.SyncFinished(true, this));
      EventBus.Instance.Publish<CilEventChannel.DocumentUpdate>(new CilEventChannel.DocumentUpdate(this, currentDocument, true));
    }

    /// <summary>
    /// Clears previousDocument when this request expected a new identity, so the next successful
    /// reply counts as one. Without a current document, the backup is restored if there is one.
    /// </summary>
    protected void SyncResultFailed(WebRequest.Result result, bool expectingNewIdentity = false) {        
      syncInProgress = false;
      this.Log("RESPONSE FAILED " + result.GetResponseAsJsonObject().ToString());

      if (expectingNewIdentity) { 
        // we had an update source for last_login
        previousDocument = null;
      }

      if (currentDocument == null) {
        if (MHPlayerPrefs.HasKey("cil_backup")) { 
          RestoreDocumentFromBackup();
        } else {
          this.Log( "OOps - no cil response, and no previous document found on device");
        }
      }

      EventBus.Instance.Publish<CilEventChannel.SyncFinished>(new CilEventChannel.SyncFinished(false, this));
    }


    /// <summary>
    /// Puts the failed fields back through UpdateGameArray without triggering. A key that was
    /// queued again during the request is kept as is, because it is newer than the one that failed.
    /// </summary>
    protected void ReAddFailedParameters(JSONNode sentDataCopy) {
      if (sentDataCopy == null || sentDataCopy.Count == 0) {
        return;
      }
      JSONClass sentValues = sentDataCopy.AsObject;
      if (sentValues == null) {
        return;
      }
      foreach (KeyValuePair<string, JSONNode> entry in sentValues) {
        string key = entry.Key;
        JSONNode value = entry.Value;
        if (updateProjectParams[key] == null) { // if we had another delta of this key in the meanwhile - don't override it
          UpdateGameArray(key, value, false);
        }
      }
      this.Log("CIL sync failed , re-added params : " + updateProjectParams.ToString());
    }

    protected string GetApiUrl() {
      return (ConfigManager.ConfigUrls.Mhapi_base + "/cil3/v1/User");
    }
    /// <summary>
    /// Checks in order: parse success, guest device ID match, Facebook manager present, Facebook
    /// login for non-guest documents, then business token match. When fromServer is true, most
    /// failures also disable the manager. A missing Facebook manager only returns false. Any
    /// exception counts as a failure.
    /// </summary>
    public bool CheckResponseSanity(bool fromServer = true, bool checkFbLogin = true) {
      try {
        if (!currentDocument.success) {
          Debug.LogError ("Malformed json - CIL");
          if (fromServer) {
            Debug.LogError ("Json from server - disabling CIL");
            StopAndDisable ();
          }
          return false;
        }

        // is guest 
        if (currentDocument.IsGuest() && currentDocument.GetDeviceId() != GetDeviceID()) {
          Debug.LogError ("CIL sent us a guest CIL document but with different device ID");
          if (fromServer) {
            Debug.LogError ("Document from server - disabling CIL");
            StopAndDisable ();
          }
          return false;
        }

        // make sure we use FB data in the mix
        // this could occur if we do not wait for fb to get user data at first login - and we start the game and have to re-sync
        if (module.facebook_connection.AsBool && fbManager == null) {
          Debug.LogError ("CIL cannot CheckResponseSanity because no fbManager");
          return false;
        }

        // checkFbLogin is false for backup restore, so a stored Facebook document survives
        // start-up before login. The token check below still runs whenever the user is logged in.
        if (checkFbLogin && !currentDocument.IsGuest()) {
          if (!fbManager.isLoggedInAndHasData()) {
            Debug.LogError ("CIL sent us a FB CIL document but the local user is not logged in with FB");
            if (fromServer) {
              Debug.LogError ("Document from server - disabling CIL");
              StopAndDisable ();
            }
            return false;
          }
        }
          
        if (!currentDocument.IsGuest() && fbManager.isLoggedInAndHasData()) {
          if (fbManager.userData.TokenForBusiness != currentDocument.GetFacebookBusinessToken())
          {
            Debug.LogError ("CIL sent us a FB CIL document with different business token");
            if (fromServer) {
              Debug.LogError ("Document from server - disabling CIL");
              StopAndDisable ();
            }
            return false;
          }
        }
      } catch(System.Exception e) {
        Debug.LogException(e);
        return false;
      }

      return true;
    }          
      
    /// <summary>
    /// If the document has higher level and the installation flags are lower - CIL is the bigger key - change the boolean flags that used otwards
    /// </summary>
    private void OverrideDeviceFlags() {
      // override the AI level and paying status - round up 
      try {
        if (currentDocument.projectFields["ai_level"] == null) {
          this.Log("Received document without ai_level!");
        } else if (userManager.userPlayer.GetLevel(false) != currentDocument.projectFields["ai_level"].AsInt) {
          this.Log ("Promote current user ai level - found local default - to " + currentDocument.projectFields["ai_level"].AsInt);
          userManager.userPlayer.SetLevel(currentDocument.projectFields["ai_level"].AsInt, true);
        }
      }catch (System.Exception e) {
        Debug.LogException(e);
      }

      // badge = 1 - regular = 2 - dolphin = 3
      try {
        if (GetPayingStatus(true) == PayingStatus.any) {
          this.Log ("ignore changing device paying status because has no data (.any)");
        } else if (userManager.UserPayingStatus != GetPayingStatus(true)) {
          this.Log ("Change device paying status from CIL to " + GetPayingStatus(true));
          userManager.UserPayingStatus = GetPayingStatus(true);
        }
      }catch (System.Exception e) {
        Debug.LogException(e);
      }

      try {
        // Copies every reference entry in document order into the cil_refs preference.
        if (currentDocument.projectFields["references"] != null && currentDocument.projectFields["references"].AsArray != null && currentDocument.projectFields["references"].AsArray.Count > 0) {
          List<string> onlyUniqueItems = new List<string>(currentDocument.projectFields["references"].AsArray.Count);
          foreach (JSONNode r in currentDocument.projectFields["references"].Childs) {
            onlyUniqueItems.Add(r.Value);
          }
          MHPlayerPrefs.SetPref(PrefType.STRING_ARRAY, "cil_refs", onlyUniqueItems.ToArray());
        }
      }catch (System.Exception e) {
        Debug.LogException(e);
      }


      try {
        // restore player currency if new install or if the cil is empty and the local player has some CURRENCIES saved
        if (isFreshInstallThisSession && currentDocument.projectFields["currency"] != null && currentDocument.projectFields["currency"].AsArray != null && currentDocument.projectFields["currency"].AsArray.Count > 0) {
          foreach (JSONNode item in currentDocument.projectFields["currency"].Childs) {
            string itemName = (string)(item["n"]);
            int itemQuantity = item["q"].AsInt;
            foreach (CurrencyName cn in System.Enum.GetValues(typeof(CurrencyName))) {
              if (cn.ToString().ToLower().Trim() == itemName.ToLower().Trim()) {
                this.Log("CIL - restoring currency " + cn + " , quantity = " + itemQuantity);
                EventBus.Instance.Publish<CurrenciesChannel.SetAvailableCurrencyByName>(new CurrenciesChannel.SetAvailableCurrencyByName(cn, itemQuantity));
              }
            }
          }
        }
      }catch (System.Exception e) {
        Debug.LogException(e);
      }

      try {
        // restore FTUE state if new install or if the cil is empty and the local player has some FTUE saved steps (every one, not just some)
        if (isFreshInstallThisSession) {
          bool hasFtueData = false;
          JSONNode ftueData = currentDocument.projectFields["ftue"];
          if (ftueData != null && ftueData.AsArray != null && ftueData.AsArray.Count > 0) {
            hasFtueData = true;
          }
          
          IFtueStorage store = null;
          EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<IFtueStorage>>(this, delegate(Jalbelio.Events.StickyChannel.ProviderRequestAsync<IFtueStorage> e) {
            store = e.instance;
            Dictionary<string,int> progressKeys = store.GetMaxSteps();

            if (!hasFtueData) { // add cil FTUE - apply all the way
              ftueData = JSON.Parse("{}");
              ftueData = new JSONArray();
              foreach(string key in progressKeys.Keys) {
                JSONClass ftueValue = new JSONClass();
                ftueValue.Add ("ftue_progress_key", new JSONData(key));
                ftueValue.Add ("current_ftue_step", new JSONData(progressKeys[key]));
                ftueValue.Add ("ftue_completed", new JSONData(true));
                ftueData.Add(ftueValue);
              }
              this.Log( "FTUE data = " + ftueData.ToString());
            }

            foreach (JSONNode item in ftueData.Childs) {  // pour all to update - at this point , we are sure that we have all progress keys set
              if (item == null || item["ftue_progress_key"] == null || item["current_ftue_step"] == null || item["ftue_completed"] == null) {
                // this comes from a different FTUE DATA - change them all
                foreach(string progressKey in progressKeys.Keys) {
                  store.SetStepFor(progressKeys[progressKey], progressKey);
                  store.SetFinished(true, progressKey);
                  this.Log("FTUE setting from CIL, malformed setting to default " + progressKey + " step = " +progressKeys[progressKey] + " completed = true");
                }
                break;
              }

              string key = (string)(item["ftue_progress_key"]);
              int step = item["current_ftue_step"].AsInt;
              bool completed = item["ftue_completed"].AsBool;

              this.Log("FTUE setting from CIL " + key + " step = " + step + " completed = " + completed);
              store.SetStepFor(step, key);
              store.SetFinished(completed, key);
            }
          });

        }
      }catch (System.Exception e) {
        Debug.LogException(e);
      }

      try {
        // restore player stats - games played  
        if (isFreshInstallThisSession) {
          StatsManager statsMgr = null;
          // statsMgr is set only if the provider listener runs before the custom_data reads. Each
          // counter is applied only when its key exists in custom_data.
          EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<StatsManager>>(this, delegate(Jalbelio.Events.StickyChannel.ProviderRequestAsync<StatsManager> e) {
            statsMgr = e.instance;
          });

          JSONNode custom_data_object = currentDocument.projectFields["custom_data"];
          if (custom_data_object != null) {
            // num_played_games 
            JSONNode games_played = custom_data_object["num_played_games"];
            if (games_played != null) {
              statsMgr.OverrideNumPlayedGames(games_played.AsInt);
            }

            // num_played_tournaments
            JSONNode tournaments_played = custom_data_object["num_played_tournaments"];
            if (tournaments_played != null) {
              statsMgr.SetTournamentsPlayed(tournaments_played.AsInt, true);
            }

            // num_won_tournaments
            JSONNode tournaments_won = custom_data_object["num_won_tournaments"];
            if (tournaments_won != null) {
              statsMgr.SetTournamentWins(tournaments_won.AsInt, true);
            }
          }
        }
      }catch (System.Exception e) {
        Debug.LogException(e);
      }

      // Cleared after each response is processed, so the pull-down from the server happens only
      // once per fresh install.
      this.isFreshInstallThisSession = false;
    }

    /// <summary>
    /// Stores the whole current document as a string. RestoreDocumentFromBackup reads it back at
    /// start-up or after a failed sync.
    /// </summary>
    protected void SaveCurrentDocumentAsBackup() {
      this.Log( "Saving current document as backup to device");
      // save document file
      MHPlayerPrefs.SetPref(PrefType.STRING, "cil_backup", currentDocument.ToString());
    }

    /// <summary>
    /// Rebuilds the document from the saved preference, with an empty object as the default. The
    /// check runs without server rules or the Facebook login requirement. A document that fails or
    /// throws is cleared and the backup deleted. A good one is announced as a DocumentUpdate
    /// flagged false.
    /// </summary>
    protected void RestoreDocumentFromBackup() {
      try {
        currentDocument = new CILDocument(JSON.Parse(MHPlayerPrefs.GetPref(PrefType.STRING, "cil_backup", "{}").ToString()).AsObject, GetGameID());
        if (!CheckResponseSanity(false, false)) {
          this.Log("Found broken CIL : " + MHPlayerPrefs.GetPref(PrefType.STRING, "cil_backup", "{}").ToString());
          currentDocument = null;
          DeleteBackupDocument();
        } else {
          this.Log("Load current document from backup device");
        }
      } catch(System.Exception e) {
        Debug.LogException(e);
        currentDocument = null;
        DeleteBackupDocument();
      }
      if (currentDocument != null && currentDocument.success) {
        EventBus.Instance.Publish<CilEventChannel.DocumentUpdate>(new CilEventChannel.DocumentUpdate(this, currentDocument, false));
      }
    }

    protected void DeleteBackupDocument() {
      this.Log( "Remove backup document from device if any");
      MHPlayerPrefs.DeletePref("cil_backup");
    }


    //////////////////////////////////////////////////////////////////////// HELPERS

    /// <summary>
    /// Returns a key/value from two parallel docuents - use it if that key needs to be all-time availble regardless of robot
    /// AI always wins - if player has robot AND ai < 2 - we get 2
    /// </summary>
    public static int HelperGetMaxValue(JSONNode parentDoc1, JSONNode parentDoc2, string key, int defaultValue = 0) {
      int parentDocument1_AI = (parentDoc1 == null || parentDoc1[key] == null) ? defaultValue : parentDoc1[key].AsInt;
      int parentDocument2_AI = (parentDoc2 == null || parentDoc2[key] == null) ? defaultValue : parentDoc2[key].AsInt;
      return Mathf.Max(parentDocument1_AI, parentDocument2_AI);
    }

    /// <summary>
    /// the min or robot 0 always wins
    /// </summary>
    public static int HelperGetMinValue(JSONNode parentDoc1, JSONNode parentDoc2, string key, int defaultValue = 0) {
      int parentDocument1_AI = (parentDoc1 == null || parentDoc1[key] == null) ? defaultValue : parentDoc1[key].AsInt;
      int parentDocument2_AI = (parentDoc2 == null || parentDoc2[key] == null) ? defaultValue : parentDoc2[key].AsInt;
      return Mathf.Min(parentDocument1_AI, parentDocument2_AI);
    }

    // should be used only for last_purchase > TRUE wins
    public static bool HelperGetPositiveValue(JSONNode parentDoc1, JSONNode parentDoc2, string key, bool defaultValue = false) {
      bool parentDocument1_LP = (parentDoc1 == null || parentDoc1[key] == null) ? defaultValue : parentDoc1[key].AsBool;
      bool parentDocument2_LP = (parentDoc2 == null || parentDoc2[key] == null) ? defaultValue : parentDoc2[key].AsBool;
      return (parentDocument1_LP == true ? true : parentDocument2_LP);
    }

  }
}
