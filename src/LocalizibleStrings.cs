/*
 * Reads the tab-separated strings resource into ten static arrays, one per language, each indexed
 * by a StringEtalon value. The arrays stay null until LoadStringToMemory has run.
 */
using System;
using System.IO;
using UnityEngine;

public class LocalizibleStrings
{
    /// <summary>
    /// Each value is used as an array index, and the arrays are sized by Enum.GetValues, so a new
    /// etalon grows every language array.
    /// </summary>
    public enum StringEtalon
    {
        TrialGameMessage,
        ResumeGameMessage,
        CanContinuePlayTrial,
        BuyFullGameMessage,
        NeedFacebookLoginLabel,
        ContinueButton,
        CancelButton,
        PurchasingLabel,
        NoPurchasedItems,
        PurchasingError,
        SinglePlayerButton,
        MultiplayerButton,
        StatisticsButton,
        SettingsButton,
        HelpButton,
        MoreGamesButton,
        GiftButton,
        YesButton,
        NoButton,
        OkButton,
        BuyButton,
        ContinueTrialButton,
        RestoreButton,
        CloseButton,
        ConnectingLabel,
        NetworkErrorMessage
    }

    public static string[] englishStrings;
    public static string[] russianStrings;
    public static string[] germanStrings;
    public static string[] frenchStrings;
    public static string[] italianStrings;
    public static string[] spanishStrings;
    public static string[] chineseStrings;
    public static string[] koreanStrings;
    public static string[] japanStrings;
    public static string[] portugalStrings;

    // Each line of the resource is an etalon's name, then its text in en, ru, de, fr, it, es, zh, ko,
    // ja and pt, separated by tabs.
    public static void LoadStringToMemory()
    {
        // The resource has to exist; without it textAsset is null, and reading its text throws
        // NullReferenceException.
        TextAsset textAsset = Resources.Load("LocalizibleStrings", typeof(TextAsset)) as TextAsset;
        int count = Enum.GetValues(typeof(StringEtalon)).Length;
        string[][] languages = new string[10][];
        for (int i = 0; i < languages.Length; ++i)
        {
            languages[i] = new string[count];
        }

        StringReader reader = new StringReader(textAsset.text);
        string line;
        while ((line = reader.ReadLine()) != null)
        {
            // A line with fewer than eleven columns throws IndexOutOfRangeException. A blank line,
            // or a first column that names no etalon, makes Enum.Parse throw.
            string[] columns = line.Split('\t');
            int etalon = (int)Enum.Parse(typeof(StringEtalon), columns[0]);
            for (int i = 0; i < languages.Length; ++i)
            {
                // For example, the OkButton line (value 19) fills index 19 of each array from
                // columns 1 to 10. An etalon with no line stays null in every language, and a
                // repeated name overwrites the earlier line.
                languages[i][etalon] = columns[i + 1];
            }
        }

        // The static arrays are assigned only after the whole file has been read, so a throw
        // part-way through leaves the previous arrays in place.
        englishStrings = languages[0];
        russianStrings = languages[1];
        germanStrings = languages[2];
        frenchStrings = languages[3];
        italianStrings = languages[4];
        spanishStrings = languages[5];
        chineseStrings = languages[6];
        koreanStrings = languages[7];
        japanStrings = languages[8];
        portugalStrings = languages[9];
    }
}
