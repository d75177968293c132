/// <summary>
/// Gives each derived row type an auto-increment integer primary key.
/// </summary>
public abstract class DBSchemaBase
{
	[SQLite4Unity3d.PrimaryKey, SQLite4Unity3d.AutoIncrement]
	public int Id { get; set; }
		
	protected DBSchemaBase ()
	{
	}
}
