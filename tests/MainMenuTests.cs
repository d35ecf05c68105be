/*
 * Drives the main menu scene through taps and checks which menu, dialog or scene each tap leads
 * to, depending on saves, trial state and flags set before StartScene. It also covers the Global
 * settings file, save detection, the random second colour, the daily trial refill, renderer
 * visibility down a hierarchy and FriendInfo text. Every test starts from the empty device that
 * the SceneTest constructor prepares, so flags set in one test do not carry into the next.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class MainMenuTests : SceneTest
{
    [Fact]
    public void SceneStartsWithTheMainMenuButtons()
    {
        StartScene();

        string screen = ScreenText();
        Vector2 backgroundSize = GameObject.Find("Background").GetComponent<AnimatedSprite>().size;
        // The background is 10 units tall, and its width is 10 scaled by 640/960, which is about
        // 6.67.
        Assert.Equal((10.0f * 640 / 960, 10.0f), (backgroundSize.x, backgroundSize.y));
        Assert.Contains("Logo", screen);
        // Without a save there is no Continue entry, so the index list starts at 2. The Continue
        // test below expects index 1 in first place.
        Assert.Equal(new[] { 2, 10, 3, 4, 5, 6, 7 }, InterfaceScript.instance.buttons.ConvertAll(b => b.GetComponent<GUIIndexButtonScript>().index));
        foreach (string label in new[] { "Single player", "Play online", "Statistics", "Settings", "Help", "More games", "Gift this game" })
            Assert.Contains("Text: " + label, screen);
    }

    [Fact]
    public void ContinueIsOfferedWithASaveAndLoadsTheLastGame()
    {
        MakeSave();
        StartScene();
        // With a save file present, the first button carries index 1, the Continue entry.
        Assert.Equal(1, InterfaceScript.instance.buttons[0].GetComponent<GUIIndexButtonScript>().index);

        TapMenuButton("Continue");

        Assert.Equal(Global.GameScene, Application.loadedLevelName);
        // Continue loads the game scene and tells it, through Global.gameAction, to resume the
        // last game.
        Assert.Equal(LoadGameAction.LoadLastGame, Global.gameAction);
    }

    [Fact]
    public void HelpMenuOpensOnceWhenAsked()
    {
        InterfaceScript.isNeedLoadHelpMenu = true;
        StartScene();

        Assert.Equal(InterfaceBuilder.MenuState.HelpMenu, InterfaceBuilder.menuState);
        Assert.Equal("Help", TextOf("HelpMenu"));
        // The flag is consumed when the help menu opens, so the next scene start returns to the
        // main menu.
        Assert.False(InterfaceScript.isNeedLoadHelpMenu);
    }

    [Fact]
    public void SinglePlayerWithASaveAsksToResume()
    {
        MakeSave();
        StartScene();

        TapMenuButton("Single player");
        // The main menu is hidden while the resume question is on screen.
        Assert.False(InterfaceBuilder.mainMenuObject.activeSelf);
        Assert.Equal("Resume the saved game?", TextOf("ConfirmMessage"));
        // Declining to resume goes to team selection and removes the dialog.
        Tap("NoButton");
        Assert.Equal(InterfaceBuilder.MenuState.ChooseTeamSingleMenu, InterfaceBuilder.menuState);
        Assert.Null(GameObject.Find("ConfirmMessage"));

        // After returning to the main menu, one frame has to run before its buttons can be tapped
        // again.
        InterfaceBuilder.loadMenu(InterfaceBuilder.MenuState.MainMenu);
        EngineStandIn.RunFrame();
        TapMenuButton("Single player");
        // Accepting the resume question goes straight to the game scene.
        Tap("YesButton");
        Assert.Equal(Global.GameScene, Application.loadedLevelName);
    }

    [Fact]
    public void SinglePlayerWithoutASaveOpensTheTeamMenu()
    {
        StartScene();
        TapMenuButton("Single player");
        Assert.Equal(InterfaceBuilder.MenuState.ChooseTeamSingleMenu, InterfaceBuilder.menuState);
        Assert.Equal("Choose your team", TextOf("ChooseTeamSingleMenu"));
    }

    [Fact]
    public void TrialDialogShowsOnceOnTheFirstTap()
    {
        // In a trial build with empty preferences, the first tap shows the trial notice with a
        // restore option. Continuing from the notice goes to team selection.
        Global.isTrialBuild = true;
        StartScene();

        TapMenuButton("Single player");
        Assert.StartsWith("This is the trial version.", TextOf("ConfirmMessage"));
        Assert.NotNull(GameObject.Find("RestoreButton"));
        Tap("ContinueTrialButton");
        Assert.Equal(InterfaceBuilder.MenuState.ChooseTeamSingleMenu, InterfaceBuilder.menuState);

        // The second tap skips the notice because the first tap was recorded.
        InterfaceBuilder.loadMenu(InterfaceBuilder.MenuState.MainMenu);
        EngineStandIn.RunFrame();
        TapMenuButton("Single player");
        Assert.Null(GameObject.Find("ConfirmMessage"));
        Assert.Equal(InterfaceBuilder.MenuState.ChooseTeamSingleMenu, InterfaceBuilder.menuState);
    }

    [Fact]
    public void UsedUpTrialShowsTheBuyDialog()
    {
        Global.isTrialBuild = true;
        // Marking the first click as done and setting the used count to the maximum skips the
        // notice and goes straight to the buy dialog. Showing that dialog also stores
        // IsTrialStounsEnds as 1.
        PlayerPrefs.SetString("FirstClickOnSinglePlayer", "false");
        PlayerPrefs.SetInt("TrialStonesCount", Global.maxTrialEndsCount);
        StartScene();

        TapMenuButton("Single player");

        Assert.StartsWith("The trial ends are used up.", TextOf("ConfirmMessage"));
        Assert.NotNull(GameObject.Find("BuyButton"));
        Assert.NotNull(GameObject.Find("CloseButton"));
        Assert.Equal(1, PlayerPrefs.GetInt("IsTrialStounsEnds"));
    }

    [Theory]
    [InlineData("Statistics", InterfaceBuilder.MenuState.StatisticMenu)]
    [InlineData("Settings", InterfaceBuilder.MenuState.SettingsMenu)]
    [InlineData("Help", InterfaceBuilder.MenuState.HelpMenu)]
    public void MenuButtonsOpenTheirMenus(string label, InterfaceBuilder.MenuState menu)
    {
        StartScene();
        TapMenuButton(label);
        Assert.Equal(menu, InterfaceBuilder.menuState);
        Assert.False(InterfaceBuilder.mainMenuObject.activeSelf);
        // Each menu's title object is named after its MenuState value and shows the same text as
        // the button that opened it.
        Assert.Equal(label, TextOf(menu.ToString()));
    }

    [Fact]
    public void GiftButtonOpensTheUniversalBundleLink()
    {
        StartScene();
        TapMenuButton("Gift this game");
        // Exactly one URL must have been opened, and it must carry the bundle parameter.
        Assert.Contains("salableAdamId=UNIVERSAL_APP_STORE_ID", Assert.Single(Application.openedURLs));
    }

    [Fact]
    public void SettingsSurviveASaveAndLoad()
    {
        // Each value is changed after saving, so the load has to restore every one of them from
        // the file.
        Global.firstColor = StoneColor.Blue;
        Global.secondColor = StoneColor.Yellow;
        Global.musicGain = 0.25f;
        Global.isGameRated = true;
        Global.SaveGameSetting();
        Global.firstColor = StoneColor.Red;
        Global.musicGain = 1;
        Global.isGameRated = false;

        Global.LoadGameSetting();

        Assert.Equal(StoneColor.Blue, Global.firstColor);
        Assert.Equal(StoneColor.Yellow, Global.secondColor);
        Assert.Equal(0.25f, Global.musicGain);
        Assert.True(Global.isGameRated);

        // A file from a version without the last field still loads.
        string path = Global.GetDocumentsPath() + Global.settingFile;
        // Cutting the last four bytes drops the final field. The assertions show that the
        // shortened file still restores isGameRated and leaves needShowRateDialogCount at 3.
        File.WriteAllBytes(path, File.ReadAllBytes(path)[..^4]);
        Global.isGameRated = false;
        Global.LoadGameSetting();
        Assert.True(Global.isGameRated);
        Assert.Equal(3, Global.needShowRateDialogCount);
    }

    [Fact]
    public void SavesAreFoundAndDeleted()
    {
        Assert.False(Global.ExistSave());
        // ExistSave is checked with both a tournament file and a game file present. DeleteSave
        // must then remove whatever ExistSave looks for.
        File.WriteAllText(Global.GetDocumentsPath() + Global.tournamentFile, "save");
        MakeSave();
        Assert.True(Global.ExistSave());
        Global.DeleteSave();
        Assert.False(Global.ExistSave());
    }

    [Fact]
    public void SecondColorNeverEqualsTheFirst()
    {
        Global.firstColor = StoneColor.Green;
        // A hundred draws make it likely that every branch of the random choice is reached. Each
        // result must differ from Green and stay within 1 to 4.
        for (int i = 0; i < 100; i++)
        {
            Global.SetRandomSecondColor();
            Assert.NotEqual(StoneColor.Green, Global.secondColor);
            Assert.InRange((int)Global.secondColor, 1, 4);
        }
    }

    [Fact]
    public void TrialStonesComeBackADayAfterTheyRanOut()
    {
        Global.isFullGame = false;
        PlayerPrefs.SetInt("TrialStonesCount", Global.maxTrialEndsCount);
        // With the count at the maximum and no date recorded, the check fails on both calls
        // instead of refilling on the first one.
        Assert.False(Global.IsCanPlaySinglePlayer());
        Assert.False(Global.IsCanPlaySinglePlayer());

        // The recorded date is one hour past the refill interval, so the check passes and the
        // count drops by maxFreeEndsInDay. For example, a maximum of 10 and a daily 3 would leave
        // 7.
        PlayerPrefs.SetString("LastStonesIncreaseDate", DateTime.Now.AddHours(-Global.maxTrialIntervalInHours - 1).ToString());
        Assert.True(Global.IsCanPlaySinglePlayer());
        Assert.Equal(Global.maxTrialEndsCount - Global.maxFreeEndsInDay, PlayerPrefs.GetInt("TrialStonesCount"));
        // The constructor does not reset isFullGame, so it is put back here.
        Global.isFullGame = true;
    }

    [Fact]
    public void SetVisibleReachesEveryRendererBelow()
    {
        GameObject parent = new GameObject("Mesh");
        parent.AddComponent<Renderer>();
        GameObject child = new GameObject("Child");
        child.AddComponent<Renderer>();
        child.transform.parent = parent.transform;
        MeshObjectScript mesh = parent.AddComponent<MeshObjectScript>();

        // SetVisible reaches the child's renderer as well as the object's own renderer.
        mesh.SetVisible(false);
        Assert.False(parent.renderer.enabled);
        Assert.False(child.renderer.enabled);
        mesh.SetVisible(true);
        Assert.True(child.renderer.enabled);
    }

    /// <summary>
    /// FriendInfo's properties are set from this subclass so the test can build entries with a
    /// chosen online state and room.
    /// </summary>
    private class Friend : FriendInfo
    {
        public Friend(bool isOnline, string room)
        {
            Name = "Ann";
            IsOnline = isOnline;
            Room = room;
        }
    }

    [Fact]
    public void FriendInfoTellsWhereTheBuddyIs()
    {
        // An offline friend is not in a room even when a room name is set. Online with a room
        // reads "playing", and online with an empty room reads "on master".
        Assert.False(new Friend(false, "room").IsInRoom);
        Assert.Equal("Ann\t is: offline", new Friend(false, "room").ToString());
        Assert.Equal("Ann\t is: playing", new Friend(true, "room").ToString());
        Assert.Equal("Ann\t is: on master", new Friend(true, string.Empty).ToString());
    }
}
