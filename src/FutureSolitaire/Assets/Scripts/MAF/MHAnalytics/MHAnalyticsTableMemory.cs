/*
 * Keeps analytics rows in a plain list in memory: InsertAll appends rows, GetEvents takes a batch
 * from the front and keeps a copy in queue, and that batch is then either dropped or put back at
 * the front.
 */
using SQLite4Unity3d;
using System.Collections.Generic;
using System;
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;

namespace Jalbelio.Analytics {
  public class MHAnalyticsTableMemory : MHObject, IMHAnalyticsStorage {

    protected List<MHAnalyticsSchema> storage = new List<MHAnalyticsSchema>(50);
    protected List<MHAnalyticsSchema> queue;

    public MHAnalyticsTableMemory() { }

    #region DB queries
    public int InsertAll(List<MHAnalyticsSchema> items) {
      storage.AddRange(items);
      return items.Count;
    }

    public List<MHAnalyticsSchema> GetEvents(int wantedCount) {
      // Asking for 15 with 40 stored takes rows 0 to 14; with nothing stored, or a count of zero
      // or less, it returns null.
      int count = Mathf.Min(wantedCount, storage.Count);
      if (count <= 0) return null;
      
      List<MHAnalyticsSchema> result = new List<MHAnalyticsSchema>(storage.GetRange(0, count));
      storage.RemoveRange(0, count);

      queue = new List<MHAnalyticsSchema>(result);

      return result;
    }

    public void DeleteQueuedEvents() {
      queue.Clear();
    }

    public void ResetQueuedEvents() {
      storage.InsertRange(0, queue);
      queue.Clear();
    }
    #endregion
  }
}
