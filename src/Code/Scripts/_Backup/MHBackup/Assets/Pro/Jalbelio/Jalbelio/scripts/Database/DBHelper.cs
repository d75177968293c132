/*
 * Opens and caches one SQLite connection per database file name, and passes common reads and
 * writes straight through to SQLite4Unity3d. A metadata table holds one version row per registered
 * table. Register uses it to create missing tables or to call the table class's AtUpdate when its
 * version rises. If opening the file or creating that table throws, the file is deleted and opened
 * once more. The helpers live in a static dictionary that GetInstance fills lazily and
 * ResetInstance empties.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using SQLite4Unity3d;
using System.Diagnostics;

public class DBHelper {

	private string filePath;
	private SQLite4Unity3d.SQLiteConnection dbConnection;


	/// <summary>
	/// The path and file name are joined with no separator, so path must end with one, as the
	/// "/db/" suffix from GetInstance does.
	/// </summary>
	public DBHelper(string path, string fileName) {
		if(!System.IO.Directory.Exists(path)) {
			System.IO.Directory.CreateDirectory(path);
		}
		// The first failure is logged, and the file is deleted and recreated once. A failure on
		// that second attempt is not caught and leaves the constructor.
		try {
			dbConnection = new SQLite4Unity3d.SQLiteConnection(path + fileName, 
			                                                   SQLite4Unity3d.SQLiteOpenFlags.Create | 
			                                                   SQLite4Unity3d.SQLiteOpenFlags.ReadWrite, false);
			CreateVersionMetaTable(); 
		} catch( Exception ex ) {
			UnityEngine.Debug.LogException(ex);
			System.IO.File.Delete(path+fileName); 
			dbConnection = new SQLite4Unity3d.SQLiteConnection(path + fileName,  
			                                                   SQLite4Unity3d.SQLiteOpenFlags.Create | 
			                                                   SQLite4Unity3d.SQLiteOpenFlags.ReadWrite, false);
			CreateVersionMetaTable();
		}

		if (dbConnection == null) {
			throw new UnityException("DBHelper _dbConnection is null "+path+fileName);
		}
		// Waits up to 300 ms on a locked database before a statement fails.
		dbConnection.BusyTimeout = TimeSpan.FromMilliseconds(300);
		Logger.Info ("DBHelper "+path+fileName+" "+dbConnection.BusyTimeout);
	}
	
	private static readonly string DB_LOCATION = "/db/";
	
	public static DBHelper GetInstance(string dbFileName)
	{
		string mediaPath = StoragePath.persistentDataPath;
		return GetInstance (mediaPath + DB_LOCATION, dbFileName);
	}
	
	/// <summary>
	/// The cache is keyed by file name alone, so a later call with the same name but another path
	/// gets the first helper back.
	/// </summary>
	public static DBHelper GetInstance(string path, string dbFileName)
	{
		if (instances == null) {
			instances = new Dictionary<string, DBHelper>();
		}
		
		DBHelper helper = null;
		if (!instances.TryGetValue(dbFileName, out helper)) {
			helper = new DBHelper(path ,dbFileName);
			instances.Add(dbFileName, helper);
		}
		
		if (helper == null) {
			throw new ArgumentNullException("Could not find or create DBHelper for " + dbFileName);
		}
		
		if (helper.dbConnection == null) {
			throw new ArgumentNullException("DB connection lost or could not be created for " + dbFileName);
		}
		
		return helper;
	}
	
	/// <summary>
	/// Closes the connection and removes the helper, so the next GetInstance for this name opens a
	/// new connection.
	/// </summary>
	public static void ResetInstance(string dbFileName)
	{
		if (instances != null && instances.ContainsKey(dbFileName)) {
			instances[dbFileName].Close();
			instances.Remove(dbFileName);
		}
	}
	
	public int Execute (string query, params object[] args)
	{
		return dbConnection.Execute (query, args);
	}
	
	public T ExecuteScalar<T>(string query, params object[] args)
	{
		return dbConnection.ExecuteScalar<T> (query, args);
	}
	
	public List<T> Query<T> (string query, params object[] args) where T : new()
	{
		return dbConnection.Query<T> (query, args);
	}
	
	public int Insert(object obj)
	{
		return dbConnection.Insert(obj);
	}
	
	public int InsertAll<T>(List<T> objs)
	{
		return dbConnection.InsertAll(objs);
	}
	
	public int InsertOrUpdate(object obj)
	{
		return dbConnection.InsertOrReplace (obj);
	}
	
	public int Update(object obj)
	{
		return dbConnection.Update (obj);
	}
	
	/// <summary>
	/// The version row is deleted before the drop, so a later Register inserts a fresh row rather
	/// than a second one for the same name.
	/// </summary>
	public int Drop<T>()
	{
		dbConnection.Execute ("DELETE FROM " + typeof(VersionTableSchema).Name + " WHERE TableName = ?", typeof(T).Name);
		return dbConnection.DropTable<T>();
	}

	public int Delete(object obj)
	{
		return dbConnection.Delete (obj);
	}
	
	public TableMapping GetMapping<T>()
	{
		return dbConnection.GetMapping<T>();
	}
	
	/// <summary>
	/// A missing table gets a version row, is created, and then gets AtUpdate(-1). An existing
	/// table whose stored version is lower is migrated first and its row is rewritten afterwards.
	/// For example, stored 2 and GetVersion 3 leads to AtUpdate(2), and then the row holds 3. If
	/// AtUpdate throws, the row keeps 2, so the migration runs again next time.
	/// </summary>
	public void Register<T>(DBTableBase tableClass)
	{
		String tableName = typeof(T).Name;
		int tableExist = dbConnection.ExecuteScalar<int>("SELECT COUNT(1) FROM sqlite_master WHERE type='table' AND name=?", tableName);
		
		if (tableExist == 0) {
			dbConnection.Insert (new VersionTableSchema {
				TableName = tableName,
				TableVersion = tableClass.GetVersion()
			});
			
			dbConnection.CreateTable<T>(CreateFlags.AllImplicit);
			tableClass.AtUpdate(-1);
		} else {
			List<VersionTableSchema> result = dbConnection.Query<VersionTableSchema>("SELECT * FROM " + typeof(VersionTableSchema).Name + " WHERE TableName = ?", tableName);
			// An existing table with no version row is left as it is.
			if (result != null && result.Count > 0 && result[0].TableVersion < tableClass.GetVersion()) {
				tableClass.AtUpdate(result[0].TableVersion);
				dbConnection.InsertOrReplace (new VersionTableSchema {
					Id = result[0].Id,
					TableName = tableName,
					TableVersion = tableClass.GetVersion()
				});
			}
		}
	}
	
	/// <summary>
	/// Each dictionary key is bound as a named parameter, so keys must match the placeholder names
	/// in the query.
	/// </summary>
	public int ExecuteCommand(string query, Dictionary<string, object> parameters)
	{
		SQLiteCommand cmd = dbConnection.CreateCommand (query);
		foreach (String key in parameters.Keys) {
			cmd.Bind (key, parameters[key]);
		}
		Logger.Info ("ExecuteCommand "+cmd.ToString());
		return cmd.ExecuteNonQuery ();
	}

	public void Close () {
		dbConnection.Close ();
	}

	private static Dictionary<string, DBHelper> instances;

	private void CreateVersionMetaTable()
	{
		dbConnection.CreateTable<VersionTableSchema> ();
	}

	/// <summary>
	/// Its rows are matched on TableName, which Register and Drop take from typeof(T).Name.
	/// </summary>
	private class VersionTableSchema
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		
		public string TableName { get; set; }
		
		public int TableVersion { get; set; }
	}
}
