/*
 * Collects events posted on the event bus, stores them through a storage backend, and uploads them
 * in small batches to an analytics endpoint. Incoming events wait in an in-memory queue until the
 * throttleWrites callback writes them to the SQLite table or the in-memory table, whichever DBInit
 * chose. A background thread wakes every batchSleep milliseconds, takes up to MAX_EVENTS_PER_BATCH
 * rows and sends them as base64 JSON in a query string. A 200 reply deletes the batch and any
 * other result puts it back for a later try; with threads off, a once-per-second timer does the
 * sending instead.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using System;
using UnityEngine;
using Frankfort.Threading;
using System.Collections;
using System.Threading;
using Frankfort.Threading.Internal;
using Jalbelio.Events;
using BestHTTP;
using SQLite4Unity3d;
using MHExtensions;

namespace Jalbelio.Analytics {
  public class MHAnalyticsTracker : MHMonoBehaviour {

    // The max amount of events per batch
    public int MAX_EVENTS_PER_BATCH = 15;
    // How long to sleep between two batches, in ms
    public int batchSleep = 5000;
    // Use database? Else use memory storage.
    public bool storageSqlLite = true;
    // Use threads? Do yourself a favor and do not turn this off
    public bool useThreads = true;
    // Tweak remove all BestHTTP stuff
    public bool useBestHTTP = true;

    // Track events in this queue until we write them to the database
    public Queue<TrackingChannel.LogEvent> queue = new Queue<TrackingChannel.LogEvent>();

    // If database active is that active
    protected bool initComplete = false;
    // Store the database helper (can reference async)
    protected IMHAnalyticsStorage table;

    protected string proxySettings = null;

    /// <summary>
    /// The background sending loop; DBInit starts it, and Update replaces it when it has ended
    /// while Unity is active.
    /// </summary>
    protected Thread dataThread;

    /// <summary>
    /// May still be null in Start, in which case DBInit fetches it once the database reports that
    /// init is done.
    /// </summary>
    private DBHelper dbHelper;

    /// <summary>
    /// Runs ProcessThrottledWrites after Trigger; its throttleTime is copied from
    /// throttleWritesSeconds once in Start, so later changes to the public field do not reach it.
    /// </summary>
    protected DebounceCallback throttleWrites;
    public float throttleWritesSeconds = 0.7f;

    /// <summary>
    /// Sent as fID with each batch; it is "0" when logged out, and the login and logout listeners
    /// in Start keep it current.
    /// </summary>
    protected string FbId = "0";

    /// <summary>
    /// Time.time of the last upload reply, success or failure; UpdateDelayed waits batchSleep after
    /// it.
    /// </summary>
    protected float lastSentDataTime = 0;
    /// <summary>
    /// The refs string sent last; reused when the main-thread lookup in SendData returns null.
    /// </summary>
    protected string lastSentRefs = string.Empty;
    protected string analyticsURL = String.Empty;
    /// <summary>
    /// Device and session fields built once in Start; each send works on a copy, so ref, fID and e
    /// are never added to this shared object.
    /// </summary>
    protected JSONObject basePayload = new JSONObject();
    /// <summary>
    /// Set on quit or destroy; it stops Update from restarting the thread and makes the thread's
    /// catch block exit with only a warning.
    /// </summary>
    protected bool appWillQuit = false;

    void Start() {
      base.Start();
      // Setup the HTTP Manager
      HTTPManager.Setup();

      // Proxy settings are read from the Java system properties, and a proxy is set only when both
      // host and port are non-empty.
      AndroidJavaObject system = new AndroidJavaObject("java.lang.System");
      string httpProxyHost = system.CallStatic<string>("getProperty", "http.proxyHost");
      string httpProxyPort = system.CallStatic<string>("getProperty", "http.proxyPort");

      if (!string.IsNullOrEmpty(httpProxyHost) && !string.IsNullOrEmpty(httpProxyPort)) {
        Logger.Warn("proxy host:" + httpProxyHost + ":" + httpProxyPort);
        HTTPManager.Proxy = new HTTPProxy(new Uri("http://" + httpProxyHost + ":" + httpProxyPort), null, true);
      }

      basePayload.AddField("dID", MHDeviceID.deviceUniqueIdentifier);
      basePayload.AddField("sID", MHSessionID.Get());
      basePayload.AddField("p", ConfigManager.ConfigMain.projectUnityPlatform.ToString());
      basePayload.AddField("v", ConfigManager.ConfigVersion.GetFullVersion());
      basePayload.AddField("ds", Screen.width + "x" + Screen.height);
      basePayload.AddField("os", SystemInfo.operatingSystem.ToString());
      basePayload.AddField("sdk", "1.3");
      basePayload.AddField("dm", SystemInfo.deviceModel.ToString());

      // The {project} token in the base URL is replaced with the configured project code.
      analyticsURL = ConfigManager.ConfigUrls.Mhanalytics_base.Replace("{project}", ConfigManager.ConfigMain.Mhanalytics_code.ToString());

      throttleWrites = new DebounceCallback(ProcessThrottledWrites, "MHAnalyticsTrackerQueue");
      throttleWrites.throttleTime = throttleWritesSeconds;

      EventBus.Instance.AddListener<TrackingChannel.LogEvent>(this, AtLoggedEvent);

      dbHelper = MHDBManager.GetHelper();
      // With no helper yet and SQLite storage wanted, DBInit waits for the init event; otherwise
      // (helper present, or memory storage) it runs at once with a null event.
      if (dbHelper == null && storageSqlLite) {
        // Wait for DB to finish init
        EventBus.Instance.AddListener<DBChannel.InitDone>(this, DBInit);
      }
      else {
        DBInit(null);
      }

      EventBus.Instance.AddListener<FacebookChannel.Login>(this, (ev) => { FbId = ev.user.FbId; });
      EventBus.Instance.AddListener<FacebookChannel.Logout>(this, (ev) => { FbId = "0"; });

      EventBus.Instance.AddListener<QuitScreenChannel.QuitAppMenuClosed>(this, (ev) => {
        if (ev.exitingApp) {
          appWillQuit = true;
          // Interrupting the thread wakes it out of Thread.Sleep with a
          // ThreadInterruptedException, and the coroutine then flushes the pending in-memory queue
          // to storage.
          if (dataThread != null) dataThread.Interrupt();
          StartCoroutine(ForceWriteCacheToDisk());
        }
      });

      Log("MHAnalytics", "started");

      // Used for web player testing only.
      if (!useThreads) {
        // Runs UpdateDelayed every second, starting after one second; it is the only sender when
        // threads are off.
        InvokeRepeating("UpdateDelayed", 1f, 1f);
      }
    }

    void Update() {
      // If we're quitting the app, don't restart the pipeline
      if (!appWillQuit && useThreads) {
        bool isUnityFocused = Loom.CheckUnityActive();
        // Check if we need to restart the pipeline
        if (dataThread != null && !dataThread.IsAlive && isUnityFocused) {
          Logger.Warn("MHAnalytics Restarting the pipeline");
          dataThread = Loom.StartSingleThread(StartDataPipeline, System.Threading.ThreadPriority.Normal, true);
          dataThread.Name = "MHAnalyticsStartDataPipeline";
        }
      }
    }

    // Use this for debugging or for pc standalone only
    void UpdateDelayed() {
      if (useThreads) return;
      // batchSleep / 1000 is integer division, so 5000 gives a 5 second gap after the last reply.
      bool canSend = lastSentDataTime + (batchSleep / 1000) <= Time.time;
      if (!canSend || !initComplete) return;

      List<MHAnalyticsSchema> events = table.GetEvents(MAX_EVENTS_PER_BATCH);
      if (events != null && events.Count > 0) {
        SendData(events);
      }
    }

    void OnDestroy() {
      appWillQuit = true;
      EventBus.Instance.RemoveAllListeners(this);
    }

    protected virtual void DBInit(DBChannel.InitDone ev) {
      // Removing the listener first means later init events do not run this setup again.
      EventBus.Instance.RemoveListener<DBChannel.InitDone>(this, DBInit);

      if (storageSqlLite) {
        if (dbHelper == null) dbHelper = MHDBManager.GetHelper();
        table = new MHAnalyticsTable(dbHelper);
        dbHelper.Register<MHAnalyticsSchema>((MHAnalyticsTable)table);
      }
      else {
        table = new MHAnalyticsTableMemory();
      }

      // Set only after table exists, because ProcessThrottledWrites and UpdateDelayed use table as
      // soon as this is true.
      initComplete = true;

      if (useThreads) {
        dataThread = Loom.StartSingleThread(StartDataPipeline, System.Threading.ThreadPriority.Normal, true);
        dataThread.Name = "MhAnalyticsDBInit";
      }
    }

    /// <summary>
    /// Each pass sleeps half of batchSleep, sends one batch, ends if Unity is not active, then
    /// sleeps the other half; with 5000 that is 2500 ms before and after each send.
    /// </summary>
    private void StartDataPipeline() {
      try {
        // Thread.Sleep here would freeze the game, so the loop refuses to run on the main thread.
        if (Loom.CheckIfMainThread()) {
          Logger.Error("MHAnalytics data pipeline must be on separate thread!");
          return;
        }
        while (true) {
          Thread.Sleep(Mathf.RoundToInt(batchSleep / 2));
          // Unity logging from this loop goes through the main thread dispatcher.
          Loom.DispatchToMainThread(() => {
            Log("MHAnalytics", " send data...");
          }, false, true);

          SendDataThreaded();

          if (!Loom.CheckUnityActive()) {
            Loom.DispatchToMainThread(() => {
              Log("MHAnalytics", "There is no more data and game is not focused. Stop sending!");
            }, false, true);
            return;
          }

          Thread.Sleep(Mathf.RoundToInt(batchSleep / 2));
        }
      }
      catch (Exception e) {
        // On quit the interrupt is expected, so it is logged only as a warning and the loop ends.
        if (appWillQuit) {
          Debug.LogWarning(e.ToString());
          return;
        }

        // An interrupt while the app keeps running is logged as a plain message and other errors
        // as exceptions; either way the thread ends and Update may start a new one.
        if (e.GetType() == typeof(ThreadInterruptedException)) {
          Debug.Log("MHAnalyticsTracker StartDataPipeline closed by main thread. " + e.Message);
        }
        else {
          Debug.LogException(e);
        }
      }
    }

    /// <summary>
    /// Logs the event from the event system.
    /// </summary>
    /// <param name="e">The event to log.</param>
    protected void AtLoggedEvent(TrackingChannel.LogEvent e) {
      // Events only go to memory here; they reach storage later in ProcessThrottledWrites, which
      // Trigger schedules through throttleWrites.
      queue.Enqueue(e);
      throttleWrites.Trigger();

      Log("MHAnalytics", " queued ", e.GetMHEventToString());
    }


    /// <summary>
    /// Transfer the events from memory to the storage system (database or remote storage)
    /// </summary>
    protected void ProcessThrottledWrites() {
      // Before DBInit there is no table, so events stay queued until a later call after init.
      if (!initComplete || queue.Count == 0) return;

      List<MHAnalyticsSchema> rows = new List<MHAnalyticsSchema>(queue.Count);

      TrackingChannel.LogEvent analyticsToLog;
      List<TrackingChannel.LogEvent> processed = new List<TrackingChannel.LogEvent>(queue.Count);

      // Process all logged events first - since some of them might be invalid.
      while (queue.Count > 0) {
        analyticsToLog = queue.Dequeue();
        processed.Add(analyticsToLog);

        MHAnalyticsSchema analytics = new MHAnalyticsSchema();
        analytics.IsQueued = 0;
        analytics.Data = TrackingChannel.Serialize(analyticsToLog);

        rows.Add(analytics);

        Log("MHAnalytics", " Tracked ", analyticsToLog.GetMHEventToString());
      }

      try {
        Log("Inserting " + rows.Count + " events in DB!");
        table.InsertAll(rows);
      }
      catch (Exception ex) {
        // Only SQLite errors put the events back in the queue, in the order they were taken out;
        // other exceptions are only logged.
        if (ex is SQLiteException) {
          // Rollback!
          foreach (TrackingChannel.LogEvent rollbackToQueue in processed) {
            queue.Enqueue(rollbackToQueue);
          }
          Debug.LogWarning("MHAnalytics write error (rollback)" + ex.ToString());
        }
        else {
          Debug.LogException(ex);
        }
      }
    }

    // Helper method - construct the refs for the user pref request
    public static string GetDeviceUserReferencesAsText() {
      // Example: split_tests_refs ["a","b"] and cil_refs ["c"] give "a,b,c".
      return string.Join(",", GetDeviceUserReferences());
    }

    // Helper method - construct the refs for the user pref request
    public static string[] GetDeviceUserReferences() {
      List<string> reflist = new List<string>(MHPlayerPrefs.GetPrefArray(PrefType.STRING_ARRAY, "split_tests_refs") as string[]);
      reflist.AddRange(new List<string>(MHPlayerPrefs.GetPrefArray(PrefType.STRING_ARRAY, "cil_refs") as string[]));

      return reflist.ToArray();
    }

    protected void SendDataThreaded() {
      // Takes the next batch; the storage holds it aside until the reply in SendData deletes or
      // resets it.
      List<MHAnalyticsSchema> events = table.GetEvents(MAX_EVENTS_PER_BATCH);

      if (events == null || events.Count == 0) {
        return;
      }
      
      Loom.DispatchToMainThread(() => {
        Logger.Info("MHAnalytics Got X events: " + events.Count);
      }, false, true);

      SendData(events);
    }

    protected void SendData(List<MHAnalyticsSchema> events) {
      // Copied by reparsing its text, so the per-send fields are added to the copy and not to
      // basePayload.
      JSONObject payload = new JSONObject(basePayload.ToString());
      JSONObject analytics = new JSONObject();
      TrackingChannel.LogEvent deserialized = null;

      foreach (var item in events) {
        try {
          // Rows whose data contains an XML header are skipped and not sent.
          if (item.Data.Contains("<?xml")) continue;
          // First deserialize the XML.
          if (TrackingChannel.TryDeserialize(item.Data, out deserialized)) {
            analytics.Add(deserialized.GetAsJsonForMhAnalytics());
          }
          else {
            LogThreadSafe("failed to parse " + item.Data);
          }
        }
        catch (Exception ex) {
          // Grab this stuff safely on main thread only!
          Loom.DispatchToMainThread(() => Debug.LogException(ex), false, true);
        }
      }

      // When every row was skipped or failed to parse, nothing is sent for this batch.
      if (analytics.Count == 0) {
        Loom.DispatchToMainThread(() => Debug.LogWarning("MHTrackings - nothing to send anymore - the events were malformed"), false, true);
        return;
      }

      string refs = lastSentRefs;

      // Get the device user references.
      if (useThreads) {
        // Player prefs are read on the main thread; the worker uses the returned text and falls
        // back to lastSentRefs when it is null.
        refs = (string)Loom.DispatchToMainThreadReturn(() => {
          return GetDeviceUserReferencesAsText();
        }, true);

        if (refs == null) refs = lastSentRefs;
      }
      else {
        refs = GetDeviceUserReferencesAsText();
      }

      lastSentRefs = refs;

      payload.AddField("ref", refs);
      payload.AddField("fID", FbId);
      payload.AddField("e", analytics);

      RequestStatus requestStatus = RequestStatus.IN_PROGRESS;

      if (useBestHTTP) {
        // The whole payload is base64-encoded into the data query parameter of a GET request.
        var request = new HTTPRequest(new Uri(analyticsURL + "?data=" + payload.ToString().ToBase64()), HTTPMethods.Get, new OnRequestFinishedDelegate((req, response) => {
          int resultCode = -1;

          if (response != null) {
            resultCode = response.StatusCode;
          }

          // Only status 200 counts as success; a null response leaves the code at -1, which is
          // treated as a failure, and the batch is reset.
          if (resultCode == 200) {
            requestStatus = RequestStatus.DONE;
            LogThreadSafe("Send data success to " + analyticsURL + ". Status = " + requestStatus);
            StartCoroutine(DeleteQueuedEvents());
          }
          else {
            requestStatus = RequestStatus.ERROR;
            Debug.LogWarning("requestStatus error on " + analyticsURL + " responseCode = " + resultCode);
            StartCoroutine(ResetQueuedEvents());
          }
          // Recorded after both outcomes, so UpdateDelayed also waits after a failure.
          lastSentDataTime = Time.time;
        }));
        request.Send();
      }
      else {
        // The Unity WWW path handles the result the same way: success deletes the batch and
        // failure resets it.
        WWWRequest(analyticsURL + "?data=" + payload.ToString().ToBase64(), (success, error) => {
          if (success) {
            requestStatus = RequestStatus.DONE;
            LogThreadSafe("Send data success to " + analyticsURL + ". Status = " + requestStatus);
            StartCoroutine(DeleteQueuedEvents());
          }
          else {
            requestStatus = RequestStatus.ERROR;
            Debug.LogWarning("requestStatus error on " + analyticsURL + " error = " + error);
            StartCoroutine(ResetQueuedEvents());
          }
          lastSentDataTime = Time.time;
        });
      }
    }


    /// <summary>
    /// Tries once; on an exception it logs it, waits half of throttleWritesSeconds (0.35 s with
    /// 0.7) and tries once more with no catch.
    /// </summary>
    protected IEnumerator DeleteQueuedEvents() {
      try {
        table.DeleteQueuedEvents();
        yield break;
      }
      catch (Exception e) {
        Debug.LogException(e);
      }
      yield return new WaitForSeconds(throttleWritesSeconds / 2);

      // Try again - once more, if it fails again -> give up.
      table.DeleteQueuedEvents();
    }

    /// <summary>
    /// Same retry pattern as DeleteQueuedEvents, but it puts the batch back so it is sent again.
    /// </summary>
    protected IEnumerator ResetQueuedEvents() {
      try {
        table.ResetQueuedEvents();
        yield break;
      }
      catch (Exception e) {
        Debug.LogException(e);
      }
      yield return new WaitForSeconds(throttleWritesSeconds / 2);

      // Try again - once more, if it fails again -> give up.
      table.ResetQueuedEvents();
    }

    protected void WWWRequest(string url, UnityWWWCallback callback) {
      StartCoroutine(WWWRequestCoroutine(url, callback));
    }

    protected IEnumerator WWWRequestCoroutine(string url, UnityWWWCallback callback) {
      WWW unityWWW = new WWW(url);
      yield return unityWWW;

      // Any non-empty error string counts as failure; the callback gets that text, or an empty
      // string on success.
      if (!string.IsNullOrEmpty(unityWWW.error)) {
        callback(false, unityWWW.error);
      }
      else {
        callback(true, string.Empty);
      }
    }

    /// <summary>
    /// Logs a message to analytics which is threadsaved
    /// </summary>
    /// <param name="message">Message - requires no linebreaks in the string due to Logger restrictions</param>
    protected void LogThreadSafe(string message) {
      Loom.DispatchToMainThread(() => {
        Log("MHAnalyticsTracker", message);
      }, false, true);
    }

    // Force write - since the app is near death and we don't have time anymore
    private IEnumerator ForceWriteCacheToDisk() {
      // Waits one frame, then flushes the pending in-memory events into storage through
      // throttleWrites.
      yield return true;
      Log("App will exit, write queue to disk!");
      throttleWrites.ForceFinish();
    }



    /// <summary>
    /// Callback for WWWRequest: a success flag plus error text, which is empty on success.
    /// </summary>
    public delegate void UnityWWWCallback(bool success, string error);
  }
}
