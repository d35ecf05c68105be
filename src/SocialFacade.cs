/*
 * Drives FB and VK login and game-server traffic for a Unity game on Android. Login calls static
 * methods of plugin classes, and the plugin replies by sending a numeric event code to listen.
 * listen reads the pending JSON message, parses it and issues the next request. Progress is kept
 * in the shared status flags, which CheckStatus tests after each step to call the success,
 * need-login or error delegate, while Update enforces a time limit. The other static methods start
 * coroutines on the instance set in Awake, so Awake must run first; each posts a WWWForm, stores
 * its result in a static field and reports a CatchedErrors value.
 */
using UnityEngine;
using System;
using System.Collections;
using LitJson;

/**
 * Фасад для работы с социальными сервисами.
 */
public class SocialFacade : MonoBehaviour {
	
	/* Конфигурационные константы*/
	
	public static string URL_PUSH_MESSAGE = PluginDefine.serverAddress + "/push/push_service.php?gid=" + PluginDefine.pushGameId;
	/// <summary>
	/// These endpoint strings are built once, when the class is first used, from the PluginDefine
	/// values at that moment, so later changes to PluginDefine do not reach them. The push,
	/// get-users, get-friends and get-message endpoints carry pushGameId; the others carry gameId
	/// or no game id at all.
	/// </summary>
	public static string URL_ADD_USER = PluginDefine.serverAddress + "/users/add_user_service.php?gid=" + PluginDefine.gameId;
	public static string URL_GET_USERS = PluginDefine.serverAddress + "/users/get_users_service_test.php?gid=" + PluginDefine.pushGameId;
	public static string URL_GET_USER = PluginDefine.serverAddress + "/users/get_info_service.php?gid=" + PluginDefine.gameId;
	public static string URL_SEND_ACHIEVMENT = PluginDefine.serverAddress + "/users/add_achievment_service.php?gid=" + PluginDefine.gameId;
	public static string URL_GET_ACHIEVMENTS = PluginDefine.serverAddress + "/users/get_achievment_service.php?gid=" + PluginDefine.gameId;
	public static string URL_SEND_SESSION = PluginDefine.serverAddress + "/users/add_session_service.php?gid=" + PluginDefine.gameId;
	public static string URL_GET_SESSION = PluginDefine.serverAddress + "/users/get_session_service.php?gid=" + PluginDefine.gameId;
	/// <summary>
	/// The save, bill, statistic and status endpoints take no gid parameter, so those requests
	/// identify their data only by posted fields such as sessionId or uid.
	/// </summary>
	public static string URL_SEND_SAVE = PluginDefine.serverAddress + "/users/add_save_service.php"; 
	public static string URL_GET_SAVE = PluginDefine.serverAddress + "/users/get_save_service.php"; 
	
	public static string URL_SEND_BILL = PluginDefine.serverAddress + "/users/add_bill_service.php";
	public static string URL_GET_BILL = PluginDefine.serverAddress + "/users/get_bill_service.php";
	public static string URL_SEND_STATISTIC = PluginDefine.serverAddress + "/users/add_statistics_service.php";
	public static string URL_GET_FRIENDS = PluginDefine.serverAddress + "/users/get_friends_service.php?gid=" + PluginDefine.pushGameId;
	public static string URL_SEND_MESSAGE = PluginDefine.serverAddress + "/services/send_message_service.php?gid=" + PluginDefine.gameId;
	public static string URL_GET_MESSAGE = PluginDefine.serverAddress + "/services/get_message_service.php?gid=" + PluginDefine.pushGameId;
	public static string URL_UPDATE_STATUS = PluginDefine.serverAddress + "/users/update_status.php";
	public static string URL_GET_STATUSES = PluginDefine.serverAddress + "/users/get_users_status.php";
	
	/* FB константы*/	
	private const byte FB_ERROR = 0;
	/// <summary>
	/// Event codes the plugin sends back to listen as decimal text; each is a case label there, so
	/// every code in both groups must be distinct. For requests, fbRequest hands the plugin a
	/// success code and an error code together, and listen then handles whichever of the pair comes
	/// back.
	/// </summary>
	private const byte FB_LOGIN = 1;
	private const byte FB_LOGINERROR = 21;
	private const byte FB_LOGOUTING = 2;
	private const byte FB_LOGOUT = 3;
	private const byte FB_REQUEST= 4;
	private const byte FB_FEED = 5;
	private const byte FB_USER = 6;
	private const byte FB_USERERROR = 26;
	private const byte FB_FRIENDS = 7;
	private const byte FB_FRIENDERROR = 27;
	private const byte FB_UPDFRIENDS = 9;
	private const byte FB_UPDERROR = 29;
	
	/* VK константы*/	
	private const byte VK_ERROR = 10;
	/// <summary>
	/// VK codes are read in the same switch as the FB codes, so none may reuse an FB value.
	/// VK_UPDAPPFR is the success code of the second step of a friends update, and it shares
	/// VK_UPDERROR with the first step.
	/// </summary>
	private const byte VK_LOGIN = 11;
	private const byte VK_LOGINERROR = 31;
	private const byte VK_LOGOUTING = 12;
	private const byte VK_LOGOUT = 13;
	private const byte VK_REQUEST = 14;
	private const byte VK_FEED = 15;
	private const byte VK_USER = 16;
	private const byte VK_USERERROR = 36;
	private const byte VK_FRIENDS = 17;		
	private const byte VK_FRIENDERROR = 37;	
	private const byte VK_APPFRIENDS = 18;
	private const byte VK_UPDFRIENDS = 19;	
	private const byte VK_UPDAPPFR = 38;
	private const byte VK_UPDERROR = 39;
	
	/* Константы */
	
	private const float maximumFullWorkTime = 25f;

	/* Статические переменные */
	
	public static string uid;                           // ID пользователя. Возвращается сервером при отправке информации о пользователе
    /// <summary>
    /// Filled only by mergeFriends and sorted by name. UpdateFriendsStatisticsInfo later writes
    /// server stats into these entries, matching by socialId, and GetFriendsStatusInfo writes
    /// online status, matching by serverId.
    /// </summary>
    public static SocialTypes.User[] friendsWithApp;                // Друзья из социальных сетей, у которых установлена игра
    /// <summary>
    /// Complement of friendsWithApp from the same merge: every merged friend lands in exactly one
    /// of the two arrays.
    /// </summary>
    public static SocialTypes.User[] friendsWithoutApp;             // Друзья из социальных сетей, у которых не установлена игра
    /// <summary>
    /// Last parsed FB friends list; FB_LOGOUT sets it to null so mergeFriends drops those friends.
    /// </summary>
    private static SocialTypes.User[] fbFriends;                   // Друзья из Facebook
    /// <summary>
    /// Last parsed VK friends list; vkParceShowInstalledApp marks app users inside this same array
    /// in place.
    /// </summary>
    private static SocialTypes.User[] vkFriends;                   // Друзья из Вконтакте
    /// <summary>
    /// Created in Awake on Android only; every FB and VK plugin call goes through it, and each
    /// wrapper skips the call on other platforms.
    /// </summary>
    private static AndroidJavaClass SocialClass;                // Класс соцсети
    /// <summary>
    /// Also created in Awake on Android only, and used solely by getToken.
    /// </summary>
    private static AndroidJavaClass MainClass;                    // Главный класс плагина
    /// <summary>
    /// The player's own profile; once the server returns a uid and GetUserInfo succeeds, it takes
    /// the value of userInfo.
    /// </summary>
    public static SocialTypes.User user = new SocialTypes.User();	// О себе
	/// <summary>
	/// Flags of the login sequence; listen sets them per event, and CheckStatus reads them to
	/// decide which delegate to call.
	/// </summary>
	public static SocialTypes.LoadingProgress status;               // Статус авторизации
	/// <summary>
	/// The first SocialFacade to run Awake; every coroutine starter below calls StartCoroutine on
	/// it, so they need Awake to have run.
	/// </summary>
	private static SocialFacade instance;
	/// <summary>
	/// Guards the private parameterless GetUser coroutine: after one successful pass it returns
	/// without sending a request.
	/// </summary>
	private static bool UserInfoLoaded = false;
	/// <summary>
	/// Profiles parsed from each network. Their socialId is posted alongside the other network's
	/// profile, so the server receives both ids.
	/// </summary>
	private static SocialTypes.User vkUser = new SocialTypes.User();
	private static SocialTypes.User fbUser = new SocialTypes.User();
	
	/// <summary>
	/// Written by most server coroutines as their last step. It reflects only the most recently
	/// finished request, so overlapping requests overwrite each other's result.
	/// </summary>
	public static bool isLastTransactionToServerSuccessful = false;
	
	/* Делегаты */
	private static SocialTypes.Receiver startWaitingDelegate = clearMethod;			// Действия при ожидании загрузки
	/// <summary>
	/// The delegates start as the empty methods below, so they can be called without null checks;
	/// Init and the setters replace them.
	/// </summary>
	private static SocialTypes.Receiver successDelegate = clearMethod;				// Успешный вход
	private static SocialTypes.Receiver needLoginDelegate = clearMethod;       		// Нужно выбирать 
	private static SocialTypes.ErrorReceiver fbFriendsUpdatedDelegate = errorMethod;   	// Действия по обновлению друзей 
	private static SocialTypes.ErrorReceiver vkFriendsUpdatedDelegate = errorMethod;   	// Действия по обновлению друзей 
	private static SocialTypes.ErrorReceiver catchErrorDelegate = errorMethod;		// Отлов ошибок
	/// <summary>
	/// fbLogin and vkLogin store these per network, and listen calls them when the login or
	/// login-error code arrives.
	/// </summary>
	private static SocialTypes.ErrorReceiver vkLoginReceiver = null;
	private static SocialTypes.ErrorReceiver fbLoginReceiver = null;
	/// <summary>
	/// Read by both completion lambdas in UpdateFriends when they run; each UpdateFriends call
	/// replaces it.
	/// </summary>
	private static SocialTypes.ErrorReceiver updateCallback;
	
	
	/* Пустой делегат */
	private static void clearMethod()
	{
		
	}
	
	/* Пустой делегат ошибки */
	private static void errorMethod(SocialTypes.CatchedErrors Error)
	{
		
	}
			
	/* Очистить статус */
	private static void clearStatus()
	{
		// Every flag is reset, NeedCallBack included, so after an error CheckStatus stops reacting
		// until StartLoginProcedure sets it again.
		status.Error = false;
		status.fbLogin = false;
		status.fbLogining = false;
		status.fbUserDataGet = false;
		status.fbUserDataSend = false;
		status.fbFriendsGet = false;
		status.vkLogin = false;
		status.vkLogining = false;
		status.vkUserDataGet = false;
		status.vkUserDataSend = false;
		status.vkFriendsGet = false;
		status.UserDataGet = false;	
		status.NeedCallBack = false;
	}
	
	/* Инициализировать интерфейс */
	public static void Init(SocialTypes.Receiver startWaitingReceiver,SocialTypes.Receiver successReceiver, SocialTypes.Receiver needLoginReceiver, SocialTypes.ErrorReceiver catchErrorReceiver)
	{
		// A null argument keeps the delegate already set, which on the first call is the empty
		// default.
		if (startWaitingReceiver != null) startWaitingDelegate = startWaitingReceiver;
		if (needLoginReceiver != null) needLoginDelegate = needLoginReceiver;
		if (successReceiver != null) successDelegate = successReceiver;
		if (catchErrorReceiver != null) catchErrorDelegate = catchErrorReceiver;
		// Flags are cleared before the init calls because vkInit and fbInit set vkLogining and
		// fbLogining to true. That keeps CheckStatus from asking for a login while the plugins
		// start.
		clearStatus();
		// The profile fields are emptied in place; uid keeps its current value.
		user.serverId = "";
		user.socialId = "";
		user.name = "";       
		user.photo = "";
		vkInit();
		fbInit();		
	}
	
	private static float fullWorkTime = 0f;
	private static float getTokenTime = 4f;
	
	/* Запуск процесса входа */
	public static void StartLoginProcedure()
	{
		// The waiting delegate runs first, because CheckStatus below may already call the success
		// or need-login delegate within this same call.
		startWaitingDelegate();		
		// Reloading the timer gives each login attempt the full maximumFullWorkTime of 25 seconds,
		// counted down in Update.
		fullWorkTime = maximumFullWorkTime;
		status.NeedCallBack = true;
		// Checked at once because a network may already be fully loaded. For example, if all FB
		// flags and UserDataGet are true and vkLogin is false, success fires immediately.
		CheckStatus();
	}
	
