/*
 * Integration tests that run SocialFacade's network calls against a live local game server and
 * check what comes back. Each call goes through Call or RunCoroutine, which start the request,
 * drive pending engine work with EngineStandIn.RunUntilIdle, and only then let the test read the
 * static result fields SocialFacade fills. Tests share those static fields and the server object,
 * so a test that redirects URLs or stops the server puts them back in a finally block. Server rows
 * are kept apart between tests by fresh GUID-based ids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using SocialTypes;
using UnityEngine;
using Xunit;

public class WebServerTests : SceneTest
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test starts from a freshly started
    /// scene.
    /// </summary>
    public WebServerTests()
    {
        StartScene();
    }

    /// <summary>
    /// Returns every report the ErrorReceiver got, in order. A call may report zero, one or several
    /// times, so tests can assert exactly one None or just check the last entry. Reports arrive
    /// while RunUntilIdle runs, so the list is read only after that.
    /// </summary>
    private static List<CatchedErrors> Call(Action<ErrorReceiver> call)
    {
        List<CatchedErrors> results = new List<CatchedErrors>();
        call(result => results.Add(result));
        EngineStandIn.RunUntilIdle();
        return results;
    }

    /// <summary>
    /// Static coroutines need a MonoBehaviour to host them, so the scene's SocialFacade object runs
    /// the routine before pending work is drained.
    /// </summary>
    private static void RunCoroutine(System.Collections.IEnumerator routine)
    {
        GameObject.Find("SocialFacade").GetComponent<SocialFacade>().StartCoroutine(routine);
        EngineStandIn.RunUntilIdle();
    }

    // A user as the sign-in sends one: the add-user URL answers the new id.
    private static string AddUser(string name, string fbid)
    {
        // This form carries the fields a sign-in sends, so the user row looks like one made
        // through the game.
        WWWForm form = new WWWForm();
        form.AddField("fbid", fbid);
        form.AddField("name", name);
        form.AddField("photo", name + ".jpg");
        WWW request = new WWW(SocialFacade.URL_ADD_USER, form);
        // This blocks the test thread by polling every 2 ms instead of yielding to the engine
        // loop.
        while (!request.isDone)
            System.Threading.Thread.Sleep(2);
        // The reply is the failure message, so a broken server answer shows up in the test output.
        // The id is returned as text, and callers parse it where an int is needed.
        Assert.True(int.TryParse(request.text, out _), request.text);
        return request.text;
    }

    private static string NewId()
    {
        // The "N" format gives 32 hex digits with no hyphens, so each run gets ids the server has
        // not seen before.
        return Guid.NewGuid().ToString("N");
    }

    [Fact]
    public void SessionsAreReadBack()
    {
        ulong id = (ulong)DateTime.Now.Ticks;
        Assert.Equal(new[] { CatchedErrors.None }, Call(r => SocialFacade.SendSession(id, 2, 17, r)));

        Assert.Equal(new[] { CatchedErrors.None }, Call(r => SocialFacade.GetSession(id, r)));
        Assert.Equal(new Session { sessionId = id, state = 2, stamp = 17, hasOnServer = false }, SocialFacade.sessionFromServer);

        // id + 1 was never sent, so the lookup must reset sessionFromServer to a default Session.
        // The error reports are not checked here.
        Call(r => SocialFacade.GetSession(id + 1, r));
        Assert.Equal(new Session(), SocialFacade.sessionFromServer);

        // Once a save exists, hasOnServer turns true. Of the two ids asked for, the list must hold
        // only the one that exists.
        Call(r => SocialFacade.SendSave(id, new byte[] { 1 }, r));
        Assert.Equal(new[] { CatchedErrors.None }, Call(r => SocialFacade.GetSessionsList(new[] { id, id + 1 }, r)));
        Assert.Equal(new Session { sessionId = id, state = 2, stamp = 17, hasOnServer = true }, Assert.Single(SocialFacade.sessionsListFromServer));
    }

    [Fact]
    public void SavesComeBackByteForByte()
    {
        ulong id = (ulong)DateTime.Now.Ticks;
        byte[] save = { 0, 1, 2, 255, 0, 13, 10, 7 };
        Assert.Equal(new[] { CatchedErrors.None }, Call(r => SocialFacade.SendSave(id, save, r)));
        Assert.Equal(new[] { CatchedErrors.None }, Call(r => SocialFacade.GetSave(id, r)));
        // The bytes include 0, 255, CR and LF, so any text conversion on the way would show up as
        // a mismatch.
        Assert.Equal(save, SocialFacade.savedResultFromServer);
    }

    [Fact]
    public void AchievementsAndBillsAreKeptForTheUser()
    {
        // A fresh uid means the server holds no older achievements or bills for this user, so the
        // lists can be compared exactly.
        SocialFacade.uid = NewId();
        Assert.Equal(new[] { CatchedErrors.None }, Call(r => SocialFacade.SendAchievment(3, 40, r)));
        Assert.Equal(new[] { CatchedErrors.None }, Call(r => SocialFacade.GetAchievments(r)));
        Assert.Equal(new[] { new Achievement { id = 3, val = 40 } }, SocialFacade.achievmentsFromServer);

        Assert.Equal(new[] { CatchedErrors.None }, Call(r => SocialFacade.SendBill(5, 2, 1, r)));
        Assert.Equal(new[] { CatchedErrors.None }, Call(r => SocialFacade.GetBill(r)));
        Assert.Equal(5, SocialFacade.billFromServer.freeGames);
        Assert.Equal(2, SocialFacade.billFromServer.pay);
        Assert.Equal(1, SocialFacade.billFromServer.state);
        // The bill date is set when it is stored, so it must fall within the last minute.
        Assert.InRange(SocialFacade.billFromServer.date, DateTime.Now.AddMinutes(-1), DateTime.Now);
    }

    [Fact]
    public void StatisticsChangeThePlayersGames()
    {
        string winner = AddUser("Winner", NewId());
        string loser = AddUser("Loser", NewId());

        // The winner id goes in the first-player slot, so FirstPlayerWin should count a win for
        // Winner and a loss for Loser.
        Assert.Equal(new[] { CatchedErrors.None }, Call(r => SocialFacade.SendStatistic(GameResult.FirstPlayerWin, int.Parse(winner), int.Parse(loser), 10, 4, r)));

        Assert.Equal(new[] { CatchedErrors.None }, Call(r => SocialFacade.GetUser(winner, r)));
        // After one game the tuple reads (name, games, wins, losses) = ("Winner", 1, 1, 0). The
        // loser mirrors it as ("Loser", 1, 0, 1).
        Assert.Equal(("Winner", 1, 1, 0), (SocialFacade.userInfo.name, SocialFacade.userInfo.games, SocialFacade.userInfo.wins, SocialFacade.userInfo.losses));
        Call(r => SocialFacade.GetUser(loser, r));
        Assert.Equal(("Loser", 1, 0, 1), (SocialFacade.userInfo.name, SocialFacade.userInfo.games, SocialFacade.userInfo.wins, SocialFacade.userInfo.losses));
    }

    [Fact]
    public void UsersAndFriendsAreFilledFromTheServer()
    {
        string fbid = NewId();
        string id = AddUser("Friend", fbid);

        RunCoroutine(SocialFacade.GetUsers());
        Assert.Contains(SocialFacade.players, p => p.serverId == id && p.name == "Friend" && p.photo == "Friend.jpg");

        // The friend starts with only the id it was added under. UpdateFriendsStatistics must
        // match it to the server row, fill in serverId, and report 0 games because none were
        // recorded.
        SocialFacade.friendsWithApp = new[] { new User { socialId = fbid, name = "Friend" } };
        Assert.Equal(new[] { CatchedErrors.None }, Call(r => SocialFacade.UpdateFriendsStatistics(r)));
        Assert.Equal(id, SocialFacade.friendsWithApp[0].serverId);
        Assert.Equal(0, SocialFacade.friendsWithApp[0].games);
    }

    [Fact]
    public void TheLastMessageIsReadBack()
    {
        string to = NewId();
        // The first send's result is ignored. Only the second one counts, since the server must
        // keep just the latest message for the recipient.
        Call(r => SocialFacade.SendMessage("first", to, "1", r));
        Assert.Equal(new[] { CatchedErrors.None }, Call(r => SocialFacade.SendMessage("second", to, "1", r)));
        Assert.Equal(new[] { CatchedErrors.None }, Call(r => SocialFacade.GetMessage(to, r)));
        Assert.Equal("second", SocialFacade.lastMessage);
    }

    [Fact]
    public void StatusesReachFriendsAndSavedGames()
    {
        string friend = AddUser("Playing", NewId());
        // It starts as Offline, so reading InGame afterwards proves the callback ran with the new
        // status.
        PlayerStatus shown = PlayerStatus.Offline;
        Assert.Equal(new[] { CatchedErrors.None }, Call(r => SocialFacade.UpdatePlayerStatus(friend, PlayerStatus.InGame, s => shown = s, r)));
        Assert.Equal(PlayerStatus.InGame, shown);

        SocialFacade.friendsWithApp = new[] { new User { serverId = friend } };
        Assert.Equal(new[] { CatchedErrors.None }, Call(r => SocialFacade.GetFriendsStatus(r)));
        Assert.Equal(PlayerStatus.InGame, SocialFacade.friendsWithApp[0].onlineStatus);

        // The local name matches the first player, so the friend's id sits in the opponent slot.
        // The saved-games check should look up that id.
        PhotonNetwork.playerName = "me";
        StonesSaveData.SavedNetworkGames games = new StonesSaveData.SavedNetworkGames();
        games.savedGames.Add(new StonesSaveData.NetworkGameData());
        games.savedGames[0].firstPlayerData.playerName = "me";
        games.savedGames[0].secondPlayerData.playerName = friend;
        // The file is written in the same XML form the game loads, then loaded into memory before
        // the coroutine reads it.
        using (FileStream file = File.Create(Global.GetDocumentsPath() + StonesSaveData.networkGamesFile))
            new XmlSerializer(typeof(StonesSaveData.SavedNetworkGames)).Serialize(file, games);
        StonesSaveData.loadSavedNetworkGamesToMemory();

        List<CatchedErrors> results = new List<CatchedErrors>();
        RunCoroutine(SocialFacade.GetStatusForSavedGames(r => results.Add(r)));
        Assert.Equal(new[] { CatchedErrors.None }, results);
        // itemsStatuses holds one status per saved game, here the single friend's InGame.
        Assert.Equal(new[] { PlayerStatus.InGame }, SavesMenuItemScript.itemsStatuses);
    }

    [Fact]
    public void SubscriptionsAreCheckedAgainstTheServer()
    {
        // A round trip through the default string format drops sub-second ticks, so now matches a
        // date the server hands back and the AddDays comparisons are exact.
        DateTime now = DateTime.Parse(DateTime.Now.ToString());
        string paid = NewId();
        Call(r => SocialFacade.UpdateSubscription(paid, now, 31, r));
        // A 31-day paid subscription checked with a 7-day trial length stays NotExpired and
        // reports now + 31 days. Checked at now + 32 it is Expired.
        Assert.Equal(new[] { CatchedErrors.None }, Call(r => SocialFacade.CheckSubscription(paid, now, 7, r)));
        Assert.Equal(SocialFacade.SubscriptionState.NotExpired, SocialFacade.subscriptionState);
        Assert.Equal(now.AddDays(31), SocialFacade.subscriptionExpirationDate);
        Call(r => SocialFacade.CheckSubscription(paid, now.AddDays(32), 7, r));
        Assert.Equal(SocialFacade.SubscriptionState.Expired, SocialFacade.subscriptionState);

        string trial = NewId();
        // An unknown user gets a trial: the first check adds it ending at now + 7, day 1 is
        // NotExpiredTrial, and day 8 is past the end, so ExpiredTrial.
        Call(r => SocialFacade.CheckSubscription(trial, now, 7, r));
        Assert.Equal(SocialFacade.SubscriptionState.AddedTrial, SocialFacade.subscriptionState);
        Assert.Equal(now.AddDays(7), SocialFacade.subscriptionExpirationDate);
        Call(r => SocialFacade.CheckSubscription(trial, now.AddDays(1), 7, r));
        Assert.Equal(SocialFacade.SubscriptionState.NotExpiredTrial, SocialFacade.subscriptionState);
        Call(r => SocialFacade.CheckSubscription(trial, now.AddDays(8), 7, r));
        Assert.Equal(SocialFacade.SubscriptionState.ExpiredTrial, SocialFacade.subscriptionState);
    }

    [Fact]
    public void AnUnsentSubscriptionIsSentLater()
    {
        Application.platform = RuntimePlatform.OSXEditor;
        string user = NewId();
        // A pending subscription date is kept in PlayerPrefs under the user's id until it has been
        // sent.
        PlayerPrefs.SetString(user, new DateTime(2026, 1, 2).ToString());

        Assert.Equal(new[] { CatchedErrors.None }, Call(r => SocialFacade.ResolveUnsendedSubscriptions(user, 31, r)));

        // server.received pairs each request path with its form fields, and Last picks the most
        // recent post to that path.
        var sent = server.received.Last(r => r.Key == "/release_subscription/set_subscription.php").Value;
        Assert.Equal((user, new DateTime(2026, 1, 2).ToString()), (sent["userId"], sent["subscriptionDate"]));
        // The key is cleared after a successful send, so the date is not sent twice.
        Assert.Equal(string.Empty, PlayerPrefs.GetString(user));
    }

    [Fact]
    public void PushAndServerTimeAreHandled()
    {
        SocialFacade.PushNotificationMessage("42", PluginDefine.iOsMessage, PluginDefine.androidMessage, PluginDefine.androidTitle);
        EngineStandIn.RunUntilIdle();
        var pushed = server.received.Last(r => r.Key == "/push/push_service.php").Value;
        Assert.Equal(("42", "Hello", "Curling3D", "0"), (pushed["uid"], pushed["messageAndroid"], pushed["title"], pushed["type"]));

        // An out-of-range value is set first, so the range check below proves getTimeFromServer
        // replaced it with the server's time.
        PluginMessageReciever.currentTime = new DateTime(9999, 12, 31);
        bool called = false;
        PluginMessageReciever.getTimeFromServer(() => called = true);
        EngineStandIn.RunUntilIdle();
        Assert.True(called);
        Assert.InRange(PluginMessageReciever.currentTime, DateTime.Now.AddMinutes(-1), DateTime.Now);
    }

    [Fact]
    public void ANonJsonReplyReportsOnlyTheParseError()
    {
        // The URLs are static and shared by later tests, so the originals are saved here and
        // restored in finally.
        string[] urls = { SocialFacade.URL_GET_SESSION, SocialFacade.URL_GET_USER, SocialFacade.URL_GET_ACHIEVMENTS, SocialFacade.URL_GET_BILL };
        // The statistics URL answers "Unknown user" to these forms.
        SocialFacade.URL_GET_SESSION = SocialFacade.URL_GET_USER = SocialFacade.URL_GET_ACHIEVMENTS = SocialFacade.URL_GET_BILL = SocialFacade.URL_SEND_STATISTIC;
        try
        {
            List<Action<ErrorReceiver>> calls = new List<Action<ErrorReceiver>> {
                r => SocialFacade.GetSession(1, r), r => SocialFacade.GetSessionsList(new ulong[] { 1 }, r), r => SocialFacade.GetUser("1", r),
                r => SocialFacade.GetAchievments(r), r => SocialFacade.GetBill(r) };
            // Each call must report exactly one ParceError and no other error on top of it.
            foreach (Action<ErrorReceiver> call in calls)
                Assert.Equal(new[] { CatchedErrors.ParceError }, Call(call));
        }
        finally
        {
            (SocialFacade.URL_GET_SESSION, SocialFacade.URL_GET_USER, SocialFacade.URL_GET_ACHIEVMENTS, SocialFacade.URL_GET_BILL) = (urls[0], urls[1], urls[2], urls[3]);
        }
    }

    [Fact]
    public void EveryCallReportsNetworkErrorWithTheServerDown()
    {
        // The port is kept so the restarted server listens where SocialFacade's URLs already
        // point.
        int port = new Uri(server.address).Port;
        server.Stop();
        try
        {
            // The empty friends list and the one added saved game give the friend-based and
            // saved-games calls something to run on with the server down.
            SocialFacade.friendsWithApp = new User[0];
            StonesSaveData.savedNetworkGames.savedGames.Add(new StonesSaveData.NetworkGameData());
            List<Action<ErrorReceiver>> calls = new List<Action<ErrorReceiver>> {
                r => SocialFacade.SendSession(1, 2, 3, r), r => SocialFacade.GetSession(1, r), r => SocialFacade.GetSessionsList(new ulong[] { 1 }, r),
                r => SocialFacade.SendSave(1, new byte[] { 1 }, r), r => SocialFacade.GetSave(1, r),
                r => SocialFacade.SendAchievment(1, 1, r), r => SocialFacade.GetAchievments(r),
                r => SocialFacade.SendBill(1, 1, 1, r), r => SocialFacade.GetBill(r),
                r => SocialFacade.SendStatistic(GameResult.Draw, 1, 2, 0, 0, r), r => SocialFacade.GetUser("1", r),
                r => SocialFacade.UpdateFriendsStatistics(r), r => SocialFacade.SendMessage("m", "1", "2", r), r => SocialFacade.GetMessage("1", r),
                r => SocialFacade.UpdatePlayerStatus("1", PlayerStatus.Online, null, r), r => SocialFacade.GetFriendsStatus(r),
                r => GameObject.Find("SocialFacade").GetComponent<SocialFacade>().StartCoroutine(SocialFacade.GetStatusForSavedGames(r)),
                r => SocialFacade.UpdateSubscription("1", DateTime.Now, 31, r), r => SocialFacade.CheckSubscription("1", DateTime.Now, 7, r) };
            // Some calls may report more than once, so only the final report has to be
            // NetworkError.
            foreach (Action<ErrorReceiver> call in calls)
                Assert.Equal(CatchedErrors.NetworkError, Call(call).Last());
        }
        finally
        {
            // Restarting in finally brings the server back even when an assertion fails, so later
            // tests still reach it.
            server = GameServerStandIn.Start(port);
        }
    }
}
