/*
 * Runs the high scores panel against an in-process score server or a bare TCP listener, which
 * OpenScores routes to through the http_proxy environment variable. Settle waits in 0.1 s steps
 * while the busy cursor object exists or Engine.webRequests is nonzero, for at most 100 steps,
 * then waits one more step and returns the screen. The tests swap Engine.log to capture OpenURL
 * lines and restore it in finally. Where they set a proxy or show the busy cursor, they also reset
 * those there, so a failure does not leak into later tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngineInternal;
using Xunit;

// Online scores: the high scores panel's online toggle and browse button against the score server stand-in
public class OnlineTests
{
	/// <summary>
	/// The proxy is set before Host.Start so the scene's requests use it, and null clears it.
	/// </summary>
	static void OpenScores(string proxy)
	{
		Environment.SetEnvironmentVariable("http_proxy", proxy);
		Host.Start(null, "scene_Launch");
		Host.Run("press OnTitlePanelPressed");
		Host.Run("press OnHighScoresPressed");
	}

	static bool Busy() { return UnityEngine.Object.FindObjectOfType(typeof(BusyCursorHandler)) != null; }

	static string Settle()
	{
		// This caps the wait at about ten seconds of game time, after which the screen is taken as
		// it is.
		for (int i = 0; i < 100 && (Busy() || Engine.webRequests > 0); i++) Host.Wait(0.1f);
		Host.Wait(0.1f);
		return Host.Screen();
	}

	[Fact]
	public async Task ConsentThenSendsTotalAndShowsTopThenRanksAroundPlayer_EntryDetails_BrowseOpensPage()
	{
		// Port 0 lets the system choose a free port, and server.Urls then gives the real address.
		var server = ScoreServerApp.Create(new[] { "--urls", "http://127.0.0.1:0" });
		await server.StartAsync();
		StringWriter log = new StringWriter();
		TextWriter oldLog = Engine.log;
		try
		{
			string address = server.Urls.First();
			// Twelve players P01 to P12 with scores 100 to 1200 are posted first, so a total of
			// 650 ranks seventh, below the six scores from 1200 down to 700.
			using (HttpClient http = new HttpClient())
				for (int i = 1; i <= 12; i++)
					await http.GetStringAsync(address + "/x?levelpack=0&name=P" + i.ToString("00") + "&score=" + i * 100);
			OpenScores(address);
			Engine.log = log;
			LaunchController lc = UnityEngine.Object.FindObjectOfType(typeof(LaunchController)) as LaunchController;
			// launchScore is private, so reflection reads the controller's GameScore to add a
			// result of 650 directly.
			GameScore score = (GameScore)typeof(LaunchController).GetField("launchScore", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(lc);
			score.AddResult(0, 650, 20f, 3, 0, true);

			// The first press only asks for consent, and no request is made before OK.
			Host.Run("press OnOnlineScoreModeButtonPressed");
			Assert.Contains("text: Okay to send ?", Host.Screen());
			Assert.Equal(0, Engine.webRequests);

			Host.Run("press OnOnlineAcceptOk");
			// While the request runs, the busy cursor exists and the toggle is disabled.
			Assert.True(Busy());
			Assert.Contains("button: OnOnlineScoreModeButtonPressed [0] (disabled)", Host.Screen());

			string screen = Settle();
			Assert.False(Busy());
			Assert.Contains("text: World's Top | Penguin Friend", screen);
			// The top view has 13 rows, P12 first and P01 last, with the player at index 6, and
			// picking that row shows the player's highest level as 1.
			Assert.Contains("Total Score       650 |  Rank                7", screen);
			Host.Run("pick 6");
			Assert.Contains("Highest Level       1 |", Host.Screen());
			Assert.Contains("item 0:        1 P12", screen);
			Assert.Contains("item 12:       13 P01", screen);

			// The second mode lists ranks around the player: 11 rows, from rank 2 down to rank 12.
			Host.Run("press OnOnlineScoreModeButtonPressed");
			screen = Settle();
			Assert.Contains("text: Online Scores | Penguin Friend", screen);
			Assert.Contains("Total Score       650 |  Rank                7", screen);
			Assert.Contains("item 0:        2 P11", screen);
			Assert.Contains("item 10:       12 P02", screen);
			Assert.DoesNotContain("item 11:", screen);

			Host.Run("pick 0");
			screen = Host.Screen();
			Assert.Contains("text: Online Scores | P11", screen);
			Assert.Contains("Total Score      1100 |  Rank                2", screen);

			// Once consent has been given, browsing opens the page directly, with the space in the
			// player name form-encoded as a plus sign.
			Host.Run("press OnBrowseScoreOnlinePressed");
			Assert.DoesNotContain("Okay to send ?", Host.Screen());
			Assert.Contains("OpenURL: http://www.scoreboard.example/scores?id=", log.ToString());
			Assert.Contains("&name=Penguin+Friend", log.ToString());

			// Even with an empty player name and the flag cleared, a put-and-fetch completes and
			// sets scoresOnlineValid again.
			score.playerName = "";
			score.scoresOnlineValid = false;
			lc.StartCoroutine(score.PutAndFetchOnline());
			Settle();
			Assert.True(score.scoresOnlineValid);
		}
		finally
		{
			Engine.log = oldLog;
			Environment.SetEnvironmentVariable("http_proxy", null);
			GameScore.HideBusy();
			await server.StopAsync();
		}
	}

	[Fact]
	public void BrowseAsksConsentFirst_Unreachable_SaysInternetConnectionUnavailable()
	{
		StringWriter log = new StringWriter();
		TextWriter oldLog = Engine.log;
		try
		{
			OpenScores(null);
			Engine.log = log;
			// Browsing without earlier consent asks first and opens the page only after OK.
			Host.Run("press OnBrowseScoreOnlinePressed");
			Assert.Contains("text: Okay to send ?", Host.Screen());
			Assert.DoesNotContain("OpenURL", log.ToString());
			Host.Run("press OnBrowseScoreOnlineAcceptOk");
			Assert.Contains("OpenURL: http://www.scoreboard.example/scores?id=", log.ToString());

			Host.Run("network off");
			// With the network off the toggle fails within half a second: no request is counted,
			// no busy cursor remains, an internet message appears, and the toggle is back at state
			// 0 and enabled.
			Host.Run("press OnOnlineScoreModeButtonPressed");
			Host.Wait(0.5f);
			string screen = Host.Screen();
			Assert.Contains("text: Connection | failed...", screen);
			Assert.Contains("Internetconnection is |  currently unavailable.", screen);
			Assert.Contains("button: OnOnlineScoreModeButtonPressed [0]\n", screen);
			Assert.False(Busy());
			Assert.Equal(0, Engine.webRequests);
		}
		finally
		{
			Engine.log = oldLog;
		}
	}

	[Fact]
	public async Task ServerHoldingTheRequest_KilledAfterTimeOut_SaysServerConnectionUnavailable()
	{
		// The listener accepts the connection but never answers, so the request stays open.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		var held = listener.AcceptTcpClientAsync();
		try
		{
			OpenScores("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
			Host.Run("press OnOnlineScoreModeButtonPressed");
			Host.Run("press OnOnlineAcceptOk");
			// At 24.5 s the connection has been accepted and the game is still waiting; one second
			// later it has given up with a server message, which puts its timeout between the two.
			Host.Wait(24.5f);
			Assert.True(held.IsCompleted);
			Assert.True(Busy());
			Assert.Contains("text: Connecting...", Host.Screen());

			Host.Wait(1f);
			string screen = Host.Screen();
			Assert.Contains("text: Connection | failed...", screen);
			Assert.Contains("Server Connection is |  currently unavailable.", screen);
			Assert.Contains("button: OnOnlineScoreModeButtonPressed [0]\n", screen);
			Assert.False(Busy());
		}
		finally
		{
			Environment.SetEnvironmentVariable("http_proxy", null);
			GameScore.HideBusy();
			// The accepted client is disposed only if the accept completed.
			if (held.IsCompleted) (await held).Dispose();
			listener.Stop();
		}
	}
}
