/*
 * Defines the stored analytics row and its SQLite table. Rows start with IsQueued 0, and GetEvents
 * hands out the oldest unqueued rows by Id and marks them 1. After a successful send
 * DeleteQueuedEvents removes every row marked 1; otherwise ResetQueuedEvents clears the mark so
 * those rows are sent again. Query errors are logged, not thrown.
 */
using SQLite4Unity3d;
using System.Collections.Generic;
using System;
using UnityEngine;

namespace Jalbelio.Analytics {
  public class MHAnalyticsSchema : DBSchemaBase {
    public string Data { get; set; }
    public int IsQueued { get; set; }
  }

  public class MHAnalyticsTable : DBTableBase, IMHAnalyticsStorage {
    public MHAnalyticsTable(DBHelper dbHelper) : base(dbHelper) { }

    public override int GetVersion() { return 1; }
    public override string GetTableName() { return typeof(MHAnalyticsSchema).Name; }

    public override void AtUpdate(int oldversion) {
    }

    #region DB queries

    public int InsertAll(List<MHAnalyticsSchema> items) {
      return dbHelper.InsertAll(items);
    }

    public List<MHAnalyticsSchema> GetEvents(int count) {
      List<MHAnalyticsSchema> rows = null;
      try {
        // Get events
        rows = dbHelper.Query<MHAnalyticsSchema>("SELECT * FROM MHAnalyticsSchema WHERE IsQueued = 0 ORDER BY Id LIMIT " + count);

        // Mark them as queued.
        if (rows != null && rows.Count > 0) {
          // The update selects the same oldest unqueued Ids again with the count just read, so the
          // marked set matches the returned rows as long as nothing changes between the two
          // statements.
          dbHelper.Execute("UPDATE MHAnalyticsSchema SET IsQueued = 1 WHERE Id IN (SELECT Id FROM MHAnalyticsSchema WHERE IsQueued = 0 ORDER BY Id LIMIT " + rows.Count + ")");
        }
      }
      catch (Exception e) {
        Debug.LogError("Failed to get events! " + e.Message);
      }

      return rows;
    }

    public void DeleteQueuedEvents() {
      try {
        dbHelper.Execute("DELETE FROM MHAnalyticsSchema WHERE IsQueued = 1");
      }
      catch (Exception e) {
        Debug.LogError("Could not execute DeleteQueuedEvents " + e.Message);
      }
    }

    public void ResetQueuedEvents() {
      try {
        dbHelper.Execute("UPDATE MHAnalyticsSchema SET IsQueued = 0 WHERE IsQueued = 1");
      }
      catch (Exception e) {
        Debug.LogError("Could not execute ResetQueuedEvents " + e.Message);
      }
    }
    #endregion

  }
}
