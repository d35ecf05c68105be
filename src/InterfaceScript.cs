/*
 * Drives the main menu scene. Awake prepares InterfaceBuilder data, loads settings and hides the
 * wait box. Start builds the background and logo sprites and opens either the main or the help
 * menu. AddButton creates buttons tagged with a task index, which UpdateButtonPress switches on to
 * open menus, start games, begin purchases or open external pages. The static dialog and purchase
 * callbacks continue those flows and reach the live menu through the static instance. After a
 * purchase or a declined offer they either offer to resume a save via GetAnswer or open team
 * selection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Main menu component; it relies on the guiLayer and Awake it inherits from GUIObject.
/// </summary>
public class InterfaceScript : GUIObject {

public string urlString = "http://store.games.example/baners/moregames/iosportrait.html";
/// <summary>
/// Parallel to buttonsText: AddButton appends a button here and its text at the same index there,
/// and RemoveButtons destroys and empties both lists together.
/// </summary>
public List<GameObject> buttons = new List<GameObject>();
public List<GameObject> buttonsText = new List<GameObject>();
/// <summary>
/// Counts buttons added since Start reset it to zero; it gives each button its name suffix and its
/// vertical slot.
/// </summary>
public int buttonCount;
static public string hostPlayerName = string.Empty;

/// <summary>
/// Taken from ConfirmBoxScript.instance in Start, so it is null until Start has run; case 2 of
/// UpdateButtonPress uses it.
/// </summary>
private ConfirmBoxScript confirmBox;

public bool enable;
/// <summary>
/// Set in Awake; the static callbacks below reach GetAnswer through it, so they need a live menu
/// object.
/// </summary>
public static InterfaceScript instance;

public static bool freindsRecieved;

public static bool isNeedAfterGetFriendsStartNetworkGame;
public static bool isLoginingInProgress;
public static bool isConnectedToSocial;

public static bool isPushInviteRcieved;

/// <summary>
/// Read by Start; when set, Start opens the help menu and clears the flag, so the next Start shows
/// the main menu.
/// </summary>
public static bool isNeedLoadHelpMenu;

/// <summary>
/// Holds the logo sprite that Start creates and parents under this menu.
/// </summary>
public static GameObject logoInMainMenu;

public static bool sceneForNetworkGameLoading;

public static bool isPushReceivedOnMainMainMenu;

public static bool isPushAboutSavedGame;

public static bool gameBuyingResultNeedProcessingOnUnityThread;
public static PluginConstants.PurchaseTransactionResult gameBuyingTransactionResult;

public void Awake()
{
    // GUIObject's own Awake runs first, before anything here touches the menu.
    base.Awake();
    // Done in Awake, which Unity runs before Start, so the getRealSizeX/Y and loadMenu calls in
    // Start find InterfaceBuilder initialized.
    InterfaceBuilder.inicializeNormalizeData();

   
    // Assigned before settings load, so any callback raised from here on can already reach this
    // menu.
    instance = this;
    Global.LoadGameSetting();

    FlagMover.inicializeFlags();

    enable = false;
    // Any wait box still showing is hidden once the menu scene wakes.
    WaitBox.hideWaitBox();
}

// Use this for initialization
public void Start () 
{
    // Saved network games are loaded into memory before any menu is built.
    StonesSaveData.loadSavedNetworkGamesToMemory();
    
    buttonCount = 0;

    Material backgroundTexture = Resources.Load("Materials/Other/Background") as Material;
    // Scales the texture so its width matches the screen width; for a 640 px wide screen and a
    // 1024 px texture the factor is 0.625.
    float scaleFactor = ((float)Screen.width)/backgroundTexture.mainTexture.width;
    // Width divided back by Screen.width always works out to the whole screen width, while height
    // keeps the texture aspect; a 1536 px tall texture scaled by 0.625 gives 960 px, which is 1.0
    // of a 960 px screen or about 0.845 of a 1136 px one.
    float background_width = InterfaceBuilder.getRealSizeX( (backgroundTexture.mainTexture.width * scaleFactor ) / Screen.width );
    float background_height = InterfaceBuilder.getRealSizeY( (backgroundTexture.mainTexture.height * scaleFactor )/ Screen.height);

    GameObject bckGround = AnimatedSprite.createTexturedSprite("Background", new Vector2(background_width, background_height), backgroundTexture, false, new Vector2(0.5f,0.5f));
    // The background sits at z 0.5 and the logo at z 0.4, so the two sprites are at different
    // depths.
    bckGround.transform.position = new Vector3(0.0f, 0.0f, 0.5f);
    // Parenting to this object and putting the sprite on guiLayer ties it to the menu's transform
    // and layer.
    bckGround.transform.parent = transform;
    bckGround.layer = guiLayer;

    //add logo
    logoInMainMenu = AnimatedSprite.createTexturedSprite("Logo", new Vector2(5.0f, 1.77f),
                                                          Resources.Load("Materials/Other/Logo") as Material, false,
                                                          new Vector2(0.5f,0.5f));
    logoInMainMenu.transform.position = new Vector3(0.0f, 3.0f, 0.4f);
    logoInMainMenu.transform.parent = transform;
    logoInMainMenu.layer = guiLayer;

    confirmBox = ConfirmBoxScript.instance;

    // Any text objects already in the list when Start runs are made visible and coloured white.
    for (int i = 0; i < buttonsText.Count; ++i) 
    {
        buttonsText[i].renderer.enabled = true;
        buttonsText[i].renderer.material.color = Color.white;
    }
    
    if (!isNeedLoadHelpMenu)
    {
        InterfaceBuilder.loadMenu(InterfaceBuilder.MenuState.MainMenu);
    }
    else
    {
        InterfaceBuilder.loadMenu(InterfaceBuilder.MenuState.HelpMenu);
        isNeedLoadHelpMenu = false;
    }
}

public void RemoveButtons()
{
    // Destroy is deferred by Unity to the end of the frame, so the objects stay valid until then,
    // but the list no longer holds them.
    for (int i = 0; i < buttons.Count; ++i) 
        GameObject.Destroy(buttons[i]);
    
    buttons.Clear();
    
    // The text meshes are children of their buttons, so destroying a button also takes its text;
    // they are still destroyed here directly.
    for (int i = 0; i < buttonsText.Count; ++i) 
        GameObject.Destroy(buttonsText[i]);

    buttonsText.Clear();
}

public void AddButton(string buttonText, int taskIndex)
{
    GameObject newButton;
    // Index 10 is the multiplayer case in UpdateButtonPress, and it alone gets the green prefab.
    if(taskIndex != 10)
        newButton = Instantiate(Resources.Load("Prefabs/MainScene/MainMenuButton")) as GameObject;
    else
        newButton = Instantiate(Resources.Load("Prefabs/MainScene/MainMenuButtonGreen")) as GameObject;
    // Names run "Button0", "Button1" and so on, following buttonCount.
    newButton.name = "Button" + buttonCount.ToString();
    // The task index is stored on the button's GUIIndexButtonScript and matches the case values of
    // UpdateButtonPress.
    newButton.GetComponent<GUIIndexButtonScript>().index = taskIndex;

    // Each button sits 0.7 units below the previous one; the first is at y 0.85 and the third
    // (count 2) at y -0.55.
    newButton.transform.position = new Vector3(-0.25f, 0.85f - buttonCount * 0.7f, -0.1f);

    GameObject buttonTextMesh = TextCamera.createTextObject(buttonText, new Vector2(0, 0), 0.1f, Color.white, TextAnchor.MiddleCenter, TextAlignment.Center);
   
    buttonTextMesh.transform.parent = newButton.transform;
    // The local position is set after parenting, so the text is centred on its button and drawn
    // slightly nearer on z.
    buttonTextMesh.transform.localPosition = new Vector3(0.0f, 0.0f, -0.1f);

    buttons.Add(newButton);
    buttonsText.Add(buttonTextMesh);
    buttonCount++;
}

// Update is called once per frame
public void Update () 
{
}

/// <summary>
/// Answer handler for the resume-game Yes/No box: the first button reloads the last game in
/// single-player mode, and any other button opens team selection for a new game.
/// </summary>
public void GetAnswer(WindowManager.PressedButton pressedButton)
{
    if (pressedButton == WindowManager.PressedButton.ButtonFirst)
    {
        Global.gameAction = LoadGameAction.LoadLastGame;
        Global.gameMode = GameMode.Single;
        Application.LoadLevel(Global.GameScene);
    }
    else
    {
        InterfaceBuilder.loadMenu(InterfaceBuilder.MenuState.ChooseTeamSingleMenu);
    }
}

// Sent by PluginMessageReciever when the player agrees to reset the statistics.
void ResetStatistic()
{
    // The Exists check skips Delete when no statistics file is present; the path is the documents
    // path and file name joined directly.
    if (System.IO.File.Exists(Global.GetDocumentsPath() + Global.statisticsFile))
    {
        System.IO.File.Delete(Global.GetDocumentsPath() + Global.statisticsFile);
    }
}

public void UpdateButtonPress(int taskIndex)
{
    // Indices with no case here, such as 8 or 9, do nothing.
    switch (taskIndex)
    {
        case 1:
        {
            // Unlike GetAnswer, this resume path leaves Global.gameMode as it is.
            Global.gameAction = LoadGameAction.LoadLastGame;
            Application.LoadLevel(Global.GameScene);
            break;
        }
            
        case 2:
        {
            // Trial builds refresh isFullGame from the purchase store: the iPhone player checks
            // the ".fullver" product, WP8 and Metro players keep the current value, and every
            // other platform checks ".fullgame".
            if (Global.isTrialBuild == true)
            {
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    Global.isFullGame = PurchaseManager.IsProductAlreadyPurchased(BaseFunctions.GetBundleName() + ".fullver");
                }
                else if (Application.platform == RuntimePlatform.WP8Player || Application.platform == RuntimePlatform.MetroPlayerX64
                    || Application.platform == RuntimePlatform.MetroPlayerARM || Application.platform == RuntimePlatform.MetroPlayerX86)
                {
                }
                else
                {
                    Global.isFullGame = PurchaseManager.IsProductAlreadyPurchased(BaseFunctions.GetBundleName() + ".fullgame");
                }
            }
            
            // The preference is written as "false" before the dialog opens, so the first-click
            // trial offer appears at most once per install even if it is dismissed.
            if (BaseFunctions.GetStringFromPreferences("FirstClickOnSinglePlayer", "true") ==  "true" && !Global.isFullGame)
            {
                BaseFunctions.SetStringToPreferences("FirstClickOnSinglePlayer", "false");
                Global.Log("BUYDialog_onFirstSinglePlayerClick");
                ConfirmBoxScript.ShowDialogBoxWithHeader(FirstClickSinglePlayerDelegate, Localization.GetText(LocalizibleStrings.StringEtalon.TrialGameMessage),
                                        ConfirmBoxScript.WindowButtonsType.FirstClickSunglePlayer);
            }
            else if (Global.IsCanPlaySinglePlayer())
            {    
                // With a save present the main menu is hidden and GetAnswer decides between
                // resuming and starting anew.
                if (Global.ExistSave() == true)
                {   
                    InterfaceBuilder.mainMenuObject.SetActive(false);
                    confirmBox.ShowBoxAtScreenCenter(GetAnswer, Localization.GetText(LocalizibleStrings.StringEtalon.ResumeGameMessage), 0,
                                                     ConfirmBoxScript.ButtonSet.YesNo);
                }            
                else
                {
                    InterfaceBuilder.loadMenu(InterfaceBuilder.MenuState.ChooseTeamSingleMenu);
                }
            }
            else
            {  
                Global.Log("BUYDialog_onSinglePlayerClick");
                ConfirmBoxScript.ShowDialogBoxWithHeader(NeedBuyGameDelegate, Localization.GetText(LocalizibleStrings.StringEtalon.CanContinuePlayTrial) + "\n" +
                                        Localization.GetText(LocalizibleStrings.StringEtalon.BuyFullGameMessage), ConfirmBoxScript.WindowButtonsType.BuyFullGame);
            }
            break;
        }
        
        case 10:
        {
            if (BaseFunctions.IsNetworkAvailable() == true)
            {   
                // The first-click notice is skipped in the editors; once
                // FirstClickMultiplayerDelegate stores 1, later clicks go straight to the network
                // menu.
                if (PlayerPrefs.GetInt("FirstClickOnMultiplayer", 0) == 0 && 
                    Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor)
                {
                    // Android gets Continue as the first button and other platforms get it second,
                    // which is why FirstClickMultiplayerDelegate checks a different button per
                    // platform.
                    if (Application.platform == RuntimePlatform.Android)
                    {
                        BaseFunctions.ShowDialog(string.Empty, Localization.GetText(LocalizibleStrings.StringEtalon.NeedFacebookLoginLabel),
                                                 Localization.GetText(LocalizibleStrings.StringEtalon.ContinueButton),
                                                 Localization.GetText(LocalizibleStrings.StringEtalon.CancelButton),
                                                 FirstClickMultiplayerDelegate);
                    }
                    else
                    {
                        BaseFunctions.ShowDialog(string.Empty, Localization.GetText(LocalizibleStrings.StringEtalon.NeedFacebookLoginLabel),
                                                 Localization.GetText(LocalizibleStrings.StringEtalon.CancelButton),
                                                 Localization.GetText(LocalizibleStrings.StringEtalon.ContinueButton),
                                                 FirstClickMultiplayerDelegate);
                    }
                }
                else
                {
                    // Push-related flags are cleared before the network team menu opens, both here
                    // and in FirstClickMultiplayerDelegate.
                    isPushReceivedOnMainMainMenu = false;
                    AndroidPushReceiver.isPushReceived = false;
                    isPushAboutSavedGame = false;
                    InterfaceBuilder.loadMenu(InterfaceBuilder.MenuState.ChooseTeamNetworkMenu);
                }
            }
            else
            {
                MasterNetwork.showNetworkErrorDialog("A13");
            }  
            break;
        }
        
        case 3:
        {
            InterfaceBuilder.loadMenu(InterfaceBuilder.MenuState.StatisticMenu);
            break;            
        }
            
        case 4:
        {
            InterfaceBuilder.loadMenu(InterfaceBuilder.MenuState.SettingsMenu);
            break;
        }
        case 5:
        {
            InterfaceBuilder.loadMenu(InterfaceBuilder.MenuState.HelpMenu);
            break;
        }
        case 6:
        {    
            // Music is muted while the more-games window is open; MoreGamesDelegate restores it.
            SoundManager.GetInstance().SetVolume(0, AudioSourceType.Music);
            
            MoreGamesComponent.OpenMoreGamesWindow("http://store.games.example/baners/moregames/androidportrait.html", MoreGamesDelegate);
            
            break;
        }
        case 7:
        {
            // Picks one of two store addresses depending on whether the build is a universal
            // bundle.
            if (InternalPlugin.isUniversalBundle() == true)
            {
                Application.OpenURL("https://buy.itunes.apple.com/WebObjects/MZFinance.woa/wa/giftSongsWizard?gift=1&salableAdamId=UNIVERSAL_APP_STORE_ID&productType=C&pricingParameter=STDQ");
            }
            else
            {
                Application.OpenURL("https://buy.itunes.apple.com/WebObjects/MZFinance.woa/wa/giftSongsWizard?gift=1&salableAdamId=APP_STORE_ID&productType=C&pricingParameter=STDQ");
            }
            break;
        }
    }
}

public static void FirstClickMultiplayerDelegate(BaseFunctions.DialogResult pressedButton)
{  
    // Accepts Continue only: the first button on Android, the second on iPhone, WP8 and Metro
    // players. On a cancel the preference stays 0 and the notice shows again on the next click.
    if ((Application.platform == RuntimePlatform.Android && pressedButton == BaseFunctions.DialogResult.firstButton) ||
        ((Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.WP8Player || 
        Application.platform == RuntimePlatform.MetroPlayerX64 || Application.platform == RuntimePlatform.MetroPlayerARM || Application.platform == RuntimePlatform.MetroPlayerX86) && 
        pressedButton == BaseFunctions.DialogResult.secondButton))
    {
        PlayerPrefs.SetInt("FirstClickOnMultiplayer", 1);

        isPushReceivedOnMainMainMenu = false;
        AndroidPushReceiver.isPushReceived = false;
        isPushAboutSavedGame = false;
        InterfaceBuilder.loadMenu(InterfaceBuilder.MenuState.ChooseTeamNetworkMenu);
    }
}

public static void FirstClickSinglePlayerDelegate(WindowManager.PressedButton pressedButton)
{  
    // Buy starts a full-game purchase behind a wait box, Cancel falls through to the normal
    // single-player start, and the additional button restores purchases on the iPhone player only.
    if (pressedButton == WindowManager.PressedButton.ButtonFirst)
    {
        WaitBox.showWaitBox(Localization.GetText(LocalizibleStrings.StringEtalon.PurchasingLabel), false);
        PurchaseManager.StartPurchaseProduct(Global.FULL_GAME_PURCHASE, OnGameBuyingResult, false);
    }
    else if (pressedButton == WindowManager.PressedButton.ButtonCancel)
    {
        if (Global.ExistSave() == true)
        {   
            InterfaceBuilder.mainMenuObject.SetActive(false);
            ConfirmBoxScript.instance.ShowBoxAtScreenCenter(instance.GetAnswer, Localization.GetText(LocalizibleStrings.StringEtalon.ResumeGameMessage), 0,
                                                      ConfirmBoxScript.ButtonSet.YesNo);
        }            
        else
        {
            InterfaceBuilder.loadMenu(InterfaceBuilder.MenuState.ChooseTeamSingleMenu);
        }
    }
    else if (pressedButton == WindowManager.PressedButton.ButtonAdditional && Application.platform == RuntimePlatform.IPhonePlayer)
    {
        WaitBox.showConnectingWaitBox();
        IosPurchaseComponent.StartRestoringPurchases(OnRestoreOperationFinish);
    }
}

public static void NeedBuyGameDelegate(WindowManager.PressedButton pressedButton)
{
    // Other buttons, including cancel, only close the box, and no single-player game starts.
    if (pressedButton == WindowManager.PressedButton.ButtonFirst)
    {
        WaitBox.showWaitBox(Localization.GetText(LocalizibleStrings.StringEtalon.PurchasingLabel), false);
        PurchaseManager.StartPurchaseProduct(Global.FULL_GAME_PURCHASE, OnGameBuyingResult, false);
    }
    else if (pressedButton == WindowManager.PressedButton.ButtonAdditional)
    {
        WaitBox.showConnectingWaitBox();
        IosPurchaseComponent.StartRestoringPurchases(OnRestoreOperationFinish);
    }
}

public static void OnRestoreOperationFinish(PluginConstants.PurchaseTransactionResult purchaseResult)
{
    // A successful restore counts only if the ".fullver" product is owned; it then reuses the
    // purchase-success path, which hides the wait box itself.
    if (purchaseResult == PluginConstants.PurchaseTransactionResult.TransactionSuccess)
    {
        if (PurchaseManager.IsProductAlreadyPurchased(BaseFunctions.GetBundleName() + ".fullver"))
        {
            OnGameBuyingResult(PluginConstants.PurchaseTransactionResult.TransactionSuccess);
        }
        else
        {
            WaitBox.hideWaitBox();
            ConfirmBoxScript.instance.ShowBoxAtScreenCenter(null, Localization.GetText(LocalizibleStrings.StringEtalon.NoPurchasedItems), 0,
                                                            ConfirmBoxScript.ButtonSet.Yes);
        }
    }
    else if (purchaseResult == PluginConstants.PurchaseTransactionResult.TransactionFailed)
    {
        WaitBox.hideWaitBox();
        ConfirmBoxScript.instance.ShowBoxAtScreenCenter(null, Localization.GetText(LocalizibleStrings.StringEtalon.PurchasingError), 0,
                                                        ConfirmBoxScript.ButtonSet.Yes);
    }
    else if (purchaseResult == PluginConstants.PurchaseTransactionResult.TransactionPostponed)
    {
        WaitBox.hideWaitBox();
        ConfirmBoxScript.instance.ShowBoxAtScreenCenter(null, Localization.GetText(LocalizibleStrings.StringEtalon.PurchasingError), 0,
                                                        ConfirmBoxScript.ButtonSet.Yes);
    }
}

public static void OnGameBuyingResult(PluginConstants.PurchaseTransactionResult result)
{
    // The wait box is hidden for every result before any branch runs.
    WaitBox.hideWaitBox();
    if (result == PluginConstants.PurchaseTransactionResult.TransactionSuccess)
    {
        // The preference is written before the menu changes, so the purchase is recorded even if
        // what follows fails.
        BaseFunctions.SetStringToPreferences("GameBuyedButNotSubscribed", "true");
        
        if (Global.ExistSave() == true)
        {
            InterfaceBuilder.mainMenuObject.SetActive(false);
            ConfirmBoxScript.instance.ShowBoxAtScreenCenter(instance.GetAnswer, Localization.GetText(LocalizibleStrings.StringEtalon.ResumeGameMessage), 0,
                                                      ConfirmBoxScript.ButtonSet.YesNo);
        }            
        else
        {
            InterfaceBuilder.loadMenu(InterfaceBuilder.MenuState.ChooseTeamSingleMenu);
        }
        
        // isFullGame becomes true only after the resume box or team menu has been opened.
        Global.isFullGame = true;
    }
    else if (result == PluginConstants.PurchaseTransactionResult.TransactionFailed)
    {
        ConfirmBoxScript.instance.ShowBoxAtScreenCenter(null, Localization.GetText(LocalizibleStrings.StringEtalon.PurchasingError), 0,
                                                        ConfirmBoxScript.ButtonSet.Yes);
    }
}

public static void MoreGamesDelegate(MoreGamesComponent.MoreGamesResult result)
{
    // Volume is restored to the saved music gain whatever the result, undoing the mute from case
    // 6.
    SoundManager.GetInstance().SetVolume(Global.musicGain, AudioSourceType.Music);

    if (result == MoreGamesComponent.MoreGamesResult.MoreGamesOpeningFailed)
    {
        BaseFunctions.ShowAlert(string.Empty, "No internet", "OK", null);
    }
}
}

public class FriendInfo
{
/// <summary>The name of a user in the buddy list.</summary>
public string Name { get; protected internal set; }

/// <summary>Whether the buddy is online.</summary>
public bool IsOnline { get; protected internal set; }

/// <summary>The room name if the buddy is in a room.</summary>
public string Room { get; protected internal set; }

/// <summary>Whether the buddy is in a non-default room.</summary>
public bool IsInRoom
{
    // Both conditions are needed: an offline buddy with a stored room name is not in a room, and
    // an online buddy with a null or empty room is not either.
    get { return this.IsOnline && !string.IsNullOrEmpty(this.Room); }
}

public override string ToString()
{
    // Gives the name, a tab and the status: "playing" when in a room, "on master" when online
    // without one, otherwise "offline".
    return string.Format("{0}\t is: {1}", this.Name, this.IsOnline ? (this.IsInRoom?"playing":"on master") : "offline");
}

}