	/* Обновление статуса */
	private static void CheckStatus()
	{
		// Nothing is decided until StartLoginProcedure has set NeedCallBack; outside an attempt, a
		// pending Error flag is simply cleared.
		if (status.NeedCallBack)
		{
			bool CallSuccess = false;
			// Success when FB alone is logged in and its profile, friends, server post and server
			// profile are all done; the next line is the same test for VK alone.
			if (status.fbLogin && status.fbUserDataGet && status.fbFriendsGet && status.fbUserDataSend && status.UserDataGet && !status.vkLogin) CallSuccess = true;
			if (status.vkLogin && status.vkUserDataGet && status.vkFriendsGet && status.vkUserDataSend && status.UserDataGet && !status.fbLogin) CallSuccess = true;
			// With both networks logged in, both chains must be complete. For example, a finished
			// FB chain with vkFriendsGet still false gives no success yet.
			if (status.fbLogin && status.fbUserDataGet && status.fbFriendsGet && status.fbUserDataSend && status.UserDataGet && 
				status.vkLogin && status.vkUserDataGet && status.vkFriendsGet && status.vkUserDataSend && status.UserDataGet) CallSuccess = true;
			
			// Need-login is reported only when neither network is logged in or still starting, for
			// example once login errors have cleared both logining flags. It fires on every check
			// that meets this, not just once.
			if (!status.vkLogin && !status.fbLogin && !status.fbLogining && !status.vkLogining)
				needLoginDelegate();
			
			// An error wins over success. All flags are cleared first, which also ends this
			// attempt, and the error delegate always gets UnknownError whichever step failed.
			if (status.Error)
			{
				Global.Log("Try call error delegate");
				clearStatus();
				catchErrorDelegate(SocialTypes.CatchedErrors.UnknownError);
			}
			else
			{
				// NeedCallBack is cleared after success so that later events do not call
				// successDelegate a second time.
				if (CallSuccess)
				{
					successDelegate();
					status.NeedCallBack = false;
				}
			}
		}
		else
		{
			// Errors from events arriving outside an attempt are dropped here, so they cannot fail
			// the next attempt.
			status.Error = false;
		}
	}
	
	/* Общие события */
	
	public static void getToken()
	{		
		// The plugin is asked only on Android and only while androidToken is still empty. Update
		// calls this every frame during the first 4 seconds, so a token that is not ready at first
		// can still be picked up in that window.
		if ((androidToken == string.Empty)&&(Application.platform == RuntimePlatform.Android))
		{
			androidToken = MainClass.CallStatic<string>("getToken");
	     		
		}		
	}
    
    /// <summary>
    /// Starts empty and is filled by getToken. SendVKUserData and SendFBUserData post it as
    /// user_android_token, so a token obtained after those posts is not sent with them.
    /// </summary>
    private static string androidToken = string.Empty;
    /* Отлавливатель ошибок */
    private static void CatchError(SocialTypes.CatchedErrors Error)
    {
        // Every parser reports failures through here, which forwards to the error delegate
        // installed by Init or setErrorCatchingDelegate.
        catchErrorDelegate(Error);
    }
    
    /* FB */
    
    /* JSON-парсер для авторизованного пользователя */
    private static SocialTypes.User fbParceUser(string json)
    {       
        // Parsing happens outside the try, so only a JsonException thrown while reading fields is
        // caught below.
        JsonData jd = JsonMapper.ToObject(json);

        SocialTypes.User CurrentUser = new SocialTypes.User();
        // Without an id, the returned user keeps the defaults of a new SocialTypes.User.
        if (jd["id"] != null)
        {
            try
            {
                if (jd["id"] != null) CurrentUser.socialId = (string)jd["id"]; 
                if (jd["name"] != null) CurrentUser.name = (string)jd["name"];
                // The URL is read from picture.data.url and its q.jpg part is replaced by n.jpg;
                // for example, a URL ending in _q.jpg comes back ending in _n.jpg.
                if (jd["picture"] != null) CurrentUser.photo = ((string)jd["picture"]["data"]["url"]).Replace("q.jpg","n.jpg");                
            }
            catch (JsonException e)
            {
                CatchError(SocialTypes.CatchedErrors.ParceError);
                Global.Log(e.ToString());
            }
        }
        return CurrentUser;
    }

    /* JSON-парсер для списка пользователей */
    private static void fbParceFriends(string json)
    {
        // fbFriends is assigned only inside the loop below, so a response with an error key or an
        // empty data list leaves fbFriends as it was.
        SocialTypes.User[] Users = new SocialTypes.User[0];
        try
        {
            JsonData jd = JsonMapper.ToObject(json);
            if (!jd.ContainsKey("error"))
            {
                Users = new SocialTypes.User[jd["data"].Count];
                for (int i = 0; i < jd["data"].Count; i++)
                {
                    Users[i] = new SocialTypes.User();
                    // A failure in one friend is only logged; that entry keeps the fields set
                    // before the failing read and stays in the list.
                    try
                    {                        
                        // social 0 marks FB entries and 1 marks VK ones;
                        // UpdateFriendsStatisticsInfo uses the same values for fbid and vkid rows.
                        Users[i].social = 0;
                        Users[i].socialId = (string)jd["data"][i]["id"];
                        Users[i].name = (string)jd["data"][i]["name"];
                        Users[i].photo = ((string)jd["data"][i]["picture"]["data"]["url"]).Replace("q.jpg","n.jpg");
						// A missing installed key counts as not installed. For example, an entry
						// with "installed":true gives appInstalled true, and one without the key
						// gives false.
						if (jd["data"][i].ContainsKey("installed"))
							Users[i].appInstalled = (bool)jd["data"][i]["installed"];
						else
							Users[i].appInstalled = false;
                    }
                    catch (JsonException e)
                    {
                        Global.Log(e.ToString());
                    }
					// The same array is assigned on every pass, so fbFriends already points at the
					// partly filled list while later entries are read.
					fbFriends = Users;
                }
            }
        }
        catch (JsonException e)
        {
            CatchError(SocialTypes.CatchedErrors.ParceError);
            Global.Log("fb parce friends error "+ e.Message);
		}
		
		
	}
    
    /* VK */
    
    /* JSON-парсер для авторизованного пользователя */
    private static SocialTypes.User vkParceUser(string json)
    {
        // Only the first element of the response array is read. uid arrives as a JSON number and
        // is stored as its decimal text, and the name joins first_name and last_name with a space,
        // so "Ann" and "Lee" give "Ann Lee".
        JsonData jd = JsonMapper.ToObject(json);
        SocialTypes.User CurrentUser = new SocialTypes.User();
        try
        {
            if (jd.ContainsKey("response") && jd["response"] != null)
            {
                CurrentUser.socialId = ((int)jd["response"][0]["uid"]).ToString();
                CurrentUser.name = (string)jd["response"][0]["first_name"] + " " + (string)jd["response"][0]["last_name"];
                // photo_medium_rec is optional; without it, photo keeps its default value.
                if (jd["response"][0]["photo_medium_rec"] != null) CurrentUser.photo = (string)jd["response"][0]["photo_medium_rec"];
            }
        }
        catch (JsonException e)
        {
            CatchError(SocialTypes.CatchedErrors.ParceError);
            Global.Log(e.Message);
        }
        return CurrentUser;
    }

    /* JSON-парсер для списка пользователей */
    private static void vkParceFriends(string json)
    {
        // Each friend gets social 1 and the same fields as in vkParceUser. appInstalled is left
        // unset here; vkParceShowInstalledApp fills it in the next step.
        Global.Log("vk parce friends" + json);
        JsonData jd = JsonMapper.ToObject(json);
        SocialTypes.User[] Users = new SocialTypes.User[0];
        try
        {
            // Without a response key, vkFriends becomes an empty array rather than null, so
            // mergeFriends still runs over zero VK entries.
            if (jd.ContainsKey("response") && jd["response"] != null)
            {
                Users = new SocialTypes.User[jd["response"].Count];
                for (int i = 0; i < jd["response"].Count; i++)
                {
                    Users[i] = new SocialTypes.User();
                    Users[i].social = 1;
                    Users[i].socialId = ((int)jd["response"][i]["uid"]).ToString();
                    Users[i].name = (string)jd["response"][i]["first_name"] + " " + (string)jd["response"][i]["last_name"];
                    Users[i].photo = (string)jd["response"][i]["photo_medium_rec"];
                }
            }
        }
        catch (JsonException e)
        {
            CatchError(SocialTypes.CatchedErrors.ParceError);
            Global.Log(e.Message);
        }
        // Assigned after the try, so vkFriends is replaced even when parsing stopped partway.
        vkFriends = Users;
    }
    
    /* JSON-парсер для списка пользователей с установленным приложением */
    private static SocialTypes.User[] vkParceShowInstalledApp(SocialTypes.User[] usr, string json)
    {
        // The response here is a plain array of numeric ids of friends who use the app. Each id is
        // compared with every entry of usr, so the cost grows with the number of ids times the
        // number of friends.
        try
        {
            JsonData jd = JsonMapper.ToObject(json);
            if (jd != null)
            if (jd.ContainsKey("response") && jd["response"] != null)
            {
					for (int i = 0; i < jd["response"].Count; i++)
					{
					// For example, a response of [7, 12] with usr ids "12" and "30" marks only the
					// entry whose id is "12".
					string uid = ((int)jd["response"][i]).ToString();
					for (int j = 0; j < usr.Length; j++)
					{
						if (int.Parse(usr[j].socialId) == int.Parse(uid))
						{
							usr[j].appInstalled = true;
							break;
						}
					}
				}
			}
        }
        catch (JsonException e)
        {
            CatchError(SocialTypes.CatchedErrors.ParceError);
            Global.Log(e.ToString());
        } 
        // The array passed in is returned after marking, and callers assign it back to vkFriends.
        return usr;
    }
    
    

    
    // Собрать списки друзей вК и фейсбука воедино
    private void mergeFriends()
    {        
        // FB friends come first, then VK friends. When only one list exists, that array itself is
        // used; with neither, Friends stays empty and both result arrays come out empty.
        SocialTypes.User[] Friends = new SocialTypes.User[0];
        if (fbFriends != null)
        {        
	        if (vkFriends != null)
	        {
		        Friends = new SocialTypes.User[fbFriends.Length + vkFriends.Length];
		        fbFriends.CopyTo(Friends, 0);
		        vkFriends.CopyTo(Friends, fbFriends.Length);
	        }
	        else
	        {
		        Friends = fbFriends;
	        }
        }
        else
        {					
        	if (vkFriends != null)
	        {
		       Friends = vkFriends;
	        }			
			
		}			
		// Two passes are made, and this first one only counts so the result arrays can be sized
		// exactly. For example, 3 FB friends with 2 installed plus 2 VK friends without the app
		// give sizes 2 and 3.
		int withAppCount = 0;
		int withoutAppCount = 0;
		foreach (SocialTypes.User u in Friends)
		{
			if (u.appInstalled) 
				withAppCount++;
			else
				withoutAppCount++;  
		}
		friendsWithApp = new SocialTypes.User[withAppCount];            
		friendsWithoutApp = new SocialTypes.User[withoutAppCount];        
		// The counters are reset and reused as write positions for the second pass.
		withAppCount = 0;
	    withoutAppCount = 0;
	    
	    foreach (SocialTypes.User u in Friends)
		{
			if (u.appInstalled)
			{
				friendsWithApp[withAppCount] = u;
				withAppCount++;
			}
			else
			{
				friendsWithoutApp[withoutAppCount] = u;
				withoutAppCount++;
			}  
		}

		
        
        // Сортируем друзей по имени
        Array.Sort(friendsWithApp,
			delegate(SocialTypes.User a, SocialTypes.User b)
			{
				// Both lists are sorted with string.CompareTo, which is culture-aware; every entry
				// needs a non-null name for this comparison.
				return a.name.CompareTo(b.name);
			});
        Array.Sort(friendsWithoutApp,
			delegate(SocialTypes.User a, SocialTypes.User b)
			{
				return a.name.CompareTo(b.name);
			});
        // Every merge, including the one after a logout, starts a server request for the stats of
        // friendsWithApp, which needs instance to be set.
        UpdateFriendsStatistics ();
    }
    
    
    // Обновление друзей
    private static bool fbNeedUpdateCallback;
    /// <summary>
    /// Each flag is true while that network's update is pending. The handler that finishes last,
    /// finding the other flag already false, calls updateCallback, so it runs once per update.
    /// </summary>
    private static bool vkNeedUpdateCallback;
    /// <summary>
    /// Only networks logged in at call time are refreshed; with neither logged in, nothing is
    /// requested and the callback is never called.
    /// </summary>
    public static void UpdateFriends(SocialTypes.ErrorReceiver callback = null)
    {    	
		// Stored in a static field, so each lambda uses the callback current when it runs rather
		// than when it was created.
		updateCallback = callback;
		if (status.fbLogin)
		{	
		    fbNeedUpdateCallback = true;
            Global.Log("FB update");
		    fbUpdateFriends ((SocialTypes.CatchedErrors catched) =>
            {
                    	Global.Log("FB updated!");
		            // The first failure is reported at once and clears both flags, so the other
		            // network's later completion does not report again.
		            if (catched != SocialTypes.CatchedErrors.None && updateCallback != null)
		            {
		            	updateCallback(catched);		            	
		            	fbNeedUpdateCallback = false;
		            	vkNeedUpdateCallback = false;
		            }
		            // Reports only once VK is no longer pending. For example, if VK finished first
		            // and cleared its flag, FB finishing now calls updateCallback with None.
		            if (fbNeedUpdateCallback && fbNeedUpdateCallback && !vkNeedUpdateCallback)
		            {
		            	if (updateCallback != null) updateCallback(catched);
		            	Global.Log("FB callback!");
		            }
					// Cleared last, so that a VK handler running after this one sees FB as done
					// and reports.
					fbNeedUpdateCallback = false;
		    });
		}
		
		if (status.vkLogin)
		{
			Global.Log("VK update");
			
			// Set before vkUpdateFriends so it is already true when the result arrives; a VK
			// update needs two plugin round trips before this handler runs.
			vkNeedUpdateCallback = true;
			vkUpdateFriends ((SocialTypes.CatchedErrors catched) =>
            {

                    	Global.Log("VK updated!");
		            // Same early-failure rule as the FB handler: report once and clear both flags.
		            if (catched != SocialTypes.CatchedErrors.None && updateCallback != null)
		            {
		            	updateCallback(catched);
		            	fbNeedUpdateCallback = false;
		            	vkNeedUpdateCallback = false;
		            }
		            // Mirror of the FB check: reports only when FB is no longer pending.
		            if (vkNeedUpdateCallback && !fbNeedUpdateCallback && vkNeedUpdateCallback)
		            {
		            	if (updateCallback != null) updateCallback(catched);
		            	Global.Log("VK callback!");
		            }
					vkNeedUpdateCallback = false;
		    });
		}
    }
    
    
    // Выйти из системы (сбросить данные для входа)
    public static void Logout()
    {
		// The plugin logouts run first; their FB_LOGOUT and VK_LOGOUT events arrive later in
		// listen and clear the friends lists and login flags there.
		vkLogout();
		fbLogout();
		user.serverId = "";
	    user.socialId = "";
	    user.name = "";       
	    user.photo = "";
	    uid = null;
		// Removes the uid that the private GetUser saved in PlayerPrefs.
		PlayerPrefs.DeleteKey("uid");
	}
	/// <summary>
	/// Set only when the plugin init call actually ran on Android; on other platforms, every
	/// wrapper calls the init again.
	/// </summary>
	private static bool vkInitiated = false;
	private static bool fbInitiated = false;
	
