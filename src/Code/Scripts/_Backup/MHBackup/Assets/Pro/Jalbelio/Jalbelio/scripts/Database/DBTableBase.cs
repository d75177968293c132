/*
 * Gives table classes generic row helpers over a shared DBHelper. The table name always comes from
 * typeof(T).Name, the same name DBHelper.Register uses when it creates tables. Subclasses supply
 * the version number and the AtUpdate migration that Register calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Jalbelio.Base;

public abstract class DBTableBase:MHObject {
	protected DBHelper dbHelper;

	public abstract int GetVersion();

	public abstract void AtUpdate(int oldversion);

	public abstract string GetTableName();

	public DBTableBase (DBHelper dbHelper) {
		this.dbHelper = dbHelper;
	}

	public int Count <T> () where T : new()
	{
		return dbHelper.ExecuteScalar<int> ("SELECT COUNT(1) FROM " + typeof(T).Name);
	}
	
	public int Insert <T> (T obj)
	{
		return dbHelper.Insert (obj);
	}
	
	/// <summary>
	/// Returns default(T), which is null for class types, when no row has this Id.
	/// </summary>
	public T GetByPk <T> (int id) where T : new()
	{
		List<T> result = dbHelper.Query<T> ("SELECT * FROM " + typeof(T).Name + " WHERE Id = ?", id);
		if (result.Count > 0) {
			return result[0];
		}
		
		return default(T);
	}
	
	/// <summary>
	/// The where text is appended as it is, after "WHERE".
	/// </summary>
	public List<T> Select<T> (String where) where T : new()
	{
		return dbHelper.Query<T>("SELECT * FROM " + typeof(T).Name + " WHERE " + where);
	}
	
	public void DeleteByPk<T> (int id) where T : new()
	{
		dbHelper.Execute ("DELETE FROM " + typeof(T).Name + " WHERE Id = ?", id);
	}
}
