using UnityEngine;

// Builds the menus of the main-menu scene.
public class InterfaceBuilder
{
    public enum MenuState
    {
        MainMenu,
        ChooseTeamSingleMenu,
        ChooseTeamNetworkMenu,
        StatisticMenu,
        SettingsMenu,
        HelpMenu
    }

    // The orthographic camera shows this many world units above the screen's centre.
    private const float cameraOrthographicSize = 5.0f;
    private static float worldWidth;
    private static float worldHeight;
    private static GameObject menuTitle;

    public static MenuState menuState;
    public static GameObject mainMenuObject;

    public static void inicializeNormalizeData()
    {
        worldHeight = cameraOrthographicSize * 2.0f;
        worldWidth = worldHeight * Screen.width / Screen.height;
        mainMenuObject = new GameObject("MainMenu");
    }

    // A size given as a share of the screen's width or height, in world units.
    public static float getRealSizeX(float screenRatio)
    {
        return screenRatio * worldWidth;
    }

    public static float getRealSizeY(float screenRatio)
    {
        return screenRatio * worldHeight;
    }

    // The main menu gets a button for each task that InterfaceScript.UpdateButtonPress handles; the
    // other menus show their title from the language's text table.
    public static void loadMenu(MenuState newState)
    {
        InterfaceScript.instance.RemoveButtons();
        if (menuTitle != null)
        {
            GameObject.Destroy(menuTitle);
        }
        menuState = newState;
        mainMenuObject.SetActive(newState == MenuState.MainMenu);

        if (newState == MenuState.MainMenu)
        {
            if (Global.ExistSave())
            {
                addMainMenuButton(LocalizibleStrings.StringEtalon.ContinueButton, 1);
            }
            addMainMenuButton(LocalizibleStrings.StringEtalon.SinglePlayerButton, 2);
            addMainMenuButton(LocalizibleStrings.StringEtalon.MultiplayerButton, 10);
            addMainMenuButton(LocalizibleStrings.StringEtalon.StatisticsButton, 3);
            addMainMenuButton(LocalizibleStrings.StringEtalon.SettingsButton, 4);
            addMainMenuButton(LocalizibleStrings.StringEtalon.HelpButton, 5);
            addMainMenuButton(LocalizibleStrings.StringEtalon.MoreGamesButton, 6);
            addMainMenuButton(LocalizibleStrings.StringEtalon.GiftButton, 7);
        }
        else
        {
            menuTitle = TextCamera.createTextObject(Localization.GetInstance().GetText(newState.ToString()), new Vector2(0.0f, 3.0f), 0.15f,
                                                    Color.white, TextAnchor.MiddleCenter, TextAlignment.Center);
            menuTitle.name = newState.ToString();
        }
    }

    private static void addMainMenuButton(LocalizibleStrings.StringEtalon label, int taskIndex)
    {
        InterfaceScript.instance.AddButton(Localization.GetText(label), taskIndex);
        InterfaceScript.instance.buttons[InterfaceScript.instance.buttons.Count - 1].transform.parent = mainMenuObject.transform;
    }
}
