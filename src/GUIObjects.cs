using System.Collections.Generic;
using UnityEngine;

// The base of the menu's scripts: each of their objects is drawn on the GUI layer.
public class GUIObject : MonoBehaviour
{
    public const int guiLayer = 13;

    public void Awake()
    {
        gameObject.layer = guiLayer;
    }
}

public class WindowManager
{
    public enum PressedButton
    {
        ButtonFirst,
        ButtonCancel,
        ButtonAdditional
    }
}

// A tap on the button sends its index to the target object's UpdateButtonPress; without a target,
// to the main menu (InterfaceScript).
public class GUIIndexButtonScript : GUIObject
{
    public int index;
    public GameObject target;

    void OnMouseUpAsButton()
    {
        GameObject receiver = target != null ? target : InterfaceScript.instance.gameObject;
        receiver.SendMessage("UpdateButtonPress", index);
    }
}

public class TextCamera
{
    // The font follows the current language (HotLocalize).
    public static GameObject createTextObject(string text, Vector2 position, float characterSize, Color color, TextAnchor anchor, TextAlignment alignment)
    {
        GameObject textObject = new GameObject("Text");
        TextMesh textMesh = textObject.AddComponent<TextMesh>();
        textMesh.text = text;
        textMesh.characterSize = characterSize;
        textMesh.color = color;
        textMesh.anchor = anchor;
        textMesh.alignment = alignment;
        textObject.AddComponent<Renderer>();
        textObject.AddComponent<HotLocalize>();
        textObject.transform.position = new Vector3(position.x, position.y, 0.0f);
        return textObject;
    }
}

public class AnimatedSprite : MonoBehaviour
{
    public Vector2 size;
    public Vector2 pivot;
    public bool isAnimated;

    public static GameObject createTexturedSprite(string name, Vector2 size, Material material, bool isAnimated, Vector2 pivot)
    {
        GameObject sprite = new GameObject(name);
        sprite.AddComponent<Renderer>().material = material;
        AnimatedSprite animatedSprite = sprite.AddComponent<AnimatedSprite>();
        animatedSprite.size = size;
        animatedSprite.pivot = pivot;
        animatedSprite.isAnimated = isAnimated;
        return sprite;
    }
}

// The flags of the two teams, in the order they are shown.
public class FlagMover : MonoBehaviour
{
    public static TeamCountry[] flags;

    public static void inicializeFlags()
    {
        flags = new TeamCountry[] { Global.firstCountry, Global.secondCountry };
    }
}

// Shows a text on screen until hidden.
public class WaitBox
{
    private static GameObject box;

    public static void showWaitBox(string text, bool isCancelable)
    {
        hideWaitBox();
        box = TextCamera.createTextObject(text, new Vector2(0.0f, 0.0f), 0.1f, Color.white, TextAnchor.MiddleCenter, TextAlignment.Center);
        box.name = "WaitBox";
    }

    public static void showConnectingWaitBox()
    {
        showWaitBox(Localization.GetText(LocalizibleStrings.StringEtalon.ConnectingLabel), false);
    }

    public static void hideWaitBox()
    {
        if (box != null)
        {
            GameObject.Destroy(box);
            box = null;
        }
    }
}

// Keeps the volume of each audio source type.
public class SoundManager : MonoBehaviour
{
    private static SoundManager instance;
    private Dictionary<AudioSourceType, float> volumes = new Dictionary<AudioSourceType, float>();

    public static SoundManager GetInstance()
    {
        return instance;
    }

    public void Awake()
    {
        instance = this;
        SetVolume(Global.musicGain, AudioSourceType.Music);
    }

    public void SetVolume(float volume, AudioSourceType sourceType)
    {
        volumes[sourceType] = volume;
    }

    public float GetVolume(AudioSourceType sourceType)
    {
        return volumes[sourceType];
    }
}
