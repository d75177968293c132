/*
 * Maps one row of the Opponents SQLite table, with an auto-increment Id key and flags stored as 0
 * or 1 ints.
 */
using SQLite4Unity3d;
using Jalbelio.Base;
using System.Text.RegularExpressions;


public class Opponents : MHObject
	{
		string name;

		public Opponents ()
		{
		}

		[AutoIncrement, PrimaryKey]
		public int Id { get; set; }

		public string Name { 
			get{ return name;}
			// Regex.Unescape turns escape sequences in the assigned text into the characters they
			// stand for before the value is stored.
			set{ name = Regex.Unescape (value);} 
		}

		public string FacebookId { get; set; }

		public int Country { get; set; }

		public int HasAvatar { get; set; }

		public int UseCount { get; set; }

		public int Bundle { get; set; }

		public int Gender { get; set; }


		public override string ToString ()
		{
			return string.Format ("[Opponents: Id={0}, Name={1}, FacebookId={2}, Country={3}, HasAvatar={4}, UseCount={5}, Bundle={6}, Gender={7}]", Id, Name, FacebookId, Country, HasAvatar, UseCount, Bundle, Gender);
		}
	}
