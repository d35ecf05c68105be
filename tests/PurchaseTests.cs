/*
 * Covers purchases: how product ids are chosen by platform and store, that trial builds start
 * locked, and how buy and restore flows started from dialogs react to plugin replies. Each flow
 * taps a button, checks the wait box and the plugin call, then uses Device to send the reply the
 * plugin would give and checks that the box is gone and what isFullGame became. The last test
 * follows a bought network subscription through to the server request it sends.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class PurchaseTests : SceneTest
{
    [Fact]
    public void PurchaseIdsFollowThePlatformAndStore()
    {
        // On Android with Google Play, the ids are built from the package name answer
        // "com.example.game" that the constructor sets.
        Global.CalculatePurchasesId();
        Assert.Equal("com.example.game.fullgame", Global.FULL_GAME_PURCHASE);
        Assert.Equal("com.example.game.nonrenewablesubscription.networkgame", Global.NETWORK_GAME_PURCHASE);

        // The store name changes the full-game id. Changing the platform then switches to the
        // iPhone ids and then to "APP" for MetroPlayerARM.
        PluginParameters.pluginParameters.usedStoreName = PluginConstants.StoreNames.SamsungStore;
        Global.CalculatePurchasesId();
        Assert.Equal("000000065625", Global.FULL_GAME_PURCHASE);

        Application.platform = RuntimePlatform.IPhonePlayer;
        Global.CalculatePurchasesId();
        Assert.Equal("com.dortador.test.fullver", Global.FULL_GAME_PURCHASE);
        Assert.Equal("com.dortador.test.NonRenewableSubscription.NetworkGame", Global.NETWORK_GAME_PURCHASE);

        Application.platform = RuntimePlatform.MetroPlayerARM;
        Global.CalculatePurchasesId();
        Assert.Equal("APP", Global.FULL_GAME_PURCHASE);
    }

    [Fact]
    public void TrialBuildStartsAsNotFull()
    {
        Global.isTrialBuild = true;
        StartScene();
        Assert.False(Global.isFullGame);
    }

    [Fact]
    public void BuyingFromTheTrialDialogUnlocksTheFullGame()
    {
        Global.isTrialBuild = true;
        StartScene();
        TapMenuButton("Single player");

        Tap("BuyButton");
        // The wait box appears before the plugin answers, and isFullGame stays false until
        // PurchaseComplete arrives.
        Assert.Equal("Purchasing...", TextOf("WaitBox"));
        Assert.Contains("com.dortador.android.curling3d.MainActivity.buyItem(com.example.game.fullgame)", AndroidJavaClass.calls);
        Assert.False(Global.isFullGame);

        Device("PurchaseComplete");

        Assert.Null(GameObject.Find("WaitBox"));
        Assert.True(Global.isFullGame);
        // Besides unlocking the game, the purchase stores GameBuyedButNotSubscribed and continues
        // to the team menu.
        Assert.Equal("true", PlayerPrefs.GetString("GameBuyedButNotSubscribed"));
        Assert.Equal(InterfaceBuilder.MenuState.ChooseTeamSingleMenu, InterfaceBuilder.menuState);
        Assert.Equal(Global.FULL_GAME_PURCHASE, Global.PurchasedProductID);
    }

    // The trial ends are used up, so Single player shows the buy dialog.
    private static void OpenBuyDialog()
    {
        // Same setup as the used-up-trial test in the main menu tests.
        Global.isTrialBuild = true;
        PlayerPrefs.SetString("FirstClickOnSinglePlayer", "false");
        PlayerPrefs.SetInt("TrialStonesCount", Global.maxTrialEndsCount);
        StartScene();
        TapMenuButton("Single player");
    }

    [Theory]
    [InlineData("TransactionError", "The purchase failed. Please try again later.")]
    [InlineData("TransactionCanceled", null)]
    public void AFailedPurchaseClosesTheWaitBox(string deviceAnswer, string shown)
    {
        OpenBuyDialog();
        Tap("BuyButton");

        Device(deviceAnswer);

        Assert.Null(GameObject.Find("WaitBox"));
        Assert.Equal(shown, TextOf("ConfirmMessage"));
        Assert.False(Global.isFullGame);
    }

    [Theory]
    [InlineData("TransactionRestored", true, null)]
    [InlineData("TransactionRestored", false, "No purchases to restore.")]
    [InlineData("TransactionError", true, "The purchase failed. Please try again later.")]
    [InlineData("TransactionCanceled", true, "The purchase failed. Please try again later.")]
    public void RestoringFromTheBuyDialog(string deviceAnswer, bool bought, string shown)
    {
        OpenBuyDialog();

        Tap("RestoreButton");
        Assert.Equal("Connecting...", TextOf("WaitBox"));
        // checkPurchasedItem is answered before the reply arrives. The restore unlocks the game
        // only when the reply is TransactionRestored and the item is found.
        AndroidJavaClass.answers["checkPurchasedItem"] = bought;
        Device(deviceAnswer);

        Assert.Null(GameObject.Find("WaitBox"));
        Assert.Equal(shown, TextOf("ConfirmMessage"));
        // The full game is unlocked exactly when no message is shown.
        Assert.Equal(shown == null, Global.isFullGame);
    }

    [Fact]
    public void ASuccessfulRestoreRechecksTheFullGame()
    {
        Global.isTrialBuild = true;
        StartScene();
        AndroidJavaClass.answers["checkPurchasedItem"] = true;

        // Starts a restore directly, with a null callback, without any dialog.
        IosPurchaseComponent.StartRestoringPurchases(null);
        Device("TransactionRestored");

        Assert.True(Global.isFullGame);
        Assert.Contains("com.dortador.android.curling3d.MainActivity.checkPurchasedItem(com.example.game.fullgame)", AndroidJavaClass.calls);
    }

    [Fact]
    public void ABoughtNetworkGameSendsTheSubscription()
    {
        Application.platform = RuntimePlatform.IPhonePlayer;
        StartScene();
        SocialFacade.user.serverId = "7";
        SocialFacade.user.name = "Ann";
        // currentTime must be close to now. The subscription date and expiration below are both
        // derived from it.
        Assert.True((DateTime.Now - PluginMessageReciever.currentTime).TotalMinutes < 1);

        PurchaseManager.StartPurchaseProduct(Global.NETWORK_GAME_PURCHASE, null, false);
        Device("PurchaseComplete");

        // Takes the last request sent to the subscription path and checks its user id, its 31-day
        // period and its date.
        var sent = server.received.Last(r => r.Key == "/release_subscription/set_subscription.php").Value;
        Assert.Equal("7", sent["userId"]);
        Assert.Equal("31", sent["expirationPeriod"]);
        Assert.Equal(PluginMessageReciever.currentTime.ToString(), sent["subscriptionDate"]);
        // Expiration is the date plus 31 days; for example, a purchase at noon on the 1st of a
        // 31-day month expires at noon on the 1st of the next month.
        Assert.Equal(PluginMessageReciever.currentTime.AddDays(31), SocialFacade.subscriptionExpirationDate);
        // The paying account's id and name are stored in preferences.
        Assert.Equal("7", PlayerPrefs.GetString("PayFbAccount"));
        Assert.Equal("Ann", PlayerPrefs.GetString("PayFbAccountUserName"));
    }
}