    /* FB-методы */
    
    // Проверить подключен ли пользователь к FB
    public static bool fbIsConnected()
    {
        // Initializes lazily, so callers need not have called Init; off Android this always
        // returns false.
        if (!fbInitiated) fbInit();
		bool ret = false;       
        if (Application.platform == RuntimePlatform.Android)
        {
            ret = SocialClass.CallStatic<bool>("fbIsConnected");
        }
        
        return ret;
    }
    
    // Вход ФБ
    public static void fbLogin(SocialTypes.ErrorReceiver receiver = null)
    {
        // listen later calls the receiver with None on FB_LOGIN or Cancel on FB_LOGINERROR; a
        // second call made before then replaces the first receiver.
        if (!fbInitiated) fbInit();
		fbLoginReceiver = receiver;
        // fbLogining keeps CheckStatus from calling needLoginDelegate while the plugin login is
        // under way.
        status.fbLogining = true;
        if (Application.platform == RuntimePlatform.Android)
        {
            SocialClass.CallStatic("fbLogin");
        }
    }
    
    // Отправка ссылки в FB

    public static void fbPostToWall()
    {
	    if (!fbInitiated) fbInit();
	    if (Application.platform == RuntimePlatform.Android)
        {
            // The first argument is the target id: empty here, and a friend id in
            // fbPostToFriendWall. The remaining texts come from PluginDefine.
            SocialClass.CallStatic("fbFeed", string.Empty, PluginDefine.FB_WALL_LINK, PluginDefine.FB_WALL_DESCRIPTION, 
				PluginDefine.FB_WALL_NAME, PluginDefine.FB_WALL_CAPTION, PluginDefine.FB_WALL_PICTURE);    
        }
    }
    
    public static void fbPostToFriendWall(string friendId)
    {
	    if (!fbInitiated) fbInit();
	    if (Application.platform == RuntimePlatform.Android)
        {
            SocialClass.CallStatic("fbFeed", friendId, PluginDefine.FB_FRIEND_WALL_LINK, PluginDefine.FB_FRIEND_WALL_DESCRIPTION, 
				PluginDefine.FB_FRIEND_WALL_NAME, PluginDefine.FB_FRIEND_WALL_CAPTION, PluginDefine.FB_FRIEND_WALL_PICTURE);    
        }
    }
    
    // Приглашение друга в FB
    public static void fbInviteFriend(string inviteUserId)
    {
		if (!fbInitiated) fbInit();
	    if (Application.platform == RuntimePlatform.Android)
        {
            SocialClass.CallStatic("fbInviteFriend", inviteUserId);    
        }
    }
    
    // Выход
    public static void fbLogout()
    {
		if (!fbInitiated) fbInit();
		if (Application.platform == RuntimePlatform.Android)
        {
            SocialClass.CallStatic("fbLogout");
        }
     }
    
    // Инициализация ФБ
    private static void fbInit()
    {
        // fbLogining is set even off Android, where fbInitiated stays false, so every later
        // wrapper call repeats this.
        status.fbLogining = true;
        if (Application.platform == RuntimePlatform.Android)
        {
        	SocialClass.CallStatic("fbInit",PluginDefine.fbApplicationId);
            fbInitiated = true;
        }
    }
    
    // Запрос информации о текущем пользователе
    private static void fbRequestUser()
    {
        // The request path asks for id, picture and name. The answer arrives as FB_USER or
        // FB_USERERROR and is parsed by fbParceUser.
        fbRequest("me?fields=id,picture,name", FB_USER, FB_USERERROR);
    }
    public static void fbUpdateFriends(SocialTypes.ErrorReceiver BackReceiver = null)
    {
	    // Stored statically, so a second update started before the first answer replaces the first
	    // receiver.
	    fbFriendsUpdatedDelegate = BackReceiver;
	    // Same request as fbRequestFriends, but tagged FB_UPDFRIENDS, so listen only refreshes the
	    // lists and calls the receiver without touching the login flags.
	    fbRequest("me/friends?fields=id,picture,name,installed", FB_UPDFRIENDS, FB_UPDERROR);
    }
    
    // Запрос списка друзей текущего пользователя
    private static void fbRequestFriends()
    {
        fbRequest("me/friends?fields=id,picture,name,installed", FB_FRIENDS, FB_FRIENDERROR);
    }    
    
    // Обертка для запроса информации об FB-пользователей
    private static void fbRequest(string key, int tag, int errorTag)
    {
		if (!fbInitiated) fbInit();
        if (Application.platform == RuntimePlatform.Android)
        {
            // listen handles this request under tag or errorTag, reading the JSON body separately
            // through fbGetMessage.
            SocialClass.CallStatic("fbRequest", key, tag, errorTag);
        }
    }
    
    // Обертка для получения JSON-строки с данными об FB-пользователей
    private static string fbGetMessage()
    {
		if (!fbInitiated) fbInit();
        string message = String.Empty;
        if (Application.platform == RuntimePlatform.Android)
        {
            // Returns the plugin's pending FB message, or an empty string off Android.
            message = SocialClass.CallStatic<string>("fbGetMessage");
        }
        return message;
    }
    
    /* ВК-методы */
    
    // Проверить подключен ли пользователь к ВК
    public static bool vkIsConnected()
    {
        // Same lazy pattern as fbIsConnected; off Android it returns false.
        if (!vkInitiated) vkInit();
		
		bool ret = false;        
        if (Application.platform == RuntimePlatform.Android)
        {
            ret = SocialClass.CallStatic<bool>("vkIsConnected");
        }
        return ret;
    }
    
    // Вход ВК
    public static void vkLogin(SocialTypes.ErrorReceiver receiver = null)
    {
		// listen calls the receiver with None on VK_LOGIN or Cancel on VK_LOGINERROR.
		if (!vkInitiated) vkInit();
		vkLoginReceiver = receiver;
        status.vkLogining = true;
        if (Application.platform == RuntimePlatform.Android)
        {
            SocialClass.CallStatic("vkLogin");
        }
    }
    
    // Отправка ссылки в ВК
    public static void vkPostToWall()
    {
        // Unlike the other VK wrappers, this and vkPostToFriendWall do not call vkInit first.
        if (Application.platform == RuntimePlatform.Android)
        {            
            SocialClass.CallStatic("vkPostOnWall", PluginDefine.VK_WALL_LINK, 0, 0);
        }
    }
    
    public static void vkPostToFriendWall(string friendId)
    {
	    if (Application.platform == RuntimePlatform.Android)
        {            
            SocialClass.CallStatic("vkPostOnFriendWall", friendId, PluginDefine.VK_FRIEND_WALL_LINK, 0, 0);
        }
    }
    
    // Приглашение друга в ВК
    public static void vkInviteFriend(string inviteUserId)
    {
		if (!vkInitiated) vkInit();
	    if (Application.platform == RuntimePlatform.Android)
        {
            SocialClass.CallStatic("vkInviteFriend", inviteUserId, 0, 0);    
        }
    }    
    
    // Выход
    public static void vkLogout()
    {
        if (!vkInitiated) vkInit();
        if (Application.platform == RuntimePlatform.Android)
        {
            SocialClass.CallStatic("vkLogout");
        }
    }
    
     // Инициализация ВК
    private static void vkInit()
    {
        // Like fbInit, this sets vkLogining on every platform, while vkInitiated becomes true only
        // on Android.
        status.vkLogining = true;
        if (Application.platform == RuntimePlatform.Android)
        {
            SocialClass.CallStatic("vkInit", PluginDefine.vkApplicationId);   
            vkInitiated = true;
        }
    }
    
    // Запрос информации о текущем пользователе
    private static void vkRequestUser()
    {
        // The query lists the profile fields that vkParceUser reads; the answer arrives as VK_USER
        // or VK_USERERROR.
        vkRequest("https://api.vk.com/method/users.get?fields=uid,screen_name,first_name,last_name,sex,bdate,country,photo,photo_medium_rec&uids=", VK_USER, VK_USERERROR);
    }
    
    // Запрос списка друзей текущего пользователя
    private static void vkRequestFriends()
    {
        // First step of the VK friends load. VK_FRIENDS then triggers
        // vkRequestFriendsWithApplication, and only that second answer sets vkFriendsGet.
        vkRequest("https://api.vk.com/method/friends.get?fields=uid,screen_name,photo,photo_medium_rec&uid=", VK_FRIENDS, VK_FRIENDERROR);
    }
    
    // Запрос списка друзей с установленным приложением
    private static void vkRequestFriendsWithApplication()
    {
        // The answer holds only the ids of app users, which are matched against the list already
        // in vkFriends, so this must follow a friends load.
        vkRequest("https://api.vk.com/method/friends.getAppUsers?uid=", VK_APPFRIENDS, VK_FRIENDERROR);
    }
    
    /// <summary>
    /// Update variant of the two-step load, using VK_UPDFRIENDS and then VK_UPDAPPFR; both steps
    /// report failure as VK_UPDERROR.
    /// </summary>
    private static void vkUpdateFriends(SocialTypes.ErrorReceiver BackReceiver = null)
    {
        vkFriendsUpdatedDelegate = BackReceiver;
        vkRequest("https://api.vk.com/method/friends.get?fields=uid,screen_name,photo,photo_medium_rec&uid=", VK_UPDFRIENDS, VK_UPDERROR);
    }
    
    private static void vkUpdateFriendsWithApplication()
    {
        vkRequest("https://api.vk.com/method/friends.getAppUsers?uid=", VK_UPDAPPFR, VK_UPDERROR );
    }
    
    // Обертка для запроса информации об VK-пользователей
    private static void vkRequest(string key, int tag, int errorTag)
    {
		// Same wrapper as fbRequest with the VK init flag; here key is a full request URL rather
		// than a path.
		if (!vkInitiated) vkInit();
        if (Application.platform == RuntimePlatform.Android)
        {
            SocialClass.CallStatic("vkRequest", key, tag, errorTag);
        }
    }
    
    // Обертка для получения JSON-строки с данными об VK-пользователей
    private static string vkGetMessage()
    {
        if (!vkInitiated) vkInit();
		string message = String.Empty;
        if (Application.platform == RuntimePlatform.Android)
        {
            // listen reads this before its switch for every event, whichever network the event
            // concerns.
            message = SocialClass.CallStatic<string>("vkGetMessage");
        }
        return message;
    }
    
