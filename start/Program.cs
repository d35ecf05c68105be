// The start: does the engine's part for the main-menu scene, on the engine stand-in, and no more.
// It runs frames, prints the log and the screen, then reads standard input: a line naming an object
// taps it; a line "Object Method [argument]" sends that message, as the device's plugin does; a line
// "answer Method value" sets what the device's plugin answers to that call.
using System;
using System.IO;
using UnityEngine;

public static class MainMenuScene
{
    // The scene's objects, in the order the scene holds them.
    public static void Build()
    {
        new GameObject("Global").AddComponent<Global>();
        new GameObject("Localization").AddComponent<Localization>();
        new GameObject("PluginMessageReciever").AddComponent<PluginMessageReciever>();
        new GameObject("SocialFacade").AddComponent<SocialFacade>();
        new GameObject("ConfirmBox").AddComponent<ConfirmBoxScript>();
        new GameObject("SoundManager").AddComponent<SoundManager>();
        new GameObject("MainMenuSceneManager").AddComponent<InterfaceScript>();
    }

    // Each active object's name, indented below its parent, with its TextMesh text.
    public static void PrintScreen(TextWriter output)
    {
        foreach (GameObject gameObject in EngineStandIn.objects)
        {
            if (gameObject.transform.parent == null)
                PrintObject(output, gameObject, 0);
        }
    }

    private static void PrintObject(TextWriter output, GameObject gameObject, int depth)
    {
        if (!gameObject.activeSelf)
            return;
        TextMesh textMesh = gameObject.GetComponent<TextMesh>();
        output.WriteLine(new string(' ', depth * 2) + gameObject.name + (textMesh == null ? string.Empty : ": " + textMesh.text));
        foreach (Transform child in gameObject.transform)
            PrintObject(output, child.gameObject, depth + 1);
    }
}

public static class Program
{
    private static int printedLogLines = 0;
    private static int printedCalls = 0;

    public static void Main(string[] args)
    {
        bool networkUp = Array.IndexOf(args, "--no-network") < 0;
        string serverAddress = args.Length > 0 && !args[0].StartsWith("--") ? args[0] : GameServerStandIn.Start().address;
        PluginDefine.serverAddress = serverAddress;

        Application.persistentDataPath = Path.Combine(AppContext.BaseDirectory, "persistentData");
        Application.platform = RuntimePlatform.Android;
        AndroidJavaClass.answers["getPackageNameFunc"] = PluginDefine.mainClassName.Substring(0, PluginDefine.mainClassName.LastIndexOf('.'));
        AndroidJavaClass.answers["isNetworkAvailable"] = networkUp;
        Console.WriteLine("Server: " + serverAddress + ", network " + (networkUp ? "up" : "down") + ", system language " + Application.systemLanguage);

        MainMenuScene.Build();
        Step();
        string line;
        while (!Application.isQuitRequested && (line = Console.ReadLine()) != null)
        {
            string[] words = line.Trim().Split(new char[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            Console.WriteLine("> " + line.Trim());
            if (words[0] == "answer" && words.Length == 3)
                AndroidJavaClass.answers[words[1]] = words[2] == "true" || words[2] == "false" ? (object)(words[2] == "true") : words[2];
            else if (words.Length == 1 && !EngineStandIn.Tap(words[0]))
                Console.WriteLine("Nothing named " + words[0] + " to tap.");
            else if (words.Length > 1 && GameObject.Find(words[0]) is GameObject receiver && receiver != null)
                receiver.SendMessage(words[1], words.Length > 2 ? words[2] : null);
            Step();
        }
    }

    private static void Step()
    {
        EngineStandIn.RunUntilIdle();
        for (; printedCalls < AndroidJavaClass.calls.Count; printedCalls++)
            Console.WriteLine("[device] " + AndroidJavaClass.calls[printedCalls]);
        for (; printedLogLines < Debug.lines.Count; printedLogLines++)
            Console.WriteLine("[log] " + Debug.lines[printedLogLines]);
        Console.WriteLine("[screen]");
        MainMenuScene.PrintScreen(Console.Out);
        Console.WriteLine();
    }
}
