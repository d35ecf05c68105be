/*
 * Holds the game's shared state as statics: scene names, match settings, trial limits, save file
 * names and store product ids. The first instance to Start persists and runs OnStartApplication
 * once, which sets up push, product ids, purchases and full-game status. Purchase callbacks only
 * raise a flag that Update finishes on the main thread. Settings go to a fixed-order binary file,
 * and trial play is rationed through PlayerPrefs counters and a saved timestamp.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Xml.Serialization;
using System;
using System.Collections.Generic;


public class Global : MonoBehaviour
{
	public static Global instance;

    
    public static bool productBuyingResultNeedProcessingOnUnityThread = false;


	
    public static string MainMenuScene = "MainMenu";
    public static string GameSettingScene = "GameSetting";
    public static string GameScene = "GameScene";
    public static string HelpScene = "HelpScene";
    public static string StatisticsScene = "Statistics";
	
    /// <summary>
    /// isTrialBuild decides which products are registered and whether full-game status comes from
    /// purchase records; a full game skips every trial limit.
    /// </summary>
    public static bool isTrialBuild = false;
    public static bool isFullGame = true;
    public static bool isDebugEnabled = false;
	
    /// <summary>
    /// Single player is refused once the TrialStonesCount preference reaches maxTrialEndsCount;
    /// after each interval the counter resets to cap minus daily amount, so 15 and 4 give 11,
    /// leaving 4 ends.
    /// </summary>
    public static int maxTrialEndsCount = 15;
    public static int maxFreeEndsInDay = 4;
    public static int maxTrialIntervalInHours = 24;

    public static GameMode gameMode = GameMode.Single;
    public static LoadGameAction gameAction = LoadGameAction.StartNewGame;
	
    public static TeamSexType teamSexType = TeamSexType.Male;
    public static TeamSexType[] teamsSexType = new TeamSexType[2];
	
	
	
    /// <summary>
    /// stoneCount and endCount are persisted in the settings file, but LoadGameSetting forces them
    /// to 1 and 2 in debug builds.
    /// </summary>
    public static int stoneCount = 8;
    public static int endCount = 10;
    public static int maxStoneCount = 8;
    public static int maxEndCount = 10;
    public static TeamCountry firstCountry = TeamCountry.USA;
    public static TeamCountry secondCountry = TeamCountry.Canada;
    public static StoneColor firstColor = StoneColor.Red;
    public static StoneColor secondColor = StoneColor.Green;
    public static DifficultyLevel difficultyLevel = DifficultyLevel.Easy;
    public static float musicGain = 0.5f;
    public static float sfxGain = 0.5f;
    public static bool showDemonstrationShoot = true;
    public static bool showFirstDemonstrationShoot = false;
    public static bool playTournament = false;

    public static bool showedLogo = true;

    private static bool getLocation = false;
    private static string documentsPath;

    public static string gameFile = "game.bin";
    public static string settingFile = "setting.bin";
    public static string statisticsFile = "score.bin";
    public static string tournamentFile = "tournament.bin";

    public static bool isGameRated = false;
    public static int needShowRateDialogCount = 3;

    /// <summary>
    /// Empty until CalculatePurchasesId fills them; on platforms or stores it does not match they
    /// stay empty.
    /// </summary>
    public static string FULL_GAME_PURCHASE = string.Empty;
    public static string NETWORK_GAME_PURCHASE = string.Empty;
    public static string PurchasedProductID = string.Empty;
    public static TimeSpan elapsedTime;
    
	
    public void Update()
    {
        if (productBuyingResultNeedProcessingOnUnityThread)
        {
            OnProductPurchased_UnityThread(PurchasedProductID);
            productBuyingResultNeedProcessingOnUnityThread = false;
        }		
    }
    
    /// <summary>
    /// Builds ids from the runtime platform and, on Android, the configured store; the Android
    /// full-game id lowercases the bundle name, so Com.Game gives com.game.fullgame. Any other
    /// Android store leaves both ids untouched.
    /// </summary>
    public static void CalculatePurchasesId()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (PluginParameters.pluginParameters.usedStoreName == PluginConstants.StoreNames.SamsungStore)
            {
                FULL_GAME_PURCHASE = "000000065625";
                NETWORK_GAME_PURCHASE = "000000060450";
            }
            else
                if (PluginParameters.pluginParameters.usedStoreName == PluginConstants.StoreNames.GooglePlay)
                {
                    FULL_GAME_PURCHASE = BaseFunctions.GetBundleName().ToLower()+".fullgame";
                    NETWORK_GAME_PURCHASE = BaseFunctions.GetBundleName()+".nonrenewablesubscription.networkgame";
                }

        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            FULL_GAME_PURCHASE = BaseFunctions.GetBundleName()+".fullver";
            NETWORK_GAME_PURCHASE = BaseFunctions.GetBundleName()+".NonRenewableSubscription.NetworkGame";
        }
        else if (Application.platform == RuntimePlatform.WP8Player || Application.platform == RuntimePlatform.MetroPlayerARM || Application.platform == RuntimePlatform.MetroPlayerX86 || Application.platform == RuntimePlatform.MetroPlayerX64)
        {
            FULL_GAME_PURCHASE = "APP";
            NETWORK_GAME_PURCHASE = "onemonth.multiplayer.curling3d.dortador.com";
        }
    }
    /// <summary>
    /// Writes to the Unity console only when isDebugEnabled is set, but on Windows Phone every
    /// message is also passed to WinLog.
    /// </summary>
    public static void Log(string debugMessage)
    {
        if (Global.isDebugEnabled)
        {
            Debug.Log(debugMessage);
        }
        if (Application.platform == RuntimePlatform.WP8Player)
            BaseFunctions.WinLog(debugMessage);
    }
	
	public static string Stack()
	{
		return StackTraceUtility.ExtractStackTrace();
	}

    /// <summary>
    /// DontDestroyOnLoad keeps the first instance across scene loads, so startup work runs once per
    /// launch.
    /// </summary>
    void Start()
    {
        if (instance == null)
        {
            instance = this;
			OnStartApplication();
			DontDestroyOnLoad(this.transform.gameObject);
        }
        else
        {
            Destroy(this.transform.gameObject);
        }
    }

    /// <summary>
    /// CalculatePurchasesId must run before InicializePurchaseSystem, whose product array is built
    /// from the ids it sets. Debug builds cut the trial cap to a single end.
    /// </summary>
    public static void OnStartApplication()
    {
        Global.Log("Unity Progect Debug mode:" + Debug.isDebugBuild);
        if(Debug.isDebugBuild)
        {
            Global.maxTrialEndsCount = 1;
        }
        PhotonNetwork.AllocateViewID();
        if (Application.platform == RuntimePlatform.Android)
        {            
            PushComponent.SetPushReceiver(AndroidPushReceiver.onReceivePushMessage);
        }
        else
            if (Application.platform == RuntimePlatform.IPhonePlayer)
                PushComponent.SetPushReceiver(MasterNetwork.IosPushReseiver);
        else
            if (Application.platform == RuntimePlatform.WP8Player)
            PushComponent.SetPushReceiver(MasterNetwork.WP8PushReciever);
        else
            if (Application.platform == RuntimePlatform.MetroPlayerARM || Application.platform == RuntimePlatform.MetroPlayerX86 || Application.platform == RuntimePlatform.MetroPlayerX64)
            PushComponent.SetPushReceiver(MasterNetwork.MetroPushReciever);
        

        CalculatePurchasesId();

        // Trial builds sell the full game and the network subscription; full builds register only
        // the subscription.
        if (isTrialBuild)
        {
            PurchaseManager.InicializePurchaseSystem(new String[] {FULL_GAME_PURCHASE, NETWORK_GAME_PURCHASE}, OnProductPurchased, OnItemsRestored);
        }
        else
        {
            PurchaseManager.InicializePurchaseSystem(new String[] {NETWORK_GAME_PURCHASE}, OnProductPurchased, OnItemsRestored);
        }

        checkFullGamePurchase(true);
    }


    /// <summary>
    /// Only a successful restore re-checks the full-game purchase, passing false so purchase
    /// records are consulted.
    /// </summary>
    public static void OnItemsRestored(PluginConstants.PurchaseTransactionResult restoringResult)
    {
        if (restoringResult == PluginConstants.PurchaseTransactionResult.TransactionSuccess)
        {		
            checkFullGamePurchase(false);
        }
    }

    /// <summary>
    /// Stores the id and raises the flag instead of touching game state, leaving the real work to
    /// Update on the main thread.
    /// </summary>
    public static void OnProductPurchased(string productId)
    {
       PurchasedProductID = productId;
       productBuyingResultNeedProcessingOnUnityThread = true;
    }
    
    /// <summary>
    /// Only the network subscription is handled, compared case-insensitively; the server record and
    /// local expiration both run 31 days from PluginMessageReciever.currentTime, so day 0 expires
    /// on day 31. iOS also saves the payer's id and name.
    /// </summary>
    public static void OnProductPurchased_UnityThread(string productId)
    {
        DateTime subscriptionPaidTime = new DateTime();
        if (productId.ToLower() == NETWORK_GAME_PURCHASE.ToLower())
        {
             subscriptionPaidTime = PluginMessageReciever.currentTime;
             SocialFacade.UpdateSubscription(SocialFacade.user.serverId, subscriptionPaidTime, 31, null);

            if(Application.platform == RuntimePlatform.IPhonePlayer){
                BaseFunctions.SetStringToPreferences("PayFbAccount", SocialFacade.user.serverId);
                BaseFunctions.SetStringToPreferences("PayFbAccountUserName", SocialFacade.user.name);
            }

            SocialFacade.subscriptionExpirationDate = PluginMessageReciever.currentTime;
            SocialFacade.subscriptionExpirationDate = SocialFacade.subscriptionExpirationDate.AddDays(31);
        }
    }

    /// <summary>
    /// Non-trial builds are always full. In trial builds the startup call passes true and sets
    /// isFullGame false; only a later call with false asks the purchase manager about the bundle
    /// name plus .fullgame.
    /// </summary>
    public static void checkFullGamePurchase(bool isRestoiring)
    {
       
    
        if (isTrialBuild)
        {
            if(isRestoiring)
             isFullGame = false;
            else
             isFullGame = PurchaseManager.IsProductAlreadyPurchased(BaseFunctions.GetBundleName()+ ".fullgame");
        }
        else
        {		
            isFullGame = true;
        }
    }

    /// <summary>
    /// Draws values 1 to 4, since integer Random.Range excludes the upper bound, until the draw
    /// differs from firstColor; with firstColor at 2, a 2 is redrawn and a 3 is kept.
    /// </summary>
    public static void SetRandomSecondColor()
    {
        while (true)
        {
            StoneColor secColor = (StoneColor)(UnityEngine.Random.Range(1, 5));
            if (secColor != Global.firstColor)
            {
                Global.secondColor = secColor;
                break;
            }
        }
    }

    public static bool ExistSave()
    {
        return File.Exists(GetDocumentsPath() + gameFile) || File.Exists(GetDocumentsPath() + tournamentFile);
    }

    /// <summary>
    /// Computes persistentDataPath plus a trailing slash on first use, so file names can be
    /// appended directly.
    /// </summary>
    public static string GetDocumentsPath()
    {
        if (!Global.getLocation)
        {
            Global.documentsPath = Application.persistentDataPath + "/";
            Global.getLocation = true;
        }
        return Global.documentsPath;
    }

    /// <summary>
    /// Refreshes the allowance first, then allows play when full or below the cap. Only the first
    /// refusal stamps LastStonesIncreaseDate, starting the wait.
    /// </summary>
    public static bool IsCanPlaySinglePlayer()
    {
        Global.CheckAvailableFreeStones();
        
        Global.Log("TrialStonesCount " + PlayerPrefs.GetInt("TrialStonesCount", 0));
        if (Global.isFullGame || PlayerPrefs.GetInt("TrialStonesCount", 0) < Global.maxTrialEndsCount)
        {
            return true;
        }
        else
        {
            if (PlayerPrefs.GetInt("IsTrialStounsEnds", 0) == 0)
            {
                PlayerPrefs.SetInt("IsTrialStounsEnds", 1);                
                PlayerPrefs.SetString("LastStonesIncreaseDate", System.DateTime.Now.ToString());
                Global.Log("LastStonesIncreaseDate saved " + System.DateTime.Now.ToString());
            }
            return false;
        }
    }


    /// <summary>
    /// Runs only for trial games after the allowance has run out; once the interval has passed it
    /// lowers the counter and renews the stamp, and since IsTrialStounsEnds stays 1 a grant follows
    /// each interval.
    /// </summary>
    public static void CheckAvailableFreeStones()
    {
        if (Global.isFullGame)
            return;
        if (PlayerPrefs.GetInt("IsTrialStounsEnds", 0) == 1)
        {
            System.DateTime lastIncreaseDate = System.DateTime.Parse(PlayerPrefs.GetString("LastStonesIncreaseDate"));
            System.TimeSpan difference = new System.TimeSpan(System.DateTime.Now.Ticks - lastIncreaseDate.Ticks);
            if (difference.TotalHours >= Global.maxTrialIntervalInHours)
            {
                int currentStonesCount = PlayerPrefs.GetInt("TrialStonesCount", 0);
                currentStonesCount = Global.maxTrialEndsCount - Global.maxFreeEndsInDay;
                PlayerPrefs.SetInt("TrialStonesCount", currentStonesCount);
                Global.Log("TrialStonesCount=currentStonesCount=" + currentStonesCount);
                PlayerPrefs.SetString("LastStonesIncreaseDate", System.DateTime.Now.ToString());
                Global.Log("Checking Avaliable free stones:" + currentStonesCount);
            }
        }
    }

    public static void DeleteSave()
    {
        if (File.Exists(GetDocumentsPath() + gameFile))
        {
            File.Delete(GetDocumentsPath() + gameFile);
        }
        if (File.Exists(GetDocumentsPath() + tournamentFile))
        {
            File.Delete(GetDocumentsPath() + tournamentFile);
        }
    }

    /// <summary>
    /// The write order is the file format, which LoadGameSetting reads back identically;
    /// FileMode.Create replaces any earlier file.
    /// </summary>
    public static void SaveGameSetting()
    {
        FileStream fileStream = new FileStream(GetDocumentsPath() + settingFile, FileMode.Create);
        BinaryWriter writer = new BinaryWriter(fileStream);
        writer.Write(System.Convert.ToInt32(Global.stoneCount));
        writer.Write(System.Convert.ToInt32(Global.endCount));
        writer.Write(System.Convert.ToInt32(Global.firstColor));
        writer.Write(System.Convert.ToInt32(Global.secondColor));
        writer.Write(System.Convert.ToInt32(Global.difficultyLevel));
        writer.Write(Global.musicGain);
        writer.Write(Global.sfxGain);
        writer.Write(Global.showDemonstrationShoot);
        writer.Write(Global.showFirstDemonstrationShoot);

        writer.Write(Global.isGameRated);
        writer.Write(Global.needShowRateDialogCount);
        writer.Close();
        fileStream.Close();
    }

    /// <summary>
    /// Returns false at end of stream instead of throwing, so shorter files written without the
    /// trailing fields still load.
    /// </summary>
    public static bool GlobalReadBoolean(BinaryReader reader, Stream fileStream)
    {
        if (fileStream.Position < fileStream.Length)
            return reader.ReadBoolean();
        else return false;
    }

    /// <summary>
    /// Does nothing when no settings file exists. The first seven values are required; the trailing
    /// booleans fall back to false and needShowRateDialogCount keeps its current value when the
    /// file ends early.
    /// </summary>
    public static void LoadGameSetting()
    {
        if (File.Exists(GetDocumentsPath() + settingFile))
        {
            using FileStream fileStream = new FileStream(GetDocumentsPath() + settingFile, FileMode.Open);
            using BinaryReader reader = new BinaryReader(fileStream);
            Global.stoneCount = reader.ReadInt32();
            Global.endCount = reader.ReadInt32();
            // The override comes after both reads so the stream stays aligned for the fields that
            // follow.
            if (Debug.isDebugBuild)
            {
                Global.Log("Debug Stones(1) and End(2) Count enabled");
                Global.stoneCount = 1;
                Global.endCount = 2;
            }
            Global.firstColor = (StoneColor)reader.ReadInt32();   
            Global.secondColor = (StoneColor)reader.ReadInt32();
            // A missing or duplicate second color becomes Green when the first is Red and Red
            // otherwise, so Green and Green turns into Green and Red.
            if (Global.secondColor == StoneColor.None || Global.secondColor == Global.firstColor)
            {
                if (Global.firstColor == StoneColor.Red)
                {
                    Global.secondColor = StoneColor.Green;
                }
                else
                {
                    Global.secondColor = StoneColor.Red;
                }
            }
            Global.difficultyLevel = (DifficultyLevel)reader.ReadInt32();
            Global.musicGain = reader.ReadSingle();
            Global.sfxGain = reader.ReadSingle();
            Global.showDemonstrationShoot = Global.GlobalReadBoolean(reader, fileStream);
            Global.showFirstDemonstrationShoot = Global.GlobalReadBoolean(reader, fileStream);

            Global.isGameRated = Global.GlobalReadBoolean(reader, fileStream);
            if (fileStream.Position < fileStream.Length)
                Global.needShowRateDialogCount = reader.ReadInt32();
            reader.Close();
            fileStream.Close();
        }
    }
}

/// <summary>
/// Platform hooks with fixed results: GetLanguage always returns the same code, isUniversalBundle
/// always returns true, and the Show methods do nothing.
/// </summary>
public class InternalPlugin
{
	public static bool isCheckComplete = false;
	public static bool isExistInternetConnection = false;

    public static string GetLanguage()
    {
		return "ru";
    }

    public static bool isUniversalBundle()
    {
        return true;
    }

    public static void ShowOtherGames()
    {
    }

    public static void ShowFacebookDialog()
    {
    }

    public static void ShowTwitterDialog()
    {
    }
}