    /* Метод отлова информации из социальных сошалок */
    void listen(string arg)
    {
	// Both messages are pulled before the code is examined, so every event reads the pending FB
	// and VK message even when only one is used.
	string fbMessage = fbGetMessage();
	string vkMessage = vkGetMessage();
        // The argument is the decimal code chosen through fbRequest, vkRequest or the plugin's
        // login handling.
        switch (int.Parse(arg))
        {
	    case FB_ERROR:
		break;
	    /* Обработка авторизации FB */
            case FB_LOGIN:
                // The login receiver runs first. The flags then switch from logining to logged in,
                // and CheckStatus runs before the profile is requested.
                if (fbLoginReceiver != null) fbLoginReceiver(SocialTypes.CatchedErrors.None);
                status.fbLogining = false;
                status.fbLogin = true;
		        CheckStatus();
                // Starts the FB chain: FB_USER posts the profile and asks for friends, and success
                // needs both results plus the server profile.
                fbRequestUser();
                break;
            case FB_LOGINERROR:
                // A failed or cancelled login clears both FB login flags, which can make
                // CheckStatus call needLoginDelegate.
                if (fbLoginReceiver != null) fbLoginReceiver(SocialTypes.CatchedErrors.Cancel);
                status.fbLogining = false;
                status.fbLogin = false;
                CheckStatus();
                break;
                
            /* Обработка выхода FB */
            case FB_LOGOUTING:
                break;
            // Logout drops the FB friends and rebuilds the merged lists without them; CheckStatus
            // is not called here.
            case FB_LOGOUT:
                fbFriends = null;
                status.fbLogin = false;
                mergeFriends();
                break;
                
            case FB_REQUEST:
                break;
                
            case FB_FEED:
                break;
                
               
            case FB_USER:
                // The parsed profile is kept in fbUser so that a later VK profile post can include
                // fbid.
                fbUser = fbParceUser(fbMessage);
                // StartCoroutine runs SendFBUserData up to its first yield right away, so the
                // server post is already sent when fbRequestFriends is called below. Its callback
                // later sets fbUserDataSend or Error.
                StartCoroutine(SendFBUserData(
                    delegate (SocialTypes.CatchedErrors rec)
                    {
                        if (rec == SocialTypes.CatchedErrors.None)
                        {
                            status.fbUserDataSend = true;                            
                            CheckStatus();
                        }
                        else
                        {
                            Global.Log("STATUS ERROR 2");
                            status.Error = true;
                            CheckStatus();
                        }
                    }));
                fbRequestFriends();
                // fbUserDataGet is set at once, while fbUserDataSend comes from the coroutine and
                // fbFriendsGet from FB_FRIENDS, in either order.
                status.fbUserDataGet = true;                               
                CheckStatus();
                break;
                
            case FB_USERERROR:
                Global.Log("STATUS ERROR 3");
                // Any FB request failure during login sets Error; CheckStatus then clears all
                // flags and reports UnknownError.
                status.Error = true;
                CheckStatus();
                break;
                
            case FB_FRIENDS:
                // Friends are parsed and merged before fbFriendsGet is set, so the lists are ready
                // when success fires.
                fbParceFriends(fbMessage);
                mergeFriends();
                status.fbFriendsGet = true;
                CheckStatus();
                break;
                
            case FB_FRIENDERROR:
                Global.Log("STATUS ERROR 4");
                status.Error = true;
                CheckStatus();
                break;
                
            case FB_UPDFRIENDS:
                fbParceFriends(fbMessage);
                mergeFriends();
                // The update path reports None after merging and leaves the login flags alone.
                if (fbFriendsUpdatedDelegate != null) fbFriendsUpdatedDelegate(SocialTypes.CatchedErrors.None);
                break;
                
            case FB_UPDERROR:
                
                if (fbFriendsUpdatedDelegate != null) 
	            {
		            
		            // Any update failure is reported as NetworkError, whatever the plugin
		            // returned.
		            fbFriendsUpdatedDelegate(SocialTypes.CatchedErrors.NetworkError);
	            }
                break;
            
            /* Обработка авторизации VK */
            case VK_ERROR:
                break;

            case VK_LOGIN:
                if (vkLoginReceiver != null) vkLoginReceiver(SocialTypes.CatchedErrors.None);
                // The profile request goes out before the flags change; VK_USER then follows the
                // same post-then-friends steps as FB_USER.
                vkRequestUser();
                status.vkLogining = false;
                status.vkLogin = true;
                CheckStatus();
                Global.Log("VK_LOGIN");
                break;
            
            // Same as FB_LOGINERROR: the receiver gets Cancel and both VK login flags are cleared.
            case VK_LOGINERROR:
                if (vkLoginReceiver != null) vkLoginReceiver(SocialTypes.CatchedErrors.Cancel);
                Global.Log("VK_LOGINERROR");
                status.vkLogining = false;
                status.vkLogin = false;
                CheckStatus();
                break;

            /* Обработка выхода VK */
            case VK_LOGOUTING:
                break;

            // Unlike FB_LOGOUT, this also runs CheckStatus, which can call needLoginDelegate when
            // no network remains.
            case VK_LOGOUT:
                vkFriends = null;
                mergeFriends();
                status.vkLogin = false;
                CheckStatus();
                break;

            case VK_REQUEST:
                break;
                
            case VK_FEED:
                break;
                
            case VK_USER:
                // Kept in vkUser so that a later FB profile post can include vkid.
                vkUser = vkParceUser(vkMessage);
                Global.Log("VK_USER: " + vkMessage);
                // Same pattern as FB_USER: the post starts immediately, and its callback sets
                // vkUserDataSend or Error.
                StartCoroutine(SendVKUserData(
                    delegate (SocialTypes.CatchedErrors rec)
                    {
                        if (rec == SocialTypes.CatchedErrors.None)
                        {
                            status.vkUserDataSend = true;                            
                            CheckStatus();
                        }
                        else
                        {
                            Global.Log("STATUS ERROR 5");
                            status.Error = true;
                            CheckStatus();
                        }
                    }));
                vkRequestFriends();
                status.vkUserDataGet = true;                               
                CheckStatus();
                break;
                
            case VK_USERERROR:
                Global.Log("STATUS ERROR 6");
                status.Error = true;
                CheckStatus();
                break; 
                
            case VK_FRIENDS:                
                vkParceFriends(vkMessage);                
                // VK friends take two round trips: this answer only fills vkFriends, and the
                // app-user ids come back as VK_APPFRIENDS.
                vkRequestFriendsWithApplication();                
                break;
                
            case VK_APPFRIENDS:               
                // App users are marked inside vkFriends and merged, and only then is vkFriendsGet
                // set for CheckStatus.
                vkFriends = vkParceShowInstalledApp(vkFriends, vkMessage);                    
                mergeFriends();               
                status.vkFriendsGet = true;
                CheckStatus();
                break;
                
            case VK_FRIENDERROR:
                Global.Log("STATUS ERROR 7");
                status.Error = true;
                CheckStatus();
                break;
            
            // Update path: parsing replaces vkFriends, then the app-user ids are requested with
            // the update codes.
            case VK_UPDFRIENDS:
                vkParceFriends(vkMessage);
                vkUpdateFriendsWithApplication();
                break;
                
            case VK_UPDAPPFR:
                vkFriends = vkParceShowInstalledApp(vkFriends, vkMessage);                    
                mergeFriends();
                // Calls the receiver stored by vkUpdateFriends; when the update was started by
                // UpdateFriends, that is its lambda.
                if (vkFriendsUpdatedDelegate != null) vkFriendsUpdatedDelegate(SocialTypes.CatchedErrors.None);
                break;
                
            case VK_UPDERROR:
                if (vkFriendsUpdatedDelegate != null) 
	            {
		            
		            vkFriendsUpdatedDelegate(SocialTypes.CatchedErrors.NetworkError);
	            }
                break;
        }
    }
    
    /// <summary>
    /// CheckSubscriptionOnServer picks one of these from the text before the '@' in the server
    /// reply.
    /// </summary>
    public enum SubscriptionState{
		AddedTrial,
		NotExpiredTrial,
		NotExpired,
		ExpiredTrial,
		Expired        
    }
    
    /// <summary>
    /// Subscription endpoints; both carry gameId.
    /// </summary>
    public static string URL_SEND_SUBSCRIPTION = PluginDefine.serverAddress + "/release_subscription/set_subscription.php?gid=" + PluginDefine.gameId;
    public static string URL_GET_SUBSCRIPTION = PluginDefine.serverAddress + "/release_subscription/get_subscription_and_date.php?gid=" + PluginDefine.gameId;
    
    
    /* Делегаты и методы модуля SocialFacade. */
    public static void setStartWaitingDelegate(SocialTypes.Receiver receiver)
    {
        // Unlike Init, these setters store the value as given, including null.
        startWaitingDelegate = receiver;
    }
    public static void setNeedLoginDelegate(SocialTypes.Receiver receiver)
    {
        needLoginDelegate = receiver;
    }
    public static void setSuccessDelegate(SocialTypes.Receiver receiver)
    {
        successDelegate = receiver;
    }
    public static void setErrorCatchingDelegate(SocialTypes.ErrorReceiver receiver)
    {
        catchErrorDelegate = receiver;
    }

    public void Awake()
    {
        // Only the first instance registers; any further SocialFacade leaves the statics and the
        // plugin registration unchanged.
        if (instance == null)
        {
            instance = this;
		
    	    if (Application.platform == RuntimePlatform.Android)
    	    {
    		    SocialClass = new AndroidJavaClass(PluginDefine.socialClassName);
    		    MainClass = new AndroidJavaClass(PluginDefine.mainClassName);
    		    // The plugin receives this GameObject's name and the method name listen, which is
    		    // how event codes reach listen; the name is read at registration time.
    		    SocialClass.CallStatic("registerReciever", gameObject.name, "listen");
			}
			// Init runs here only when InterfaceScript reports no social connection, wiring the
			// MasterNetwork handlers as the four delegates.
			if (!InterfaceScript.isConnectedToSocial)
				SocialFacade.Init( new SocialTypes.Receiver(MasterNetwork.waitingDelegate), new SocialTypes.Receiver(MasterNetwork.loginInSocialSuccess), new SocialTypes.Receiver(MasterNetwork.chooseSocialNetworkDelegate), new SocialTypes.ErrorReceiver (MasterNetwork.socialErrorDelegate));
        }
    }

    // Use this for initialization
    void Start()
    {
    }
    
    // Update is called once per frame
    void Update()
    {
	// The login timer runs only during an attempt. When it drops below zero, Error is set and
	// CheckStatus clears all flags, which also stops this countdown.
	if (status.NeedCallBack)
	{
		fullWorkTime -= Time.deltaTime;
		if (fullWorkTime < 0)
		{
			Global.Log("STATUS ERROR 1");
		    status.Error = true;
		    CheckStatus();
            }
	}
	// For example, at 60 frames per second getToken is tried about 240 times; once a token is
	// held, each of those calls returns at once.
	if (getTokenTime > 0f)
	{
		getTokenTime -= Time.deltaTime;
		getToken();		
	}
    }
    
    
        
    /* Получить информацию о пользователя */
    private static IEnumerator GetUser(SocialTypes.ErrorReceiver resultReceiver = null)
    {
        // This private parameterless overload differs from the public GetUser(string, ...), which
        // starts GetUserInfo. After one success it skips the request entirely.
        if (!UserInfoLoaded)
        {
            // Задаем данные для запроса
            WWWForm form = new WWWForm();
            // A known uid is sent alone; otherwise whichever social ids are non-null are sent
            // instead.
            if (uid != null)
            {
                form.AddField("uid", uid);
            }
            else
            {
                if (vkUser.socialId != null)
                    form.AddField("vkid", vkUser.socialId);
                if (fbUser.socialId != null)
                    form.AddField("fbid", fbUser.socialId);
            }
            // Отправляем запрос
            WWW request = new WWW(URL_GET_USER, form);
            // The coroutine pauses here until the WWW request completes, and the receiver is
            // called only after that.
            yield return request;

            // Если произошла ошибка, то возвращаем ошибку
            if (request.error != null)
            {
                if (resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.NetworkError);
                Global.Log("Get user error:" + request.error);
            }
            else
            {
            try
            {
                JsonData jd = JsonMapper.ToObject(request.text);
                // Server numbers arrive as strings and are converted with int.Parse; only
                // JsonException is caught here. A reply without response still reports None and
                // marks the user loaded.
                if (jd.ContainsKey("response") && jd["response"] != null)
                {
                    user.serverId = (string)jd["response"][0]["id"];
                    uid = (string)jd["response"][0]["id"];
                    user.name = (string)jd["response"][0]["name"];
                    user.photo = (string)jd["response"][0]["photo"];
                    user.games = int.Parse((string)jd["response"][0]["games"]);
                    Global.Log("wins");
                    user.wins = int.Parse((string)jd["response"][0]["wins"]);
                    Global.Log("loses");
                    user.losses = int.Parse((string)jd["response"][0]["losses"]);
                    // The uid is stored in PlayerPrefs under "uid", the key Logout deletes.
                    PlayerPrefs.SetString("uid", uid);
                    
                }
            }
            catch (JsonException e)
            {
                Global.Log("Get user parse error" + e.Message);
                if (resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.ParceError);
                yield break;
            }
            // Вызываем сообщение о том, что запрос завершен успешно
            if (resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.None);
            // Set only after a successful pass, so network or parse failures leave it false and a
            // later call tries again.
            UserInfoLoaded = true;
            }
        }  
    }
    
    
    // Отправка информации о vk-пользователе на сервер
    
