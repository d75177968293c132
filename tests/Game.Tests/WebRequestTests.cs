/*
 * Starts the test game server, posts leaderboard fields through WebRequest, and checks both the
 * parsed answer and what the server recorded, including the client identifier and timestamp that
 * the request adds on its own. The Post helper steps engine frames until a callback fires.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The game's WebRequest posts its fields and the client's to {Mhapi_base}/… and hands the answer on.</summary>
	public class WebRequestTests : World
	{
		[Fact]
		public void APostCarriesTheClientsFieldsToTheGameServerAndHandsTheAnswerToTheSuccessCallback()
		{
			GameServer.Start();
			AddAnimationManager();

			var result = Post(new Dictionary<string, string> { { "ldb_id", "me" }, { "game", "solitaire" }, { "type", "global_weekly" }, { "points", "2" } });

			Assert.Equal(WebRequest.StatusCodes.OK, result.status);
			Assert.True(result.GetResponseAsJSON()["data"]["players"][0]["isMe"].AsBool);
			var sent = GameServer.PostedTo("/leaderboard/v1/Ranks").Single();
			Assert.Equal("2", sent.Fields["points"]);
			Assert.Equal(ConfigManager.ConfigMain.GetProjectAndPlatform(), sent.Fields["client_identifier"]);
			Assert.True(sent.Fields.ContainsKey("client_timestamp"));
		}

		static WebRequest.Result Post(Dictionary<string, string> fields)
		{
			WebRequest.Result success = null, failure = null;
			new WebRequest().Execute(ConfigManager.ConfigUrls.Mhapi_base + "/leaderboard/v1/Ranks", fields,
				new WebRequest.WebRequestCallback(r => success = r, r => failure = r));
			// Execute reports only through its callbacks, so this loop steps frames until one of
			// them sets its result. After 10 s of wall-clock time both results stay null, and the
			// NotNull assertion fails.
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
