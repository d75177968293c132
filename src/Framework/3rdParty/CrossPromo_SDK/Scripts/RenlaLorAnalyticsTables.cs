using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stores serialized analytics events in a local table so they survive until a send succeeds.
/// IsQueued is 0 for a stored event and 1 while it belongs to a batch being sent.
/// </summary>
public class RenlaLorAnalyticsTable : DBTableBase
{
    public RenlaLorAnalyticsTable(DBHelper dbHelper): base(dbHelper)
    {
    }
    
    /// <summary>
    /// This method defines the schema version for this particular dbtable
    /// </summary>
    /// <returns></returns>
    public override int GetVersion()
    {
        // With AtUpdate empty, raising this number runs no migration.
        return 1;
    }
    
    /// <summary>
    /// This method defines the tablename. It will show up as is in the database!
    /// </summary>
    /// <returns></returns>
    public override string GetTableName()
    {
        // The SQL strings below spell this table name as a literal, so renaming the nested schema
        // class also means changing every query.
        return typeof(RenlaLorAnalyticsSchema).Name;
    }
    
    /// <summary>
    /// This method will be called for all schema versions higher than the the version currently in the table
    /// </summary>
    /// <param name="oldversion"></param>
    public override void AtUpdate(int oldversion)
    {
    }
    
    /// <summary>
    /// Store the given amount of events into the database
    /// </summary>
    /// <typeparam name="RenlaLorAnalyticsSchema"></typeparam>
    /// <param name="items"></param>
    /// <returns></returns>
    public int InsertAll<RenlaLorAnalyticsSchema>(List<RenlaLorAnalyticsTable.RenlaLorAnalyticsSchema> items)
    {        
        return dbHelper.InsertAll<RenlaLorAnalyticsTable.RenlaLorAnalyticsSchema>(items);
    }

    /// <summary>
    /// Get the wished amount of events from the database
    /// </summary>
    /// <param name="count"></param>
    /// <returns></returns>
    public List<RenlaLorAnalyticsTable.RenlaLorAnalyticsSchema> GetEvents(int count)
    {
        // Stays null if the query throws, and SendData treats null the same as an empty result.
        List<RenlaLorAnalyticsTable.RenlaLorAnalyticsSchema> result = null;

        try
        {
            result = dbHelper.Query<RenlaLorAnalyticsTable.RenlaLorAnalyticsSchema>("SELECT * FROM RenlaLorAnalyticsSchema WHERE IsQueued = 0 ORDER BY Id LIMIT " + count);

            if (result != null && result.Count > 0)
            {
                // Marks the first result.Count unqueued rows in Id order, the same order as the
                // SELECT, so the marked rows are the ones just read. For example, 15 returned rows
                // means the 15 lowest unqueued Ids become 1.
                dbHelper.Execute ("UPDATE RenlaLorAnalyticsSchema SET IsQueued = 1 WHERE Id IN (SELECT Id FROM RenlaLorAnalyticsSchema WHERE IsQueued = 0 ORDER BY Id LIMIT " + result.Count + ")");
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to get events! " + e.Message);
        }

        return result;
    }
    
    /// <summary>
    /// Delete all events which are supposed to be sent out
    /// </summary>
    public void DeleteQueuedEvents()
    {
        try
        {
            // Removes every row with IsQueued = 1, including events SendData skipped and never put
            // into the packet.
            dbHelper.Execute("DELETE FROM RenlaLorAnalyticsSchema WHERE IsQueued = " + 1);
        }
        catch (Exception e)
        {
            Debug.LogError("Could not execute DeleteQueuedEvents" + e.Message);
        }
    }

    /// <summary>
    /// Sets IsQueued = 0 for all queued events. This happens if the sending does not succeed.
    /// </summary>
    public void ResetQueuedEvents()
    {
        try
        {
            // Returns the rows of a failed batch to the unsent pool so the next GetEvents picks
            // them up again.
            dbHelper.Execute("UPDATE RenlaLorAnalyticsSchema SET IsQueued = 0 WHERE " +
                             "IsQueued = 1");
        }
        catch (Exception e)
        {
            Debug.LogError("Could not execute ResetQueuedEvents" + e.Message);
        }
    }

    /// <summary>
    /// This is the actual database sschema definition
    /// </summary>
    public class RenlaLorAnalyticsSchema : DBSchemaBase
    {
        public string Data { get; set; }
        public int IsQueued { get; set; }
    }
}
