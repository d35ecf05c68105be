/*
 * Supplies localized text in two ways: a key-to-value table read from a per-language Resources
 * text asset, and per-language arrays in LocalizibleStrings indexed by an enum. One instance
 * survives scene loads; Awake creates the empty table and loads the arrays, then Start picks
 * currentLanguage from the device language and fills the table, so instance lookups made before
 * Start return empty strings. currentLanguage is static, so the static GetText and other
 * components read it without the instance.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class Localization : MonoBehaviour
{
    /// <summary>
    /// Filled by LoadLocalization; null until Awake runs.
    /// </summary>
    private Dictionary<string, string> textTable;
    public static Language currentLanguage;
    private static Localization instance;

    public static Localization GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// A second copy destroys itself and returns before overwriting instance or the table.
    /// </summary>
    public void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        textTable = new Dictionary<string, string>();
        LocalizibleStrings.LoadStringToMemory();
        DontDestroyOnLoad(gameObject);
    }

    public void Start()
    {
        SetCurrentLanguage();
        LoadLocalization();
    }

    /// <summary>
    /// Maps the language to a resource file name; Chinese uses ch, and any unlisted value falls
    /// back to en.
    /// </summary>
    public string GetFileName()
    {
        string fileName;
        switch (currentLanguage)
        {
            case Language.En:
                fileName = "en";
                break;
            case Language.Ru:
                fileName = "ru";
                break;
            case Language.De:
                fileName = "de";
                break;
            case Language.Fr:
                fileName = "fr";
                break;
            case Language.It:
                fileName = "it";
                break;
            case Language.Es:
                fileName = "es";
                break;
            case Language.Zh:
                fileName = "ch";
                break;
            case Language.Ko:
                fileName = "ko";
                break;
            case Language.Ja:
                fileName = "ja";
                break;
            case Language.Pt:
                fileName = "pt";
                break;
            default:
                fileName = "en";
                break;
        }
        return fileName;
    }

    /// <summary>
    /// System languages without a case stay English; for example a Brazilian Portuguese device
    /// gives Pt and later the file pt.
    /// </summary>
    public Language GetCurrentLanguage()
    {
        Language language = Language.En;
        switch (BaseFunctions.GetSystemLanguage())
        {
            case BaseFunctions.SystemLanguages.Russian:
                language = Language.Ru;
                break;
            case BaseFunctions.SystemLanguages.German:
                language = Language.De;
                break;
            case BaseFunctions.SystemLanguages.French:
                language = Language.Fr;
                break;
            case BaseFunctions.SystemLanguages.Italian:
                language = Language.It;
                break;
            case BaseFunctions.SystemLanguages.Spanish:
                language = Language.Es;
                break;
            case BaseFunctions.SystemLanguages.Chinese:
                language = Language.Zh;
                break;
            case BaseFunctions.SystemLanguages.Korean:
                language = Language.Ko;
                break;
            case BaseFunctions.SystemLanguages.Japan:
                language = Language.Ja;
                break;
            case BaseFunctions.SystemLanguages.PortugalBrasil:
                language = Language.Pt;
                break;
        }
        return language;
    }

    public void SetCurrentLanguage()
    {
        currentLanguage = GetCurrentLanguage();
    }

    /// <summary>
    /// Expects alternating lines, key then value, and stops when either read returns null, so lines
    /// A, B, C store A as B and drop C. A missing asset only logs and keeps the previous table; a
    /// repeated key makes Dictionary.Add throw.
    /// </summary>
    public void LoadLocalization()
    {
        string path = "Languages/" + GetFileName();
        TextAsset textAsset = Resources.Load(path, typeof(TextAsset)) as TextAsset;
        if (textAsset == null)
        {
            Global.Log(path + " file not found.");
            return;
        }
        textTable.Clear();
        StringReader reader = new StringReader(textAsset.text);

        while (true)
        {
            string key = reader.ReadLine();
            string value = reader.ReadLine();
            if (key == null || value == null)
            {
                break;
            }
            textTable.Add(key, value);
        }

        reader.Dispose();
    }


    /// <summary>
    /// The enum value is used directly as the array index, so each language array must follow
    /// StringEtalon's order; English and every unlisted language use the English array.
    /// </summary>
    public static string GetText(LocalizibleStrings.StringEtalon textTemplate)
    {
        if (Localization.currentLanguage == Language.Ru)
        {
            return LocalizibleStrings.russianStrings[(int)textTemplate];
        }
        else if (Localization.currentLanguage == Language.Fr)
        {
            return LocalizibleStrings.frenchStrings[(int)textTemplate];
        }
        else if (Localization.currentLanguage == Language.It)
        {
            return LocalizibleStrings.italianStrings[(int)textTemplate];
        }
        else if (Localization.currentLanguage == Language.De)
        {
            return LocalizibleStrings.germanStrings[(int)textTemplate];
        }
        else if (Localization.currentLanguage == Language.Es)
        {
            return LocalizibleStrings.spanishStrings[(int)textTemplate];
        }
        else if (Localization.currentLanguage == Language.Zh)
        {
            return LocalizibleStrings.chineseStrings[(int)textTemplate];
        }
        else if (Localization.currentLanguage == Language.Ja)
        {
            return LocalizibleStrings.japanStrings[(int)textTemplate];
        }
        else if (Localization.currentLanguage == Language.Ko)
        {
            return LocalizibleStrings.koreanStrings[(int)textTemplate];
        }
        else if (Localization.currentLanguage == Language.Pt)
        {
            return LocalizibleStrings.portugalStrings[(int)textTemplate];
        }
        else
        {
            return LocalizibleStrings.englishStrings[(int)textTemplate];
        }
    }
    /// <summary>
    /// A missing key yields an empty string rather than the key itself.
    /// </summary>
    public string GetText(string key)
    {
        if (textTable.ContainsKey(key))
        {
            return textTable[key];
        }
        return string.Empty;
    }
}
