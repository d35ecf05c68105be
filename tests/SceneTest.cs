/*
 * Gives every test class shared helpers that build the main menu scene, tap objects by name,
 * deliver plugin messages and read texts. Each of these steps is followed by running the engine
 * until idle, so assertions see a settled state. The static server and data folder are shared by
 * all tests in the process, which is why parallel test execution is turned off.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from a new device: no objects, no preferences, no saves, Android with the
// network up, English, and the web-server stand-in on a free loopback port.
public abstract class SceneTest
{
    /// <summary>
    /// Started once, when the class is first used. Its address is given to PluginDefine so that the
    /// game's server requests reach it.
    /// </summary>
    protected static GameServerStandIn server = StartServer();
    /// <summary>
    /// The process id in the folder name keeps concurrent test runs apart.
    /// </summary>
    protected static readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);

    private static GameServerStandIn StartServer()
    {
        GameServerStandIn started = GameServerStandIn.Start();
        PluginDefine.serverAddress = started.address;
        return started;
    }

    protected SceneTest()
    {
        EngineStandIn.Reset();
        Application.persistentDataPath = dataPath;
        // The folder is deleted and recreated so that no save or settings file is left over from
        // an earlier test.
        if (Directory.Exists(dataPath))
            Directory.Delete(dataPath, true);
        Directory.CreateDirectory(dataPath);
        PlayerPrefs.DeleteAll();
        Application.platform = RuntimePlatform.Android;
        Application.systemLanguage = SystemLanguage.English;
        Application.openedURLs.Clear();
        Application.loadedLevelName = string.Empty;
        Application.isQuitRequested = false;
        // A fixed frame time of 1/30 s makes time-based steps give the same result on every run.
        Time.deltaTime = 1.0f / 30.0f;
        Debug.lines.Clear();
        AndroidJavaClass.calls.Clear();
        AndroidJavaClass.answers.Clear();
        // The package name answer is what the Android purchase ids are built from.
        AndroidJavaClass.answers["getPackageNameFunc"] = "com.example.game";
        AndroidJavaClass.answers["isNetworkAvailable"] = true;
        PluginParameters.pluginParameters.usedStoreName = PluginConstants.StoreNames.GooglePlay;
        Global.isTrialBuild = false;
        Global.isGameRated = false;
        Global.musicGain = 0.5f;
        Global.productBuyingResultNeedProcessingOnUnityThread = false;
        InterfaceScript.isConnectedToSocial = false;
        InterfaceScript.isNeedLoadHelpMenu = false;
        InterfaceScript.isPushReceivedOnMainMainMenu = false;
        AndroidPushReceiver.isPushReceived = false;
        SocialFacade.uid = null;
        SocialFacade.friendsWithApp = new SocialTypes.User[0];
    }

    protected static void StartScene()
    {
        MainMenuScene.Build();
        // Runs until idle so that Start methods and queued frames finish before the test looks at
        // the scene.
        EngineStandIn.RunUntilIdle();
    }

    protected static string ScreenText()
    {
        StringWriter writer = new StringWriter();
        MainMenuScene.PrintScreen(writer);
        return writer.ToString();
    }

    protected static void Tap(string objectName)
    {
        // On failure, the message prints the screen so it shows what could be tapped.
        Assert.True(EngineStandIn.Tap(objectName), objectName + " is not on screen:\n" + ScreenText());
        EngineStandIn.RunUntilIdle();
    }

    // Plays the device: its plugin sends a message to the object named.
    protected static void Device(string message, string objectName = "PluginMessageReciever", string method = "ProcessMessageFromJava")
    {
        GameObject.Find(objectName).SendMessage(method, message);
        EngineStandIn.RunUntilIdle();
    }

    protected static string TextOf(string objectName)
    {
        GameObject found = GameObject.Find(objectName);
        // Returns null when the object is absent. Tests use this to assert that a dialog has
        // closed.
        return found == null ? null : found.GetComponent<TextMesh>().text;
    }

    protected static void TapMenuButton(string label)
    {
        foreach (GameObject button in InterfaceScript.instance.buttons)
        {
            // Compares the first TextMesh among the button's children with the label, and taps the
            // first button that matches.
            if (button.GetComponentsInChildren<TextMesh>()[0].text == label)
            {
                Tap(button.name);
                return;
            }
        }
        Assert.Fail("No menu button " + label + ":\n" + ScreenText());
    }

    protected static void MakeSave()
    {
        // Only the presence of the file is relied on by these tests.
        File.WriteAllText(Global.GetDocumentsPath() + Global.gameFile, "save");
    }
}
