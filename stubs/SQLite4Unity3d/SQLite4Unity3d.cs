// Stand-in for SQLite4Unity3d, Unity's build of sqlite-net: the same API under the SQLite4Unity3d names,
// handing on to NuGet's sqlite-net-pcl (namespace SQLite), which does the real work on a real file.
// Only the members the game calls. Errors reach the game as SQLite4Unity3d.SQLiteException.
using System;

namespace SQLite4Unity3d
{
	[Flags]
	public enum SQLiteOpenFlags
	{
		ReadOnly = 1, ReadWrite = 2, Create = 4, NoMutex = 0x8000, FullMutex = 0x10000, SharedCache = 0x20000, PrivateCache = 0x40000, ProtectionComplete = 0x00100000
	}

	[Flags]
	public enum CreateFlags
	{
		None = 0, ImplicitPK = 1, ImplicitIndex = 2, AllImplicit = 3, AutoIncPK = 4, FullTextSearch3 = 0x100, FullTextSearch4 = 0x200
	}

	public class PrimaryKeyAttribute : SQLite.PrimaryKeyAttribute { }
	public class AutoIncrementAttribute : SQLite.AutoIncrementAttribute { }
	public class IgnoreAttribute : SQLite.IgnoreAttribute { }
	public class UniqueAttribute : SQLite.UniqueAttribute { }
	public class IndexedAttribute : SQLite.IndexedAttribute { }

	public class TableMapping : SQLite.TableMapping
	{
		public TableMapping(Type type, SQLite4Unity3d.CreateFlags flags = SQLite4Unity3d.CreateFlags.None) : base(type, (SQLite.CreateFlags)flags) { }
	}

	/// <summary>SQLite4Unity3d's exception: what sqlite-net throws reaches the game as this, with the same result code.</summary>
	public class SQLiteException : Exception
	{
		public SQLite.SQLite3.Result Result { get; private set; }
		internal SQLiteException(SQLite.SQLiteException inner) : base(inner.Message, inner) { Result = inner.Result; }

		internal static T Run<T>(Func<T> call)
		{
			try { return call(); }
			catch (SQLite.SQLiteException e) { throw new SQLiteException(e); }
		}
	}

	public class SQLiteCommand
	{
		readonly SQLite.SQLiteCommand command;
		internal SQLiteCommand(SQLite.SQLiteCommand command) { this.command = command; }
		public void Bind(string name, object val) { command.Bind(name, val); }
		public void Bind(object val) { command.Bind(val); }
		public int ExecuteNonQuery() { return SQLiteException.Run(() => command.ExecuteNonQuery()); }
		public T ExecuteScalar<T>() { return SQLiteException.Run(() => command.ExecuteScalar<T>()); }
		public override string ToString() { return command.ToString(); }
	}

	/// <summary>
	/// sqlite-net reads its own attribute types only, so the primary key and auto-increment marks of these
	/// names reach it as the matching mapping flags (the keys of the game's tables are all named Id).
	/// </summary>
	public class SQLiteConnection : SQLite.SQLiteConnection
	{
		public SQLiteConnection(string databasePath, SQLiteOpenFlags openFlags, bool storeDateTimeAsTicks = false)
			: base(databasePath, (SQLite.SQLiteOpenFlags)openFlags, storeDateTimeAsTicks) { }
		public SQLiteConnection(string databasePath, bool storeDateTimeAsTicks = false) : base(databasePath, storeDateTimeAsTicks) { }

		static SQLite.CreateFlags FlagsFor(Type type)
		{
			var flags = SQLite.CreateFlags.None;
			var id = type.GetProperty("Id");
			if (id == null) return flags;
			if (Attribute.IsDefined(id, typeof(PrimaryKeyAttribute))) flags |= SQLite.CreateFlags.ImplicitPK;
			if (Attribute.IsDefined(id, typeof(AutoIncrementAttribute))) flags |= SQLite.CreateFlags.AutoIncPK;
			return flags;
		}

		void Map(Type type)
		{
			var flags = FlagsFor(type);
			if (flags != SQLite.CreateFlags.None) base.GetMapping(type, flags);
		}

		public new int CreateTable<T>(SQLite.CreateFlags createFlags = SQLite.CreateFlags.None) { return SQLiteException.Run(() => (int)base.CreateTable<T>(createFlags | FlagsFor(typeof(T)))); }
		public int CreateTable<T>(CreateFlags createFlags) { return CreateTable<T>((SQLite.CreateFlags)createFlags); }
		public new int Insert(object obj) { Map(obj.GetType()); return SQLiteException.Run(() => base.Insert(obj)); }
		public new int InsertOrReplace(object obj) { Map(obj.GetType()); return SQLiteException.Run(() => base.InsertOrReplace(obj)); }
		public new int InsertAll(System.Collections.IEnumerable objects, bool runInTransaction = true)
		{
			foreach (var o in objects) Map(o.GetType());
			return SQLiteException.Run(() => base.InsertAll(objects, runInTransaction));
		}
		public new int Update(object obj) { Map(obj.GetType()); return SQLiteException.Run(() => base.Update(obj)); }
		public new int Delete(object obj) { Map(obj.GetType()); return SQLiteException.Run(() => base.Delete(obj)); }
		public new System.Collections.Generic.List<T> Query<T>(string query, params object[] args) where T : new() { Map(typeof(T)); return SQLiteException.Run(() => base.Query<T>(query, args)); }
		public new int Execute(string query, params object[] args) { return SQLiteException.Run(() => base.Execute(query, args)); }
		public new T ExecuteScalar<T>(string query, params object[] args) { return SQLiteException.Run(() => base.ExecuteScalar<T>(query, args)); }
		public new int DropTable<T>() { Map(typeof(T)); return SQLiteException.Run(() => base.DropTable<T>()); }
		/// <summary>
		/// Builds a fresh mapping on each call, not the cached one the connection itself uses,
		/// which is what sqlite-net's GetMapping returns.
		/// </summary>
		public new TableMapping GetMapping<T>() { return new TableMapping(typeof(T), (CreateFlags)FlagsFor(typeof(T))); }
		public new SQLiteCommand CreateCommand(string cmdText, params object[] ps) { return new SQLiteCommand(base.CreateCommand(cmdText, ps)); }
	}
}
