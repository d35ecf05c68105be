/*
 * Gives the rest of the game device services in the game's own terms. Dialog answers arrive as a
 * DialogResult because ToDialogReceiver wraps the integer click that the plugin reports. The
 * engine's system language is narrowed to the ten SystemLanguages. Nothing is stored here, so
 * every call goes straight through.
 */
using UnityEngine;

// The platform bridge: hands each call on to PluginMessageReciever, and keeps preferences in PlayerPrefs.
public class BaseFunctions
{
    /// <summary>
    /// There are only two answers, so ShowAlert's single button reads as firstButton whenever the
    /// device reports okClick.
    /// </summary>
    public enum DialogResult
    {
        firstButton,
        secondButton
    }

    /// <summary>
    /// The order matches the language columns that LocalizibleStrings.LoadStringToMemory reads,
    /// from English first to PortugalBrasil last.
    /// </summary>
    public enum SystemLanguages
    {
        English,
        Russian,
        German,
        French,
        Italian,
        Spanish,
        Chinese,
        Korean,
        Japan,
        PortugalBrasil
    }

    public delegate void DialogResultReceiver(DialogResult result);

    public static string GetBundleName()
    {
        return PluginMessageReciever.getBundleName();
    }

    public static bool IsNetworkAvailable()
    {
        return PluginMessageReciever.isNetworkAvailable();
    }

    public static void ShowDialog(string title, string message, string firstButtonTitle, string secondButtonTitle, DialogResultReceiver receiver)
    {
        PluginMessageReciever.showDialog(title, message, firstButtonTitle, secondButtonTitle, ToDialogReceiver(receiver));
    }

    public static void ShowAlert(string title, string message, string buttonTitle, DialogResultReceiver receiver)
    {
        PluginMessageReciever.showAlert(title, message, buttonTitle, ToDialogReceiver(receiver));
    }

    // The device answers okClick for the first button and closeClick for the second.
    private static SocialTypes.DialogReceiver ToDialogReceiver(DialogResultReceiver receiver)
    {
        // A null receiver gives a null plugin delegate instead of a wrapper that would call null
        // once the dialog is answered.
        if (receiver == null)
        {
            return null;
        }
        return delegate(int click)
        {
            // Only a click equal to okClick gives firstButton; closeClick, or any other integer,
            // gives secondButton.
            receiver(click == SocialTypes.DialogClick.okClick ? DialogResult.firstButton : DialogResult.secondButton);
        };
    }

    public static void SetStringToPreferences(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
    }

    public static string GetStringFromPreferences(string key, string defaultValue)
    {
        return PlayerPrefs.GetString(key, defaultValue);
    }

    public static SystemLanguages GetSystemLanguage()
    {
        // Any language without a case here, Unknown included, falls to English. Portuguese becomes
        // PortugalBrasil and Japanese becomes Japan.
        switch (Application.systemLanguage)
        {
            case SystemLanguage.Russian:
                return SystemLanguages.Russian;
            case SystemLanguage.German:
                return SystemLanguages.German;
            case SystemLanguage.French:
                return SystemLanguages.French;
            case SystemLanguage.Italian:
                return SystemLanguages.Italian;
            case SystemLanguage.Spanish:
                return SystemLanguages.Spanish;
            case SystemLanguage.Chinese:
                return SystemLanguages.Chinese;
            case SystemLanguage.Korean:
                return SystemLanguages.Korean;
            case SystemLanguage.Japanese:
                return SystemLanguages.Japan;
            case SystemLanguage.Portuguese:
                return SystemLanguages.PortugalBrasil;
            default:
                return SystemLanguages.English;
        }
    }

    public static void WinLog(string message)
    {
        Debug.Log(message);
    }
}
