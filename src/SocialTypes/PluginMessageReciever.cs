/*
 * Bridges the Unity game to a native Android Java class, and keeps editor-only PlayerPrefs
 * versions of the purchase, subscription and key storage. Awake makes the first instance a
 * persistent singleton, builds the static AndroidJavaClass handle and registers
 * ProcessMessageFromJava to receive strings from Java. Most static wrappers then call through that
 * handle only on Android with isNeedUseAndroidPlugin set. Callers leave a delegate in one of
 * several static slots (purchase, dialog, web window, server time), and the incoming message
 * string decides which slot fires and with what result. Start fetches the server time, which the
 * editor subscription checks compare expiry dates against.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace SocialTypes
{
    [System.Serializable]
    [XmlRoot("S")]
    public class User
    {
        [XmlElement]
        public string serverId;
        [XmlElement]
        public string name;
        [XmlElement]
        public string photo;
        [XmlElement]
        public int games;
        [XmlElement]
        public int wins;
        [XmlElement]
        public int losses;
        [XmlElement]
        public int points;
        [XmlElement]
        public bool appInstalled;
        [XmlElement]
        public int social;
        [XmlElement]
        public string socialId;
        [XmlElement]
        public PlayerStatus onlineStatus;

        public User()
        {
            serverId = "0";
            name = string.Empty;
            photo = string.Empty;
            games = 0;
            wins = 0;
            losses = 0;
            points = 0;
            appInstalled = false;
            onlineStatus = PlayerStatus.Offline;
            serverId = string.Empty;
        }
    }
}

/// <summary>
/// Static configuration shared by the bridge: the Java class names resolved at runtime, game and
/// push identifiers, notification payloads, and the text and links for wall posts.
/// </summary>
public class PluginDefine
{
    // The game's web server; every server URL is built from it, so it is set before they are first read.
    public static string serverAddress = "http://203.0.113.10";
    public static string gameId = "3";
    /// <summary>
    /// Holds several game ids in one comma-separated string, while gameId holds a single id.
    /// </summary>
    public static string pushGameId="3,8,9,10";
    public static string socialClassName = "com.dortador.social.SocialProxy";
    /// <summary>
    /// Fully qualified Java class that Awake wraps in an AndroidJavaClass and inicializeBurstly
    /// looks up again through raw JNI. Renaming the Java class requires changing this string.
    /// </summary>
    public static string mainClassName = "com.dortador.android.curling3d.MainActivity";

    public static string fbApplicationId = "YOUR_FB_APP_ID";
    public static string vkApplicationId = "YOUR_VK_APP_ID";
    
    /// <summary>
    /// A JSON push payload in the standard iOS "aps" form (alert text, badge count, sound), plus a
    /// custom "inviter" key outside "aps". The escaped quotes must stay balanced or the string
    /// stops being valid JSON.
    /// </summary>
    public static string iOsMessage = "{\"aps\":{\"alert\":\"This is some fany message.\" , " +
                                 "\"badge\":0 , " +
                                 "\"sound\": \"default\" } , " +
                                 "\"inviter\":\"P120\" }";
    /// <summary>
    /// The Android notification is sent as separate message, title and type strings rather than as
    /// one JSON payload.
    /// </summary>
    public static string androidMessage = "Hello";
    public static string androidTitle = "Curling3D";
    public static string androidType = "notify";

    public static string FB_WALL_LINK = "http://studio.example/products/curling3d/";
    public static string FB_WALL_PICTURE = "http://studio.example/wp-content/themes/studio/images/logo.png";
    public static string FB_WALL_NAME = "Curlling";
    public static string FB_WALL_CAPTION = "Caption for wall";
    public static string FB_WALL_DESCRIPTION = "Description";

    public static string FB_FRIEND_WALL_LINK = "http://studio.example";
    public static string FB_FRIEND_WALL_PICTURE = "http://studio.example//wp-content/themes/studio/images/forfacebook/Cur3d_icon_114x114.png";
    public static string FB_FRIEND_WALL_NAME = "Curlling3D";
    public static string FB_FRIEND_WALL_CAPTION = "Caption for friend wall";
    public static string FB_FRIEND_WALL_DESCRIPTION = "Play that game";

    public static string VK_WALL_LINK = "http://studio.example";
    public static string VK_FRIEND_WALL_LINK = "http://studio.example";
    
}

public class PluginMessageReciever : MonoBehaviour
{
    /// <summary>
    /// Singleton set by the first Awake. getTimeFromServer dereferences it to start a coroutine, so
    /// that method cannot run before Awake.
    /// </summary>
    public static PluginMessageReciever instance = null;

    /// <summary>
    /// Created only on Android, so it stays null in the editor. Every call through it sits behind a
    /// platform check.
    /// </summary>
    public static AndroidJavaClass MainClass = null;

    public enum BannerPosition
    {
        top,
        bottom
    }

    /// <summary>
    /// Master switch: when false, the Android branches of most wrappers are skipped and they return
    /// their defaults. The Add, Remove and IsKey store methods call Java regardless of it.
    /// </summary>
    public static bool isNeedUseAndroidPlugin = true;
    /// <summary>
    /// Cooldown in seconds between interstitials. showInterstitialScreen copies it into
    /// interstitialDelayTime and Update counts that down, so with 0 every request passes the
    /// cooldown check.
    /// </summary>
    private static float interstitialMaxDelayTime = 0;
    private static float interstitialDelayTime = 0;
	
	/// <summary>
	/// Gates only the PurchaseValidationSucceed and PurchaseValidationDenied messages;
	/// PurchaseValidationError reaches the callback either way.
	/// </summary>
	private static bool useServerPurchaseValidation = true;
	private static string serverPurchaseValidationUrl = PluginDefine.serverAddress + "/checkpurchase/sandbox_check_service.php";

    private static string URL_GET_TIME = PluginDefine.serverAddress + "/time.php";
    /// <summary>
    /// Starts far in the future, so the editor expiry checks treat every stored date as already
    /// passed until getServerTime replaces this value.
    /// </summary>
    public static DateTime currentTime = new DateTime(9999, 12, 31);
    /// <summary>
    /// These are single-slot callbacks: each new request overwrites the previous delegate, so only
    /// the latest caller hears the result.
    /// </summary>
    private static SocialTypes.Receiver getTimeRequest = null;
    private static SocialTypes.ErrorReceiver openWebWindowReceiver = null;
    private static SocialTypes.DialogReceiver alertCallBack = null;

    /// <summary>
    /// Filled only by LastPurchaseDate from a string sent by the Java side; it stays
    /// default(DateTime) until then.
    /// </summary>
    public static DateTime lastPurchaseDate = new DateTime();

    /// <summary>
    /// Shared by purchaseItem, restoreTransaction and updateSubscription. Whichever of them ran
    /// last receives the result of every later purchase message.
    /// </summary>
    public static SocialTypes.ErrorReceiver purchaseCallBack = null;

    /// <summary>
    /// DateTime.Parse uses the current culture and throws FormatException on a string it cannot
    /// read.
    /// </summary>
    public void LastPurchaseDate(string purchaseDate)
    {
        lastPurchaseDate = DateTime.Parse(purchaseDate);
    }

    /// <summary>
    /// Expects the form "bundle#date": the text before the first '#' is the bundle, and the date is
    /// read as a fixed-length slice after it, 20 characters on iOS and 19 on Android. A message
    /// without '#' makes IndexOf return -1 and Substring throw, and a shorter tail throws too. On
    /// other platforms the expiry stays default(DateTime) and is still passed to UpdateSubscription
    /// for the current user's server id.
    /// </summary>
    public void PurchaseReceiver(string message)
    {
        string receivedMessage = message.Substring(0, message.IndexOf("#"));
        DateTime productExpires = new DateTime();
		
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            productExpires = DateTime.Parse(message.Substring(message.IndexOf("#") + 1, 20));
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            productExpires = DateTime.Parse(message.Substring(message.IndexOf("#") + 1, 19));
        }

        Global.Log("PurchaseSccess bundle=" + receivedMessage + " purchase date=" + productExpires);

        SocialFacade.UpdateSubscription(SocialFacade.user.serverId, productExpires, 31, null);
    }
    
    /// <summary>
    /// Entry point for strings from the Java side, registered by name in Awake. A message must
    /// match a case exactly; anything else is only logged. Each case turns a native outcome into a
    /// CatchedErrors or DialogClick value for the stored callback and does nothing when that slot
    /// is null.
    /// </summary>
    public void ProcessMessageFromJava(string message)
    {
        Global.Log(message);
        switch (message)
        {
            case "NeedExitProgram":
                Application.Quit();
                break;

            case "NeedResetStatistic":
                GameObject.Find("MainMenuSceneManager").SendMessage("ResetStatistic");
                break;

            case "WebWindowClosed":
                if (openWebWindowReceiver != null)
                {
                    openWebWindowReceiver(SocialTypes.CatchedErrors.Cancel);
                }
                break;

            case "WebWindowError":
                if (openWebWindowReceiver != null)
                {
                    openWebWindowReceiver(SocialTypes.CatchedErrors.NetworkError);
                }
                break;

            case "RateOk":
                // Setting the count straight to the maximum stops askUserAboutRateGame from ever
                // prompting again. The SendMessage that follows then lets rateDialog record the
                // rating.
                PlayerPrefs.SetInt("RateShowCount", maxRateShowCount);
                // SendMessage reaches the private rateDialog because Unity looks methods up by
                // name on every component of the object.
                base.gameObject.SendMessage("rateDialog", message);
                break;

            case "RateCancel":
                base.gameObject.SendMessage("rateDialog", message);
                break;

            case "okDialog":
                if (alertCallBack != null)
                {
                    alertCallBack(SocialTypes.DialogClick.okClick);
                }
                break;

            case "cancelDialog":
                if (alertCallBack != null)
                {
                    alertCallBack(SocialTypes.DialogClick.closeClick);
                }
                break;

            // Completed and restored transactions both report None, so the callback cannot tell
            // them apart.
            case "PurchaseComplete":
                if (purchaseCallBack != null)
                {
                    purchaseCallBack(SocialTypes.CatchedErrors.None);
                }
                break;

            case "TransactionRestored":
                if (purchaseCallBack != null)
                {
                    purchaseCallBack(SocialTypes.CatchedErrors.None);
                }
                break;

            case "CantMakePurchase":
                if (purchaseCallBack != null)
                {
                    purchaseCallBack(SocialTypes.CatchedErrors.PermissionError);
                }
                break;

            case "TransactionCanceled":
                if (purchaseCallBack != null)
                {
                    purchaseCallBack(SocialTypes.CatchedErrors.Cancel);
                }
                break;

            // Plain and unknown transaction errors both report NetworkError.
            case "TransactionError":
                if (purchaseCallBack != null)
                {
                    purchaseCallBack(SocialTypes.CatchedErrors.NetworkError);
                }
                break;

            case "TransactionUnknownError":
                if (purchaseCallBack != null)
                {
                    purchaseCallBack(SocialTypes.CatchedErrors.NetworkError);
                }
                break;

			// When server validation is off these results are dropped, which leaves
			// PurchaseComplete as the only success signal.
			case "PurchaseValidationSucceed":
				if(useServerPurchaseValidation && purchaseCallBack != null)
				{
					purchaseCallBack(SocialTypes.CatchedErrors.None);
				}
				break;
			
			case "PurchaseValidationDenied":
				if(useServerPurchaseValidation && purchaseCallBack != null)
				{
					purchaseCallBack(SocialTypes.CatchedErrors.PermissionError);
				}
				break;
				
			case "PurchaseValidationError":
				if(purchaseCallBack != null)
				{
					purchaseCallBack(SocialTypes.CatchedErrors.NetworkError);
				}
				break;
        }
    }

    /// <summary>
    /// Each wrapper from here forwards to the static Java method with the given name, only on
    /// Android with the plugin switch on. On any other platform it does nothing.
    /// </summary>
    public static void inicializeScoresAndAchievemnts()
    {
        if (Application.platform == RuntimePlatform.Android && isNeedUseAndroidPlugin)
        {
            MainClass.CallStatic("inicializeScoresAndAchievements");
        }
    }

    public static void showAchievementsWindow()
    {
        Global.Log("Try show achievements");

        if (Application.platform == RuntimePlatform.Android && isNeedUseAndroidPlugin)
        {
            MainClass.CallStatic("showAchievements");
        }
    }

    public static void showLeaderboardsWindow()
    {
        Global.Log("Try showLeaderboards");

        if (Application.platform == RuntimePlatform.Android && isNeedUseAndroidPlugin)
        {
            MainClass.CallStatic("showLeaderboards");
        }
    }

    public static void submitGameScore(int postedScore, int leaderboardIndex, string gameCenterLeaderboardId)
    {
        if (Application.platform == RuntimePlatform.Android && isNeedUseAndroidPlugin)
        {
            MainClass.CallStatic("submitScore", postedScore, leaderboardIndex, gameCenterLeaderboardId);
        }
    }

    public static void unlockAchievements(string achievementId)
    {
        if (Application.platform == RuntimePlatform.Android && isNeedUseAndroidPlugin)
        {
            MainClass.CallStatic("unlockAward", achievementId);
        }
    }

    public static void setRateLink(string newRateUrl)
    {
        Global.Log("Try set rate link");

        if (Application.platform == RuntimePlatform.Android && isNeedUseAndroidPlugin)
        {
            MainClass.CallStatic("setRateLink", newRateUrl);
        }
    }

    /// <summary>
    /// Passes the inviter string unchanged to PushComponent.pushReceiver; without a registered
    /// receiver the push is dropped.
    /// </summary>
    private void onReceivePushMessage(string inviterIndex)
    {
        if (PushComponent.pushReceiver != null)
        {
            PushComponent.pushReceiver(inviterIndex);
        }
    }

    /// <summary>
    /// Only "RateOk" marks the game as rated and saves the setting; "RateCancel" arrives here too
    /// and changes nothing.
    /// </summary>
    private void rateDialog(string result)
    {
        if (result == "RateOk")
        {
            Global.isGameRated = true;
            Global.SaveGameSetting();
        }
    }

    public static void InicializePurchases(string[] purchasesInGame)
    {
    }

    /// <summary>
    /// In the editor, ownership is a PlayerPrefs int under the item id, and any nonzero value means
    /// bought (purchaseItem writes 1). On Android the Java saved store answers. Every other
    /// platform returns false.
    /// </summary>
    public static bool checkPurchasedItem(string itemId, SocialTypes.ErrorReceiver callBack = null)
    {
        bool result = false;

        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            if (PlayerPrefs.GetInt(itemId, 0) == 0)
            {
                return false;
            }
            return true;
        }

        Global.Log("Try check " + itemId);

        if (Application.platform == RuntimePlatform.Android && isNeedUseAndroidPlugin)
        {
            result = MainClass.CallStatic<bool>("checkPurchasedItem", itemId);
        }
        return result;
    }

    /// <summary>
    /// Uses the "isFirstRestoring" key in the Java saved store as a one-time flag. The key is
    /// written before the restore starts, so this method never runs a second restore. It returns
    /// true only when it started that first restore. With no network it returns false and leaves
    /// the flag unset, so a later call can try again.
    /// </summary>
    public static bool restoreAllPurchasedItems()
    {
        if (Application.platform == RuntimePlatform.Android && isNeedUseAndroidPlugin)
        {
            if (!MainClass.CallStatic<bool>("checkPurchasedItem", "isFirstRestoring") && isNetworkAvailable())
            {
                Global.Log("Try first restore");

                MainClass.CallStatic("addKeyToSavedStore", "isFirstRestoring");
                MainClass.CallStatic("restoreAllPurchasedItems");
                return true;
            }

            Global.Log("Not first restore");
            return false;
        }
        return false;
    }
	
	/// <summary>
	/// The callback is stored first so the Java purchase messages can find it. In the editor the
	/// purchase succeeds at once: the item id is set to 1, and for ids containing
	/// ".NonRenewableSubscription" an expiry five minutes after currentTime is saved under id +
	/// "Date", which isSubscriptionNotExpired reads back.
	/// </summary>
	public static void purchaseItem(string itemId, string message = "", SocialTypes.ErrorReceiver callBack = null)
	{		
		purchaseCallBack = callBack;
		
		Global.Log("purchase Item " + itemId);
		
        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            PlayerPrefs.SetInt(itemId, 1);
            if (itemId.Contains(".NonRenewableSubscription"))
                PlayerPrefs.SetString(itemId + "Date", currentTime.AddMinutes(5).ToString());
            
            if (purchaseCallBack != null)
                purchaseCallBack(SocialTypes.CatchedErrors.None);
            return;
        }

        // On Android the outcome arrives later as a message string handled by
        // ProcessMessageFromJava.
        if (Application.platform == RuntimePlatform.Android && isNeedUseAndroidPlugin)
        {
            MainClass.CallStatic("buyItem", itemId);
        }
	}
	
	/// <summary>
	/// Only replaces the purchase callback; restored transactions then report through it via
	/// TransactionRestored.
	/// </summary>
	public static void restoreTransaction(string message = "", SocialTypes.ErrorReceiver callBack = null)
	{
        purchaseCallBack = callBack;

        Global.Log("restoring transaction");
	}

    /// <summary>
    /// Only the editor branch can return true. The flag must be 1, and the saved date must parse
    /// and lie strictly after currentTime. For example, a date saved five minutes past currentTime
    /// returns true until the server time moves past it, and a date equal to currentTime returns
    /// false.
    /// </summary>
    public static bool isSubscriptionNotExpired(string subscriptionName)
    {
        bool result = false;

        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            if (PlayerPrefs.GetInt(subscriptionName, 0) == 1)
            {
                string subscriptionDate = PlayerPrefs.GetString(subscriptionName + "Date", "NotSet");
                DateTime expireDate = new DateTime();

                if (subscriptionDate == "NotSet")
                {
                    return false;
                }
                else if (DateTime.TryParse(subscriptionDate, out expireDate))
                {
                    if (DateTime.Compare(expireDate, currentTime) <= 0)
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
            return false;
        }
        return result;
    }

    /// <summary>
    /// In the editor, marks the subscription as owned and saves its expiry in the same key pair
    /// that isSubscriptionNotExpired reads. On other platforms nothing is stored.
    /// </summary>
    public static void addSubscriptionDate(string subscriptionName, System.DateTime time)
    {
        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            PlayerPrefs.SetInt(subscriptionName, 1);
            // DateTime.ToString and DateTime.TryParse both use the current culture, so the saved
            // text parses back only under the same culture settings.
            PlayerPrefs.SetString(subscriptionName + "Date", time.ToString());
            return;
        }
    }

    public static void clearPurchasedItemList()
    {
    }
	
	/// <summary>
	/// In the editor, moves the expiry to five minutes after currentTime and reports success. It
	/// does not set the ownership flag, so a subscription that was never bought still reads as not
	/// active.
	/// </summary>
	public static void updateSubscription(string subscriptionName, SocialTypes.ErrorReceiver callBack = null)
	{
		purchaseCallBack = callBack;
		
        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            PlayerPrefs.SetString(subscriptionName + "Date", currentTime.AddMinutes(5).ToString());
            if (purchaseCallBack != null)
                purchaseCallBack(SocialTypes.CatchedErrors.None);
            return;
        }
	}

    /// <summary>
    /// DeleteAll removes every PlayerPrefs key, including RateShowCount and the editor purchase
    /// flags, not only subscriptions.
    /// </summary>
    public static void clearSubscriptionList()
    {
        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            PlayerPrefs.DeleteAll();
        }
    }

    /// <summary>
    /// Makes one request to the time URL and parses the response into currentTime on success. The
    /// stored callback fires whether or not the request or parse succeeded, so callers must not
    /// assume the time changed.
    /// </summary>
    static IEnumerator getServerTime()
    {
        WWW request = new WWW(URL_GET_TIME);
        yield return request;

        if (request.error == null)
        {
            // On failure TryParse writes DateTime.MinValue into currentTime, replacing the
            // previous value.
            DateTime.TryParse(request.text, out currentTime);
        }

        if (getTimeRequest != null)
        {
            getTimeRequest();
        }
    }

    /// <summary>
    /// Start calls this with no callback, which clears any callback stored earlier.
    /// </summary>
    public static void getTimeFromServer(SocialTypes.Receiver timeRequestFunction = null)
    {
        getTimeRequest = timeRequestFunction;
        instance.StartCoroutine(getServerTime());
    }

    /// <summary>
    /// A string preference kept only in the editor; every other platform gets an empty string.
    /// </summary>
    public static string getPreference(string key)
    {
        string retString = string.Empty;
        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            retString = PlayerPrefs.GetString(key);
        }
        return retString;
    }

    /// <summary>
    /// The three store methods use PlayerPrefs in the editor and the Java saved store on Android.
    /// Unlike most wrappers they do not check isNeedUseAndroidPlugin, so MainClass must exist on
    /// Android.
    /// </summary>
    public static void AddKeyToAndroidStore(string keyName)
    {
        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            PlayerPrefs.SetInt(keyName, 1);
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            MainClass.CallStatic("addKeyToSavedStore", keyName);
        }
    }

    public static void RemoveKeyFromAndroidStore(string keyName)
    {
        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            PlayerPrefs.DeleteKey(keyName);
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            MainClass.CallStatic("removeKeyFromSavedStore", keyName);
        }
    }

    /// <summary>
    /// The editor check uses a default of -1, so any stored int, even 0, counts as present. On
    /// Android it reuses the Java checkPurchasedItem lookup, so store keys and purchases share one
    /// namespace.
    /// </summary>
    public static bool IsKeyExistInAndroidStore(string keyName)
    {
        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            if (PlayerPrefs.GetInt(keyName, -1) == -1)
            {
                return false;
            }
            return true;
        }
        if (Application.platform == RuntimePlatform.Android)
        {
            return MainClass.CallStatic<bool>("checkPurchasedItem", keyName);
        }
        return false;
    }

    public static void setPreference(string key, string value)
    {
        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            PlayerPrefs.SetString(key, value);
        }
    }

    private static string getIosSettingsLanguage()
    {
        return Application.systemLanguage.ToString();
    }

    /// <summary>
    /// The editor always reports "ru". Otherwise the system language is mapped to a two-letter
    /// code, with unlisted languages falling back to "en": Spanish gives "en", German gives "de".
    /// On Android with the plugin, the Java answer replaces that mapping entirely.
    /// </summary>
    public static string getLocale()
    {
        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            return "ru";
        }

        string deviceLanguage = Application.systemLanguage.ToString();
        switch (deviceLanguage)
        {
            case "Russian":
                deviceLanguage = "ru";
                break;

            case "English":
                deviceLanguage = "en";
                break;

            case "French":
                deviceLanguage = "fr";
                break;

            case "German":
                deviceLanguage = "de";
                break;

            default:
                deviceLanguage = "en";
                break;
        }

        if (Application.platform == RuntimePlatform.Android && isNeedUseAndroidPlugin)
        {
            deviceLanguage = MainClass.CallStatic<string>("getLanguage");
        }
        return deviceLanguage;
    }

    public static void setIosSettingsLanguage(string language)
    {
    }

    /// <summary>
    /// The editor assumes a connection and Android asks Java; every other platform reports no
    /// network.
    /// </summary>
    public static bool isNetworkAvailable()
    {
        bool result = false;

        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            result = true;
        }

        if (Application.platform == RuntimePlatform.Android && isNeedUseAndroidPlugin)
        {
            result = MainClass.CallStatic<bool>("isNetworkAvailable");
        }

        return result;
    }

    public static void askUserAboutExit()
    {
        Global.Log("Try show exit dialog");

        if (Application.platform == RuntimePlatform.Android && isNeedUseAndroidPlugin)
        {
            MainClass.CallStatic("showExitQuery", Application.systemLanguage.ToString());
        }
    }

    /// <summary>
    /// Upper limit on rate prompts. The RateOk message also writes this value to mark the dialog as
    /// done.
    /// </summary>
    private static int maxRateShowCount = 3;

    /// <summary>
    /// Counts prompts in the PlayerPrefs key "RateShowCount". With a maximum of 3, the dialog is
    /// shown at counts 0, 1 and 2 and suppressed from 3 on. The count rises only when the Java
    /// dialog is actually requested, so calls in the editor never use up prompts.
    /// </summary>
    public static void askUserAboutRateGame()
    {
        Global.Log("Try show rate dialog");

        int rateShowCount = PlayerPrefs.GetInt("RateShowCount", 0);

        if (rateShowCount >= maxRateShowCount)
        {
            return;
        }

        if (Application.platform == RuntimePlatform.Android && isNeedUseAndroidPlugin)
        {
            MainClass.CallStatic("showRateQuery", Application.systemLanguage.ToString());
            PlayerPrefs.SetInt("RateShowCount", rateShowCount + 1);
        }
    }

    /// <summary>
    /// Returns a fixed bundle name off Android. Awake builds the subscription product id from this
    /// value.
    /// </summary>
    public static string getBundleName()
    {
        string bundleName = "com.dortador.test";
        if (Application.platform == RuntimePlatform.Android && isNeedUseAndroidPlugin)
        {
            bundleName = MainClass.CallStatic<string>("getPackageNameFunc");
        }
        return bundleName;
    }

    public static void logEventInFlurry(string eventName)
    {
        Global.Log("Try log flurry event");

        if (Application.platform == RuntimePlatform.Android && isNeedUseAndroidPlugin)
        {
            MainClass.CallStatic("callFlurryEvent", eventName);
        }
    }

    /// <summary>
    /// A Dictionary enumerates Keys and Values in the same order, so index i of both arrays forms
    /// one pair, and the count is sent with them. A null dictionary throws before the platform
    /// check is reached.
    /// </summary>
    public static void logEventInFlurryWithParams(string eventName, Dictionary<string, string> parameters)
    {
        Global.Log("Try log flurry event");

        string[] parameterNameArray = new string[parameters.Count];
        parameters.Keys.CopyTo(parameterNameArray, 0);
        string[] parameterValueArray = new string[parameters.Count];
        parameters.Values.CopyTo(parameterValueArray, 0);

        if (Application.platform == RuntimePlatform.Android && isNeedUseAndroidPlugin)
        {
            MainClass.CallStatic("callFlurryEventWithParams", eventName, parameterNameArray, parameterValueArray, parameters.Count);
        }
    }

    public static void inicializeFlurry()
    {
    }

    public static void userPressOkInRateDialog()
    {
        Global.Log("Try increase rate secuence");

        if (Application.platform == RuntimePlatform.Android && isNeedUseAndroidPlugin)
        {
            MainClass.CallStatic("increaseRateStatistic", string.Empty);
        }
    }

    public static void askUserAboutResetStatistic()
    {
        Global.Log("Try show reset statistic dialog");

        if (Application.platform == RuntimePlatform.Android && isNeedUseAndroidPlugin)
        {
            MainClass.CallStatic("promptForStatisticReset", Application.systemLanguage.ToString());
        }
    }

    /// <summary>
    /// Single-button alert: mode 0, with both button messages set to "cancelDialog", so any
    /// dismissal reports closeClick.
    /// </summary>
    public static void showAlert(string title, string message, string buttonTitle, SocialTypes.DialogReceiver callBack = null)
    {
        alertCallBack = callBack;

        if (Application.platform == RuntimePlatform.Android && isNeedUseAndroidPlugin)
        {
            MainClass.CallStatic("showDialog", message, buttonTitle, string.Empty, 0, "cancelDialog", "cancelDialog");
        }
    }

    /// <summary>
    /// Two-button dialog with mode 1. The first button answers "okDialog" (okClick) and the second
    /// "cancelDialog" (closeClick), matching the cases in ProcessMessageFromJava.
    /// </summary>
    public static void showDialog(string title, string message, string button1Title, string button2Title, SocialTypes.DialogReceiver callBack = null)
    {
        alertCallBack = callBack;

        if (Application.platform == RuntimePlatform.Android && isNeedUseAndroidPlugin)
        {
            MainClass.CallStatic("showDialog", message, button1Title, button2Title, 1, "okDialog", "cancelDialog");
        }
    }

    /// <summary>
    /// Closing the window later reports Cancel, and a load failure reports NetworkError, through
    /// the stored receiver.
    /// </summary>
    public static void openWebWindow(string url, SocialTypes.ErrorReceiver callBack = null)
    {
        Global.Log("Try open more games window");

        openWebWindowReceiver = callBack;

        if (Application.platform == RuntimePlatform.Android && isNeedUseAndroidPlugin)
        {
            MainClass.CallStatic("openMoreGamesWindow", url);
        }
    }

    /// <summary>
    /// Calls Java through raw JNI rather than MainClass. It attaches the current thread, resolves
    /// the class and a static void(String) method by name, and calls that method with an empty
    /// string. Each step stops silently when it returns zero.
    /// </summary>
    public static void inicializeBurstly()
    {
        Global.Log("Try inicialize Burstly");

        if (Application.platform == RuntimePlatform.Android && isNeedUseAndroidPlugin)
        {
            int retVal = AndroidJNI.AttachCurrentThread();
            if (retVal == 0)
            {
                IntPtr sendClass = AndroidJNI.FindClass(PluginDefine.mainClassName);
                if (sendClass.ToInt32() != 0)
                {
                    IntPtr send = AndroidJNI.GetStaticMethodID(sendClass, "inicializeBurstly", "(Ljava/lang/String;)V");
                    if (send.ToInt32() != 0)
                    {
                        jvalue[] jArgs = new jvalue[1];
                        jArgs[0] = new jvalue();
                        jArgs[0].l = AndroidJNI.NewStringUTF(string.Empty);
                        AndroidJNI.CallStaticVoidMethod(sendClass, send, jArgs);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sends the position as its enum name, "top" or "bottom", and the zone index as text.
    /// </summary>
    public static void showBanner(int bannerZoneIndex, BannerPosition position)
    {
        Global.Log("Try show banner (index=" + bannerZoneIndex.ToString() + ") at " + position.ToString());

        if (Application.platform == RuntimePlatform.Android && isNeedUseAndroidPlugin)
        {
            MainClass.CallStatic("showBanner", position.ToString(), bannerZoneIndex.ToString());
        }
    }

    public static void hideBanner()
    {
        Global.Log("Try hide banner");

        if (Application.platform == RuntimePlatform.Android && isNeedUseAndroidPlugin)
        {
            MainClass.CallStatic("hideBanner", string.Empty);
        }
    }

    /// <summary>
    /// Rejects calls while the cooldown is running and restarts the cooldown on every accepted
    /// call, even off Android where nothing is shown.
    /// </summary>
    public static void showInterstitialScreen(int interstitionalZoneIndex)
    {
        if (interstitialDelayTime > 0)
        {
            Global.Log("Interstitial delay time not ended");
            return;
        }

        interstitialDelayTime = interstitialMaxDelayTime;

        Global.Log("Try show interstitial screen with zone index " + interstitionalZoneIndex.ToString());

        if (Application.platform == RuntimePlatform.Android && isNeedUseAndroidPlugin)
        {
            MainClass.CallStatic("showInterstitial", interstitionalZoneIndex.ToString());
        }
    }

    /// <summary>
    /// Counts the interstitial cooldown down by frame time. The value can end slightly negative,
    /// which still counts as ended.
    /// </summary>
    public void Update()
    {
        if (interstitialDelayTime > 0)
        {
            interstitialDelayTime -= Time.deltaTime;
        }
    }

    /// <summary>
    /// The first instance becomes the singleton and, on Android, creates MainClass and registers
    /// this object's name and ProcessMessageFromJava with Java. It then builds the subscription
    /// product id, which must come after MainClass exists because getBundleName calls through it.
    /// DontDestroyOnLoad keeps the object across scenes, and any later copy destroys itself, so
    /// only one object receives Java messages.
    /// </summary>
    public void Awake()
    {
        if (instance == null)
        {
            instance = this;

            if (Application.platform == RuntimePlatform.Android)
            {
                MainClass = new AndroidJavaClass(PluginDefine.mainClassName);
                MainClass.CallStatic("registerMessageReciever", gameObject.name, "ProcessMessageFromJava");
            }

            string[] purchases = new string[1];
            purchases[0] = getBundleName() + ".NonRenewableSubscription.NetworkGame";
            PluginMessageReciever.InicializePurchases(purchases);

            Global.OnStartApplication();
            
            DontDestroyOnLoad(transform.gameObject);
        }
        else
        {
            Destroy(transform.gameObject);
        }
    }

    /// <summary>
    /// Runs after Awake, so instance is already set when the coroutine starts.
    /// </summary>
    public void Start()
    {
        getTimeFromServer();
    }
}
