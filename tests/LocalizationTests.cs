/*
 * Checks that localization takes its language from the system language, that every enumerated
 * string has text in every language, that the main menu shows in that language, and that a
 * HotLocalize label gets both its text and a font that depends on the language. The tests rely on
 * static state. Localization.currentLanguage is set either by Start or directly, and the static
 * GetText(etalon) reads whichever language is current at the moment of the call.
 */
using System;
using UnityEngine;
using Xunit;

public class LocalizationTests : SceneTest
{
    [Fact]
    public void LanguageFollowsTheSystemLanguage()
    {
        // Each tuple pairs a system language with the Language it should map to and the
        // "StatisticMenu" title it should produce. The Unknown row checks the fallback to English.
        var expected = new[] {
            (SystemLanguage.Russian, Language.Ru, "Статистика"), (SystemLanguage.German, Language.De, "Statistik"),
            (SystemLanguage.French, Language.Fr, "Statistiques"), (SystemLanguage.Italian, Language.It, "Statistiche"),
            (SystemLanguage.Spanish, Language.Es, "Estadísticas"), (SystemLanguage.Chinese, Language.Zh, "统计"),
            (SystemLanguage.Korean, Language.Ko, "통계"), (SystemLanguage.Japanese, Language.Ja, "統計"),
            (SystemLanguage.Portuguese, Language.Pt, "Estatísticas"), (SystemLanguage.Unknown, Language.En, "Statistics") };
        GameObject localizationObject = new GameObject("Localization");
        Localization localization = localizationObject.AddComponent<Localization>();
        // One component is reused for every row, so Start must work when called again after
        // systemLanguage changes. Each pass re-reads the system language and overwrites the static
        // currentLanguage.
        foreach (var (system, language, statisticsTitle) in expected)
        {
            Application.systemLanguage = system;
            localization.Start();
            Assert.Equal(language, Localization.currentLanguage);
            Assert.Equal(statisticsTitle, localization.GetText("StatisticMenu"));
        }
        // A key that is not in the table gives an empty string instead of throwing; by this point
        // the loop has left the language at English.
        Assert.Equal(string.Empty, localization.GetText("NoSuchKey"));
    }

    [Fact]
    public void EveryStringExistsInEveryLanguage()
    {
        // The component only has to exist here. currentLanguage is set directly below, so Start is
        // never called in this test.
        new GameObject("Localization").AddComponent<Localization>();
        foreach (Language language in Enum.GetValues(typeof(Language)))
        {
            Localization.currentLanguage = language;
            // Every StringEtalon value must resolve to non-empty text. The failure message holds
            // both the language and the value, so it shows which pair is missing.
            foreach (LocalizibleStrings.StringEtalon etalon in Enum.GetValues(typeof(LocalizibleStrings.StringEtalon)))
                Assert.False(string.IsNullOrEmpty(Localization.GetText(etalon)), language + " " + etalon);
        }
        // One concrete lookup proves the text comes from the current language's table and is not
        // merely some non-empty string.
        Localization.currentLanguage = Language.Ja;
        Assert.Equal("保存したゲームを再開しますか？", Localization.GetText(LocalizibleStrings.StringEtalon.ResumeGameMessage));
    }

    [Fact]
    public void MenuIsShownInTheSystemLanguage()
    {
        Application.systemLanguage = SystemLanguage.German;
        StartScene();
        Assert.Contains("Text: Einzelspieler", ScreenText());
        TapMenuButton("Einstellungen");
        Assert.Equal("Einstellungen", TextOf("SettingsMenu"));
    }

    /// <summary>
    /// Builds a new label with TextMesh, Renderer and HotLocalize under the given language, lets
    /// the caller choose where the text comes from, then forces initialization. The assertion
    /// requires the renderer to share the chosen font's material.
    /// </summary>
    private static TextMesh Localize(Language language, Action<HotLocalize> setUp)
    {
        Localization.currentLanguage = language;
        GameObject textObject = new GameObject("Label");
        TextMesh textMesh = textObject.AddComponent<TextMesh>();
        textObject.AddComponent<Renderer>();
        HotLocalize hotLocalize = textObject.AddComponent<HotLocalize>();
        // isInicialized is cleared so that inicialize runs its full setup instead of treating the
        // label as already done.
        hotLocalize.isInicialized = false;
        setUp(hotLocalize);
        hotLocalize.inicialize();
        Assert.Same(textMesh.font.material, textObject.renderer.sharedMaterial);
        return textMesh;
    }

    [Fact]
    public void HotLocalizeSetsTextAndFont()
    {
        Application.systemLanguage = SystemLanguage.Korean;
        new GameObject("Localization").AddComponent<Localization>().Start();

        // Korean text from the key table gets the AsianWithEuroInGame font with line spacing 1.
        // French text from an etalon gets MyriadProBigHD with spacing 0.75, so the font and
        // spacing follow the language.
        TextMesh fromTable = Localize(Language.Ko, h => h.universalText = "HelpMenu");
        Assert.Equal("도움말", fromTable.text);
        Assert.Same(Resources.Load("Fonts/AsianWithEuroInGame"), fromTable.font);
        Assert.Equal(1, fromTable.lineSpacing);

        TextMesh fromEtalon = Localize(Language.Fr, h => { h.isNeedUseNewFormat = true; h.stringEtalon = LocalizibleStrings.StringEtalon.CloseButton; });
        Assert.Equal("Fermer", fromEtalon.text);
        Assert.Same(Resources.Load("Fonts/MyriadProBigHD"), fromEtalon.font);
        Assert.Equal(0.75f, fromEtalon.lineSpacing);
    }
}