    private IEnumerator SendVKUserData(SocialTypes.ErrorReceiver resultReceiver = null)
    {
        // Задаем данные для запроса
        Global.Log("send vk user data");
        // Posts the VK profile to URL_ADD_USER; the server replies with the uid as plain text.
        WWWForm form = new WWWForm();
        // The current uid and the FB id go along when known, so logging in to a second network
        // posts both ids.
        if (uid != null)
            form.AddField("uid", uid);
        if (fbUser.socialId != null)
        {
            form.AddField("fbid", fbUser.socialId);
        }
        form.AddField("vkid", vkUser.socialId);
        form.AddField("name", vkUser.name);
        form.AddField("photo", vkUser.photo);
        // androidToken starts as an empty string rather than null, so this field is posted even
        // when no token was obtained.
        if (androidToken != null)
        {
	        form.AddField("user_android_token", androidToken);
        }
        // Если есть необходимые данные, отправляем запрос
        
            // Отправляем запрос
            WWW request = new WWW(URL_ADD_USER, form);
            // The post is sent when the coroutine starts, and the rest runs after the reply
            // arrives.
            yield return request;

            // Если произошла ошибка, то возвращаем ошибку
            if (request.error == null)
            {
                int Num;
                // A reply that is not an integer is reported as ParceError, and no profile fetch
                // is started.
                if (int.TryParse(request.text, out Num))
                {
                    uid = Num.ToString();
                    // This is the public GetUser, which starts GetUserInfo. Its callback copies
                    // userInfo into user and sets UserDataGet, the last flag CheckStatus needs.
                    GetUser(uid,
                    delegate(SocialTypes.CatchedErrors rec)
                    {
                        if (rec == SocialTypes.CatchedErrors.None)
                        {
                            user = userInfo;
                            status.UserDataGet = true;
                            CheckStatus();
                        }
                        else
                        {
                            Global.Log("STATUS ERROR 1");
                            status.Error = true;
                            Global.Log("GetUser data from server error");
                            CheckStatus();
                        }
                    });
                    Global.Log("Get new uid: " + request.text);
                    // resultReceiver gets None as soon as the uid is known, before the profile
                    // fetch finishes; in listen, that sets vkUserDataSend.
                    if (resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.None);
                }
                else
                {
                    Global.Log("Get new uid error: " + request.text);
                    if (resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.ParceError);
                }
             
            }
            else
            {
                Global.Log("Send vk user error:" + request.error);
                if (resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.NetworkError);
            }
   
    }
    
    
    
    // Отправка информации о fb-пользователе на сервер
    private IEnumerator SendFBUserData(SocialTypes.ErrorReceiver resultReceiver = null)
    {
        // Задаем данные для запроса
        WWWForm form = new WWWForm();
        // Mirror of SendVKUserData for FB: the own fbid, name and photo, plus vkid and uid when
        // known.
        if (uid != null)
            form.AddField("uid", uid);
        if (vkUser.socialId != null)
        {
            form.AddField("vkid", vkUser.socialId);
        }
        form.AddField("fbid", fbUser.socialId);
        form.AddField("name", fbUser.name);
        form.AddField("photo", fbUser.photo);
        if (androidToken != null)
        {
	        form.AddField("user_android_token", androidToken);
        }
        // Если есть необходимые данные, отправляем запрос
        
            // Отправляем запрос
            WWW request = new WWW(URL_ADD_USER, form);
            yield return request;

            // Если произошла ошибка, то возвращаем ошибку
            if (request.error == null)
            {
                int Num;
                if (int.TryParse(request.text, out Num))
                {
                    uid = Num.ToString();
                    // Same flow as the VK version: the fetched profile becomes user and
                    // UserDataGet is set, while a failure sets Error.
                    GetUser(uid,
                    delegate(SocialTypes.CatchedErrors rec)
                    {
                        if (rec == SocialTypes.CatchedErrors.None)
                        {
                            user=userInfo;
                            status.UserDataGet = true;
                            CheckStatus();
                        }
                        else
                        {
                            Global.Log("STATUS ERROR 8");
                            status.Error = true;
                            Global.Log("GetUser data from server error");
                            CheckStatus();
                        }
                    });
                    if (resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.None);
                }
                else
                {
                    Global.Log("Get new uid error: " + request.text);
                    if (resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.ParceError);
                }
            
             
            }
            else
            {
                Global.Log("Send vk user error:" + request.error);
                if (resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.NetworkError);
            }
        
    }
    
    /// <summary>
    /// The date is saved locally before the request, so if the post fails,
    /// ResolveUnsendedSubscriptions can send it again later.
    /// </summary>
    public static void UpdateSubscription(string userId, DateTime subscriptionDate, int expirationPeriod,
										   SocialTypes.ErrorReceiver resultDelegate = null)
    {
		// The preference key is userId, and the value is the date text from DateTime.ToString,
		// read back later with DateTime.Parse.
		PluginMessageReciever.setPreference(userId, subscriptionDate.ToString());
		// Needs instance, so this works only after Awake has run.
		instance.StartCoroutine(UpdateSubscriptionOnServer(userId, subscriptionDate, expirationPeriod, resultDelegate));
	}
	public static IEnumerator UpdateSubscriptionOnServer(string userId, DateTime subscriptionDate, int expirationPeriod,
														 SocialTypes.ErrorReceiver resultReceiver = null)
	{
		WWWForm form = new WWWForm();
		form.AddField("userId", userId);
		form.AddField("subscriptionDate", subscriptionDate.ToString());
		form.AddField("expirationPeriod", expirationPeriod.ToString());
		WWW request = new WWW(URL_SEND_SUBSCRIPTION, form);
		yield return request;
		
		if(request.error != null)
		{
			Global.Log("Update Subscription error:" + request.error.ToString());
			if(resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.NetworkError);
		}else{
			if(resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.None);
			// The pending date is cleared only after the server accepted it; after a network error
			// it stays saved.
			PluginMessageReciever.setPreference(userId, string.Empty);
		}
	}
	/// <summary>
	/// Default state until CheckSubscriptionOnServer parses a reply.
	/// </summary>
	public static SubscriptionState subscriptionState = SubscriptionState.Expired;
    /// <summary>
    /// Starts at the current time and is replaced only when a reply contains an '@' part.
    /// </summary>
    public static DateTime subscriptionExpirationDate = new DateTime ( DateTime.Now.Ticks );
    public static void CheckSubscription(string userId, DateTime currentDate, int trialPeriod,
										   SocialTypes.ErrorReceiver resultDelegate = null)
    {
		instance.StartCoroutine(CheckSubscriptionOnServer(userId, currentDate, trialPeriod, resultDelegate));
	}
	/// <summary>
	/// Posts the given date and trial length. The reply is expected as a state name, '@' and a
	/// date; for example, NotExpiredTrial followed by '@' and a date sets NotExpiredTrial and
	/// parses that date.
	/// </summary>
	public static IEnumerator CheckSubscriptionOnServer(string userId, DateTime currentDate, int trialPeriod, SocialTypes.ErrorReceiver resultReceiver = null)
	{
		WWWForm form = new WWWForm();
		form.AddField("userId", userId);
		form.AddField("expirationDate", currentDate.ToString());
		form.AddField("trialPeriod", trialPeriod.ToString());
		WWW request = new WWW(URL_GET_SUBSCRIPTION, form);
		yield return request;
		
		if(request.error != null)
		{
			Debug.Log("Check Subscription error:" + request.error.ToString());
			if(resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.NetworkError);
		}
		else
		{
			bool error = false;
			string[] answer = request.text.Split('@');
			// A reply without '@' keeps the old expiration date and is reported as ParceError,
			// though a valid state name before it is still applied.
			if (answer.Length > 1)
				subscriptionExpirationDate = DateTime.Parse(answer[1]);
			else 
				error = true;

			switch(answer[0])
			{
				case "AddedTrial":
					subscriptionState = SubscriptionState.AddedTrial;
					break;
				case "NotExpiredTrial":
					subscriptionState = SubscriptionState.NotExpiredTrial;
					break;
				case "NotExpired":
					subscriptionState = SubscriptionState.NotExpired;
					break;
				case "Expired":
					subscriptionState = SubscriptionState.Expired;
					break;
				case "ExpiredTrial":
					subscriptionState = SubscriptionState.ExpiredTrial;
					break;
				// An unknown state name leaves subscriptionState unchanged and is reported as
				// ParceError.
				default:
					error = true;
					break;
			}
			if(resultReceiver != null)
				if (error)
				{
					resultReceiver(SocialTypes.CatchedErrors.ParceError);
				}
				else
				{
					resultReceiver(SocialTypes.CatchedErrors.None);
				}
		}
	}
	public static void ResolveUnsendedSubscriptions(string userId, int expirationPeriod, 
													SocialTypes.ErrorReceiver resultReceiver = null)
	{
		// Reads the date saved by UpdateSubscription; an empty or null value means nothing is
		// pending, and the receiver gets None immediately.
		string unsendedDate = PluginMessageReciever.getPreference(userId);
		if (unsendedDate != string.Empty && unsendedDate != null)
		{
			// Resends through UpdateSubscriptionOnServer, which clears the saved date once the
			// server accepts it.
			instance.StartCoroutine(UpdateSubscriptionOnServer(userId, DateTime.Parse (unsendedDate), 
															   expirationPeriod, resultReceiver));
			
		}
		else
		{
			if (resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.None);
		}
	}
    
	/** 
	 * Отправление сообщения на сервер PUSH-уведомлений.
	 * Если данная идентификационная запись есть в БД и на устройствах выставлено значение включения
	 * уведомлений, пользователю приходит push-сообщение.
	 * @id идентификатор ВКонтакте, на который будет отправлено сообщение
	 * @message текст сообщения для iOs
	 * @messageAndroid текст сообщения для Android
	 * @title заголовок для Android
	 * */
	public static void PushNotificationMessage(string id, string iOsMessage, string androidMessage, string androidTitle, string androidParameter = "0")
	{
		// These wrappers only start a coroutine on instance; results come back through the
		// receiver or through static fields, never as return values.
		instance.StartCoroutine(PushMessage(id, iOsMessage, androidMessage, androidTitle, androidParameter));
	}
	/** 
	 * Отправка сохранения на сервер *
	 * @sessionId уникальный идентификатор сессии
	 * @save сохранение
	 * */
	public static void SendSave(ulong sessionId, byte[] save, SocialTypes.ErrorReceiver resultReceiver = null)
	{
		instance.StartCoroutine(SendSaveInfo(sessionId, save, resultReceiver));
	}
	/** 
	 * Получить сохранение последней оффлайн игры на сервере. 
	 * Данный метод получения может использоваться в любом режиме. *
	 * @SessionId уникальный идентификатор сессии
	 */
	public static void GetSave(ulong SessionId, SocialTypes.ErrorReceiver getSaveDelegate = null)
	{
		instance.StartCoroutine(GetSaveInfo(SessionId, getSaveDelegate));
	}
	/** 
	 * Отправить данные сессии для оффлайна. 
	 * Соответствие запроса состоянию в сессии
	 * 2 -> Оффлайн
	 * 4 -> Нужно сделать ход
	 * 
	 * @sessionId Уникальный идентификатор сессии
	 * @state Настройки сессии
	 * 2 -> Оффлайн
	 * 4 -> Нужно сделать ход
	 * @stamp Временная метка сессии
	 * */
	public static void SendSession(ulong sessionId, int state, int stamp, SocialTypes.ErrorReceiver resultReceiver = null)
	{
		instance.StartCoroutine(SendSessionInfo(sessionId, state, stamp, resultReceiver));
	}
	
