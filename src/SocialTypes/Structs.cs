/*
 * Declares the plain data shared by the social code: value-type records, status and error enums,
 * and callback delegate types that take those enums as arguments.
 */
using UnityEngine;
namespace SocialTypes
{
    /// <summary>
    /// As a struct, a default Session has sessionId 0, state 0, stamp 0 and hasOnServer false, and
    /// assigning it copies every field.
    /// </summary>
    public struct Session
    {
        public ulong sessionId;
        public int   state;
        public int   stamp;
        public bool  hasOnServer;
    }

    /// <summary>
    /// Holds two parallel sets of five flags, one per prefix, plus shared ones; every flag is false
    /// in a default instance.
    /// </summary>
    public struct LoadingProgress
    {
        public bool fbLogin         ;
        public bool fbLogining      ;
        public bool fbUserDataGet   ;
        public bool fbUserDataSend  ;
        public bool fbFriendsGet    ;

        public bool vkLogin         ;
        public bool vkLogining      ;
        public bool vkUserDataGet   ;
        public bool vkUserDataSend  ;
        public bool vkFriendsGet    ;

        public bool UserDataGet     ;
        public bool NeedCallBack    ;
        
        public bool Error           ;
    }

    public struct Achievement
    {
        public int id;
        public int val;
    }

    /// <summary>
    /// The integer values are explicit: 0 is a draw, 1 is a first-player win and 2 is a
    /// second-player win.
    /// </summary>
    public enum GameResult
    {
        Draw           = 0,
        FirstPlayerWin = 1,
        SecondPlayerWin= 2,
    }

    /// <summary>
    /// None is 0, so a default or zero-initialised value means no error.
    /// </summary>
    public enum CatchedErrors
    {
        None            = 0,
        ParceError      = 1,
        NetworkError    = 2,
        PermissionError = 3,
        Cancel          = 4,
        VKLoginError    = 5,
        FBLoginError    = 6,
        GetFriendsError = 7,
        GetUserInfoError= 8,
        UnknownError    = 9,
    }

    /// <summary>
    /// The answers that a DialogReceiver gets: okClick for the dialog's first button, closeClick for
    /// the other.
    /// </summary>
    public static class DialogClick
    {
        public const int okClick = 0;
        public const int closeClick = 1;
    }

    public delegate void Receiver();
    public delegate void ErrorReceiver(CatchedErrors Error);
    public delegate void DialogReceiver(int result);
    public delegate void StatusReceiver(PlayerStatus newStatus);

    /// <summary>
    /// Offline is the first member and so is 0, which makes it the default PlayerStatus.
    /// </summary>
    public enum PlayerStatus
    {
        Offline,
        Online,
        InGame,
        InQueue
    }

    /// <summary>
    /// A default Bill's date is DateTime.MinValue, because DateTime is itself a struct.
    /// </summary>
    public struct Bill
    {
        public int freeGames;
        public int pay;
        public int state;
        public System.DateTime date;
    }
}
