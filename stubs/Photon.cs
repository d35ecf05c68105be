// Stand-in for the networking service (not rebuilt): view ids are handed out in turn, and the
// player's name is what the game sets.
public static class PhotonNetwork
{
    private static int lastViewId = 0;
    public static string playerName = string.Empty;

    public static int AllocateViewID()
    {
        lastViewId++;
        return lastViewId;
    }
}
