/*
 * Only one confirm box exists at a time. Awake stores the component in the static instance, which
 * other code and ShowDialogBoxWithHeader use, so nothing can be shown before Awake has run. Both
 * entry points build parallel arrays of captions and answers and pass them to ShowBox, which puts
 * the message under this object and one button object under the message. Each button gets a
 * GUIIndexButtonScript that holds its answer as an integer and targets this object, and
 * UpdateButtonPress casts that integer back to a PressedButton.
 */
using UnityEngine;

// Shows a text with one tappable object per button. A tap closes the box and calls the receiver
// with that button's answer.
public class ConfirmBoxScript : GUIObject
{
    public enum ButtonSet
    {
        Yes,
        YesNo
    }

    public enum WindowButtonsType
    {
        FirstClickSunglePlayer,
        BuyFullGame
    }

    public delegate void ConfirmReceiver(WindowManager.PressedButton pressedButton);

    public static ConfirmBoxScript instance;

    private ConfirmReceiver receiver;
    private GameObject box;

    public new void Awake()
    {
        // The new keyword hides GUIObject's Awake, so the base Awake has to be called by hand; if
        // several boxes wake, the last one holds instance.
        base.Awake();
        instance = this;
    }

    public void ShowBoxAtScreenCenter(ConfirmReceiver boxReceiver, string text, float verticalOffset, ButtonSet buttonSet)
    {
        if (buttonSet == ButtonSet.Yes)
        {
            // The single OK button answers ButtonFirst, the same answer a Yes gives, so a receiver
            // cannot tell the two box kinds apart.
            ShowBox(boxReceiver, text, verticalOffset,
                    new LocalizibleStrings.StringEtalon[] { LocalizibleStrings.StringEtalon.OkButton },
                    new WindowManager.PressedButton[] { WindowManager.PressedButton.ButtonFirst });
        }
        else
        {
            ShowBox(boxReceiver, text, verticalOffset,
                    new LocalizibleStrings.StringEtalon[] { LocalizibleStrings.StringEtalon.YesButton, LocalizibleStrings.StringEtalon.NoButton },
                    new WindowManager.PressedButton[] { WindowManager.PressedButton.ButtonFirst, WindowManager.PressedButton.ButtonCancel });
        }
    }

    public static void ShowDialogBoxWithHeader(ConfirmReceiver boxReceiver, string text, WindowButtonsType buttonsType)
    {
        if (buttonsType == WindowButtonsType.FirstClickSunglePlayer)
        {
            // Buy, Continue Trial and Restore appear left to right and answer ButtonFirst,
            // ButtonCancel and ButtonAdditional, so continuing the trial reaches the receiver as a
            // cancel.
            instance.ShowBox(boxReceiver, text, 0,
                             new LocalizibleStrings.StringEtalon[] { LocalizibleStrings.StringEtalon.BuyButton, LocalizibleStrings.StringEtalon.ContinueTrialButton,
                                                                     LocalizibleStrings.StringEtalon.RestoreButton },
                             new WindowManager.PressedButton[] { WindowManager.PressedButton.ButtonFirst, WindowManager.PressedButton.ButtonCancel,
                                                                 WindowManager.PressedButton.ButtonAdditional });
        }
        else
        {
            // Answers do not follow the caption order: Restore is shown second but answers
            // ButtonAdditional, and Close, shown last, answers ButtonCancel.
            instance.ShowBox(boxReceiver, text, 0,
                             new LocalizibleStrings.StringEtalon[] { LocalizibleStrings.StringEtalon.BuyButton, LocalizibleStrings.StringEtalon.RestoreButton,
                                                                     LocalizibleStrings.StringEtalon.CloseButton },
                             new WindowManager.PressedButton[] { WindowManager.PressedButton.ButtonFirst, WindowManager.PressedButton.ButtonAdditional,
                                                                 WindowManager.PressedButton.ButtonCancel });
        }
    }

    // Each button object is named after its caption's etalon, such as YesButton.
    private void ShowBox(ConfirmReceiver boxReceiver, string text, float verticalOffset, LocalizibleStrings.StringEtalon[] captions, WindowManager.PressedButton[] answers)
    {
        // Any box still shown is removed first, and its receiver is replaced without ever being
        // called.
        HideBox();
        receiver = boxReceiver;
        box = TextCamera.createTextObject(text, new Vector2(0.0f, verticalOffset), 0.1f, Color.white, TextAnchor.MiddleCenter, TextAlignment.Center);
        box.name = "ConfirmMessage";
        box.transform.parent = transform;
        for (int i = 0; i < captions.Length; ++i)
        {
            // Buttons are 1.5 apart, centred on x 0 and one unit below the message. With three
            // captions, i minus 1 gives -1, 0 and 1, so x is -1.5, 0 and 1.5; with two captions x
            // is -0.75 and 0.75.
            GameObject button = TextCamera.createTextObject(Localization.GetText(captions[i]), new Vector2((i - (captions.Length - 1) * 0.5f) * 1.5f, verticalOffset - 1.0f),
                                                            0.1f, Color.white, TextAnchor.MiddleCenter, TextAlignment.Center);
            button.name = captions[i].ToString();
            // Parenting each button to the message lets HideBox's single Destroy remove the
            // buttons along with the text.
            button.transform.parent = box.transform;
            GUIIndexButtonScript buttonScript = button.AddComponent<GUIIndexButtonScript>();
            // Captions and answers are read by the same index, so answers needs at least as many
            // entries as captions.
            buttonScript.index = (int)answers[i];
            buttonScript.target = gameObject;
        }
    }

    private void HideBox()
    {
        if (box != null)
        {
            Destroy(box);
            box = null;
        }
    }

    void UpdateButtonPress(int index)
    {
        // The receiver is copied and cleared before it is called, so a receiver that opens a new
        // box keeps that box and its receiver instead of having them wiped afterwards.
        ConfirmReceiver answerReceiver = receiver;
        HideBox();
        receiver = null;
        if (answerReceiver != null)
        {
            answerReceiver((WindowManager.PressedButton)index);
        }
    }
}
