/*
 * Keeps the saved network games in memory and reloads them from an XML file. The nested classes
 * are the shape XmlSerializer reads, each with public fields and a parameterless constructor.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

public class StonesSaveData
{
    public class PlayerData
    {
        public string playerName;
    }

    public class NetworkGameData
    {
        public PlayerData firstPlayerData = new PlayerData();
        public PlayerData secondPlayerData = new PlayerData();
    }

    public class SavedNetworkGames
    {
        public List<NetworkGameData> savedGames = new List<NetworkGameData>();
    }

    public static string networkGamesFile = "networkgames.xml";
    public static SavedNetworkGames savedNetworkGames = new SavedNetworkGames();

    // The saved network games are kept as XML in the documents folder; none are kept until one is saved.
    public static void loadSavedNetworkGamesToMemory()
    {
        string path = Global.GetDocumentsPath() + networkGamesFile;
        // The list is reset first, so a missing file leaves an empty list rather than the games
        // from an earlier load.
        savedNetworkGames = new SavedNetworkGames();
        if (File.Exists(path))
        {
            using (FileStream fileStream = new FileStream(path, FileMode.Open))
            {
                // A file that does not fit this shape makes Deserialize throw, and
                // savedNetworkGames then stays the empty set made above.
                savedNetworkGames = (SavedNetworkGames)new XmlSerializer(typeof(SavedNetworkGames)).Deserialize(fileStream);
            }
        }
    }
}

public class SavesMenuItemScript : UnityEngine.MonoBehaviour
{
    public static List<SocialTypes.PlayerStatus> itemsStatuses = new List<SocialTypes.PlayerStatus>();
}
