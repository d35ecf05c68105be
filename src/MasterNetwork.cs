/*
 * Every social callback first hides the wait box that waitingDelegate opened. It then marks
 * InterfaceScript as connected, offers a Facebook sign-in through the shared ConfirmBoxScript, or
 * shows the error in an OK box. All three push receivers only raise InterfaceScript's main-menu
 * push flag and ignore the message text.
 */
using UnityEngine;

// The social sign-in delegates that SocialFacade.Init is given, and the push receivers of iPhone,
// WP8 and Metro.
public class MasterNetwork
{
    public static void waitingDelegate()
    {
        WaitBox.showConnectingWaitBox();
    }

    public static void loginInSocialSuccess()
    {
        WaitBox.hideWaitBox();
        InterfaceScript.isConnectedToSocial = true;
    }

    // No network is signed in or signing in: the player is offered the sign-in.
    public static void chooseSocialNetworkDelegate()
    {
        WaitBox.hideWaitBox();
        ConfirmBoxScript.instance.ShowBoxAtScreenCenter(LoginAnswer, Localization.GetText(LocalizibleStrings.StringEtalon.NeedFacebookLoginLabel), 0,
                                                        ConfirmBoxScript.ButtonSet.YesNo);
    }

    private static void LoginAnswer(WindowManager.PressedButton pressedButton)
    {
        // Only the Yes answer, ButtonFirst, starts the sign-in; No just lets the box close.
        if (pressedButton == WindowManager.PressedButton.ButtonFirst)
        {
            SocialFacade.fbLogin();
        }
    }

    public static void socialErrorDelegate(SocialTypes.CatchedErrors error)
    {
        WaitBox.hideWaitBox();
        // The error's enum name is shown in brackets, so NetworkError appears as "(NetworkError)"
        // after the localized message.
        showNetworkErrorDialog(error.ToString());
    }

    public static void showNetworkErrorDialog(string errorCode)
    {
        // With a null receiver, tapping OK only closes the box.
        ConfirmBoxScript.instance.ShowBoxAtScreenCenter(null, Localization.GetText(LocalizibleStrings.StringEtalon.NetworkErrorMessage) + " (" + errorCode + ")", 0,
                                                        ConfirmBoxScript.ButtonSet.Yes);
    }

    public static void IosPushReseiver(string message)
    {
        InterfaceScript.isPushReceivedOnMainMainMenu = true;
    }

    public static void WP8PushReciever(string message)
    {
        IosPushReseiver(message);
    }

    public static void MetroPushReciever(string message)
    {
        IosPushReseiver(message);
    }
}