	/** 
	 * Отправить данные сессии для оффлайна. 
	 * Соответствие запроса состоянию в сессии
	 * 2 -> Оффлайн
	 * 4 -> Нужно сделать ход
	 * 
	 * @session Данные сессии
	 * @state Настройки сессии
	 * 2 -> Оффлайн
	 * 4 -> Нужно сделать ход
	 * @stamp Временная метка сессии
	 * */
	public static void SendSession(SocialTypes.Session session, SocialTypes.ErrorReceiver resultReceiver = null)
	{
		// Unpacks the session struct into the same coroutine used by the id-based overload.
		instance.StartCoroutine(SendSessionInfo(session.sessionId, session.state, session.stamp, resultReceiver));
	}
	
	/** 
	 * Отправить запрос на получение данных сессии оффлайнового вида.
	 * @SessionId Значение идентификатора сессии
	 * */
	public static void GetSession(ulong SessionId, SocialTypes.ErrorReceiver resultDelegate = null)
	{
		instance.StartCoroutine(GetSessionInfo(SessionId, resultDelegate));
	}
	
	/// <summary>
	/// All ids go out in one request; see GetSessionsListInfo for the format.
	/// </summary>
	public static void GetSessionsList(ulong[] SessionId, SocialTypes.ErrorReceiver resultDelegate = null)
	{
		instance.StartCoroutine(GetSessionsListInfo(SessionId, resultDelegate));
	}
	
	/** 
	 * Отправить запрос на добавление ачивки пользователю 
	 * @AchievmentId тег ачивки
	 * @Value значение ачивки
	 * */
	public static void SendAchievment(int AchievmentId, int Value = 0, SocialTypes.ErrorReceiver resultDelegate = null)
	{
		// SendAchievmentInfo identifies the player by the static uid, which is set once a profile
		// post has returned one.
		instance.StartCoroutine(SendAchievmentInfo(AchievmentId, Value, resultDelegate));
	}
	
	/** 
	 * Отправить запрос на получение информацию об ачивках пользователя
	 * */
	public static void GetAchievments(SocialTypes.ErrorReceiver resultDelegate = null)
	{
		instance.StartCoroutine(GetAchievmentsInfo(resultDelegate));
	}
	
	/** 
	 * Отправить информацию об игровом пакете на сервер
	 * Соответствие состоянию в пакете:
	 * 0 -> Нет пакета
	 * 1 -> Заморожен
	 * 2 -> Активен
	 * 
	 * @freeGames Количество игр из бесплатного пакета на текущий момент
	 * @pay Количество покупных игр
	 * @state Состояние пакета
	 */
	public static void SendBill(int freeGames, int pay = 0, int state = 0, SocialTypes.ErrorReceiver resultDelegate = null)
	{
		instance.StartCoroutine(SendBillInfo(freeGames, pay, state, resultDelegate));
	}
	
	/** 
	 * Отправить запрос на получение информации о игровом пакете пользователя
	 * */
	public static void GetBill(SocialTypes.ErrorReceiver resultDelegate = null)
	{
		instance.StartCoroutine(GetBillInfo(resultDelegate));
	}
	
	/** 
	 * Отправить статистику об игре победителя и проигравшего
	 * @result Результат игры
	 * @uid Идентификатор победителя на сервере
	 * @enemyUid Идентификатор проигравшего на сервере 
	 * @points Очки победителя
	 * @enemyPoints Очки проигравшего
	 * */
	public static void SendStatistic(SocialTypes.GameResult result, int uid, int enemyUid, int points = 0, int enemyPoints = 0, SocialTypes.ErrorReceiver resultDelegate = null, string comment = "")
	{
		instance.StartCoroutine(SendStatisticInfo(result, uid, enemyUid, points, enemyPoints, resultDelegate, comment));
	}
	/// <summary>
	/// Filled by GetUserInfo; the login flow copies it into user once the server uid is known.
	/// </summary>
	public static SocialTypes.User userInfo = new SocialTypes.User();
    
    /** 
	 * Отправляет запрос на получение информации о пользователе.
	 * @userId Уникальный идентификатор на сервере
     * @resultDelegate Обработчик результата
	 * */
	public static void GetUser(string userId, SocialTypes.ErrorReceiver resultDelegate = null)
	{
        // Unlike the private parameterless GetUser, this always sends a request and writes to
        // userInfo, not to user.
        instance.StartCoroutine(GetUserInfo(userId, resultDelegate));
	}
	
	/** 
	 * Получить информацию об установленных друзей
	 * */
	public static void UpdateFriendsStatistics(SocialTypes.ErrorReceiver resultDelegate = null)
	{
		// mergeFriends calls this after every merge.
		instance.StartCoroutine(UpdateFriendsStatisticsInfo(resultDelegate));
	}
	
	/** 
	 * Отправить сообщение пользователю
	 * @message текст сообщения
	 * @userId идентификатор получателя
	 * @senderId идентификатор отправителя
	 * */
	public static void SendMessage(string message, string userId, string senderId, SocialTypes.ErrorReceiver resultDelegate = null)
	{
		instance.StartCoroutine(SendMessageToServer(message, userId, senderId, resultDelegate));
	}
	
	/** 
	 * Получить список сообщений для уточнённого пользователя
	 * @userId идентификатор пользователя
	 * */
	public static void GetMessage(string userId, SocialTypes.ErrorReceiver resultDelegate = null)
	{
		instance.StartCoroutine(GetMessageFromServer(userId, resultDelegate));
	}
	
	/// <summary>
	/// The status is applied to user and passed to statusUpdateDelegate before the server answers.
	/// </summary>
	public static void UpdatePlayerStatus(string userId, SocialTypes.PlayerStatus status, SocialTypes.StatusReceiver statusUpdateDelegate, SocialTypes.ErrorReceiver resultDelegate = null)
	{
		instance.StartCoroutine(UpdatePlayerStatusInfo(userId, status, statusUpdateDelegate ,resultDelegate));
	}
	
	public static void GetFriendsStatus(SocialTypes.ErrorReceiver resultDelegate = null)
	{
		instance.StartCoroutine(GetFriendsStatusInfo(resultDelegate));
	}
	
	/** 
	 * Отправляет сообщение на сервер PUSH-уведомлений.
	 * @id идентификатор ВКонтакте, кому будет отправлено сообщение.
	 * @message текст сообщения для отправки на устройства с платформой IOS.
	 * @messageAndroid текст сообщения для отправки на устройства с платформой Android.
	 * @title заголовок сообщения для отображения на устройствах с платформой Android.
	 * */
	public static string lastMessage;
	/// <summary>
	/// Only logs the outcome: there is no receiver, and isLastTransactionToServerSuccessful is left
	/// unchanged.
	/// </summary>
	public static IEnumerator PushMessage(string id, string iOsMessage, string androidMessage, string androidTitle, string androidParameter = "0")
	{
		WWWForm form = new WWWForm();
		form.AddField("uid", id.ToString());
		form.AddField("message", iOsMessage);					
		form.AddField("messageAndroid", androidMessage);
		form.AddField("title", androidTitle);
		form.AddField("type", androidParameter);
		
		WWW request = new WWW(URL_PUSH_MESSAGE, form);
		yield return request;
		
		if(request.error != null)
		{
			Global.Log("Push send error:" + request.error);
		}else{
			Global.Log("Push message sended:" + request.text);
		}
	}
	
	/** 
	 * Отправка сохранения на сервер * 
	 * */
	public static IEnumerator SendSaveInfo(ulong sessionId, byte[] save, SocialTypes.ErrorReceiver resultReceiver = null)
	{
		WWWForm form = new WWWForm();
		form.AddField("sessionId", sessionId.ToString());
		// The save bytes go as a multipart file part named save.sv rather than as a text field.
		form.AddBinaryData("save", save, "save.sv");
		
		WWW request = new WWW(URL_SEND_SAVE, form);
		yield return request;
		
		if(request.error != null)
		{
			// Save uploads update the shared success flag in both outcomes.
			isLastTransactionToServerSuccessful = false;
			if(resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.NetworkError);
		}else{
			isLastTransactionToServerSuccessful = true;
			if(resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.None);
		}
	}
	
	/** 
	 * Получить сохранение последней оффлайн игры на сервере. 
	 * Данный метод получения может использоваться в любом режиме. *
	 * */
	public static byte[] savedResultFromServer;
	/// <summary>
	/// On success, the whole response body is copied into savedResultFromServer; an empty body
	/// gives a zero-length array, not null.
	/// </summary>
	public static IEnumerator GetSaveInfo(ulong SessionId, SocialTypes.ErrorReceiver resultReceiver = null)
	{
		WWWForm form = new WWWForm();
		form.AddField("session", SessionId.ToString());
		WWW request = new WWW(URL_GET_SAVE, form);
		yield return request;
		if(request.error != null)
		{
			Global.Log("Get Session info error:" + request.error);
			isLastTransactionToServerSuccessful = false;
			if(resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.NetworkError);
		}else{
			Global.Log("Get save len:" + request.text.Length.ToString());
			// A fresh array is made for each download, so a caller still holding the previous save
			// keeps it unchanged.
			savedResultFromServer = new byte[request.bytes.Length];
			request.bytes.CopyTo(savedResultFromServer, 0);
			isLastTransactionToServerSuccessful = true;
			if(resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.None);
		}
	}
	
	/** 
	 * Отправить данные сессии для оффлайна. 
	 * Соответствие запроса состоянию в сессии
	 * 2 -> Оффлайн
	 * 4 -> Нужно сделать ход
	 * 
	 * @sessionId Уникальный идентификатор сессии
	 * @state Настройки сессии
	 * 2 -> Оффлайн
	 * 4 -> Нужно сделать ход
	 * @stamp Временная метка сессии
	 * 
	 * */
	public static IEnumerator SendSessionInfo(ulong sessionId, int state, int stamp, 
											  SocialTypes.ErrorReceiver resultReceiver = null)
	{
		// Posts state, stamp and sessionId; the reply body is not read.
		WWWForm form = new WWWForm();
		form.AddField("state", state.ToString());
		form.AddField("stamp", stamp.ToString());
		form.AddField("sessionId", sessionId.ToString());
		
		WWW request = new WWW(URL_SEND_SESSION, form);
		yield return request;
		
		if(request.error != null)
		{
			isLastTransactionToServerSuccessful = false;
			Global.Log ("Session send error:" + request.error);
			if(resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.NetworkError);
		}else{
			isLastTransactionToServerSuccessful = true;
			if(resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.None);
		}
	}
	
	/** 
	 * Отправить запрос на получение данных сессии оффлайнового вида.
	 * @SessionId Значение идентификатора сессии
	 * 
	 * */
	public static SocialTypes.Session sessionFromServer;
	public static IEnumerator GetSessionInfo(ulong SessionId, SocialTypes.ErrorReceiver resultDelegate = null)
	{
		WWWForm form = new WWWForm();
		form.AddField("session", SessionId.ToString());
		
		WWW request = new WWW(URL_GET_SESSION, form);
		yield return request;
		
		// These defaults give a session with zeros and hasOnServer false when the reply lists no
		// session.
		SocialTypes.Session session;
		session.sessionId = 0;
		session.stamp = 0;
		session.state = 0;
		session.hasOnServer = false;
		
		if(request.error == null)
		try
		{
			JsonData reader = JsonMapper.ToObject(request.text);
			if(reader["session"] != null)
			{
				// Each entry overwrites the same struct, so with several entries only the last one
				// is kept.
				for(int i = 0; i < reader["session"].Count; i++)
				{
						session.sessionId = ulong.Parse((string)reader["session"][i]["sessionId"]);
						session.state = int.Parse((string)reader["session"][i]["state"]);
				    	session.stamp = int.Parse((string)reader["session"][i]["stamp"]);
						// hasValue counts as true only when it is exactly "1".
						session.hasOnServer = ("1" == (string)reader["session"][i]["hasValue"]? true : false);
				}
			}
		}
		catch(JsonException jsonException)
		{	
			isLastTransactionToServerSuccessful = false;
			Global.Log("Session parce error: " + jsonException.Message + request.text);
			if(resultDelegate != null) resultDelegate(SocialTypes.CatchedErrors.ParceError);
			yield break;
		}

		// The network check comes after parsing, which was skipped when error was set, so a failed
		// request reaches this branch without a parse attempt.
		if(request.error != null)
		{	
			isLastTransactionToServerSuccessful = false;
			Global.Log("Get Session info error:" + request.error);
			if(resultDelegate != null) resultDelegate(SocialTypes.CatchedErrors.NetworkError);
		}else{
			isLastTransactionToServerSuccessful = true;
			// sessionFromServer is replaced on every success, even when the reply held no session
			// and the defaults remain.
			sessionFromServer = session;
			if(resultDelegate != null) resultDelegate(SocialTypes.CatchedErrors.None);
		}
	}
	
