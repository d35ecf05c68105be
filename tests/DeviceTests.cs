/*
 * Drives the game's device-facing code through the engine classes and a recording
 * AndroidJavaClass. Each test calls game code or delivers a device message. It then checks the
 * plugin calls recorded in AndroidJavaClass.calls, the requests the test server received, the
 * dialogs shown and the saved preferences. Answers the plugin should give are preset in
 * AndroidJavaClass.answers before the message that reads them. Social sign-in is played as a chain
 * of tagged replies, sent in the order in which the game issues its requests. Scene setup, Device,
 * Tap, TextOf and server come from SceneTest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SocialTypes;
using UnityEngine;
using Xunit;

public class DeviceTests : SceneTest
{
    /// <summary>
    /// Recorded calls read as class name, a dot, the method and its arguments; these two prefixes
    /// pick out the two plugin classes the game calls.
    /// </summary>
    private const string Main = "com.dortador.android.curling3d.MainActivity.";
    private const string Social = "com.dortador.social.SocialProxy.";

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts from a fresh scene. The
    /// calls made while starting it are cleared so that the assertions see only the test's own
    /// calls.
    /// </summary>
    public DeviceTests()
    {
        StartScene();
        AndroidJavaClass.calls.Clear();
    }

    /// <summary>
    /// Presets the text that both social getMessage calls return, then delivers the tag to
    /// SocialFacade's listen; null, the default, is for tags that carry no reply body.
    /// </summary>
    private static void Social_(string tag, string pluginMessage = null)
    {
        AndroidJavaClass.answers["fbGetMessage"] = pluginMessage;
        AndroidJavaClass.answers["vkGetMessage"] = pluginMessage;
        Device(tag, "SocialFacade", "listen");
    }

    private static string FbUser(string id, string name, string installed = "")
    {
        return "{\"id\":\"" + id + "\",\"name\":\"" + name + "\",\"picture\":{\"data\":{\"url\":\"http://p/" + id + "q.jpg\"}}" + installed + "}";
    }

    [Fact]
    public void FacebookSignInSendsTheUserAndMergesFriends()
    {
        SocialFacade.StartLoginProcedure();
        Assert.Equal("Connecting...", TextOf("WaitBox"));

        // Each reply is sent under the first number its request carried: the profile request names
        // 6 and the profile comes back as tag 6, and the friends request names 7.
        Social_("1");
        Assert.Contains(Social + "fbRequest(me?fields=id,picture,name, 6, 26)", AndroidJavaClass.calls);
        Social_("6", FbUser("fb-ann", "Ann"));
        Assert.Contains(Social + "fbRequest(me/friends?fields=id,picture,name,installed, 7, 27)", AndroidJavaClass.calls);
        // Sign-in is not complete until the friends reply arrives.
        Assert.False(InterfaceScript.isConnectedToSocial);
        // Zed and Bob are marked installed and Cy is not, and Zed comes first in the reply.
        Social_("7", "{\"data\":[" + FbUser("fb-zed", "Zed", ",\"installed\":true") + "," + FbUser("fb-cy", "Cy") + "," + FbUser("fb-bob", "Bob", ",\"installed\":true") + "]}");

        Assert.True(InterfaceScript.isConnectedToSocial);
        Assert.Null(GameObject.Find("WaitBox"));
        Assert.Equal("Ann", SocialFacade.user.name);
        // The reply's url ends in q.jpg, but the stored photo must end in n.jpg.
        Assert.Equal("http://p/fb-annn.jpg", SocialFacade.user.photo);
        Assert.Equal(SocialFacade.uid, SocialFacade.user.serverId);
        // The uid must also have gone to the server in the last get_info request.
        Assert.Equal(SocialFacade.uid, server.received.Last(r => r.Key == "/users/get_info_service.php").Value["uid"]);
        List<string> withApp = SocialFacade.friendsWithApp.Select(f => f.name).ToList();
        // Bob must come before Zed. With Bob at 0 and Zed at 1, the range is 0 to 0 and passes. A
        // missing Zed gives -1, so the range 0 to -2 is empty and fails, and a missing Bob gives
        // -1, which is below 0.
        Assert.InRange(withApp.IndexOf("Bob"), 0, withApp.IndexOf("Zed") - 1);
        Assert.Contains(SocialFacade.friendsWithoutApp, f => f.name == "Cy");
        Assert.DoesNotContain(SocialFacade.friendsWithApp, f => f.name == "Cy");

        // A later VK logout leaves the Facebook sign-in in place.
        Social_("13");
        SocialFacade.UpdateFriends();
        // The refresh sends its own pair of numbers, 9 and 29, not the sign-in's 7 and 27.
        Assert.Contains(Social + "fbRequest(me/friends?fields=id,picture,name,installed, 9, 29)", AndroidJavaClass.calls);
    }

    [Fact]
    public void VkSignInMarksTheFriendsWithTheApp()
    {
        SocialFacade.StartLoginProcedure();
        Social_("11");
        Assert.Contains(AndroidJavaClass.calls, c => c.StartsWith(Social + "vkRequest(https://api.vk.com/method/users.get?"));
        // Tag 16 carries the user, 17 the friends and 18 the uids of the friends with the app; the
        // sign-in ends only after 18.
        Social_("16", "{\"response\":[{\"uid\":555,\"first_name\":\"Vera\",\"last_name\":\"K\",\"photo_medium_rec\":\"v.jpg\"}]}");
        Social_("17", "{\"response\":[{\"uid\":7,\"first_name\":\"Ivan\",\"last_name\":\"P\",\"photo_medium_rec\":\"i.jpg\"},{\"uid\":8,\"first_name\":\"Olga\",\"last_name\":\"S\",\"photo_medium_rec\":\"o.jpg\"}]}");
        Assert.False(InterfaceScript.isConnectedToSocial);
        // Only uid 8, Olga, is listed, so Ivan lands among the friends without the app.
        Social_("18", "{\"response\":[8]}");

        Assert.True(InterfaceScript.isConnectedToSocial);
        // The name joins the first and last names with a space.
        Assert.Equal("Vera K", SocialFacade.user.name);
        Assert.Equal("555", server.received.Last(r => r.Key == "/users/add_user_service.php").Value["vkid"]);
        // social is 1 for friends from the VK sign-in.
        Assert.Contains(SocialFacade.friendsWithApp, f => f.name == "Olga S" && f.social == 1);
        Assert.Contains(SocialFacade.friendsWithoutApp, f => f.name == "Ivan P");
    }

    [Fact]
    public void VkFriendsErrorRepliesStillEndTheSignIn()
    {
        SocialFacade.StartLoginProcedure();
        Social_("11");
        Social_("16", "{\"response\":[{\"uid\":556,\"first_name\":\"Lev\",\"last_name\":\"T\",\"photo_medium_rec\":\"l.jpg\"}]}");
        // An error reply to the friends list still goes on to the app-users request.
        Social_("17", "{\"error\":{\"error_code\":15}}");
        Assert.Contains(AndroidJavaClass.calls, c => c.StartsWith(Social + "vkRequest(https://api.vk.com/method/friends.getAppUsers?"));
        Social_("18", "{\"error\":{\"error_code\":15}}");

        Assert.True(InterfaceScript.isConnectedToSocial);
        // With both lists failing, the sign-in still completes, with no friends with the app.
        Assert.Empty(SocialFacade.friendsWithApp);
    }

    [Fact]
    public void SignInErrorsEndInTheErrorDialog()
    {
        SocialFacade.StartLoginProcedure();
        // Tag 26 arriving alone closes the wait box and shows the network error dialog.
        Social_("26");
        Assert.Null(GameObject.Find("WaitBox"));
        Assert.Equal("Network error. Check your connection. (UnknownError)", TextOf("ConfirmMessage"));
        Tap("OkButton");

        SocialFacade.StartLoginProcedure();
        // No reply comes this time. Two frames of 30 s each let 60 s pass, and the same error
        // dialog must appear.
        Time.deltaTime = 30;
        EngineStandIn.RunFrames(2);
        Assert.Equal("Network error. Check your connection. (UnknownError)", TextOf("ConfirmMessage"));
        Assert.False(InterfaceScript.isConnectedToSocial);
    }

    [Fact]
    public void WithNoNetworkSignedInTheSignInIsOffered()
    {
        SocialFacade.StartLoginProcedure();
        // Tag 21 alone shows no dialog; the sign-in offer comes with 31.
        Social_("21");
        Assert.Null(TextOf("ConfirmMessage"));
        Social_("31");

        Assert.Null(GameObject.Find("WaitBox"));
        Assert.Equal("Online play needs you to sign in with Facebook.", TextOf("ConfirmMessage"));
        // Answering yes must make the Facebook login the last plugin call.
        Tap("YesButton");
        Assert.Equal(Social + "fbLogin()", AndroidJavaClass.calls.Last());
    }

    [Fact]
    public void FriendsWallsInvitesAndLogoutReachThePlugin()
    {
        SocialFacade.StartLoginProcedure();
        // After tag 1 alone, UpdateFriends must already send the Facebook friends request.
        Social_("1");
        List<CatchedErrors> updated = new List<CatchedErrors>();
        // The callback must be called exactly once, with None.
        SocialFacade.UpdateFriends(r => updated.Add(r));
        Assert.Contains(Social + "fbRequest(me/friends?fields=id,picture,name,installed, 9, 29)", AndroidJavaClass.calls);
        Social_("9", "{\"data\":[" + FbUser("fb-new", "New", ",\"installed\":true") + "]}");
        Assert.Equal(new[] { CatchedErrors.None }, updated);
        Assert.Contains(SocialFacade.friendsWithApp, f => f.name == "New");
        // Bob, absent from this reply, must not appear among the friends with the app.
        Assert.DoesNotContain(SocialFacade.friendsWithApp, f => f.name == "Bob");

        // Cleared so the assertion below sees exactly the wall, invite and logout calls, in order.
        AndroidJavaClass.calls.Clear();
        SocialFacade.fbPostToWall();
        SocialFacade.fbPostToFriendWall("5");
        SocialFacade.fbInviteFriend("5");
        SocialFacade.vkPostToWall();
        SocialFacade.vkPostToFriendWall("6");
        SocialFacade.vkInviteFriend("6");
        // A saved uid, which Logout must clear to an empty string while SocialFacade.uid becomes
        // null.
        PlayerPrefs.SetString("uid", "12");
        SocialFacade.Logout();
        // The post to the user's own wall passes an empty first argument where the friend post
        // passes the friend's id. Logout goes to VK before Facebook.
        Assert.Equal(new[] {
            Social + "fbFeed(, " + PluginDefine.FB_WALL_LINK + ", Description, Curlling, Caption for wall, " + PluginDefine.FB_WALL_PICTURE + ")",
            Social + "fbFeed(5, " + PluginDefine.FB_FRIEND_WALL_LINK + ", Play that game, Curlling3D, Caption for friend wall, " + PluginDefine.FB_FRIEND_WALL_PICTURE + ")",
            Social + "fbInviteFriend(5)", Social + "vkPostOnWall(" + PluginDefine.VK_WALL_LINK + ", 0, 0)",
            Social + "vkPostOnFriendWall(6, " + PluginDefine.VK_FRIEND_WALL_LINK + ", 0, 0)", Social + "vkInviteFriend(6, 0, 0)",
            Social + "vkLogout()", Social + "fbLogout()" }, AndroidJavaClass.calls);
        Assert.Equal(string.Empty, PlayerPrefs.GetString("uid"));
        Assert.Null(SocialFacade.uid);
    }

    [Fact]
    public void DeviceMessagesReachTheirReceivers()
    {
        // NeedResetStatistic must delete the statistics file written here.
        File.WriteAllText(Global.GetDocumentsPath() + Global.statisticsFile, "score");
        Device("NeedResetStatistic");
        Assert.False(File.Exists(Global.GetDocumentsPath() + Global.statisticsFile));

        Device("RateCancel");
        Assert.False(Global.isGameRated);
        // RateOk stores 3 as RateShowCount. isGameRated is then cleared in memory, and
        // LoadGameSetting must read it back as true, which shows the rating was saved.
        Device("RateOk");
        Assert.Equal(3, PlayerPrefs.GetInt("RateShowCount"));
        Global.isGameRated = false;
        Global.LoadGameSetting();
        Assert.True(Global.isGameRated);

        // Application.Quit here only sets isQuitRequested, which is what is checked.
        Device("NeedExitProgram");
        Assert.True(Application.isQuitRequested);
    }

    [Fact]
    public void PurchaseMessagesReachThePurchaseReceiver()
    {
        // Each device message name and the one result that the pending purchase callback must get.
        var expected = new Dictionary<string, CatchedErrors> {
            { "PurchaseComplete", CatchedErrors.None }, { "TransactionRestored", CatchedErrors.None },
            { "CantMakePurchase", CatchedErrors.PermissionError }, { "TransactionCanceled", CatchedErrors.Cancel },
            { "TransactionError", CatchedErrors.NetworkError }, { "TransactionUnknownError", CatchedErrors.NetworkError },
            { "PurchaseValidationSucceed", CatchedErrors.None }, { "PurchaseValidationDenied", CatchedErrors.PermissionError },
            { "PurchaseValidationError", CatchedErrors.NetworkError } };
        foreach (var message in expected)
        {
            // A new list for each message, so each purchase's callback is checked on its own.
            List<CatchedErrors> received = new List<CatchedErrors>();
            PluginMessageReciever.purchaseItem("item", string.Empty, r => received.Add(r));
            Device(message.Key);
            Assert.Equal(new[] { message.Value }, received);
        }
    }

    [Fact]
    public void PurchaseReceiverUpdatesTheSubscriptionFromTheDate()
    {
        SocialFacade.user.serverId = "31";
        // The message is an item id and a date joined by '#'; the date part must be sent with the
        // user's server id.
        Device("com.example.game.nonrenewablesubscription.networkgame#2026-12-14 10:00:00", "PluginMessageReciever", "PurchaseReceiver");
        Assert.Equal(("31", new DateTime(2026, 12, 14, 10, 0, 0).ToString()), Sent());

        Application.platform = RuntimePlatform.IPhonePlayer;
        Device("bundle.fullver#2026-12-15T08:30:00Z", "PluginMessageReciever", "PurchaseReceiver");
        // On iPhone the date may be ISO with a Z; DateTime.Parse turns it into local time, and the
        // expected value is built the same way.
        Assert.Equal(("31", DateTime.Parse("2026-12-15T08:30:00Z").ToString()), Sent());

        Device("2026-01-02 03:04:05", "PluginMessageReciever", "LastPurchaseDate");
        Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), PluginMessageReciever.lastPurchaseDate);
    }

    /// <summary>
    /// The user id and date from the last set_subscription request the server received.
    /// </summary>
    private static (string, string) Sent()
    {
        var sent = server.received.Last(r => r.Key == "/release_subscription/set_subscription.php").Value;
        return (sent["userId"], sent["subscriptionDate"]);
    }

    [Fact]
    public void PushesReachThePlatformsReceiver()
    {
        // With the platform the test starts with, the push sets only the Android flag.
        Device("P3", "PluginMessageReciever", "onReceivePushMessage");
        Assert.True(AndroidPushReceiver.isPushReceived);
        Assert.False(InterfaceScript.isPushReceivedOnMainMainMenu);

        foreach (RuntimePlatform platform in new[] { RuntimePlatform.IPhonePlayer, RuntimePlatform.WP8Player, RuntimePlatform.MetroPlayerX64 })
        {
            Application.platform = platform;
            // OnStartApplication runs after each platform change, before the flag is cleared and
            // the push is sent.
            Global.OnStartApplication();
            InterfaceScript.isPushReceivedOnMainMainMenu = false;
            Device("P3", "PluginMessageReciever", "onReceivePushMessage");
            // The platform name labels a failing assertion.
            Assert.True(InterfaceScript.isPushReceivedOnMainMainMenu, platform.ToString());
        }
    }

    [Fact]
    public void EditorKeepsPurchasesAndSubscriptionsInPreferences()
    {
        Application.platform = RuntimePlatform.OSXEditor;
        // The ToString and Parse round trip drops fractions of a second, since the default format
        // stops at seconds; 10:00:00.750 becomes 10:00:00.
        PluginMessageReciever.currentTime = DateTime.Parse(DateTime.Now.ToString());
        string subscription = "game.NonRenewableSubscription.Network";
        Assert.False(PluginMessageReciever.checkPurchasedItem(subscription));

        List<CatchedErrors> results = new List<CatchedErrors>();
        // In the editor a purchase succeeds at once and is kept in preferences.
        PluginMessageReciever.purchaseItem(subscription, string.Empty, r => results.Add(r));
        Assert.True(PluginMessageReciever.checkPurchasedItem(subscription));
        Assert.True(PluginMessageReciever.isSubscriptionNotExpired(subscription));

        // A subscription dated exactly now already counts as expired; updateSubscription then
        // renews it.
        PluginMessageReciever.addSubscriptionDate(subscription, PluginMessageReciever.currentTime);
        Assert.False(PluginMessageReciever.isSubscriptionNotExpired(subscription));
        PluginMessageReciever.updateSubscription(subscription, r => results.Add(r));
        Assert.True(PluginMessageReciever.isSubscriptionNotExpired(subscription));
        Assert.Equal(new[] { CatchedErrors.None, CatchedErrors.None }, results);

        // Clearing removes both the purchase and its date.
        PluginMessageReciever.clearSubscriptionList();
        Assert.False(PluginMessageReciever.checkPurchasedItem(subscription));
        Assert.False(PluginMessageReciever.isSubscriptionNotExpired(subscription));
    }

    [Fact]
    public void EditorKeepsPreferencesAndStoreKeys()
    {
        Application.platform = RuntimePlatform.OSXEditor;
        PluginMessageReciever.setPreference("key", "value");
        Assert.Equal("value", PluginMessageReciever.getPreference("key"));

        PluginMessageReciever.AddKeyToAndroidStore("bought");
        Assert.True(PluginMessageReciever.IsKeyExistInAndroidStore("bought"));
        PluginMessageReciever.RemoveKeyFromAndroidStore("bought");
        Assert.False(PluginMessageReciever.IsKeyExistInAndroidStore("bought"));
        // The editor reports ru without asking the plugin, as the empty call list confirms.
        Assert.Equal("ru", PluginMessageReciever.getLocale());
        Assert.Empty(AndroidJavaClass.calls);
    }

    [Fact]
    public void AndroidPluginCallsCarryTheirArguments()
    {
        // getLocale below must return this plugin answer, and its call comes last.
        AndroidJavaClass.answers["getLanguage"] = "de";
        PluginMessageReciever.inicializeScoresAndAchievemnts();
        PluginMessageReciever.showAchievementsWindow();
        PluginMessageReciever.showLeaderboardsWindow();
        PluginMessageReciever.submitGameScore(120, 1, "board");
        PluginMessageReciever.unlockAchievements("first");
        PluginMessageReciever.setRateLink("market://rate");
        PluginMessageReciever.askUserAboutExit();
        PluginMessageReciever.askUserAboutResetStatistic();
        // The dictionary reaches the plugin as a key array, a value array and the count, 2.
        PluginMessageReciever.logEventInFlurryWithParams("ended", new Dictionary<string, string> { { "score", "7" }, { "mode", "single" } });
        // The plugin receives the position first and then the number, the reverse of this call.
        PluginMessageReciever.showBanner(2, PluginMessageReciever.BannerPosition.bottom);
        PluginMessageReciever.hideBanner();
        PluginMessageReciever.showInterstitialScreen(3);
        PluginMessageReciever.inicializeBurstly();
        PluginMessageReciever.AddKeyToAndroidStore("bought");
        Assert.Equal("de", PluginMessageReciever.getLocale());

        Assert.Equal(new[] {
            Main + "inicializeScoresAndAchievements()", Main + "showAchievements()", Main + "showLeaderboards()",
            Main + "submitScore(120, 1, board)", Main + "unlockAward(first)", Main + "setRateLink(market://rate)",
            Main + "showExitQuery(English)", Main + "promptForStatisticReset(English)",
            Main + "callFlurryEventWithParams(ended, [score,mode], [7,single], 2)", Main + "showBanner(bottom, 2)", Main + "hideBanner()",
            Main + "showInterstitial(3)", Main + "inicializeBurstly()", Main + "addKeyToSavedStore(bought)", Main + "getLanguage()" }, AndroidJavaClass.calls);
    }

    [Fact]
    public void RateQueryAndFirstRestoreAreLimited()
    {
        // Four asks, but only three queries may reach the plugin, and the counter stops at 3.
        for (int i = 0; i < 4; i++)
            PluginMessageReciever.askUserAboutRateGame();
        Assert.Equal(3, AndroidJavaClass.calls.Count(c => c == Main + "showRateQuery(English)"));
        Assert.Equal(3, PlayerPrefs.GetInt("RateShowCount"));

        // The first restore succeeds and saves the isFirstRestoring key. Once the plugin answers
        // checkPurchasedItem with true, a second restore returns false.
        Assert.True(PluginMessageReciever.restoreAllPurchasedItems());
        Assert.Contains(Main + "addKeyToSavedStore(isFirstRestoring)", AndroidJavaClass.calls);
        Assert.Contains(Main + "restoreAllPurchasedItems()", AndroidJavaClass.calls);
        AndroidJavaClass.answers["checkPurchasedItem"] = true;
        Assert.False(PluginMessageReciever.restoreAllPurchasedItems());
    }
}
