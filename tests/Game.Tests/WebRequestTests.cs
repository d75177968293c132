using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>A13: the game's WebRequest posts its fields and the client's to {Mhapi_base}/… and hands the answer on.</summary>
	public class WebRequestTests : World
	{
		[Fact]
		public void APostReachesTheGameServerWhichKeepsItAndAnswersTheSuccessCallback()
		{
			GameServer.Start();
			AddAnimationManager();

			var first = Post(new Dictionary<string, string> { { "ldb_id", "me" }, { "game", "solitaire" }, { "type", "global_weekly" }, { "points", "2" } });
			var second = Post(new Dictionary<string, string> { { "ldb_id", "me" }, { "game", "solitaire" }, { "type", "global_weekly" }, { "points", "3" } });

			Assert.Equal(WebRequest.StatusCodes.OK, first.status);
			Assert.Equal(2, first.GetResponseAsJSON()["data"]["players"][0]["points"].AsInt);
			var me = second.GetResponseAsJSON()["data"]["players"][0];
			Assert.Equal(5, me["points"].AsInt);
			Assert.True(me["isMe"].AsBool);

			var sent = GameServer.PostedTo("/leaderboard/v1/Ranks");
			Assert.Equal(2, sent.Count);
			Assert.Equal(GameServer.Url, ConfigManager.ConfigUrls.GetServerBase());
			Assert.Equal("3", sent[1].Fields["points"]);
			Assert.Equal(ConfigManager.ConfigMain.GetProjectAndPlatform(), sent[1].Fields["client_identifier"]);
			Assert.True(sent[1].Fields.ContainsKey("client_timestamp"));
		}

		static WebRequest.Result Post(Dictionary<string, string> fields)
		{
			WebRequest.Result success = null, failure = null;
			new WebRequest().Execute(ConfigManager.ConfigUrls.Mhapi_base + "/leaderboard/v1/Ranks", fields,
				new WebRequest.WebRequestCallback(r => success = r, r => failure = r));
			var clock = Stopwatch.StartNew();
			while (success == null && failure == null && clock.Elapsed < TimeSpan.FromSeconds(10))
			{
				Engine.Step();
				Thread.Sleep(1);
			}
			Assert.Null(failure);
			Assert.NotNull(success);
			return success;
		}
	}
}