	public static SocialTypes.Session[] sessionsListFromServer;
	public static IEnumerator GetSessionsListInfo(ulong[] SessionId, SocialTypes.ErrorReceiver resultDelegate = null)
	{
		WWWForm form = new WWWForm();
		string SessionIds = "";
		// Ids are joined with a trailing separator; for example, {12, 34} becomes "12;34;".
		for(int i = 0; i < SessionId.Length; i++)
		{		
			SessionIds += SessionId[i].ToString() + ";";
		}
		form.AddField("session", SessionIds);
		
		WWW request = new WWW(URL_GET_SESSION, form);
		yield return request;
		
		// A reply shorter than 3 characters is treated like a network failure.
		if(request.error != null || request.text.Length < 3)
		{	
			isLastTransactionToServerSuccessful = false;
			Global.Log("Get Session info error:" + request.error);
			if(resultDelegate != null) resultDelegate(SocialTypes.CatchedErrors.NetworkError);
		}else{
			
			try
			{
				JsonData reader = JsonMapper.ToObject(request.text);
				if(reader["session"] != null)
				{
					// The array is rebuilt on each successful parse; a reply without a session key
					// leaves its previous contents.
					sessionsListFromServer = new SocialTypes.Session[reader["session"].Count];
					for(int i = 0; i < reader["session"].Count; i++)
					{
						sessionsListFromServer[i].sessionId = ulong.Parse((string)reader["session"][i]["sessionId"]);
						sessionsListFromServer[i].state = int.Parse((string)reader["session"][i]["state"]);
				    	sessionsListFromServer[i].stamp = int.Parse((string)reader["session"][i]["stamp"]);
						sessionsListFromServer[i].hasOnServer = ("1" == (string)reader["session"][i]["hasValue"]? true : false);
					}
				}
			}
			catch(JsonException jsonException)
			{	
				isLastTransactionToServerSuccessful = false;
				Global.Log("Session parce error: " + jsonException.Message + request.text);
				if(resultDelegate != null) resultDelegate(SocialTypes.CatchedErrors.ParceError);
				yield break;
			}
			isLastTransactionToServerSuccessful = true;
			if(resultDelegate != null) resultDelegate(SocialTypes.CatchedErrors.None);
		}
	}
	
	/** 
	 * Отправить запрос на добавление ачивки пользователю 
	 * @AchievmentId тег ачивки
	 * @Value значение ачивки
	 * */
	public static IEnumerator SendAchievmentInfo(int AchievmentId, int Value = 0, SocialTypes.ErrorReceiver resultDelegate = null)
	{
		WWWForm form = new WWWForm();
		// Identifies the player by the static uid, which login sets from the server reply.
		form.AddField("uid", uid);
		form.AddField("AchievmentId", AchievmentId.ToString());
		form.AddField("value", Value.ToString());
		
		WWW request = new WWW(URL_SEND_ACHIEVMENT, form);
		yield return request;
		if(request.error != null)
		{
			Global.Log ("Achievment sended error:" + request.error);
			if(resultDelegate != null) resultDelegate(SocialTypes.CatchedErrors.NetworkError);
		}else{
			Global.Log("Achievment sended:" + request.text);
			if(resultDelegate != null) resultDelegate(SocialTypes.CatchedErrors.None);
		}
				
		
	}
	
	/** 
	 * Отправить запрос на получение информацию об ачивках пользователя
	 * */
	public static SocialTypes.Achievement[] achievmentsFromServer;
	public static IEnumerator GetAchievmentsInfo(SocialTypes.ErrorReceiver resultDelegate = null)
	{		
		WWWForm form = new WWWForm();
		form.AddField("uid", uid);
		
		WWW request = new WWW(URL_GET_ACHIEVMENTS, form);
		yield return request;
		Global.Log(request.text);
		// Starts empty, so a successful reply without an achievement key still replaces
		// achievmentsFromServer with an empty array.
		SocialTypes.Achievement[] Achievments = new SocialTypes.Achievement[0];
		
		if(request.error == null)
		try
		{
			JsonData reader = JsonMapper.ToObject(request.text);
			if(reader["achievement"] != null)
			{
				Achievments = new SocialTypes.Achievement[reader["achievement"].Count];
				for(int i = 0; i < reader["achievement"].Count; i++)
				{
					// Ids and values arrive as strings and are converted with int.Parse; only a
					// JsonException ends the coroutine early.
					Achievments[i].id = int.Parse((string)reader["achievement"][i]["AchievementId"]);
					Achievments[i].val = int.Parse((string)reader["achievement"][i]["Value"]);
					
				}
			}
		}
		catch(JsonException jsonException)
		{	
			isLastTransactionToServerSuccessful = false;
			Global.Log("Achievments parce error: " + jsonException.Message + request.text);
			if(resultDelegate != null) resultDelegate(SocialTypes.CatchedErrors.ParceError);
			yield break;
		}
		if(request.error != null)
		{	
			isLastTransactionToServerSuccessful = false;
			Global.Log("Get Achievments info error:" + request.error);
			if(resultDelegate != null) resultDelegate(SocialTypes.CatchedErrors.NetworkError);
		}else{
			isLastTransactionToServerSuccessful = true;
			Global.Log("Get Achievments succeed");
			achievmentsFromServer = Achievments;
			if(resultDelegate != null) resultDelegate(SocialTypes.CatchedErrors.None);
		}

	}
	
	/** 
	 * Отправить информацию об игровом пакете на сервер
	 * Соответствие состоянию в пакете:
	 * 0 -> Нет пакета
	 * 1 -> Заморожен
	 * 2 -> Активен
	 * 
	 * @freeGames Количество игр из бесплатного пакета на текущий момент
	 * @pay Количество покупных игр
	 * @state Состояние пакета
	 */
	public static IEnumerator SendBillInfo(int freeGames, int pay = 0, int state = 0, SocialTypes.ErrorReceiver resultDelegate = null)
	{
		// Sends the package counts and state for the static uid; the reply text is only logged.
		WWWForm form = new WWWForm();
		form.AddField("uid", uid);
		form.AddField("freeGames", freeGames.ToString());
		form.AddField("pay", pay.ToString());
		form.AddField("state", state.ToString());
		
		WWW request = new WWW(URL_SEND_BILL, form);
		yield return request;
		if(request.error != null)
		{
			Global.Log ("Bill send error:" + request.error);
			if(resultDelegate != null) resultDelegate(SocialTypes.CatchedErrors.NetworkError);
		}else{
			Global.Log("Bill sended:" + request.text);
			if(resultDelegate != null) resultDelegate(SocialTypes.CatchedErrors.None);
		}
		
	}
	
	/** 
	 * Отправить запрос на получение информации о игровом пакете пользователя
	 * */
	public static SocialTypes.Bill billFromServer;
	public static IEnumerator GetBillInfo(SocialTypes.ErrorReceiver resultDelegate = null)
	{
		WWWForm form = new WWWForm();
		form.AddField("uid", uid);
		
		WWW request = new WWW(URL_GET_BILL, form);
		yield return request;
		Global.Log(request.text);
		// Defaults are zero counts and the current time; as in GetSessionInfo, the last bill entry
		// wins.
		SocialTypes.Bill bill;
		bill.state = 0;
		bill.pay = 0;
		bill.freeGames = 0;
		bill.date = DateTime.Now;
		
		Global.Log(request.text);
		if(request.error == null)
		try
		{
			JsonData reader = JsonMapper.ToObject(request.text);
			if(reader["bill"] != null)
			{
				for(int i = 0; i < reader["bill"].Count; i++)
				{
					bill.freeGames = int.Parse((string)reader["bill"][i]["freeGames"]);
					bill.pay = int.Parse((string)reader["bill"][i]["pay"]);
					bill.state = int.Parse((string)reader["bill"][i]["state"]);
					// When lastPayDate is null, date stays at the time the reply was handled.
					if(reader["bill"][i]["lastPayDate"] != null)
						bill.date = DateTime.Parse((string)reader["bill"][i]["lastPayDate"]);
				}
			}
		}
		catch(JsonException jsonException)
		{	
			isLastTransactionToServerSuccessful = false;
			Global.Log("Bill parce error: " + jsonException.Message + request.text);
			if(resultDelegate != null) resultDelegate(SocialTypes.CatchedErrors.ParceError);
			yield break;
		}
		
		// As in the session methods, the network check runs after parsing, and billFromServer is
		// replaced only on success.
		if(request.error != null)
		{	
			isLastTransactionToServerSuccessful = false;
			Global.Log("Get Bill info error:" + request.error);
			if(resultDelegate != null) resultDelegate(SocialTypes.CatchedErrors.NetworkError);
		}else{
			isLastTransactionToServerSuccessful = true;
			Global.Log ("Get Bill succeed");
			billFromServer = bill;
			if(resultDelegate != null) resultDelegate(SocialTypes.CatchedErrors.None);
		}
	}
	
	/** 
	 * Отправить статистику об игре победителя и проигравшего
	 * @result Результат игры
	 * @uid Идентификатор победителя на сервере
	 * @enemyUid Идентификатор проигравшего на сервере 
	 * @points Очки победителя
	 * @enemyPoints Очки проигравшего
	 * */
    public static IEnumerator SendStatisticInfo(SocialTypes.GameResult result, int uid, int enemyUid, int points = 0, int enemyPoints = 0, SocialTypes.ErrorReceiver resultReceiver = null, string comment = "")
    {
		WWWForm form = new WWWForm();
		// The GameResult is sent as its integer value under state; the uid parameter is the
		// winner's id and hides the static uid.
		form.AddField("state", ((int)result).ToString());
		form.AddField("uid", uid.ToString());
		form.AddField("enemyuid", enemyUid.ToString());
		form.AddField("points", points.ToString());
		form.AddField("enemypoints", enemyPoints.ToString());
		form.AddField("comment", comment);

		WWW request = new WWW(URL_SEND_STATISTIC, form);
		// Logged before the yield, so the values are recorded even when the request then fails.
		Global.Log("Before send game result: " + result.ToString() + " winner id: " + uid.ToString() + " enemy id " + enemyUid.ToString() + " winner points " + points.ToString() + " enemy points " + enemyPoints.ToString());
		yield return request;
		Global.Log("After receive request: " + request.text); 
		if(request.error != null)
		{
			isLastTransactionToServerSuccessful = false;
			Global.Log ("Statistic send error:" + request.error);
			if(resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.NetworkError);
		}else{
			isLastTransactionToServerSuccessful = true;
			Global.Log("Statistic sended:" + request.text);
			if(resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.None);
		}
    }
	
    /// <summary>
    /// Writes into the shared userInfo object; a reply without response leaves its old fields in
    /// place and still reports None.
    /// </summary>
    public static IEnumerator GetUserInfo(string userId, SocialTypes.ErrorReceiver resultReceiver = null)
    {
		WWWForm form = new WWWForm();
		form.AddField("uid", userId);

		WWW request = new WWW(URL_GET_USER, form);
		yield return request;
		// Parsing runs only when the request succeeded; the branch below handles the network
		// result.
		if(request.error == null)
		try
		{
			JsonData reader = JsonMapper.ToObject(request.text);

			if(reader["response"] != null)
			{
				userInfo.serverId = (string)reader["response"][0]["id"];
				userInfo.name = (string)reader["response"][0]["name"];
				userInfo.photo = (string)reader["response"][0]["photo"];
				userInfo.games = int.Parse((string)reader["response"][0]["games"]);
				userInfo.wins = int.Parse((string)reader["response"][0]["wins"]);
				userInfo.losses = int.Parse((string)reader["response"][0]["losses"]);
			}
		}
		catch(JsonException jsonException)
		{
			if(resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.ParceError);
			Global.Log(jsonException.ToString());
			isLastTransactionToServerSuccessful = false;
			yield break;
		}
		if(request.error != null)
		{
			if(resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.NetworkError);
			isLastTransactionToServerSuccessful = false;
		}else{
			if(resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.None);
			isLastTransactionToServerSuccessful = true;
		}
    }
	
	/** 
	 * Отправить сообщение пользователю
	 * @message текст сообщения
	 * @userId идентификатор получателя
	 * @senderId идентификатор отправителя
	 * */
    public static IEnumerator SendMessageToServer(string message, string userId, string senderId, SocialTypes.ErrorReceiver resultReceiver = null)
	{
		// Posts the recipient, sender and text; the reply is only logged.
		WWWForm form = new WWWForm();
		form.AddField("userId", userId);
		form.AddField("senderId", senderId);
		form.AddField("message", message);

		WWW request = new WWW(URL_SEND_MESSAGE, form);
		yield return request;
		if(request.error != null)
		{
			Global.Log("SendMessage send error:" + request.error);
			if(resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.NetworkError);
			isLastTransactionToServerSuccessful = false;
		}else{
			Global.Log("SendMessage sended:" + request.text);
			if(resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.None);
			isLastTransactionToServerSuccessful = true;
		}
	}
	
