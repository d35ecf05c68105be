/*
 * Localizes the TextMesh on its object once, from Awake or an earlier call to inicialize: it takes
 * text from the key table or from the enum-indexed arrays, then sets font and line spacing by
 * language and points the renderer's material at that font.
 */
using UnityEngine;

public class HotLocalize : MonoBehaviour
{
    public bool isInicialized = false;
    public bool isNeedUseNewFormat = false;
    public LocalizibleStrings.StringEtalon stringEtalon;

    public string universalText = string.Empty;

    public void Awake()
    {
        if (!isInicialized)
        {
            inicialize();
        }
    }
    public void inicialize()
    {
        if (!isInicialized)
        {
            isInicialized = true;
            Language currentLanguage = Localization.currentLanguage;
            TextMesh textMesh = gameObject.GetComponent<TextMesh>();

            if (!isNeedUseNewFormat)
            {
                // An empty key leaves the mesh's existing text unchanged.
                if (universalText.Length > 0)
                {                    
                    textMesh.text = Localization.GetInstance().GetText(universalText);
                }
            }
            else
            {
                textMesh.text = Localization.GetText(stringEtalon);
            }
            // Chinese, Japanese and Korean get the Asian font at spacing 1; others get spacing
            // 0.75.
            if (currentLanguage == Language.Zh || currentLanguage == Language.Ja || currentLanguage == Language.Ko)
            {
                textMesh.font = Resources.Load("Fonts/AsianWithEuroInGame") as Font;
                textMesh.lineSpacing = 1;
            }
            else
            {
                textMesh.font = Resources.Load("Fonts/MyriadProBigHD") as Font;
                textMesh.lineSpacing = 0.75f;
            }
            renderer.sharedMaterial = textMesh.font.material;
        }
    }

}
