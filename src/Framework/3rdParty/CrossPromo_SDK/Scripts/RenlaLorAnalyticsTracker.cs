/*
 * Buffers cross-promotion LogEvents in a local database table and uploads them in batches. Once
 * the database is ready, each LogEvent from the EventBus is serialized and inserted as a row with
 * IsQueued 0; before that, events wait in the in-memory queue. After DBInit a coroutine loops:
 * SendData pulls batches that GetEvents marks as queued and sends each as a Base64 JSON packet in
 * a GET query. WaitForRequest then deletes all queued rows on success, or resets them to unqueued
 * on failure and ends the drain until the next interval. Closing the quit menu stops the loop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Jalbelio.Events;
using static Jalbelio.Events.XPromoChannel;
using Jalbelio.Base;
using MHExtensions;

namespace CrossPromo
{
	public class RenlaLorAnalyticsTracker : MHMonoBehaviour {

        /// <summary>
        /// Batch size passed to GetEvents; rows beyond it stay unqueued for the next pass of
        /// SendData. With 40 pending rows and 15, SendData sends 15, 15 and 10, then gets none and
        /// ends.
        /// </summary>
        public int MAX_EVENTS_PER_BATCH = 15;

        /// <summary>
        /// Holds events that arrive before initComplete. DBInit does not drain it, so they reach
        /// the table only when the next event is logged after DBInit.
        /// </summary>
        public Queue<LogEvent> queue = new Queue<LogEvent>();
        private bool initComplete = false;

        // Locally stored events AKA queued events
        private RenlaLorAnalyticsTable table;
        protected bool appWillQuit = false;
        private DBHelper dbHelper;

        private void Start()
        {
            base.Start();
            enabledLogging = false;

            EventBus.Instance.AddListener<LogEvent>(this, AtLoggedEvent);

            dbHelper = MHDBManager.GetHelper();


            //this is for the situation that the Analytics GameObject gets created AFTER the DB initialization has finished
            if (dbHelper == null)
            {
                // No helper yet, so initialization waits for DBChannel.InitDone.
                EventBus.Instance.AddListener<Jalbelio.Events.DBChannel.InitDone>(this, DBInit);
            }
            else
            {
                // The helper already exists, so DBInit runs at once; it does not read its event
                // argument, so null is passed.
                DBInit(null);
            }
            
            // Ends the upload loop: StopAllCoroutines halts the pipeline and any running SendData,
            // and appWillQuit makes StartDataPipeline break at its next check.
            EventBus.Instance.AddListener<QuitScreenChannel.QuitAppMenuClosed>(this, delegate(QuitScreenChannel.QuitAppMenuClosed ev)
            {
                this.appWillQuit = true;
                this.StopAllCoroutines();
            });
        }

        void OnDestroy()
        {
            EventBus.Instance.RemoveAllListeners(this);
        }


        private void DBInit(Jalbelio.Events.DBChannel.InitDone ev)
        {
            if (dbHelper == null)
            {
                dbHelper = MHDBManager.GetHelper();
            }

            // Removing the listener here keeps a later InitDone from creating and registering a
            // second table.
            EventBus.Instance.RemoveListener<Jalbelio.Events.DBChannel.InitDone>(this, DBInit);

            table = new RenlaLorAnalyticsTable(dbHelper);
            // The table must be registered with the helper before InsertAll or GetEvents use it,
            // which is why initComplete is set only afterwards.
            dbHelper.Register<RenlaLorAnalyticsTable.RenlaLorAnalyticsSchema>(table);

            initComplete = true;

            StartCoroutine(StartDataPipeline());
        }

        private void AtLoggedEvent(LogEvent e)
        {
            this.queue.Enqueue(e);

            // Before init only the enqueue happens. Afterwards the whole queue, including any
            // earlier backlog, is serialized and stored in one InsertAll call.
            if (initComplete)
            {
                List<RenlaLorAnalyticsTable.RenlaLorAnalyticsSchema> cpEvents = new List<RenlaLorAnalyticsTable.RenlaLorAnalyticsSchema>();
                while (queue.Count > 0)
                {
                    var cpEvent = queue.Dequeue();
                    var ev = new RenlaLorAnalyticsTable.RenlaLorAnalyticsSchema();
                    ev.IsQueued = 0;
                    ev.Data = TrackingChannel.Serialize(cpEvent);
                    cpEvents.Add(ev);
                }
                table.InsertAll<RenlaLorAnalyticsTable.RenlaLorAnalyticsSchema>(cpEvents);
            }
        }

        private IEnumerator StartDataPipeline()
        {
            while (true)
            {
                // Each pass drains all unqueued rows through SendData, then waits the configured
                // send interval.
                if (appWillQuit)
                {
                    yield break;
                }
                else
                {
                    yield return StartCoroutine(SendData());
                    yield return new WaitForSeconds(ConfigManager.ConfigMain.Mhanalytics_send_interval);
                }
            }
        }

        private IEnumerator SendData()
        {
            while (true)
            {
                // GetEvents marks the returned rows IsQueued 1, so the next call returns the
                // following rows. A null result (after a logged database error) or an empty one
                // ends this drain.
                List<RenlaLorAnalyticsTable.RenlaLorAnalyticsSchema> events = table.GetEvents(MAX_EVENTS_PER_BATCH);

                if (events == null || events.Count == 0)
                {
                    yield break;
                }

                JSONObject packet = new JSONObject();
                JSONObject eventsJSON = new JSONObject();
                
                foreach (var ev in events)
                {
                    try
                    {
                        // Rows whose data contains an XML declaration are left out of the packet
                        // but stay queued, so a successful send deletes them with the rest of the
                        // batch.
                        var eventContainsXml = ev.Data.Contains("<?xml");
                        
                        if (eventContainsXml) 
                        {
                            continue;
                        }
                        
                        var cpLogEvent = TrackingChannel.Deserialize<LogEvent>(ev.Data);
                        
                        JSONObject c = new JSONObject();
                        c.AddField("e", LogEvent.FormatString(cpLogEvent.eventType.ToString()));
                        c.AddField("b", LogEvent.FormatString(cpLogEvent.banner));
                        c.AddField("v", LogEvent.FormatString(cpLogEvent.version));
                        c.AddField("p", LogEvent.FormatString(cpLogEvent.placementZone.ToString()));
						c.AddField("z", LogEvent.FormatString(cpLogEvent.zone));
                        // This timestamp is the time the packet is built, not the time the event
                        // was logged.
                        c.AddField("t", LogEvent.FormatString(DateTimeUtil.GetUnixTimestampMillis().ToString()));
                        
                        eventsJSON.Add(c);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                
                packet.AddField("dID", MHDeviceID.deviceUniqueIdentifier);
				packet.AddField("sID",MHSessionID.Get());
                packet.AddField("p", Application.platform.ToString());
                packet.AddField("v", ConfigManager.ConfigVersion.GetFullVersion());
                packet.AddField("ds", Screen.width + "x" + Screen.height);
                packet.AddField("sdk", "1.0.0");
                packet.AddField("e", eventsJSON);

                // The JSON packet is Base64-encoded by the ToBase64 extension and sent as the data
                // query parameter of the analytics URL, with {project} filled in.
                WWW www = new WWW(ConfigManager.ConfigUrls.Mhanalytics_base.Replace("{project}","crossmobile") + "?data=" + packet.ToString().ToBase64());
                CoroutineWithData cd = new CoroutineWithData(this, this.WaitForRequest(www));
                yield return cd.coroutine;

                // WaitForRequest leaves a non-null result only on a network error. The rows were
                // already reset to unqueued, so breaking here retries them on the next interval
                // instead of at once.
                if (cd.result != null)
                {
                    Log("MHAnalyticsCrossPromo", "WWW call error..breaking while loop");
                    yield break;
                }

                yield return new WaitForSeconds(0.1f);
            }
        }
        
        /// <summary>
        /// Resolves one upload: on success every row with IsQueued 1 is deleted, on error all are
        /// reset to 0. It yields null last on success and a new object on error, and SendData reads
        /// that value through cd.result.
        /// </summary>
        private IEnumerator WaitForRequest(WWW www)
        {
            yield return www;
            if (www.error == null)
            {
                table.DeleteQueuedEvents();
				yield return null;
            }
            else
            {
                Log("MHAnalyticsCrossPromo", "WWW Error: " + www.error);
                table.ResetQueuedEvents();
                yield return (new object());
            }
        }

	}
}