	/** 
	 * Получить список сообщений для уточнённого пользователя
	 * @userId идентификатор пользователя
	 * */
	public static IEnumerator GetMessageFromServer(string userId, SocialTypes.ErrorReceiver resultReceiver = null)
	{
		WWWForm form = new WWWForm();
		form.AddField("uid", userId);

		WWW request = new WWW(URL_GET_MESSAGE, form);
		yield return request;
		if(request.error != null)
		{
			Global.Log("getMessage error:" + request.error);
			if(resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.NetworkError);
			isLastTransactionToServerSuccessful = false;
		}else{
			try
            {
                JsonData reader = JsonMapper.ToObject(request.text);
                // Only the first message of the list is kept, in lastMessage; without a message
                // key, lastMessage keeps its old value.
                if (reader["message"] != null)
                {
                    lastMessage = (string)reader["message"][0]["message"];
                }
            }
            catch (JsonException jsonException)
            {
                if (resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.ParceError);
                Global.Log(jsonException.ToString());
                isLastTransactionToServerSuccessful = false;
                yield break;
            }
			Global.Log("getMessage:" + request.text);
			if(resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.None);
			isLastTransactionToServerSuccessful = true;
		}
	}
	
	/// <summary>
	/// Fetches game stats for friends who have the app and copies them onto the matching
	/// friendsWithApp entries.
	/// </summary>
	public static IEnumerator UpdateFriendsStatisticsInfo(SocialTypes.ErrorReceiver resultReceiver = null)
	{
		WWWForm form = new WWWForm();
		string fid = "";
		// Social ids are joined with ';', for example "5" and "9" give "5;9;"; FB and VK ids share
		// one list.
		foreach (SocialTypes.User usr in friendsWithApp)
    	{
        		fid += usr.socialId + ";";
    	}
    	form.AddField("friends", fid);

		WWW request = new WWW(URL_GET_FRIENDS, form);
		yield return request;
		// This local array hides the static user; it holds the parsed reply rows.
		SocialTypes.User[] user = new SocialTypes.User[0];
        if(request.error == null)
        try
        {
        	
        	JsonData reader = JsonMapper.ToObject(request.text);

			if(reader["response"] != null)
			{
				user = new SocialTypes.User[reader["response"].Count];
				for(int i = 0; i < reader["response"].Count; i++)
				{
					user[i] = new SocialTypes.User();
					user[i].serverId = (string)reader["response"][i]["uid"];		
					if (reader["response"][i].ContainsKey("fbid"))
					{		
						user[i].socialId = (string)reader["response"][i]["fbid"];		
						user[i].social = 0;
					}
					// When a row has both ids, the vkid read second wins and social becomes 1.
					if (reader["response"][i].ContainsKey("vkid"))
					{	
						user[i].socialId = (string)reader["response"][i]["vkid"];		
						user[i].social = 1;
					}	
					user[i].games = int.Parse((string)reader["response"][i]["games"]);
					user[i].wins = int.Parse((string)reader["response"][i]["wins"]);
					user[i].losses = int.Parse((string)reader["response"][i]["losses"]);
					user[i].points= int.Parse((string)reader["response"][i]["points"]);
				}
			}
			
			// Set here only after a complete parse, and checked below as the parse result.
			isLastTransactionToServerSuccessful = true;
		}
		catch(JsonException jsonException)
		{
			if(resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.ParceError);
			Global.Log(jsonException.ToString());
			isLastTransactionToServerSuccessful = false;
		}
		// Entered on a network error or a clean parse; a parse failure was already reported in the
		// catch and skips this block.
		if(isLastTransactionToServerSuccessful || request.error != null)
		{
			if(request.error != null)
			{
				if(resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.NetworkError);
				isLastTransactionToServerSuccessful = false;
			}else{
				for (int i = 0; i < user.Length; i++)
				{
					for (int j = 0; j < friendsWithApp.Length; j++)
					{
						// Rows are matched by socialId only. For example, a row with socialId "9"
						// copies games, wins, losses, points and serverId onto the friend with id
						// "9", and rows with no matching friend are ignored.
						if (user[i].socialId == friendsWithApp[j].socialId)
						{
							friendsWithApp[j].games = user[i].games;
							friendsWithApp[j].serverId = user[i].serverId;
							friendsWithApp[j].wins = user[i].wins;
							friendsWithApp[j].losses = user[i].losses;
							friendsWithApp[j].points = user[i].points;
							break;
						}
					}
				}
				if(resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.None);
			}			
		
		}	
	}
	public static SocialTypes.User[] players;	
	/// <summary>
	/// Looks up server records for the current social ids and fills players; there is no receiver,
	/// and results are only logged.
	/// </summary>
	public static IEnumerator GetUsers()
	{		
		WWWForm form = new WWWForm();		
		if (vkUser.socialId != null) 
			form.AddField("vkid", vkUser.socialId);	
		if (fbUser.socialId != null) 			
			form.AddField("fbid", fbUser.socialId); 	
			
		WWW request = new WWW(URL_GET_USERS, form);
		yield return request;
		
		// The body is parsed before the error check, so after a failed request a parse failure is
		// logged ahead of the network error.
		try
		{
			JsonData reader = JsonMapper.ToObject(request.text);
			if(reader["response"] != null)
			{
				players = new SocialTypes.User[reader["response"].Count];
				for(int i = 0; i < reader["response"].Count; i++)
				{
					players[i] = new SocialTypes.User();
					if(reader["response"][i]["id"] != null)
						players[i].serverId = (string)reader["response"][i]["id"];
					if(reader["response"][i]["name"] != null)
						players[i].name = (string)reader["response"][i]["name"];
					if(reader["response"][i]["photo"] != null)
						players[i].photo = (string)reader["response"][i]["photo"];
				}
			}
		}
		catch(JsonException jsonException)
		{
			Global.Log("User info parce error: " + jsonException.Message + request.text);
		}
		if(request.error != null)
		{
			Global.Log("Get user info error:" + request.error);
		}
		else
		{
            Global.Log ("Get user info success");
		}
	}
	
	/// <summary>
	/// The uid and status parameters hide the static uid and status, so the login flags are not
	/// touched here.
	/// </summary>
	private static IEnumerator UpdatePlayerStatusInfo(string uid, SocialTypes.PlayerStatus status, SocialTypes.StatusReceiver statusUpdateDelegate, SocialTypes.ErrorReceiver resultReceiver = null)
	{		
		WWWForm form = new WWWForm();
		form.AddField("uid", uid);
		form.AddField("status", ((int)status).ToString());
        // The local status changes and the delegate runs before the request, so the new status
        // shows even if the post fails.
        user.onlineStatus = status;
        if (statusUpdateDelegate != null) statusUpdateDelegate(user.onlineStatus);
		WWW request = new WWW(URL_UPDATE_STATUS, form);
		yield return request;
		
		// The reply body is not parsed; only the transport error decides the result.
		if(request.error == null)
		{
            
            if(resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.None);
        
		}else if(resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.NetworkError);
	}
	
	/// <summary>
	/// Gets the online status of opponents in saved network games and writes it to
	/// SavesMenuItemScript.itemsStatuses, one entry per saved game.
	/// </summary>
	public static IEnumerator GetStatusForSavedGames(SocialTypes.ErrorReceiver resultReceiver = null)
	{
		if (StonesSaveData.savedNetworkGames.savedGames.Count > 0)
		{
	        // Every saved game starts as Offline, so opponents missing from the reply stay
	        // Offline.
	        SavesMenuItemScript.itemsStatuses.Clear();
	        for (int i = 0; i < StonesSaveData.savedNetworkGames.savedGames.Count; i++) 
	        	{
	        		SavesMenuItemScript.itemsStatuses.Add(SocialTypes.PlayerStatus.Offline);
	        	}
	        	
			WWWForm form = new WWWForm();
			string fid = "";
			string lastId = "";
			// The opponent is whichever side's playerName differs from PhotonNetwork.playerName.
			// Names are quoted and comma-joined, and a name equal to the one just added is
			// skipped, so opponents A, A, B give "A","B".
			for (int i = 0; i < StonesSaveData.savedNetworkGames.savedGames.Count; i++)
	        	{
	        		if (StonesSaveData.savedNetworkGames.savedGames[i].firstPlayerData.playerName == PhotonNetwork.playerName)
				 	{
				 		if (lastId != StonesSaveData.savedNetworkGames.savedGames[i].secondPlayerData.playerName)
	    				{
	    					if (i != 0) fid += "," ;
	        				fid += "\"" + StonesSaveData.savedNetworkGames.savedGames[i].secondPlayerData.playerName + "\"";
	        				lastId = StonesSaveData.savedNetworkGames.savedGames[i].secondPlayerData.playerName;
	        				
	        			}
				 	}else
				 	if(StonesSaveData.savedNetworkGames.savedGames[i].secondPlayerData.playerName == PhotonNetwork.playerName)
				 	{
				 		if (lastId != StonesSaveData.savedNetworkGames.savedGames[i].firstPlayerData.playerName)
	    				{
	    					if (i != 0) fid += "," ;
	        				fid += "\"" + StonesSaveData.savedNetworkGames.savedGames[i].firstPlayerData.playerName + "\"";
	        				lastId = StonesSaveData.savedNetworkGames.savedGames[i].firstPlayerData.playerName;
	        			}
	        			
				 	}
				 }
	    	// Games where neither side is the local player add nothing to the list.
	    	form.AddField("uids",fid);
	    	
			WWW request = new WWW(URL_GET_STATUSES, form);
			Debug.Log("SaveFbID " + fid);
	        yield return request;
	        Debug.Log("Response from server " + request.text);
	        
	        if(request.error != null)
			{
				Global.Log(request.text);
	            if(resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.NetworkError);
			}else{
				try
				{
					JsonData reader = JsonMapper.ToObject(request.text);
			
						if(reader["response"] != null)
						{
							for(int i = 0; i < reader["response"].Count; i++)
							{
							    // j runs over itemsStatuses, whose count was set above to the
							    // number of saved games.
							    for (int j = 0; j < SavesMenuItemScript.itemsStatuses.Count; j++)
							    {
								// A reply uid matches a game when either player name equals it,
								// and that game's entry takes the reply's status code.
								if (StonesSaveData.savedNetworkGames.savedGames[j].firstPlayerData.playerName == (string)reader["response"][i]["uid"] || StonesSaveData.savedNetworkGames.savedGames[j].secondPlayerData.playerName == (string)reader["response"][i]["uid"])
								{
									 SavesMenuItemScript.itemsStatuses[j] = (SocialTypes.PlayerStatus)(int.Parse((string)reader["response"][i]["status"]));
								}
								}
							}
						}
				}
				catch(JsonException jsonException)
				{
					Global.Log(jsonException.ToString());
					if(resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.ParceError);
					yield break;
				}
						
						if(resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.None);
			}
		}
		
	}
	
	/// <summary>
	/// Queries online status by server id for the friends who have the app, plus the player.
	/// </summary>
	private static IEnumerator GetFriendsStatusInfo(SocialTypes.ErrorReceiver resultReceiver = null)
	{
		WWWForm form = new WWWForm();
		string fid = "";
		foreach (SocialTypes.User usr in friendsWithApp)
    	{     		
        	fid += "\"" + usr.serverId + "\",";
    	}
    	// The player's own uid goes last without a trailing comma; for example, friends 7 and 9
    	// with uid 3 give "7","9","3".
    	fid += "\"" + uid + "\"";
    	form.AddField("uids", fid);
    	
		WWW request = new WWW(URL_GET_STATUSES, form);
        yield return request;
        if(request.error != null)
		{
			Global.Log(request.text);
            if(resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.NetworkError);
		}else{
			try
			{
				JsonData reader = JsonMapper.ToObject(request.text);
		
				if(reader["response"] != null)
				{
				    // Every friend is reset to Offline first, so anyone absent from the reply
				    // shows as offline.
				    for (int i = 0; i < friendsWithApp.Length; i++)
				    {
				        friendsWithApp[i].onlineStatus = SocialTypes.PlayerStatus.Offline;
				    }
					// The player's own row in the reply matches no friend and is ignored.
					for(int i = 0; i < reader["response"].Count; i++)
					{
					    for (int j = 0; j < friendsWithApp.Length; j++)
					    {
    						if (friendsWithApp[j].serverId == (string)reader["response"][i]["uid"])
    						{
    							 friendsWithApp[j].onlineStatus = (SocialTypes.PlayerStatus)(int.Parse((string)reader["response"][i]["status"]));
    							 break;
    						}
				        }
					}
				}
			}
			catch(JsonException jsonException)
			{
                Global.Log(jsonException.ToString());
                if(resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.ParceError);
                yield break;
			}
            if(resultReceiver != null) resultReceiver(SocialTypes.CatchedErrors.None);
		}
	}
}
