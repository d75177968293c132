/*
 * Checks two jobs a scene runs: an ApplicationPause component that announces pause and resume on
 * the main event bus, and MHDBManager, which creates its database file on the first step and
 * announces InitDone. The database test writes rows through a registered table, then gets the
 * helper again by name and expects the rows to survive and the update hook not to run again.
 */
using System.Collections.Generic;
using System.IO;
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The core jobs as a scene runs them: pause/resume, the local database.</summary>
	public class CoreJobsTests : World
	{
		[Fact]
		public void PauseAndResumeAreAnnouncedOnTheBus()
		{
			var got = new List<string>();
			EventBus.Instance.AddListener<ApplicationChannel.ApplicationPaused>(this, e => got.Add("paused"));
			// The resume entry records only whether secondsPaused is non-negative, so the expected
			// string stays fixed however long the pause lasts.
			EventBus.Instance.AddListener<ApplicationChannel.ApplicationResumed>(this, e => got.Add("resumed " + (e.secondsPaused >= 0)));
			var pause = new GameObject("ApplicationPause").AddComponent<ApplicationPause>();
			Engine.Step();

			Engine.SetPaused(true);
			Assert.True(pause.pauseWasSet);
			Engine.Run(1f);
			Engine.SetPaused(false);

			Assert.Equal(new[] { "paused", "resumed True" }, got);
			Assert.False(pause.pauseWasSet);
		}

		public class Score : DBSchemaBase
		{
			public string Player { get; set; }
			public int Points { get; set; }
		}

		class ScoreTable : DBTableBase
		{
			/// <summary>
			/// -2 means AtUpdate was never called. A first registration on a new file reports -1 as
			/// the old version.
			/// </summary>
			public int updatedFrom = -2;
			public ScoreTable(DBHelper helper) : base(helper) { helper.Register<Score>(this); }
			/// <summary>
			/// Reopening at this same version leaves AtUpdate uncalled, which is why the reopened
			/// table still reads -2.
			/// </summary>
			public override int GetVersion() { return 1; }
			public override void AtUpdate(int oldversion) { updatedFrom = oldversion; }
			public override string GetTableName() { return "Score"; }
		}

		[Fact]
		public void TheDatabaseOpensItsFileAndKeepsRowsAfterReopening()
		{
			int initDone = 0;
			EventBus.Instance.AddListener<DBChannel.InitDone>(this, e => initDone++);
			new GameObject("MHDBManager").AddComponent<MHDBManager>();
			Engine.Step();

			Assert.Equal(1, initDone);
			Assert.True(File.Exists(Path.Combine(dataDir, "db", "mhdb")));

			var table = new ScoreTable(MHDBManager.GetHelper());
			Assert.Equal(-1, table.updatedFrom);
			table.Insert(new Score { Player = "ann", Points = 120 });
			table.Insert(new Score { Player = "bob", Points = 80 });

			// The helper is reset and fetched again by name, so the count and lookup below read
			// from the file and not from the earlier table.
			DBHelper.ResetInstance("mhdb");
			var reopened = new ScoreTable(DBHelper.GetInstance("mhdb"));

			Assert.Equal(-2, reopened.updatedFrom);
			Assert.Equal(2, reopened.Count<Score>());
			// Keys follow insertion order from 1: ann is 1 and bob is 2.
			var second = reopened.GetByPk<Score>(2);
			Assert.Equal("bob", second.Player);
			Assert.Equal(80, second.Points);
		}
	}
}
