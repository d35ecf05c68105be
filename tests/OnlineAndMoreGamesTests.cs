/*
 * Tests the Play online and More games buttons against the Android plugin. AndroidJavaClass.calls
 * records the outgoing calls, AndroidJavaClass.answers supplies the plugin's return values, and
 * Device sends the plugin's replies back as messages. Play online checks the network first, asks
 * for sign-in only until it is accepted, and stores that acceptance in FirstClickOnMultiplayer.
 * More games mutes the music until the web window reports that it closed or failed.
 */
using UnityEngine;
using Xunit;

public class OnlineAndMoreGamesTests : SceneTest
{
    /// <summary>
    /// The exact call text of the sign-in prompt. Tests look for it in the call log to prove the
    /// prompt was or was not shown.
    /// </summary>
    private const string DialogCall = "com.dortador.android.curling3d.MainActivity.showDialog(Online play needs you to sign in with Facebook., Continue, Cancel, 1, okDialog, cancelDialog)";

    [Fact]
    public void OnlineWithoutNetworkShowsTheNetworkError()
    {
        // With no network, the error appears before any sign-in prompt, and its OK button closes
        // it.
        AndroidJavaClass.answers["isNetworkAvailable"] = false;
        StartScene();

        TapMenuButton("Play online");

        Assert.Equal("Network error. Check your connection. (A13)", TextOf("ConfirmMessage"));
        Assert.DoesNotContain(DialogCall, AndroidJavaClass.calls);
        Tap("OkButton");
        Assert.Null(GameObject.Find("ConfirmMessage"));
    }

    [Fact]
    public void FirstOnlineTapAsksTheDeviceAndAcceptsContinue()
    {
        StartScene();

        TapMenuButton("Play online");
        Assert.Contains(DialogCall, AndroidJavaClass.calls);
        // Cancelling leaves the flag at 0 and stays on the main menu, so the next tap asks again.
        Device("cancelDialog");
        Assert.Equal(0, PlayerPrefs.GetInt("FirstClickOnMultiplayer"));
        Assert.Equal(InterfaceBuilder.MenuState.MainMenu, InterfaceBuilder.menuState);

        TapMenuButton("Play online");
        Device("okDialog");
        Assert.Equal(1, PlayerPrefs.GetInt("FirstClickOnMultiplayer"));
        Assert.Equal(InterfaceBuilder.MenuState.ChooseTeamNetworkMenu, InterfaceBuilder.menuState);
        Assert.Equal("Choose your online team", TextOf("ChooseTeamNetworkMenu"));
    }

    [Fact]
    public void LaterOnlineTapsGoStraightToTheNetworkMenu()
    {
        PlayerPrefs.SetInt("FirstClickOnMultiplayer", 1);
        StartScene();
        // Both push flags are set so the test can show that entering the network menu clears them.
        InterfaceScript.isPushReceivedOnMainMainMenu = true;
        AndroidPushReceiver.isPushReceived = true;

        TapMenuButton("Play online");

        Assert.Equal(InterfaceBuilder.MenuState.ChooseTeamNetworkMenu, InterfaceBuilder.menuState);
        Assert.False(InterfaceScript.isPushReceivedOnMainMainMenu);
        Assert.False(AndroidPushReceiver.isPushReceived);
        Assert.DoesNotContain(DialogCall, AndroidJavaClass.calls);
    }

    [Fact]
    public void EditorSkipsTheLoginPrompt()
    {
        // On the editor platform, Play online opens the network menu directly and does not record
        // the first click.
        Application.platform = RuntimePlatform.OSXEditor;
        StartScene();
        TapMenuButton("Play online");
        Assert.Equal(InterfaceBuilder.MenuState.ChooseTeamNetworkMenu, InterfaceBuilder.menuState);
        Assert.Equal(0, PlayerPrefs.GetInt("FirstClickOnMultiplayer"));
    }

    [Fact]
    public void OtherPlatformsAcceptTheSecondButton()
    {
        StartScene();
        Application.platform = RuntimePlatform.IPhonePlayer;
        // On iPhone the delegate treats the second button as acceptance. The first button leaves
        // the flag at 0.
        InterfaceScript.FirstClickMultiplayerDelegate(BaseFunctions.DialogResult.firstButton);
        Assert.Equal(0, PlayerPrefs.GetInt("FirstClickOnMultiplayer"));

        InterfaceScript.FirstClickMultiplayerDelegate(BaseFunctions.DialogResult.secondButton);
        Assert.Equal(1, PlayerPrefs.GetInt("FirstClickOnMultiplayer"));
        Assert.Equal(InterfaceBuilder.MenuState.ChooseTeamNetworkMenu, InterfaceBuilder.menuState);
    }

    [Fact]
    public void MoreGamesMutesTheMusicUntilThePageCloses()
    {
        StartScene();

        TapMenuButton("More games");
        // The music volume is 0 while the more-games page is open.
        Assert.Equal(0, SoundManager.GetInstance().GetVolume(AudioSourceType.Music));
        Assert.Contains("com.dortador.android.curling3d.MainActivity.openMoreGamesWindow(http://store.games.example/baners/moregames/androidportrait.html)", AndroidJavaClass.calls);

        Device("WebWindowClosed");
        Assert.Equal(Global.musicGain, SoundManager.GetInstance().GetVolume(AudioSourceType.Music));
        // A normal close restores the music without showing the "No internet" dialog.
        Assert.DoesNotContain(AndroidJavaClass.calls, call => call.Contains("No internet"));
    }

    [Fact]
    public void MoreGamesErrorRestoresTheMusicAndAlerts()
    {
        StartScene();
        TapMenuButton("More games");

        Device("WebWindowError");

        Assert.Equal(Global.musicGain, SoundManager.GetInstance().GetVolume(AudioSourceType.Music));
        // The error path restores the music and shows a single-button alert.
        Assert.Contains("com.dortador.android.curling3d.MainActivity.showDialog(No internet, OK, , 0, cancelDialog, cancelDialog)", AndroidJavaClass.calls);
    }
}
